/*
 * Serves as a debug launch screen. Start marks the scene ready, shows the version string from
 * VersionManager and hides the status label. Each public handler either loads a named scene
 * through SceneLoader or flips a global BattleConfig setting and updates its label.
 */
using System;
using Garberex;
using Garberex.Battle;
using UnityEngine;
using Garberex.Utility;


namespace Garberex.Scene
{
public class DownloadScene : SceneRoot<DownloadScene> {

#region Member

	
	///デバッグメニュー（ログイン前】
	[SerializeField]
	private UILabel statusLabel;

	[SerializeField]
	private UILabel versionLabel;

    [SerializeField]
    private UILabel labelBattleDebug;

    [SerializeField]
    private UILabel labelKomaType;
	#endregion

	#region TestCode
	private int battleStageIndex;
	private string[] battleStageNameArray = new string[] {
		"stage1_2",
		"stage1_1",
		"stage1_3",
		"stage2_1",
		"stage2_2",
		"stage2_3",
		"stage3_1",
		"stage3_2",
		"stage4_1",
		"stage4_2",
		"stage5_1",
		"stage5_2",
		"stage5_3"
	};
	#endregion

#region LifeCycle

	private void Start() {
		//バージョン確認
		isReady = true;
		
		var versionManager = new VersionManager();
		versionLabel.text = versionManager.loadVersion();
        // The status label is optional; when it is not assigned, it is left alone.
        if(statusLabel) {
		  NGUITools.SetActive(statusLabel.gameObject, false);
        }
	}
	#endregion

#region API

#endregion

#region Delegate

	public void startGame() {
		SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("TitleScene", SceneLoader.TransitType.BlackSlide);
	}

	public void startTsumeTest() {
		SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("KifuTestScene", SceneLoader.TransitType.BlackSlide);
	}

    public void startBattle() {
        SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("BattleScene", SceneLoader.TransitType.BlackSlide);
    }

	/// <summary>
	/// The current state is read from the label text, so the label must start as exactly "debug:
	/// off" or "debug: on". Any other text is treated as on and switches debug off.
	/// </summary>
	public void battleDebug() {
		if(labelBattleDebug.text == "debug: off") {
			BattleConfig.isDebugMenuEnabled = true;
			labelBattleDebug.text = "debug: on";
		}else {
			labelBattleDebug.text = "debug: off";
			BattleConfig.isDebugMenuEnabled = false;
		}
	}

    /// <summary>
    /// Cycles KomaStyle through 0 to 3: from 3 the increment gives 4 and the modulo wraps it to 0.
    /// The label follows the new value; the default case can only be reached when KomaStyle was
    /// negative before the call.
    /// </summary>
    public void illustKoma() {
		BattleConfig.KomaStyle++; 
		BattleConfig.KomaStyle %= 4;

        switch (BattleConfig.KomaStyle)
        {
            case 0:
                labelKomaType.text = "ユーザー設定";
                break;
            case 1:
                labelKomaType.text = "イラスト駒";
                break;
            case 2:
                labelKomaType.text = "漢字駒";
                break;
            case 3:
                labelKomaType.text = "どうぶつしょうぎ";
                break;
            default:
                labelKomaType.text = "エラー";
                break;
        }
    }

    public void areaTest() {
		SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("TestQuestTopScene", SceneLoader.TransitType.BlackSlide);
    }

    public void generateKifuTest() {
        SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("KifuTestScene", SceneLoader.TransitType.BlackSlide);
    }
	public void kifuHardTest() {
        SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("HardModeTestScene", SceneLoader.TransitType.BlackSlide);
    }
    
    public void addMitama() {
        SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("ApiTestScene", SceneLoader.TransitType.BlackSlide);
    }

#endregion

#region Coroutine

#endregion
#region UIButton

#endregion

#region Util

#endregion
}
}
