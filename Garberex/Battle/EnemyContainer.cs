/*
 * Declares a MonoBehaviour with no members, so attaching it adds no behaviour of its own.
 */
using UnityEngine;
using Garberex.Const;
using Garberex.Utility.NotEditor;

namespace Garberex.Battle {
	public class EnemyContainer : MonoBehaviour {

	}
}
