/*
 * A battle dialog whose two buttons store a turn count and close it. waitForResponseCR polls each
 * frame until the dialog is closed, then runs its callback.
 */
using UnityEngine;
using System.Collections;
using Garberex.Const;
using Garberex.Utility;
using Garberex.Utility.Delegate;
using Garberex.Audio;
using Garberex.Battle;
using Garberex.Battle.UI;

public class KifuGenerateModeDialog : BattleDialogBase {

	/// <summary>
	/// Stays 0 until a button has been clicked.
	/// </summary>
	public int numOfTsumeTurns { get; private set; }

	public IEnumerator waitForResponseCR(VoidDelegate callback) {
		isClosed = false;
		while (!isClosed) { 
			yield return null;
		}
		
		if (callback != null) { 
			callback();
		}
	}
	
	public void onClickTsume1() {
		numOfTsumeTurns = 1;
		isClosed = true;
	}
	
	public void onClickTsume3() {
		numOfTsumeTurns = 2;
		isClosed = true;
	}
}
