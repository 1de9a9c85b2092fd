/*
 * A yes/no battle dialog with one extra inspector-assigned label for a magatama number.
 */
using UnityEngine;
using Garberex.Connection;
using Garberex.Connection.Service;

namespace Garberex.Battle.UI {
	public class BattleContinueDialog : BattleYesNoDialog {

		#region Private Properties

		[SerializeField]
		public UILabel labelMagatamaNum;

		#endregion
	}

}
