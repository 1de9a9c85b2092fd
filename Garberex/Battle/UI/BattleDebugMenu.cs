/*
 * Each button writes BattleConfig's isGuideDisabled flag and sets isClosed, which ends the wait in
 * waitForResponseCR and runs its callback.
 */
using UnityEngine;
using System.Collections;
using Garberex.Scene;
using Garberex.Utility.Delegate;
using Garberex.Utility;

namespace Garberex.Battle.UI {
	public class BattleDebugMenu : BattleDialogBase {
		
		#region Public Methods
		
		/// <summary>
		/// Clears isClosed first so that an earlier close does not end this wait at once; it then
		/// polls once per frame.
		/// </summary>
		public IEnumerator waitForResponseCR(VoidDelegate callback) {
			isClosed = false;
			while (!isClosed) { 
				yield return null;
			}
			
			if (callback != null) { 
				callback();
			}
		}
		
		public void onGuideOnClick() {
			BattleConfig.Instance.isGuideDisabled = false;
			isClosed = true;
		}
		
		public void onGuideOffClick() {
			BattleConfig.Instance.isGuideDisabled = true;
			isClosed = true;
		}
		
		#endregion
	}

}
