/*
 * Runs a play session of Poser puzzles. Start prepares audio, the server session, the board and
 * the kifu data in a fixed order, then loads the first puzzle. LoadKifu fetches each puzzle and
 * hands it to virtualBoard, which reports every drop back through onDidDropKoma. That callback
 * decides between correct, failed and continue; PlayNext then loads another puzzle or, after
 * maxQuestions, reports the result to the server and opens the result dialog. currentQuestions and
 * answerCount are the counters shared by these steps.
 */
namespace Garberex.Scene {

using System;
using System.Collections;
using System.Collections.Generic;
using Garberex;
using UnityEngine;
using Garberex.Battle.Onboard;
using Garberex.Battle.UI;
using Garberex.Battle;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Service;
using Garberex.Difficult.UI;
using Garberex.Utility;
using DG.Tweening;
using Garberex.Audio;
using Garberex.Data.Battle;
using Garberex.Difficult.Effect;
using Debug = Garberex.Utility.NotEditor.Debug;

public class DifficultPlayScene : SceneRoot<DifficultPlayScene> {
	/// <summary>
	/// Passed in through SceneLoader.sceneParam: questionsCount becomes maxQuestions, and poser
	/// supplies the question_id loaded for every question.
	/// </summary>
	public class SceneParam {
		public int questionsCount;
		public Poser poser;
	}
	#region Member
	private Kifu kifu;
	public Poser currentPoser { get; set; }

	private int maxQuestions = 10;
	private int currentQuestions;
	private int answerCount;
	private bool isPlayMode;

	[SerializeField]
	private VirtualBoard virtualBoard;

    [SerializeField]
    private KifuManager kifuManager;

    [SerializeField]
    private GameObject settingDialogPrefab;

    [SerializeField]
    private GameObject resultDialogPrefab;
	
    [SerializeField]
    private UILabel titleLabel;


	#endregion



	#region LifeCycle

	public override void Awake() {
		base.Awake();
	}

	/// <summary>
	/// Each wait comes before the step that needs it. BGM plays only once AudioManager is ready.
	/// The board gets KomaMovementManager's tables only once that manager is ready. isReady is
	/// raised after the kifu manager and DifficultEffectManager are ready, right before the first
	/// puzzle loads.
	/// </summary>
	private IEnumerator Start() {
		
		//BGM
 		AudioManager.Instance.getReadyForBGM(
 			"bgm05_poser");
		
 		while(!AudioManager.Instance.isReady){
 			yield return 0;	
 		}
 		
		AudioManager.Instance.playBGM(
 			"bgm05_poser");

		var param = SingletonMonoBehaviour<SceneLoader>.Instance.sceneParam as SceneParam;
		if(param != null) {
			currentPoser = param.poser;
			// A one-move puzzle loads the normal kifu set; anything longer loads the hard set.
			if(currentPoser.moves == 1) {
				isPlayMode = false;
			} else {	
				isPlayMode = true;
			}
			maxQuestions = param.questionsCount;
			titleLabel.text = currentPoser.title;


		}
		var poserStart = new PoserStartService ();

		poserStart.request.poser_id = currentPoser.id;
		poserStart.ServiceCallBack += (sender, e) => {
			var poserStartResponse = sender as PoserStartService;
			if (poserStartResponse != null) {
				Debug.Log (poserStartResponse.response.poserStart.status);
			}
		};

		// The start request is sent only when a ServerConnectionManager instance exists; otherwise
		// the scene goes on without it.
		if (SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance) {
			yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<int>(poserStart);
		}

        //DoTween初期化
        DOTween.Init(true,
                     false,
                     LogBehaviour.ErrorsOnly);

        while (!SingletonMonoBehaviourAuto<KomaMovementManager>.Instance.isReady) {
            yield return null;
        }

        virtualBoard.komaMovementDic = SingletonMonoBehaviourAuto<KomaMovementManager>.Instance.komaMovementDic;
        virtualBoard.komaMovementArray = SingletonMonoBehaviourAuto<KomaMovementManager>.Instance.komaMovementArray;
        virtualBoard.onDidDropKomaCallback = onDidDropKoma;

        //棋譜IDを取得するまでローディング
		KifuManager.KifuDataType dataType = isPlayMode? KifuManager.KifuDataType.HardManual: KifuManager.KifuDataType.Normal;
		// initCR runs to completion here, so the data set chosen above is in place before LoadKifu
		// asks for a puzzle.
		yield return StartCoroutine(kifuManager.initCR(dataType));
		
		while(!SingletonMonoBehaviour<DifficultEffectManager>.Instance.isReady) {
			yield return null;
		}


        isReady = true;

        StartCoroutine(LoadKifu(0.0f));
  }
  #endregion

  #region API

  #endregion

  #region Delegate


  /// <summary>
  /// Counts the question first and clears kifu, then polls each frame until the loadSpecificKifuCR
  /// callback fills it. Clearing matters, because otherwise the loop would see the previous puzzle
  /// and go on at once. The board is initialised with the new kifu before pieces come in and the
  /// start voice plays.
  /// </summary>
  private IEnumerator LoadKifu(float waitTime = 0.0f, bool isEnamyAttackEnabled = true) {
		yield return new WaitForSeconds(waitTime);
		
		currentQuestions++;

		Debug.Log(string.Format("{0}問目の問題", currentQuestions));
		Debug.Log("棋譜を生成します");
		kifu = null;

		StartCoroutine(kifuManager.loadSpecificKifuCR(currentPoser.question_id, delegate(Kifu specificKifu) {			
			kifu = specificKifu;
		}));

        while (kifu == null) {
            yield return null;
        }

        virtualBoard.init(kifu);	

        virtualBoard.startKomaIncoming();
		playStartVoice();
    }	

