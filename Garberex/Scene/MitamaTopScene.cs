/*
 * Controls the mitama lab home scene. Start waits for the audio system, loads and plays the lab
 * BGM, fills in the header's user values and only then sets isReady. Menu clicks either load
 * another scene, chosen by button name, or switch to a panel named after the button. The
 * upper-limit button starts a chain: an info request, then a confirm dialog and a final dialog,
 * then the increase request and a success or limit dialog. Each step starts the next coroutine
 * from a callback or an OK handler, so the chain moves on only when the server answers or the user
 * confirms.
 */
using UnityEngine;
using System.Xml.Serialization;
using Garberex.Audio;
using Garberex.Utility;
using System.Collections;
using System.Collections.Generic;
using Garberex.Const;
using Garberex.Scene;
using Garberex.Connection.Service;
using Garberex.Connection.Model;
using Garberex.Connection;
using Garberex.Panel;
using Garberex.Scene.MitamaLab;
using Garberex.Utility.NotEditor;
using NotEditorDebug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Scene
{
	/// <summary>
	/// みたま研究ホーム
	/// </summary>
	public class MitamaTopScene : SceneRoot<MitamaTopScene>
	{
		[SerializeField]
		private UIPanel questRootPanel;

		[SerializeField]
		private UIPanel sceneRoot;

		[SerializeField]
		private GameObject IncreaseMaxDialogPrefab;

		private bool _isClicked = false;

		void Update() {

		}

		IEnumerator Start()
		{
			//BGMロード開始
			while (!AudioManager.Instance.isInitted) {
				// yield return 0 waits one frame, the same as yield return null.
				yield return 0;
			}
			// Loading starts only after the manager reports itself initialised, and playBGM waits
			// until isReady.
			AudioManager.Instance.getReadyForBGM(new string[]{
				"bgm03_lab"
			});

			//BGM読み込み待ち
			while (!AudioManager.Instance.isReady) {
				yield return 0;
			}

			//BGM再生開始
			AudioManager.Instance.playBGM("bgm03_lab");

			//ヘッダーパネルのユーザーパラメータセット
			this.gameObject.GetComponentInChildren<HeaderPanelControl>().SetUserParameters();

			// Set last, so isReady turns true only after the BGM is playing and the header is
			// filled.
			isReady = true;
		}

		public void onClickHandler()
		{
			// gotoNextScene clears the flag before it returns, so this guard only blocks a call
			// made again while togglePanels is still running.
			if (_isClicked) return;

			_isClicked = true;
			gotoNextScene();
		}

		private void gotoNextScene()
		{
			var panelName = "QuestSelectPanel";
			togglePanels(panelName, false);
			_isClicked = false;
		}

		public void onClickBackButton()
		{
			//クエスト選択中ならホームに
			if (questRootPanel.isActiveAndEnabled) {
				clearHistory();
				SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("HomeScene", SceneLoader.TransitType.BlackSlide);
			}
			//違うなら戻る
			else {
				historyBack();
			}
		}

		public void onClickCloseButton()
		{
			clearHistory();
			// Close always returns to the root panel and drops the history.
			var panelName = "MitamaRootPanel";
			togglePanels(panelName, false);
		}

		public void onClickMenuButton()
		{
			var go = UIButton.current.gameObject;

			//みたまパーティ
			if (go.name == "PartyTopButton") {
				// Each scene load is skipped when no SceneLoader instance exists.
				if (SingletonMonoBehaviour<SceneLoader>.Instance) {
					SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("MitamaOrganizationScene", SceneLoader.TransitType.BlackSlide);
				}
			}
			//みたま合体
			else if (go.name == "GattaiTopButton") {
				if (SingletonMonoBehaviour<SceneLoader>.Instance) {
					SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("MitamaCombinationScene", SceneLoader.TransitType.BlackSlide);
				}
			}
			//みたま進化
			else if (go.name == "ShinkaTopButton") {
				if (SingletonMonoBehaviour<SceneLoader>.Instance) {
					SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("MitamaEvolutionScene", SceneLoader.TransitType.BlackSlide);
				}
			}
			//みたま一覧
			else if (go.name == "ListMitamaButton") {
				if (SingletonMonoBehaviour<SceneLoader>.Instance) {
					SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("MitamaInventoryScene", SceneLoader.TransitType.BlackSlide);
				}
			}
			//図鑑みたま
			else if (go.name == "ZukanMitamaButton") {
				if (SingletonMonoBehaviour<SceneLoader>.Instance) {
					SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("MitamaZukanScene", SceneLoader.TransitType.BlackSlide);
				}
			}
			//保有みたま最大数増加
			else if (go.name == "UpperLimitButton") {
				StartCoroutine(CoIncreaseMaxInfo());
			}
			else {
				// Any other button opens the panel named after it, so "FooButton" opens
				// "FooPanel".
				var panelName = go.name.Replace("Button", "Panel");
				togglePanels(panelName, false);
			}
		}

		IEnumerator CoIncreaseMaxInfo() {
			//みたま上限増加情報取得API
			var service = new MitamaIncreaseMaxInfoService();
			// The callback is attached before the request is sent.
			service.ServiceCallBack += (sender, e) => {
				MitamaIncreaseMaxInfoService echo = e.result as MitamaIncreaseMaxInfoService;
				// Result 0 moves the chain on to the confirm dialog. Any other result only logs a
				// warning and shows no dialog.
				if (echo.response.increaseMaxInfo.result == 0) {
					/*
					 * みたま上限増加情報処理
					 * 取得した上限増加情報を保存して所持最大数確認ダイヤログの生成へ
					 */
					var dataMitamaMaxInfo = echo.response.increaseMaxInfo.data;
					NotEditorDebug.Log(string.Format("上限枠：{0} 必要勾玉：{1} 増加枠：{2}", 
					                                 dataMitamaMaxInfo.limited_max,
					                                 dataMitamaMaxInfo.magatama_price,
					                                 dataMitamaMaxInfo.increase_unit));
					NotEditorDebug.Log(string.Format("ユーザーみたま所持枠：{0}", GameDataManager.Instance.User.max_mitama_box));

					//みたま上限増加情報保存
					GameDataManager.Instance.UpdateMitamaIncreaseMaxInfo(echo.response.increaseMaxInfo.data);
					//みたま上限増加確認1ダイヤログ
					StartCoroutine(CoIncreaseMaxConfirm());
				}
				else {
					NotEditorDebug.LogWarning("みたま所持上限増加情報API 失敗");
				}
				
			};
			yield return ServerConnectionManager.Instance.Request<MitamaIncreaseMaxInfo>(service);
			
		}

		IEnumerator CoIncreaseMaxConfirm() {
			var go = GameObject.Instantiate(IncreaseMaxDialogPrefab) as GameObject;
			go.transform.parent = sceneRoot.transform;

			IncreaseMaxDialog dialog = go.GetComponent<IncreaseMaxDialog>();
			dialog.displayType = ConstMitamaLab.IncreaseMaxDialogType.CONFIRM;
			// True when the user's Magatama is at least the price: 50 against a price of 50 gives
			// true, and 49 gives false.
			dialog.isMagatamaEnough = GameDataManager.Instance.User.Magatama < GameDataManager.Instance.mitamaIncreaseMaxInfo.magatama_price ? false : true;
			dialog.SetIncreaseMaxDialog();
			// OK closes the confirm dialog and starts the final dialog. Closing without OK ends
			// the chain here.
			EventDelegate.Add(dialog._confirmOk.onClick, ()=> {
				dialog.OnCloseButton();
				//活力値商品情報API + みたま上限増加ダイヤログ実行へ
				StartCoroutine(CoIncreaseMaxFinal());
			});

			dialog.onShow();
			while (!dialog.isClosed) {
				yield return null;
			}
		}

		IEnumerator CoIncreaseMaxFinal() {
			var go = GameObject.Instantiate(IncreaseMaxDialogPrefab) as GameObject;
			go.transform.parent = sceneRoot.transform;
			
			IncreaseMaxDialog dialog = go.GetComponent<IncreaseMaxDialog>();
			dialog.displayType = ConstMitamaLab.IncreaseMaxDialogType.FINAL;
			dialog.SetIncreaseMaxDialog();
			// OK on the final dialog is the only path that sends the increase request.
			EventDelegate.Add(dialog._finalOk.onClick, ()=> {
				dialog.OnCloseButton();
				//みたま上限増加API実行コルーチンへ
				StartCoroutine(CoIncreaseMaxExec());
				
			});
			
			dialog.onShow();
			while (!dialog.isClosed) {
				yield return null;
			}
		}

		IEnumerator CoIncreaseMaxExec() {
			var service = new MitamaIncreaseMaxService();
			service.ServiceCallBack += (sender, e) => {
				MitamaIncreaseMaxService echo = e.result as MitamaIncreaseMaxService;
				// On success the user data is updated (when the manager exists) and the header is
				// refreshed before the success dialog opens.
				if (echo.response.increaseMax.result == 0) {
					var increaseMax = echo.response.increaseMax.data;

					//ユーザー情報更新
					if (GameDataManager.Instance != null) {
						GameDataManager.Instance.UpdateUser(echo.response.increaseMax.data.user);
					}
					//ヘッダーパネル更新
					var headerPanel = this.gameObject.GetComponentInChildren<HeaderPanelControl>();
					headerPanel.SetUserParameters();

					//成功ダイヤログ
					StartCoroutine(CoExecSuccess());
				}
				else {
					NotEditorDebug.LogWarning("みたま所持上限増加API 失敗");
					//失敗ダイヤログ
					StartCoroutine(CoExecFailure(echo.response.increaseMax.result));
				}
			};
			yield return ServerConnectionManager.Instance.Request<MitamaIncreaseMax>(service);
		}

		IEnumerator CoExecSuccess() {
			var go = GameObject.Instantiate(IncreaseMaxDialogPrefab) as GameObject;
			go.transform.parent = sceneRoot.transform;
			
			IncreaseMaxDialog dialog = go.GetComponent<IncreaseMaxDialog>();
			dialog.displayType = ConstMitamaLab.IncreaseMaxDialogType.COMPLETE;
			dialog.SetIncreaseMaxDialog();
			
			dialog.onShow();
			while (!dialog.isClosed) {
				yield return null;
			}
		}

		IEnumerator CoExecFailure(int reslutCode) {
			var go = GameObject.Instantiate(IncreaseMaxDialogPrefab) as GameObject;
			go.transform.parent = sceneRoot.transform;
			
			IncreaseMaxDialog dialog = go.GetComponent<IncreaseMaxDialog>();
			// Every result code, 1 or any other, shows the LIMIT dialog.
			switch (reslutCode) {
			case 1:				//上限に達しました
				dialog.displayType = ConstMitamaLab.IncreaseMaxDialogType.LIMIT;
				break;
			default:
				dialog.displayType = ConstMitamaLab.IncreaseMaxDialogType.LIMIT;
				break;
			}
			dialog.SetIncreaseMaxDialog();
			
			dialog.onShow();
			while (!dialog.isClosed) {
				yield return null;
			}
		}
	}
}
