/*
 * A yes/no battle dialog with two extra inspector-assigned labels, one for a magatama count before
 * and one for after.
 */
using UnityEngine;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Utility;

namespace Garberex.Battle.UI {
	public class BattleContinueCompleteDialog : BattleYesNoDialog {

		[SerializeField]
		public UILabel labelMagatamaBefore;

		[SerializeField]
		public UILabel labelMagatamaAfter;
		
	}

}