	/// <summary>
	/// The middle voice depends on how many answers the kifu holds: 1, 2 or 3 pick voices 24 to 26
	/// at 1.5 s, and any other count only logs an error. Voice 27 follows at 2.75 s (1.5 + 1.25).
	/// </summary>
	private void playStartVoice() {
		SingletonMonoBehaviour<BattleVoiceManager>.Instance.playTokinmaru(23);

		float melody_delay = 1.5f;
		switch (virtualBoard.kifu.answers.Length) {
		case 1:
			SingletonMonoBehaviour<BattleVoiceManager>.Instance.playTokinmaru(24, melody_delay);
			break;
		case 2:
			SingletonMonoBehaviour<BattleVoiceManager>.Instance.playTokinmaru(25, melody_delay);
			break;
		case 3:
			SingletonMonoBehaviour<BattleVoiceManager>.Instance.playTokinmaru(26, melody_delay);
			break;
		default:
			Debug.LogError("該当するときん丸ボイスがありません");
			break;
		}

		SingletonMonoBehaviour<BattleVoiceManager>.Instance.playTokinmaru(27, melody_delay + 1.25f);
	}


	/// <summary>
	/// 1手ドロップ成功時に毎回コールバックされる
	/// </summary>
	public void onDidDropKoma(bool isCorrect,bool isOute, List<List<HistoryManager.History>> listForHistoryList) {
		// Only the first list of responses is replayed on the board; when there are several, the
		// rest are only counted in the log.
		if(listForHistoryList != null && listForHistoryList.Count != 0) {
			Debug.Log("応手の数: " + listForHistoryList.Count);
			var historyList = listForHistoryList[0];				
			foreach (var item in historyList)
			{
				virtualBoard.redoHistory(item,true);
			}
		}


		// A drop that is not a check ends the puzzle as a fail. A check ends it only when
		// senteDropCounter equals answers.Length - 1 (e.g. 2 with three answers), and it counts as
		// correct only if isCorrect is set and the board gave no response. An earlier check
		// re-enables the pieces and returns without PlayNext, so the player keeps moving.
		if (isOute)
		{
			if(virtualBoard.senteDropCounter == kifu.answers.Length-1)
			{
				if(isCorrect && (listForHistoryList == null || listForHistoryList.Count == 0))
				{
					SingletonMonoBehaviour<DifficultEffectManager>.Instance.showCorrect();
					answerCount++;


					SingletonMonoBehaviour<BattleVoiceManager>.Instance.playTokinmaru(146);
					SingletonMonoBehaviour<BattleVoiceManager>.Instance.playTokinmaru(149,1f);

				}else							{
					SingletonMonoBehaviour<DifficultEffectManager>.Instance.showFail();
					SingletonMonoBehaviour<BattleVoiceManager>.Instance.playTokinmaru(22);
				}
			}else {
				virtualBoard.setKomaUserInteractionEnabled(true);
				return;
			}

		} else {
			SingletonMonoBehaviour<DifficultEffectManager>.Instance.showFail2();
			SingletonMonoBehaviour<BattleVoiceManager>.Instance.playTokinmaru(21);
		}
		StartCoroutine(PlayNext());
	}

	private IEnumerator PlayNext() {
		// With questionsCount 1, which both entry points pass, LoadKifu has already raised
		// currentQuestions to 1, so 1 < 1 fails and the session ends after the first puzzle.
		if(currentQuestions < maxQuestions) {
			StartCoroutine(LoadKifu(2.0f));
		} else {

			var poserEnd = new PoserEndService ();

			var requestResult = 0;

			// Result 1 is sent when at least one puzzle was solved and 2 when none was; the same
			// value is handed to the result dialog.
			if (answerCount > 0) {
				requestResult = 1;
			} else {
				requestResult = 2;
			}

			poserEnd.request.result = requestResult;

			poserEnd.ServiceCallBack += (sender, e) => {
				var poserEndResponse = sender as PoserEndService;
				if (poserEndResponse != null) {
					Debug.Log (poserEndResponse.response.poserEnd.data.poser.id);
				}
			};

			if (SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance) {
				yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<PoserEnd>(poserEnd);
			}



			yield return new WaitForSeconds(2.0f);

			StartCoroutine(openResultDialog(requestResult));

		}
	}

	#endregion

	#region Coroutine
	/// <summary>
	/// Pushes the dialog on BattleUIManager, polls each frame until it reports isClosed, then pops
	/// it. openResultDialog follows the same pattern after filling its dialog with the result and
	/// the current Poser.
	/// </summary>
	public IEnumerator openSettingDialogCR() {
	  GameObject go = Instantiate(settingDialogPrefab) as GameObject;
      DifficultSettingDialog settingDialog = go.GetComponent<DifficultSettingDialog>();
	  SingletonMonoBehaviour<BattleUIManager>.Instance.pushDialog(settingDialog);

	  while(!settingDialog.isClosed) {
        yield return null;
	  }

	  SingletonMonoBehaviour<BattleUIManager>.Instance.popDialog();
	}

	private IEnumerator openResultDialog(int requestResult) {
      GameObject go = Instantiate(resultDialogPrefab) as GameObject;
      DifficultResultDialog resultDialog = go.GetComponent<DifficultResultDialog>();
	  SingletonMonoBehaviour<BattleUIManager>.Instance.pushDialog(resultDialog);
	  resultDialog.SetResulInfo(requestResult, currentPoser);

	  while(!resultDialog.isClosed) {
        yield return null;
	  }

	  SingletonMonoBehaviour<BattleUIManager>.Instance.popDialog();
	}
	#endregion

	#region UIButton
	public void onSettingButtonClickHandler() {
		StartCoroutine(openSettingDialogCR());
	}

	#endregion

	#region Util

	#endregion
}
}
