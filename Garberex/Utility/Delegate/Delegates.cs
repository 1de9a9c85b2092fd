/*
 * Callback delegate types that take nothing, an int, a bool or a GameObject.
 */
using UnityEngine;

namespace Garberex.Utility.Delegate
{
	public delegate void VoidDelegate();
	public delegate void IntDelegate(int value);
	public delegate void BoolDelegate(bool value);
	public delegate void ObjectDelegate(GameObject obj);
}
