/*
 * A dialog whose two buttons record isYes and set isResponded, which coroutines poll to learn the
 * answer. isYes keeps its last value until the next click.
 */
using UnityEngine;
using Garberex.Connection;
using Garberex.Connection.Service;
using Garberex.Audio;

namespace Garberex.Battle.UI {
	public class BattleYesNoDialog : BattleDialogBase {
		
		#region Public Properties
		
		public bool isYes { get; private set; }
		
		#endregion
		
		#region Override Methods
		
		/// <summary>
		/// Runs when popDialog shows this dialog again, so an old answer does not end a new wait.
		/// </summary>
		public override void refresh() {
			isResponded = false;
		}
		
		#endregion
		
		#region Public Methods
		
		public void onClickYes() {
			AudioManager.Instance.playSE("se01_ok", 0f);
			isResponded = true;
			isYes = true;
		}
		
		public void onClickNo() {
			AudioManager.Instance.playSE("se03_cancel", 0f);
			isResponded = true;
			isYes = false;
		}
		
		#endregion
	}
	
}
