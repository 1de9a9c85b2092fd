/*
 * Drives the menu panel. Each button opens a popup instantiated from a prefab under this
 * transform, opens a web view whose URL comes from the home data, switches to the friend scene, or
 * shows the achievement panel. The achievement panel fetches a list from the server, builds one
 * grid item per achievement, and lets the user set the current one through a dialog that calls a
 * second API. The shared isClicked_ flag rejects a second action until a coroutine sees its popup
 * closed, or until the dialog or panel close methods clear it. Start must run before the
 * achievement button works, and footerControl must be assigned from outside before CloseMenuPanel
 * is called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garberex.Utility;
using Garberex.Panel;
using Garberex.UI;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Tween;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Scene
{
	/// <summary>
	/// メニューパネル操作処理.
	/// </summary>
	public class MenuPanelControl : MonoBehaviour
	{
		/// <summary>
		/// メニューリスト.
		/// </summary>
		[SerializeField]
		private GameObject menuListObj;
		/// <summary>
		/// Webビュー起動用のプレハブ.
		/// </summary>
		[SerializeField]
		private GameObject webViewPopWindowPrefab;
		/// <summary>
		/// メニュー設定起動用のプレハブ.
		/// </summary>
		[SerializeField]
		private GameObject menuSettingPopWindowPrefab;
		/// <summary>
		/// 引継ぎ設定起動用のプレハブ.
		/// </summary>
		[SerializeField]
		private GameObject transferPopwindowPrefab;
		/// <summary>
		/// 初めて遊ぶ人はこちら用のプレハブ
		/// </summary>
		[SerializeField]
		private GameObject beginnerPopwindowPrefab;
		/// <summary>
		/// アチーブメント設定リスト.
		/// </summary>
		[SerializeField]
		private UIGrid achievementGrid;
		/// <summary>
		/// アチーブメント設定用のScrollView.
		/// </summary>
		[SerializeField]
		private UIScrollView achievementScrollView;
		/// <summary>
		/// アチーブメント設定リストのプレハブ.
		/// </summary>
		[SerializeField]
		private GameObject achievementItemPrefab;
		/// <summary>
		/// アチーブメント設定起動用のダイアログ.
		/// </summary>
		[SerializeField]
		private GameObject achievementDialog;
		/// <summary>
		/// ダイアログのタイトル.
		/// </summary>
		[SerializeField]
		private UILabel name_dialog;
		/// <summary>
		/// ダイアログの説明文.
		/// </summary>
		[SerializeField]
		private UILabel discript_dialog;
		/// <summary>
		/// ダイアログのミッション状態.
		/// </summary>
		[SerializeField]
		private UILabel statusLabel;
		/// <summary>
		/// ダイアログの設定ボタン.
		/// </summary>
		[SerializeField]
		private UIButton setBtn_dialog;
		/// <summary>
		/// ダイアログの戻るボタン.
		/// </summary>
		[SerializeField]
		private UIButton backBtn_dialog;
		/// <summary>
		/// フレンド申請アイコン.
		/// </summary>
		[SerializeField]
		private GameObject friendBadge;
		/// <summary>
		/// フッターパネル制御.
		/// </summary>
		private FooterPanelControl footerControl_;
		/// <summary>
		/// アチーブメント設定UIPanel.
		/// </summary>
		private UIPanel achievementPanel_;
		/// <summary>
		/// 選択したアチーブメントID.
		/// </summary>
		private int selectedAchievementId_;
		/// <summary>
		/// アチーブメント配列.
		/// </summary>
		public List<AchievementItem> achievementItems;
		/// <summary>
		/// ダイアログ挙動.
		/// </summary>
		private DialogAction action_dialog;
		/// <summary>
		/// 多重起動防止フラグ.
		/// </summary>
		private bool isClicked_;
		/// <summary>
		/// メニュー設定画面.
		/// </summary>
		private MenuSettingPopWindow menuSettingViewPop_;
		/// <summary>
		/// WEBブラウザ.
		/// </summary>
		private WebViewPopWindow webViewPop_;

		/// <summary>
		/// フッターパネル制御を外部へ出す
		/// </summary>
		public FooterPanelControl footerControl
		{
			get{ return footerControl_;}
			set{ footerControl_ = value;}
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		private void Start()
		{
			
			// includeInactive is true, so the panel is found even while hidden. It is matched by
			// GameObject name, so if it is renamed achievementPanel_ stays null and
			// OnClickAchievementButton ignores clicks.
			var uiPanels = gameObject.GetComponentsInChildren<UIPanel>(true);
			foreach(var uiPanel in uiPanels)
			{
				switch(uiPanel.name) 
				{
				case "AchievementPanel":
					achievementPanel_ = uiPanel;
					break;
				default:
					break;
				}
			}
			
			if(friendBadge!=null)
			{
				// The badge is shown when the home data reports pending friend requests. A count
				// of 0 hides it and a count of 3 shows it.
				friendBadge.SetActive(SingletonMonoBehaviourAuto<GameDataManager>.Instance.Home.new_friend_request>0);
			}
			
			isClicked_ = false;
		}

		/// <summary>
		/// はじめて遊ぶ人はこちら
		/// </summary>
		public void OnClickBeginnerButton()
		{
			// While another menu action holds the flag, the click is dropped. The coroutine
			// started below releases the flag when its window reports closed.
			if(isClicked_)
			{
				return;
			}
			isClicked_ = true;
			
			StartCoroutine(CoOpenBeginnerPopWindow());			
		}
		/// <summary>
		/// はじめて遊ぶ人はこちらの遷移
		/// </summary>
		private IEnumerator CoOpenBeginnerPopWindow()
		{
			var go = (GameObject)Instantiate(beginnerPopwindowPrefab);
			
			// Assigning transform.parent keeps the world scale, which changes the local scale
			// under a scaled UI root. Resetting the local scale to 1 undoes that change.
			go.transform.parent = transform;
			go.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			
			var settingViewPop = go.GetComponent<BeginnerPopWindow>();
			settingViewPop.onShow();
			
			// Polls once per frame until the window is closed, then releases the flag.
			while( !settingViewPop.isClosed )
			{
				yield return null;
			}
			
			isClicked_ = false;
		}

		/// <summary>
		/// ヘルプボタン.
		/// </summary>
		public void OnClickHelpButton()
		{
			// When the home data has no urls, the click is ignored and the flag is left unchanged.
			// The contact, credit and legal buttons follow the same pattern.
			if(SingletonMonoBehaviourAuto<GameDataManager>.Instance.Home.urls != null) 
			{
				if(isClicked_)
				{
					return;
				}
				isClicked_ = true;
				
				StartCoroutine(CoOpneWebView(SingletonMonoBehaviourAuto<GameDataManager>.Instance.Home.urls.help));
			}
		}

		/// <summary>
		/// 設定ボタン.
		/// </summary>
		public void OnClickConfigButton()
		{
			if(isClicked_)
			{
				return;
			}
			isClicked_ = true;
			
			StartCoroutine(CoOpenSettingPopWindow());
		}
		/// <summary>
		/// 設定ボタンウィンドウ起動.
		/// </summary>
		private IEnumerator CoOpenSettingPopWindow()
		{
			var go = (GameObject)Instantiate(menuSettingPopWindowPrefab);
			
			go.transform.parent = transform;

			var settingViewPop = go.GetComponent<MenuSettingPopWindow>();
			// The reference is kept so CloseMenuPanel can close this window from outside.
			menuSettingViewPop_ = settingViewPop;
			settingViewPop.onShow();
			
			while( !settingViewPop.isClosed )
			{
				yield return null;
			}
			
			// The flag is cleared here only while this window is still the tracked one. If
			// CloseMenuPanel has already closed it, it has also set the field to null and cleared
			// the flag, and this coroutine leaves the state alone.
			if(menuSettingViewPop_ == settingViewPop)
			{
				isClicked_ = false;
				
				menuSettingViewPop_ = null;
			}
		}
		
		/// <summary>
		/// アチーブメントボタン.
		/// </summary>
		public void OnClickAchievementButton()
		{
			if(achievementPanel_!=null)
			{
				if(isClicked_)
				{
					return;
				}
				isClicked_ = true;
				
				// The menu list is hidden and the panel shown before the data arrives.
				// CloseAchievementPanel reverses both steps.
				menuListObj.SetActive(false);
				NGUITools.SetActive(achievementPanel_.gameObject, true);
				
				StartCoroutine( CoOpenAchievement());
			}
		}
		/// <summary>
		/// アチーブメントのデータを作成.
		/// </summary>
		private IEnumerator CoOpenAchievement()
		{
			var service = new AchievementListService();
			// The callback runs when the request completes. On result 0 the grid is rebuilt; on
			// any other result the existing items stay and a warning is logged.
			service.ServiceCallBack += (_sender, e) => {
				var resultObj = e.result as AchievementListService;
				
				if(resultObj.response.achievementList.result == 0)
				{
					// Clearing first stops the list from being duplicated each time the panel is
					// reopened.
					DeleteAchievementItem();
					CreateAchievementItem(resultObj.response.achievementList.data.achievements);
				}
				else
				{
					Debug.LogWarning("アチーブメント一覧API 失敗");
				}
				
			};
			
			yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<AchievementList>(service);
		}
		/// <summary>
		/// アチーブメント一覧生成.
		/// </summary>
		/// <param name="value">API受信した<see cref="Garberex.Connection.Model.Common.Achievement"/> .</param>
		private void CreateAchievementItem(Connection.Model.Common.Achievement[] value)
		{
			// Each achievement gets a grid child named with its id, for example achievement_12 for
			// id 12.
			for(int count = 0; count < value.Length; count++)
			{
				
				var go = NGUITools.AddChild(achievementGrid.gameObject, achievementItemPrefab);
				go.name = string.Format("achievement_{0}", value[count].id);
				
				var achievementItemCtrl = go.GetComponent<AchievementItem>();
				achievementItemCtrl.SetAchievementData(value[count]);
				
                // 現在設定中のアチーブメントにチェックをつける.
				if(SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.achievement!=null
				   && SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.achievement.id == value[count].id)
				{
					achievementItemCtrl.AchievementSelect(true);
				}
				
				//　ミッション設定選択に遷移.
				var button = go.GetComponent<UIButton>();
				// The EventDelegate is bound by the method name CallClickAchievement. Its first
				// parameter is preset to this item, so a click passes the item in. Renaming that
				// method breaks the binding without a compile error.
				var clickeventDelegate = new EventDelegate(this, "CallClickAchievement");
				var achievementParam = clickeventDelegate.parameters[0];
				achievementParam.value = achievementItemCtrl;
				button.onClick.Add(clickeventDelegate);
				// A long tap opens the same dialog as a click.
				achievementItemCtrl.SetAchievementCallbackEvent(CallLongTapAchievement);
				
				// UpdateDisplayAchievement searches this list to find the selected id.
				achievementItems.Add(achievementItemCtrl);
				
			}
			
			// The grid is laid out once after all children are added, then the scroll view returns
			// to its start.
			achievementGrid.Reposition();
			achievementScrollView.ResetPosition();
		}
		/// <summary>
		/// アチーブメント一覧の削除.
		/// </summary>
		public void DeleteAchievementItem()
		{
			foreach(Transform old in achievementGrid.GetChildList())
			{
				NGUITools.Destroy(old.gameObject);
			}
			
			// The list is replaced along with the destroyed children, so it never holds items that
			// were removed.
			achievementItems = new List<AchievementItem>();

			achievementGrid.Reposition();
			achievementScrollView.ResetPosition();
		}
		/// <summary>
		/// ミッション設定クリック.
		/// </summary>
		/// <param name="target">Target.</param>
		public void CallClickAchievement(AchievementItem target)
		{
			Debug.Log(string.Format("CallClickAchievement {0}", target.name));
			
			OpenAchievementDialog(target);
		}
		/// <summary>
		/// ミッション設定ロングタップ.
		/// </summary>
		/// <param name="target">Target.</param>
		public void CallLongTapAchievement(AchievementItem target)
		{
			Debug.Log(string.Format("CallLongTapAchievement {0}", target.name));
			
			OpenAchievementDialog(target);
		}
		/// <summary>
		/// ミッション設定クロックアクション開始.
		/// </summary>
		/// <param name="target">Target.</param>
		public void OpenAchievementDialog(AchievementItem target)
		{
			// The id is stored for CoUpdateAchievement, which sends it to the server.
			selectedAchievementId_ = target.achievementData.id;
			
			action_dialog = null;
			
			// The set button is disabled when status is 0 or when the item is already the current
			// one. For example, status 0 disables it and also shows the status label below.
			if(target.achievementData.status == 0)
			{
				setBtn_dialog.isEnabled = false;
			}
			else if(target.iscurrentSelect)
			{
				setBtn_dialog.isEnabled = false;
			}
			else
			{
				setBtn_dialog.isEnabled = true;
			}
			
			name_dialog.text = target.achievementData.name;
			discript_dialog.text = target.achievementData.description;
			
			if(target.achievementData.status == 0)
			{
				NGUITools.SetActive(statusLabel.gameObject, true);
			}
			else
			{
				NGUITools.SetActive(statusLabel.gameObject, false);
			}
			
			achievementDialog.SetActive(true);
			// The DialogAction is fetched again on each open. It was set to null above, so it is
			// assigned only after the dialog is activated.
			action_dialog = achievementDialog.GetComponent<DialogAction>();
			action_dialog.OpenTween();
		}
		/// <summary>
		/// ミッション設定クロックアクション設定ボタン.
		/// </summary>
		public void DialogSetButton()
		{
			// This path does not check isClicked_.
			StartCoroutine(CoUpdateAchievement());
		}
		/// <summary>
		/// アチーブメント設定.
		/// </summary>
		private IEnumerator CoUpdateAchievement()
		{
			var service = new AchievementSetService();
			// The request uses the id from the most recently opened dialog.
			service.request.achievement_id = selectedAchievementId_;
			service.ServiceCallBack += (_sender, e) => {
				var resultObj = e.result as AchievementSetService;
				// On success the display is updated and the dialog closes. On failure the dialog
				// stays open and only a warning is logged.
				if(resultObj.response.achievementSet.result == 0)
				{
					UpdateDisplayAchievement();
					action_dialog.CloseTween( true );
				}
				else
				{
					Debug.LogWarning("アチーブメント設定API 失敗");
				}
				
			};
			
			yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<AchievementSet>(service);
		}
		/// <summary>
		/// ミッション設定クロックアクション戻るボタン.
		/// </summary>
		public void DialogBackButton()
		{
			// Also clears the flag that OnClickAchievementButton set.
			action_dialog.CloseTween( true );
			isClicked_ = false;
		}
		/// <summary>
		/// アチーブメントパネルを閉じる.
		/// </summary>
		public void CloseAchievementPanel()
		{
			// action_dialog is null until a dialog has been opened. The isActiveAndEnabled check
			// skips a dialog that is not showing.
			if( action_dialog!=null && action_dialog.isActiveAndEnabled )
			{
				action_dialog.CloseTween( true );
			}
			
			// Restores the menu list that OnClickAchievementButton hid.
			NGUITools.SetActive(achievementPanel_.gameObject, false);
			menuListObj.SetActive(true);
			isClicked_ = false;
		}
		/// <summary>
		/// ヘッダーパネル内のアチーブメント表示を更新します.
		/// </summary>
		private void UpdateDisplayAchievement()
		{
			// The item whose id matches becomes the user's achievement, the header found under the
			// UI root redraws the user parameters, and that item is checked. Every other item is
			// unchecked.
			foreach(var item in achievementItems)
			{
				if(item.achievementData.id == selectedAchievementId_)
				{
					SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.achievement = item.achievementData;
					
					var uiroot =TransformExtension.FindRootObject(transform);
					var headerCtrl = uiroot.GetComponentInChildren<HeaderPanelControl>();
					headerCtrl.SetUserParameters();
					
					item.AchievementSelect( true );
				}
				else
				{
					item.AchievementSelect( false );
				}
			}
		}
		/// <summary>
		/// 引継ぎ設定ボタン.
		/// </summary>
		public void OnClickTakeoverButton()
		{
			if(isClicked_)
			{
				return;
			}
			isClicked_ = true;
			
			StartCoroutine(CoTransferPopWindow());
		}
		/// <summary>
		/// 引継ぎ設定確認.
		/// </summary>
		private IEnumerator CoTransferPopWindow()
		{
			// The window is created before the request but shown only in the callback, once the
			// result picks its variant.
			var go = (GameObject)Instantiate(transferPopwindowPrefab);
			go.transform.parent = transform;
			var settingViewPop = go.GetComponent<TransferPopWindow>();
			
			var service = new TransferSettingCheckService();
			
			service.ServiceCallBack += (_sender, e) => {
				var resultObj = e.result as TransferSettingCheckService;
				// Result 0 shows TYPE_3 with the returned email, and result 1 shows TYPE_1. Any
				// other result closes the window and logs a warning.
				if(resultObj.response.transferCheck.result == 0)
				{
                    // Tumeクイン連携済み.
					settingViewPop.detailType = TransferPopWindow.Detailtype.TYPE_3;
					settingViewPop.email_address = resultObj.response.transferCheck.data.email;
					settingViewPop.onShow();
				}
				else if(resultObj.response.transferCheck.result == 1)
				{
                    // Tumeクイン連携前.
					settingViewPop.detailType = TransferPopWindow.Detailtype.TYPE_1;
					settingViewPop.onShow();
				}
				else
				{
					settingViewPop.onClose();
					Debug.LogWarning("移行確認API 失敗");
				}
				
			};
			
			yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<TransferSettingCheck>(service);
			
			// Waits after the request finishes until the window reports closed, then releases the
			// flag.
			while( !settingViewPop.isClosed )
			{
				yield return null;
			}
			
			isClicked_ = false;
		}
		/// <summary>
		/// フレンドボタン.
		/// </summary>
		public void OnClickFriendButton()
		{
			// Nothing happens when no SceneLoader instance exists.
			if(SingletonMonoBehaviour<SceneLoader>.Instance)
			{
				if(isClicked_)
				{
					return;
				}
				isClicked_ = true;
				
				SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("FriendScene",SceneLoader.TransitType.BlackSlide);
			}
		}
		/// <summary>
		/// 問い合わせボタン.
		/// </summary>
		public void OnClickInquiryButton()
		{
			if(SingletonMonoBehaviourAuto<GameDataManager>.Instance.Home.urls != null)
			{
				if(isClicked_)
				{
					return;
				}
				isClicked_ = true;
				
				StartCoroutine(CoOpneWebView(SingletonMonoBehaviourAuto<GameDataManager>.Instance.Home.urls.contact));
			}
		}
		/// <summary>
		/// クレジットボタン.
		/// </summary>
		public void OnClickLawButton()
		{
			if(SingletonMonoBehaviourAuto<GameDataManager>.Instance.Home.urls != null)
			{
				if(isClicked_)
				{
					return;
				}
				isClicked_ = true;
				
				StartCoroutine(CoOpneWebView(SingletonMonoBehaviourAuto<GameDataManager>.Instance.Home.urls.credit));
			}
		}
		/// <summary>
		/// 公式サイトボタン.
		/// </summary>
		public void OnClickOfficialButton()
		{
			// Opens the page in the system browser without going through the isClicked_ gate.
			Application.OpenURL("http://official-site.example");
		}
		/// <summary>
		/// 権利表記ボタン.
		/// </summary>
		public void OnClickRightsButton()
		{
			if(SingletonMonoBehaviourAuto<GameDataManager>.Instance.Home.urls != null)
			{
				if(isClicked_)
				{
					return;
				}
				isClicked_ = true;
				
				StartCoroutine(CoOpneWebView(SingletonMonoBehaviourAuto<GameDataManager>.Instance.Home.urls.legal_info));
			}
		}

		/// <summary>
		/// パネルを閉じる時の処理.
		/// </summary>
		public void CloseMenuPanel()
		{
			// Closes the tracked settings window and clears both the field and the flag. The
			// waiting CoOpenSettingPopWindow then sees a different reference and leaves the state
			// alone. The footer is then told to close the menu window, so footerControl must be
			// set.
			if(menuSettingViewPop_!=null)
			{
				menuSettingViewPop_.onClose();
				menuSettingViewPop_ = null;
				isClicked_ = false;
			}
			footerControl.CloseMenuWindow();
		}

		/// <summary>
		/// Webブラウザオープン.
		/// </summary>
		private IEnumerator CoOpneWebView(string url)
		{
			// webViewPop_ keeps the most recent web view so OnDestroy can notify it.
			webViewPop_ = null;

			var go = (GameObject)Instantiate(webViewPopWindowPrefab);
			go.transform.parent = transform;
			webViewPop_ = go.GetComponent<WebViewPopWindow>();
			webViewPop_.openUrl = url;
			webViewPop_.onShow();
			
			while( !webViewPop_.isClosed )
			{
				yield return null;
			}
			
			isClicked_ = false;
		}
		/// <summary>
		/// Raises the destroy event.
		/// </summary>
		private void OnDestroy()
		{
			// A destroyed Unity object compares equal to null, so a web view already torn down is
			// skipped.
			if(webViewPop_!=null)
			{
				webViewPop_.CallOnDestroy();
			}
		}
	}
}
