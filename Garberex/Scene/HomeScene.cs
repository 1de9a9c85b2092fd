/*
 * Runs the home screen: it loads the user's state, shows a home character, and sends the player on
 * to other scenes. Start waits for the audio manager and plays the home BGM. It then refreshes
 * game data, which fills the header, footer, mail badge, challenge notice and boost icons. After
 * that it requests the party characters to choose and load the home character image, and marks the
 * scene ready. didAppear then runs a fixed chain of dialogs: tutorial, login bonus, purchase
 * alert, patrol notice, and finally the first-appear voice. The mail panel, voice playback, web
 * views and the quest transition animation are driven by button handlers, all on Unity coroutines.
 */
using Garberex.Panel;
using Garberex.UI;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Garberex.Audio;
using Garberex.Battle;
using Garberex.Connection;
using Garberex.Connection.Service;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using Garberex.Tutorial;
using Garberex.Utility;
using Garberex.Const;
using Garberex.Scene.MitamaLab;
using Debug = Garberex.Utility.NotEditor.Debug;


namespace Garberex.Scene
{
	/// <summary>
	/// Scene root for the home screen; the generic argument lets SceneRoot expose this type as its
	/// scene.
	/// </summary>
	public class HomeScene : SceneRoot<HomeScene> {
        
	    /// <summary>
	    /// Parameters passed in when the home scene is loaded.
	    /// </summary>
	    public class SceneParam
	    {
            /// <summary>
            /// Read by showInitialEvent to play the appear voice once; it is cleared to false
            /// afterwards, so a later didAppear with the same object stays silent.
            /// </summary>
            public bool isFirstAppear;
	    }

	    /// <summary>
	    /// Returns null when no parameter was passed, or when the passed object is not a
	    /// HomeScene.SceneParam, because of the "as" cast.
	    /// </summary>
	    public SceneParam sceneParam
	    {
	        get { return base.sceneParam as SceneParam; }    
	    }

	    /// <summary>
	    /// The home character ID after remapping in callPartyCharactersService, so 1 and 2 read as
	    /// 10 and 11.
	    /// </summary>
	    public int HomeCharaID
	    {
	        get { return _homeCharaID; }
	    }

		/// <summary>
		/// One object moved by transiteQuest; Position and Scale are offsets added to the object's
		/// starting local values, not absolute targets.
		/// </summary>
		[Serializable]
		class TransiteNode
		{
			/// <summary>
			/// Also the key used to match the node with its saved starting state.
			/// </summary>
			public GameObject Target;
			public Vector3 Position;
			public Vector3 Scale;
		}

		/// <summary>
		/// Nodes animated when the quest button starts the transition.
		/// </summary>
		[SerializeField] List<TransiteNode> _TransiteNodes = new List<TransiteNode>();
        [SerializeField] GameObject root;
        [SerializeField] GameObject presentItem;

		/// <summary>
		/// Must carry a LoginBonusDialog component; showInitialEvent uses it only when the login
		/// bonus has at least one consecutive-day entry.
		/// </summary>
		[SerializeField] GameObject loginBonusPanel;
		[SerializeField] GameObject tutorialPanel;
		[SerializeField] GameObject PurchaseAlertPanel;
		/// <summary>
		/// Reuses the PurchaseAlertDialog component type for the patrol notice.
		/// </summary>
		[SerializeField] GameObject PatrolNoticePanel;

		/// <summary>
		/// Enabled only when the fetched mail list is non-empty; mailMessage is shown exactly when
		/// this button is disabled.
		/// </summary>
		[SerializeField] UIButton bulkreceiptButton;	// 一括受取ボタン
		[SerializeField] UILabel mailMessage;
		[SerializeField] TweenPosition scrollLabel;		//お知らせスクロール

        [SerializeField]
        BattleTokinmaruDialog tokinmaruDialog;
        
        [SerializeField]
        UITexture charaImage;
        
        [SerializeField] GameObject boostAtk;
        [SerializeField] GameObject boostExp;

        [SerializeField]
        UITexture loginBonusLogo;

        [SerializeField]
        UITexture eventBannerImage;

        /// <summary>
        /// Length in seconds of the transiteQuest animation; it divides elapsed time, so it needs
        /// to be above zero.
        /// </summary>
        [SerializeField]
        public float _TransiteDurationTime;
        [SerializeField] GameObject _UIRoot;
        [SerializeField] GameObject IncreaseMaxDialogPrefab;

        [SerializeField] GameObject _WebViewPrefab;
        /// <summary>
        /// Shared by showNoticeWebview and ShowEventPage so that at most one web view window is
        /// opened at a time.
        /// </summary>
        bool _is_show_webview = false;

        /// <summary>
        /// Mails from the most recent list request; CreatePresentItem rebuilds it from each
        /// response.
        /// </summary>
        private List<Mail> mail = new List<Mail>();

		/// <summary>
		/// These four UI references are found by GameObject name the first time the mail button is
		/// pressed and then cached.
		/// </summary>
		UIPanel _mailPanel;
		UIPanel _scrollView;	//郵便枠
		UIGrid _itemGrid;		//郵便物一覧をいれる子の親
		UIPanel _mailDialogPanel;
        
		/// <summary>
		/// Set from the home response; when true, showInitialEvent shows the patrol notice dialog.
		/// </summary>
		bool _new_ended_expendition = false;
		/// <summary>
		/// Drives the mail badge; the receive methods lower or reset it, and the bulk receive
		/// button checks it.
		/// </summary>
		int _mailCount = 0;   //郵便物数
		int _enseiEndCount = 0;
		bool _nanmonNotice = false;
		Connection.Model.Home.Urls _urls;
		ItemBoost[] _boosts;

        int _homeCharaID;

        /// <summary>
        /// Login bonus from the home response; null or an empty consecutive_days list skips the
        /// login bonus dialog.
        /// </summary>
        LoginBonus _loginBonus = null;

		/// <summary>
		/// Completion flag reused twice in Start: first for the game data refresh, then for the
		/// party characters request.
		/// </summary>
		bool _initialConnectioncompleted = false;
        /// <summary>
        /// Set only after the stand image has loaded; both voice coroutines wait on it before they
        /// play.
        /// </summary>
        bool _isHomeCharacterSelected = false;

        /// <summary>
        /// Countdown in seconds used by Update to refresh the boost timers about once a second.
        /// </summary>
        float _elapsed_time = 0;

		/// <summary>
		/// Waits for the audio manager to initialise, prepares the home BGM, then waits again until
		/// it is ready before playing, because playBGM is called only after isReady.
		/// </summary>
		IEnumerator Start () {

			while(! SingletonMonoBehaviour<AudioManager>.Instance.isInitted)	yield return 0;
			SingletonMonoBehaviour<AudioManager>.Instance.getReadyForBGM(new string[]{"bgm02_home"});
			while(! SingletonMonoBehaviour<AudioManager>.Instance.isReady)	yield return 0;
			SingletonMonoBehaviour<AudioManager>.Instance.playBGM("bgm02_home");

			// Reset before each load so that values from an earlier run do not show while the
			// refresh is pending.
			_mailCount = 0;
			_enseiEndCount = 0;
			_nanmonNotice = false;

			_elapsed_time = 0;
			_initialConnectioncompleted = false;
            _isHomeCharacterSelected = false;

            // The refresh callback copies the counts, URLs, login bonus and boosts into fields,
            // then updates the badges before raising the completion flag.
            yield return StartCoroutine(GameDataManager.Instance.refresh((Connection.Model.Home _response) =>
            {
                var HeaderPanel = this.gameObject.GetComponentInChildren<HeaderPanelControl>();
                HeaderPanel.SetUserParameters();

                var Footer = this.gameObject.GetComponentInChildren<FooterPanelControl>();
                #region POWER_CHANGE
                // The footer is given the user's released features.
                Footer.SetReleasedFeature(_response.user.released_feature);
                #endregion POWER_CHANGE
                _mailCount = _response.mail_count;
                _enseiEndCount = _response.expendition_ended_count;
				_new_ended_expendition = _response.new_ended_expendition;
				_nanmonNotice = _response.played_today_poser;
				_urls = _response.urls;
				_loginBonus = _response.login_bonus;
				_boosts = _response.boosts;

                setMailNum();
                setNanmonNotice();
                setBoostIcon();
                _initialConnectioncompleted = true;	//通信が終了している
            }));
            // The wait also covers the case where refresh returns before the callback has run.
            yield return new WaitUntil(()=>
            {
                //通信が終わるまで待つ
                return _initialConnectioncompleted;
            });
			// Cleared here so the next wait depends on the party characters callback, which sets
			// the flag again.
			_initialConnectioncompleted = false;
            
			// Both requests start without waiting; the increase-max info request is not part of
			// the ready condition.
			StartCoroutine (callPartyCharactersService ());
			StartCoroutine(CoIncreaseMaxInfo());

			// The banner texture loads while the party request is still in flight.
			if (eventBannerImage) {
				yield return StartCoroutine (LoadHomeImage (eventBannerImage));
			}
			 
			// Ends when the party characters callback has run, whatever its result, since the
			// callback sets the flag even on failure.
			yield return new WaitUntil (() => {			//通信が終わるまで待つ
				return _initialConnectioncompleted;
			});

			// The scene is marked ready only after the data refresh, the banner load and the party
			// request have all completed.
			isReady = true;
		}

		/// <summary>
		/// Chooses the home character: it starts with the first party's character, then takes the
		/// first party flagged is_main, remaps IDs 1 and 2, and loads the stand image.
		/// </summary>
		IEnumerator callPartyCharactersService () {
			var service = new PartyCharactersService ();
			service.ServiceCallBack += delegate(object sender, ServiceCallBackEvent e) {
				var _response = e.result as PartyCharactersService;
				// A result of 0 is the success case; on any other result the character ID and
				// image stay unchanged, but the completion flag is still raised.
				if (_response.response.partyCharacters.result == 0) {

                    Debug.Log(_response.response.partyCharacters.data.characters.Length);

                    // Read from GameDataManager.Parties; the response's character array is only
                    // logged.
                    _homeCharaID = GameDataManager.Instance.Parties[0].character.character_id;
                    foreach(var party in GameDataManager.Instance.Parties)
                    {
                        if(party.is_main == true)
                        {
                            _homeCharaID = party.character.character_id;
                            break;
                        }
                    }

                    // IDs 1 and 2 are remapped to 10 and 11; the rest of the file treats 10 and 11
                    // as one shared case for voices.
                    if(_homeCharaID == 1)
                    {
                        _homeCharaID = 10;
                    }
                    else if (_homeCharaID == 2)
                    {
                        _homeCharaID = 11;
                    }
                    
					// The image loads on its own coroutine, so Start can become ready before the
					// texture appears.
					StartCoroutine(setCharaStandImage());
				}
				_initialConnectioncompleted = true;	//通信が終了している
			};
			yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<PartyCharacters>(service);
            
        }
        
        /// <summary>
        /// Loads the stand texture for the home character and only then allows voices to play; when
        /// charaImage is not assigned, the voice coroutines keep waiting and never play.
        /// </summary>
        IEnumerator setCharaStandImage()
        {
            if (charaImage)
            {
                // Builds the asset name as "10" followed by the ID padded to two digits; for
                // example ID 5 gives "1005" and ID 10 gives "1010".
                string charaID = string.Format("10{0:D2}", _homeCharaID);

                // A null operation skips both the texture and the selected flag.
                AssetBundleLoadAssetOperation charaStandRequest = AssetBundleManager.LoadAssetAsync("charactor/stand.unity3d", charaID, typeof(Texture2D));
                if (charaStandRequest != null)
                {
                    yield return StartCoroutine(charaStandRequest);
                    Texture2D mainTexture = charaStandRequest.GetAsset<Texture2D>();
                    charaImage.gameObject.SetActive(true);
                    charaImage.mainTexture = mainTexture;
                    // The texture is always shown at a fixed 1700 by 1700 size.
                    charaImage.width  = 1700;
                    charaImage.height = 1700;

                    _isHomeCharacterSelected = true;
                }
            }
            
        }

		/// <summary>
		/// Picks the asset bundle path and asset name from the target UITexture's GameObject name,
		/// then loads the texture into that UITexture.
		/// </summary>
		IEnumerator LoadHomeImage(UITexture target)
		{
			// ホーム画面で使用する画像を取得
			string assetPath = string.Empty;
			string bundleName = string.Empty;
			// Only the two names below are mapped; any other target name leaves both strings
			// unset.
			switch (target.name) {
			case "LoginBonusLogo":	//UITexture名
				assetPath = "assets/bundle/home/loginbonus_logo.unity3d";
				bundleName = "loginbonus_logo";
				break;
			case "bannerImage":
				assetPath = "assets/bundle/home/banner_event_top_001.unity3d";
				bundleName = "banner_event_top_001";
				break;
			default: 
				break;
			}

			AssetBundleLoadAssetOperation loginBonusLogoRequest
			= AssetBundleManager.LoadAssetAsync(assetPath, bundleName, typeof(Texture2D));
			// The texture is applied only if the manager returned an operation.
			if (loginBonusLogoRequest != null) {
				yield return StartCoroutine(loginBonusLogoRequest);
				Texture2D mainTexture = loginBonusLogoRequest.GetAsset<Texture2D>();
				target.mainTexture = mainTexture;
			}
		}

		/// <summary>
		/// Called by the scene system once the scene is shown; the initial dialogs run from here
		/// rather than from Start.
		/// </summary>
		public override void didAppear ()
		{
			StartCoroutine (showInitialEvent ());
		}

        
		/// <summary>
		/// Shows the startup dialogs one after another, waiting for each to close before the next;
		/// each one is skipped when its panel is missing or its condition is false.
		/// </summary>
		IEnumerator showInitialEvent () {
			// Both tutorial objects must be assigned; if either is missing, the tutorial step is
			// not run or advanced from here.
			if (null != tutorialPanel && null != tokinmaruDialog) {

				if (TutorialManager.Instance != null && TutorialManager.Instance.CurrentStep == StepIds.Play1stHome) {
					tutorialPanel.SetActive (true);
					tokinmaruDialog.enabled = true;
					tokinmaruDialog.gameObject.SetActive (true);

					// The panel and dialog are then hidden, whether or not the tutorial ran.
					yield return StartCoroutine (showTutorialDialog ());
				}

				//チュートリアル終了
				tutorialPanel.SetActive (false);
				tokinmaruDialog.enabled = false;
				tokinmaruDialog.gameObject.SetActive (false);
			}

			//ログインボーナス画面表示
			if (loginBonusPanel != null && _loginBonus != null
				&& _loginBonus.consective_days.Count() > 0) {
				// Local flag set by the select handler; the WaitUntil below keeps the chain paused
				// until the player closes the dialog.
				bool dialogClosed = false;
				var dialog = loginBonusPanel.GetComponent<LoginBonusDialog> ();
				// Closing also stops any login bonus voice that is still playing.
				dialog.OnSelect += (arg0) => {
					dialog.Close ();
					SingletonMonoBehaviour<AudioManager>.Instance.stopVoice ();
					dialogClosed = true;
				};

				// コンプリートされた時点で音声再生
				dialog.OnComplete += (arg0) => {
					StartCoroutine(PlayLoginBonusVoice());
				};

				// The logo is loaded before the panel is shown so the dialog opens with its
				// texture set.
				if (loginBonusLogo) {
					yield return StartCoroutine (LoadHomeImage (loginBonusLogo));
				}

				loginBonusPanel.SetActive (true);
				dialog.Open (_loginBonus);

				yield return new WaitUntil (() => {
					return dialogClosed;
				});
			}

			//課金アラート
			if (PurchaseAlertPanel != null && PurchaseManager.Instance.isIncompletePurchase()) {
				var dialog = PurchaseAlertPanel.GetComponent<PurchaseAlertDialog>();
				bool dialogClosed = false;
				dialog.OnSelect += (arg0) => {
					dialog.Close();
					dialogClosed = true;
					SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("ShopScene",
						new ShopScene.SceneParam{
							openMitamaShop = true
					}, SceneLoader.TransitType.BlackFade);
					
				};

				PurchaseAlertPanel.SetActive (true);
				dialog.Open ();

				yield return new WaitUntil (() => {
					return dialogClosed;
				});
			}

			//巡回周知アラート
			if (PatrolNoticePanel != null && _new_ended_expendition) {
				var dialog = PatrolNoticePanel.GetComponent<PurchaseAlertDialog>();
				bool dialogClosed = false;
				dialog.OnSelect += (arg0) => {
					dialog.Close();
					dialogClosed = true;
					
				};
				
				PatrolNoticePanel.SetActive (true);
				dialog.Open ();
				
				yield return new WaitUntil (() => {
					return dialogClosed;
				});
			}

			// The appear voice runs only when the scene was loaded with a SceneParam whose
			// isFirstAppear is true.
			if (null != sceneParam) {
				if (sceneParam.isFirstAppear) {
					StartCoroutine(PlayAppearCharacterVoice());
				}
				sceneParam.isFirstAppear = false;
			}

			yield return null;
		}

        /// <summary>
        /// チュートリアルダイアログ表示
        /// </summary>
        private IEnumerator showTutorialDialog()
        {
            yield return StartCoroutine(tokinmaruDialog.showMessage("ようやく起きたまるね！"));
            yield return StartCoroutine(tokinmaruDialog.showMessage("さっそく\nとっくんに\nむかうまる！"));
            yield return StartCoroutine(tokinmaruDialog.showMessage("さぁ、\n「クエスト出発!!」から\nスタートまる！"));
            tokinmaruDialog.outgoing();

            TutorialManager.Instance.NextStep();
        }

        /// <summary>
        /// 郵便物の数を表示
        /// </summary>
        void setMailNum()
        {
			int cnt = _mailCount;
            // ボタンごとオブジェクトを探してくる
            GameObject mailButton = GameObject.Find("MailButton");

            // アイコン部分を探す
            UISprite _Icon = mailButton.transform.Find("icon").GetComponent<UISprite>();
            _Icon.enabled = (cnt <= 0) ? false : true;

            // アイコンの数字のところを
            var _Label = _Icon.GetComponentInChildren<UILabel>();
			_Label.text = cnt.ToString ();
            _Label.enabled = (cnt <= 0) ? false : true;
        }

        /// <summary>
        /// 難問の通知表示
        /// </summary>
        void setNanmonNotice()
        {
            // ボタンごとオブジェクトを探してくる
            GameObject _DifficultButton = GameObject.Find("DifficultButton");

            // アイコン部分を探す
            UISprite _Icon = _DifficultButton.transform.Find("icon").GetComponent<UISprite>();
            _Icon.enabled = _nanmonNotice;
        }

        /// <summary>
        /// 強化Iconのセット
        /// </summary>
        void setBoostIcon()
        {
            // Hiding first means a boost that has vanished from the list, or a null list, leaves
            // its icon off.
            boostAtk.SetActive(false);
            boostExp.SetActive(false);

            if(_boosts != null)
            {
                foreach(var b in _boosts)
                {
                    if(b !=null)
                    {
                        // Entries without an end time are ignored; end_at is parsed with
                        // DateTime.Parse and compared with local time.
                        if(b.end_at != null)
                        {
                            var end_at = DateTime.Parse(b.end_at);

                            if (end_at < DateTime.Now)
                            {
                                if (b.type == 1)
                                {
                                    if(boostAtk!=null)
                                    {
                                        boostAtk.SetActive(false);
                                    }
                                }
                                else if (b.type == 2)
                                {
                                    if (boostExp != null)
                                    {
                                        boostExp.SetActive(false);
                                    }
                                }
                            }
                            else
                            {
                                // Stays null when the boost type is neither 1 nor 2 or its icon is
                                // unassigned, which skips the label update.
                                GameObject time = null;
                                if (b.type == 1)
                                {
                                    if (boostAtk != null)
                                    {
                                        boostAtk.SetActive(true);
                                        time = boostAtk.transform.FindChild("RemainTime").gameObject;
                                    }
                                }
                                else if (b.type == 2)
                                {
                                    if (boostExp != null)
                                    {
                                        boostExp.SetActive(true);
                                        time = boostExp.transform.FindChild("RemainTime").gameObject;
                                    }
                                }

                                // 残り時間を表示
                                if(time != null)
                                {
                                    // Formats as hours:minutes:seconds with total hours not capped
                                    // at 24; for example 1 day 2 h 3 min 4 s left gives TotalHours
                                    // 26 and shows "26:03:04".
                                    var time_diff = end_at - DateTime.Now;

                                    var lab = time.GetComponent<UILabel>();
                                    lab.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)time_diff.TotalHours, (int)time_diff.TotalMinutes % 60, (int)time_diff.TotalSeconds % 60);
                                }
                            }
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Counts the timer down each frame and calls setBoostIcon when it reaches zero, then
        /// restarts it at one second, so the remaining-time labels tick once a second.
        /// </summary>
        void Update()
        {
            _elapsed_time -= Time.deltaTime;
            if (_elapsed_time <= 0)
            {
                setBoostIcon();
                _elapsed_time = 1.0f;
            }
        }

		/// <summary>
		/// 左側のボタン
		/// </summary>
		public void OnClickEventPanelLeft () {
			ChangeEventPanel ();
		}

		/// <summary>
		/// 右側のボタン
		/// </summary>
		public void OnClickEventPanelRight () {
			ChangeEventPanel ();
		}

		private void ChangeEventPanel () {
			Debug.Log ("ChangeEventPanel");
		}

        /// <summary>
        /// 
        /// メールボタン
        /// 
        /// </summary>
        public void OnClickMailButton()
		{
            AutoScrollMessage (true);
			// A new list replaces the old one before any request; CreatePresentItem fills it from
			// the response.
			mail = new List<Mail> ();
			// 親のUIRootを探してくる
			// mailPanel、mailScrollView、mailDialogPanelの名前でUIPanelを探してくる
			if (_mailPanel == null) {
				//Panel名で探す
				var _parentObject = transform.FindRootObject();
				var _ObjectList = _parentObject.gameObject.GetComponentsInChildren<UIPanel>(true);
				foreach( var item in _ObjectList)
				{
					if(item.name == "MailPanel"){
						_mailPanel = item;
					}else if(item.name == "MailScrollView"){
						_scrollView = item;
						if (_scrollView != null) {
							//一覧をせっとするところの親を探す
							var _gridList = _scrollView.gameObject.GetComponentsInChildren<UIGrid>(true);
							// When the scroll view holds several UIGrid components, the last one
							// found is kept as the item grid.
							foreach(var item2 in _gridList)
							{
								_itemGrid = item2;
							}
						}
					}else if(item.name == "MailDialogPanel"){
						_mailDialogPanel = item;
					}
				}
				
			}

			NGUITools.SetActive (_mailPanel.gameObject, true);

			getMailList();	//郵便をとってくるAPI
		}

        /// <summary>
        /// 
        /// 郵便受取
        /// 
        /// </summary>
        private void getMailList()
		{
			StartCoroutine (connectMailList (_response => {
				Debug.Log("requestMailListService");
                
				CreatePresentItem (_response);	// プレゼントアイテムの作成

				if(mail.Count == 0) {
					bulkreceiptButton.isEnabled = false;
				}else{
					bulkreceiptButton.isEnabled = true;
				}
				
				NGUITools.SetActive(mailMessage.gameObject,!bulkreceiptButton.isEnabled);
			}));
		}

		/// <summary>
		/// MailListを叩く
		/// </summary>
		public delegate void onComplete (MailList _response);
		/// <summary>
		/// Sends the mail list request and passes the response data to the callback; the request is
		/// sent only when a ServerConnectionManager instance exists, otherwise the callback is
		/// never called.
		/// </summary>
		public IEnumerator connectMailList (onComplete _callback) {
			var service = new MailListService ();
			// The callback builds one log line per mail ID, then hands the model on; it does not
			// check the response result.
			service.ServiceCallBack += delegate(object sender, ServiceCallBackEvent e) {
				var item =  "郵便一覧取得APIのコールバック\n";
				var _result = e.result as MailListService;
				var _model = _result.response.temp.data;
				foreach(var tmp in _model.mails)
				{
					// ログ表示
					item += "mail id => " + tmp.id + "\n";
				}
				Debug.Log(item);
				
				_callback(_model);
			};
			if (SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance) {
				yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<MailList> (service);
			}
		}


		/// <summary>
		/// プレゼントアイテムの作成
		/// </summary>
		/// <param name="_mailList">Mail list.</param>
		private void CreatePresentItem (MailList _mailList)
		{
			// Only the list is cleared here; entries from a previous list stay in the grid unless
			// RefreshMailList or onClickCloseButton has destroyed them first.
			mail.Clear ();
			foreach (var m in _mailList.mails) {
				mail.Add (m);
			}

			//生成と表示内容の反映

			foreach(var item in mail)
			{
				//PresentItemプレファブを_viewGRidListの子におく
				var _Present = NGUITools.AddChild(_itemGrid.gameObject,presentItem);
				//Label、ボタン
				var _PresentItem = _Present.GetComponent<PresentItem>();
				_PresentItem.SetPresentItem(item);
			}

			//Gridの整列
			_itemGrid.Reposition ();

			//スクロールバーのリセット
			var scroolview = _scrollView.GetComponent<UIScrollView> ();
			scroolview.ResetPosition ();
		}

		/// <summary>
		/// 郵便受取を叩く
		/// </summary>
		public IEnumerator connectMailReceive (Connection.Model.Common.Mail present) {
			var service = new MailReceiveService ();
			service.ServiceCallBack += delegate(object sender, ServiceCallBackEvent e) {
				var _result = e.result as MailReceiveService;
				if (_result.response.mailReceive.result == 0) {

					// The user data is updated before the header reads it, so the header shows the
					// new values.
					SingletonMonoBehaviourAuto<GameDataManager>.Instance.UpdateUser(_result.response.mailReceive.data.user);
					//ヘッダーパネル取得
					var _parentObject = transform.FindRootObject();
					var header_panel = _parentObject.GetComponentInChildren<HeaderPanelControl> ();
					header_panel.SetUserParameters ();

					// mailDialogPanelにプレファブ付与
					// _mailDialogPanel.GetComponent<UIPanel>.SetActiveにして
					_mailDialogPanel.gameObject.SetActive(true);
					var _mailDialog = _mailDialogPanel.gameObject.GetComponent <MailDialog>();

					// Labelを設定
					_mailDialog.SetDialogItemOne (present);
                    

                    // 郵便物数 - 1
                    if (_mailCount > 0)
                    {
                        // Kept at zero or above, so an extra success cannot push the badge below
                        // zero.
                        _mailCount--;
                    }
                    setMailNum();
                }
                else
                {
					_mailDialogPanel.gameObject.SetActive(true);
					var _mailDialog = _mailDialogPanel.gameObject.GetComponent <MailDialog>();
					_mailDialog.SetErrorDialog (_result.response.mailReceive.alert.message);
				}
			};
			// The mail ID is set before the request is sent, because the request object is read
			// when sending.
			service.request.mail_id = present.id;
			yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<MailReceive> (service);
		}

        /// <summary>
        /// プレゼント受取
        /// </summary>
        /// <param name="present"></param>
        public void ClickGetPresentItme(Connection.Model.Common.Mail present)
        {
            Debug.Log("プレゼント受取");
			StartCoroutine (connectMailReceive (present));
		}

        /// <summary>
        /// リスト更新
        /// </summary>
        public void RefreshMailList () {
			foreach (var child in _itemGrid.GetChildList()) {
				NGUITools.Destroy(child.gameObject);
			}
			
			//Gridの整列
			_itemGrid.Reposition ();

			getMailList();
		}

		/// <summary>
		/// テロップオートスクロール
		/// </summary>
		void AutoScrollMessage (bool isStart = true) {

			scrollLabel.transform.localPosition = new Vector3 (996f,-624f,0f);
			tweenLabel = scrollLabel.GetComponent<TweenPosition>();

			if (isStart) {
				tweenLabel.SetOnFinished(new EventDelegate.Callback(FinishTweenLabel));
				tweenLabel.ResetToBeginning();
				tweenLabel.enabled = true;
			}
			else {
				tweenLabel.enabled = false;
				tweenLabel = null;
			}


		}

		/// <summary>
		/// Non-null only while the notice scroll is running; FinishTweenLabel checks it to decide
		/// whether to loop again.
		/// </summary>
		TweenPosition tweenLabel;
		/// <summary>
		/// Runs when the tween finishes: it resets the label position and plays the tween again, so
		/// the notice scrolls until AutoScrollMessage(false) clears tweenLabel.
		/// </summary>
		void FinishTweenLabel () {
			if(tweenLabel != null) {
				scrollLabel.transform.localPosition = new Vector3 (996f,-624f,0f);
				tweenLabel.ResetToBeginning();
				tweenLabel.enabled = true;
			}
		}

		/// <summary>
		/// 閉じるボタンを押したときの挙動
		/// </summary>
		public void onClickCloseButton () {
			
            # region LOGIC_CHAGE
            AutoScrollMessage (false);

			//メール削除
			if (_mailPanel == null) {
				var _parentObject = transform.FindRootObject();
				var _ObjectList = _parentObject.GetComponentsInChildren<UIPanel>();
				foreach( var item in _ObjectList)
				{
					if(item.name == "MailPanel"){
						Debug.Log("MailPanel");	//MailPanel
						_mailPanel = item;
					}
				}
			}

			foreach (var child in _itemGrid.GetChildList()) {
				Debug.Log("List削除 => " + child.name);
				NGUITools.Destroy(child.gameObject);
			}

			//Gridの整列
			_itemGrid.Reposition ();
			
			NGUITools.SetActive (_mailPanel.gameObject, false);
            #endregion LOGIC_CHAGE
        }

        #region LOGIC_CHAGE
        /// <summary>
        /// 巡回メール受取
        /// </summary>
        public IEnumerator MailReceiveAll () {
			var service = new MailReceiveAllService ();
			// This callback does not check the result code before reading the data.
			service.ServiceCallBack += delegate(object sender, ServiceCallBackEvent e) {
				
                var _result = e.result as MailReceiveAllService;
                var _model  = _result.response.mailReceiveAll.data;

                // ゲームデータの更新
                SingletonMonoBehaviourAuto<GameDataManager>.Instance.UpdateUser(_result.response.mailReceiveAll.data.user);

				//ヘッダーパネル取得
                var _parentObject = transform.FindRootObject();
                var header_panel = _parentObject.GetComponentInChildren<HeaderPanelControl> ();
				header_panel.SetUserParameters ();

                // mailDialogPanelにプレファブ付与
				// _mailDialogPanel.GetComponent<UIPanel>.SetActiveにして
				_mailDialogPanel.gameObject.SetActive (true);
				var _mailDialog = _mailDialogPanel.gameObject.GetComponent <MailDialog>();

				// Labelを設定
				_mailDialog.SetDialogItemAll (_model);
				if (_model.not_received != null) {
					_mailCount = _model.not_received.Length;
				} else {
					_mailCount = 0;
				}

				// 郵便物数を更新
				setMailNum();
            };
			yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request <MailReceiveAll> (service);
		}

        /// <summary>
        /// 一括受け取りボタン
        /// </summary>
        public void OnClickBulkreceiptButton()
        {
            Debug.Log("一括受け取り");
            if(_mailCount > 0)
            {
                StartCoroutine(MailReceiveAll());
            }
        }
        #endregion LOGIC_CHAGE

        /// <summary>
        /// お知らせボタン
        /// </summary>
        public void OnClickNoticeButton()
        {
            Debug.Log("お知らせボタン");
			StartCoroutine(showNoticeWebview());
		}
        
        /// <summary>
        /// 【フレンド画面へ遷移】※旧アバターに変更
        /// </summary>
        public void OnClickFriendButton()
        {
			gotoNextScene("FriendScene", SceneLoader.TransitType.BlackSlide);
		}

        /// <summary>
        /// 【難問画面へ遷移】
        /// </summary>
        public void OnClickDifficultButton()
        {
			gotoNextScene("DifficultScene", SceneLoader.TransitType.BlackSlide);
		}

        /// <summary>
        /// クエスト移動ボタン
        /// </summary>
        public void OnClickQuestMoveButton()
        {
            if (GameDataManager.Instance.CheckNeedIncreaseMax())
            {
                StartCoroutine(CoIncreaseMaxLimit());
            }
            else
            {
				//クエスト遷移
				gotoNextScene("QuestTopScene", SceneLoader.TransitType.WhileFade);
				StartCoroutine (transiteQuest());
            }
        }

        /// <summary>
        /// 【遠征画面へ遷移】
        /// </summary>
        public void OnClickEnseiButton()
        {
			gotoNextScene("ExpenditionScene", SceneLoader.TransitType.BlackSlide);
		}

		/// <summary>
		/// Stops any playing voice, then loads the scene if a SceneLoader instance exists; without
		/// one, only the voice stop takes effect.
		/// </summary>
		void gotoNextScene(string sceneName, SceneLoader.TransitType transiteType = SceneLoader.TransitType.BlackSlide) {
			SingletonMonoBehaviour<AudioManager>.Instance.stopVoice ();
			if ((bool)SingletonMonoBehaviour<SceneLoader>.Instance) {
				SingletonMonoBehaviour<SceneLoader>.Instance.loadScene(sceneName, transiteType);
			}
		}

        #region VOICE
		/// <summary>
		/// Maps a home character ID to its voice file prefix; IDs 10 and 11 share one prefix, and
		/// IDs outside 4 to 11 return an empty string.
		/// </summary>
		string getVoicePrefix(int _charaID) {
			string prefix = string.Empty;
			switch (_charaID) {
			case 4:	//プレイアブル統馬
				prefix = "touma";
				break;
			case 5:
				prefix = "kaname";
				break;
			case 6:
				prefix = "tsubasa";
				break;
			case 7:
				prefix = "kanon";
				break;
			case 8:
				prefix = "ginga";
				break;
			case 9:
				prefix = "asumi";
				break;
			case 10:	// 剣のトッキンマルにしておくか。。
			case 11:	// 剣のトッキンマルにしておくか。。
				prefix = "tokinmaru";
				break;
			default: 
				break;
			}

			return prefix;
		}

        /// <summary>
        /// ログインボーナスボイス再生
        /// </summary>
		public IEnumerator PlayLoginBonusVoice() {
			// キャラがセットされるまで低周期で監視
			yield return new WaitUntil(()=>
			{
				//通信が終わるまで待つ
				return _isHomeCharacterSelected;
			});

			string prefix = getVoicePrefix (_homeCharaID);

			string voice_file_name;
			if (_homeCharaID == 10 || _homeCharaID == 11) {
				voice_file_name = prefix + "_chara_0002";
			} else {
				// ディレクトリ名_分類_ID
				voice_file_name = prefix + "_chara_0016";
			}
			// Any current voice is stopped first, so two voices never overlap.
			SingletonMonoBehaviour<AudioManager>.Instance.stopVoice();
			SingletonMonoBehaviour<AudioManager>.Instance.playVoice(voice_file_name);
		}

        /// <summary>
        /// 画面出現時ボイス再生
        /// </summary>
		public IEnumerator PlayAppearCharacterVoice() {
			// キャラがセットされるまで低周期で監視
			yield return new WaitUntil(()=>
			{
				//通信が終わるまで待つ
				return _isHomeCharacterSelected;
			});

			string prefix = getVoicePrefix (_homeCharaID);

			//時間取得
			DateTime now = DateTime.Now;
			int hour = now.Hour;

			int hour_voice_code = -1;
			string voice_file_name;

			// The six ranges together cover hours 0 to 23, so a code is always chosen; IDs 10 and
			// 11 map the six ranges to codes 3,5,6,7,8,4 and the other characters to 3,4,5,6,7,8.
			if (_homeCharaID == 10 || _homeCharaID == 11) {
				
				if (hour >= 4 && hour <= 7) {	// 朝起きたとき
					hour_voice_code = 3;

				} else if (hour >= 8 && hour <= 11) {	// 朝なのでスッキリとしたとき
					hour_voice_code = 5;

				} else if (hour >= 12 && hour <= 15) {		// 昼pm 12ー15
					hour_voice_code = 6;

				} else if (hour >= 16 && hour <= 19) {		// 16ー19 dinner 夕方
					hour_voice_code = 7;

				} else if (hour >= 20 && hour <= 23) {		// 20ー23 night 夜
					hour_voice_code = 8;

				} else if (hour >= 0 && hour <= 3) {	// 深夜
					hour_voice_code = 4;
				}

				// Code 4 uses a different file name pattern; for example at hour 2 an ID 10 or 11
				// character gets prefix + "2_edit_04".
				if (hour_voice_code == 4) { // まだねむそう
					voice_file_name = prefix + string.Format ("2_edit_{0:D2}", hour_voice_code);
				} else {
					voice_file_name = prefix + string.Format ("_chara_{0:D4}", hour_voice_code);
				}

			} else {
				
				if (hour >= 4 && hour <= 7) {	// 朝起きたとき
					hour_voice_code = 3;
					
				} else if (hour >= 8 && hour <= 11) {	// 朝なのでスッキリとしたとき
					hour_voice_code = 4;
					
				} else if (hour >= 12 && hour <= 15) {		// 昼pm 12ー15
					hour_voice_code = 5;
					
				} else if (hour >= 16 && hour <= 19) {		// 16ー19 dinner 夕方
					hour_voice_code = 6;
					
				} else if (hour >= 20 && hour <= 23) {		// 20ー23 night 夜
					hour_voice_code = 7;
					
				} else if (hour >= 0 && hour <= 3) {	// 深夜
					hour_voice_code = 8;
				}

				// For example at hour 2 another character gets code 8, which gives prefix +
				// "_chara_0008".
				voice_file_name = prefix + string.Format ("_chara_{0:D4}", hour_voice_code);
			}

			// ボイス再生
			//home characterのpop
			var pop = charaImage.gameObject.GetComponent<TweenScale>();
			pop.enabled = true;
			pop.ResetToBeginning();
			pop.PlayForward();

			SingletonMonoBehaviour<AudioManager>.Instance.stopVoice();
			SingletonMonoBehaviour<AudioManager>.Instance.playVoice(voice_file_name);
		}

        /// <summary>
        /// キャラクリック時ボイス再生
        /// </summary>
		public void OnClickCharacterImage() {
			string prefix = getVoicePrefix (_homeCharaID);

			int voice_code;
			string voice_file_name;
			if (_homeCharaID == 10 || _homeCharaID == 11) {
				int[] codes = new int[] {
					1,2,3,5,6
				};
				// The integer Random.Range excludes its maximum, so the index is 0 to 4 and any of
				// the five codes can be chosen; for example code 3 gives prefix + "2_edit_03".
				voice_code = codes [(int)UnityEngine.Random.Range (0, codes.Length)];
				voice_file_name = prefix + string.Format ("2_edit_{0:D2}", voice_code);
			} else {
				// 同キャラで欲しいボイスにつなげる
				switch (_homeCharaID) {
				default:
					// Picks a code from 9 to 13, since the integer maximum is excluded; for
					// example 11 gives prefix + "_chara_0011".
					voice_code = UnityEngine.Random.Range (9, 14);
					voice_file_name = prefix + string.Format ("_chara_{0:D4}", voice_code);

					// For ID 5 with code 13 the file name gets a "b" suffix, which selects a
					// separate clip.
					if (_homeCharaID == 5 && voice_code == 13) {
						voice_file_name += "b";
					}
					break;
				}
			}

			var pop = charaImage.gameObject.GetComponent<TweenScale>();
			pop.enabled = true;
			pop.ResetToBeginning();
			pop.PlayForward();

			//home characterのpop
			SingletonMonoBehaviour<AudioManager>.Instance.stopVoice();
			SingletonMonoBehaviour<AudioManager>.Instance.playVoice(voice_file_name);

			//ドロップオープン
			SingletonMonoBehaviour<AudioManager>.Instance.playSE("se07_drop_open");
		}
		#endregion VOICE

		/// <summary>
		/// Animates each transition node from its starting local position and scale over
		/// _TransiteDurationTime seconds using quadratic weights, one step per frame.
		/// </summary>
		IEnumerator transiteQuest () {
			//転送元の状態を持つ辞書とその準備
			var _Origin = new List<TransiteNode> ();
			foreach (var node in _TransiteNodes) {
				var _OriginNode = new TransiteNode ();
				_OriginNode.Target = node.Target;
				_OriginNode.Position = node.Target.transform.localPosition;
				_OriginNode.Scale = node.Target.transform.localScale;
				_Origin.Add (_OriginNode);
			}

			Debug.Log ("transiteQuest start");

			float elapsedTime = 0.0f;
			// A do-while loop always runs at least one frame, and normalized time is capped at 1
			// so the final frame uses the end weights.
			do {
				elapsedTime += Time.deltaTime;
				float normalizedTime = Mathf.Min(elapsedTime / _TransiteDurationTime, 1.0f);

				// These three weights always add up to 1; for example at normalized time 0.5 they
				// are 0.25, 0.5 and 0.25.
				float rato0 = (1 - normalizedTime) * (1 - normalizedTime);
				float rato1 = 2 * (1 - normalizedTime) * normalizedTime;
				float rato2 = normalizedTime * normalizedTime;

				foreach (var node in _TransiteNodes) {
					var _OriginNode = _Origin.Find(((TransiteNode a) => {
						return (a.Target == node.Target);
					}));

					if (_OriginNode == null) {
						continue;
					}

					var Position = node.Target.transform.localPosition;
					// The position offset is scaled by rato1 + rato2, which equals 2t - t squared;
					// at t = 0.5 that is 0.75 of node.Position, and at t = 1 the full offset.
					Position = _OriginNode.Position
						+ new Vector3(0f, 0f, 0f) * rato0
                        + node.Position * rato1
                        + node.Position * rato2
                        ;
					node.Target.transform.localPosition = Position;

					var Scale = node.Target.transform.localScale;
					// The scale offset is scaled by twice rato2; for example at t = 0.5 this adds
					// 0.5 times node.Scale.
					Scale = _OriginNode.Scale
						+ new Vector3(0f, 0f, 0f) * rato0
						+ node.Scale * rato2
						+ node.Scale * rato2;
					node.Target.transform.localScale = Scale;
				}
				yield return null;
			} while (elapsedTime < _TransiteDurationTime);
			Debug.Log ("transiteQuest end");
        }

        /// <summary>
        /// Opens a web view with the info URL from the home response and waits until the window is
        /// closed before clearing the shared flag.
        /// </summary>
        IEnumerator showNoticeWebview()
        {
            Debug.Assert(_WebViewPrefab);

            // Returns right away if a web view is already open, so a second tap does not stack
            // another window.
            if (_is_show_webview)
            {
                yield break;
            }

            _is_show_webview = true;

            // WebViewPopWindowのプレハブ
            var prefab = NGUITools.AddChild(_UIRoot, _WebViewPrefab);

            if (null == prefab)
            {
                yield break;
            }

            var target = prefab.GetComponent<WebViewPopWindow>();

            // お知らせのURLを取得
            string url = string.Empty;
            // The info URL is used only when the home response supplied one that is not empty.
            if (_urls != null)
            {
                if (!string.IsNullOrEmpty(_urls.info))
                {
                    url = _urls.info;
                }
            }

            target.openUrl = url;
            target.onShow();

            // 閉じるまで待つ
            while (!target.isClosed)
            {
                yield return null;
            }

            _is_show_webview = false;
        }

		/// <summary>
		/// みたま所持上限増加情報取得API
		/// </summary>
		IEnumerator CoIncreaseMaxInfo()
		{
			var service = new MitamaIncreaseMaxInfoService();
			service.ServiceCallBack += delegate(object sender, ServiceCallBackEvent e) {
				var _result = e.result as MitamaIncreaseMaxInfoService;
				if (_result.response.increaseMaxInfo.result == 0)
				{
					var _model = _result.response.increaseMaxInfo.data;
					SingletonMonoBehaviourAuto<GameDataManager>.Instance.UpdateMitamaIncreaseMaxInfo(_result.response.increaseMaxInfo.data);
				}
				else
				{
					Debug.LogWarning("みたま所持上限増加情報API 失敗");
				}
			};

			yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<MitamaIncreaseMaxInfo>(service);
		}

		/// <summary>
		/// 所持数上限が足りないことを伝えてみたまラボに遷移させます
		/// </summary>
		IEnumerator CoIncreaseMaxLimit()
		{
			GameObject go = GameObject.Instantiate(IncreaseMaxDialogPrefab);
			go.transform.parent = root.transform;

			var dialog = go.GetComponent<IncreaseMaxDialog>();
			dialog.displayType = ConstMitamaLab.IncreaseMaxDialogType.NOT_ENOUGH;
			dialog.SetIncreaseMaxDialog();

			// The handler is added to the dialog's move button onClick list.
			EventDelegate.Add(dialog._moveMitamaLab.onClick, () =>
			                  {
				dialog.OnCloseButton();
				gotoNextScene("MitamaScene", SceneLoader.TransitType.BlackSlide);
			});

			dialog.onShow();
			while (!dialog.isClosed)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Opens the event page in a web view via ShowEventPage.
		/// </summary>
		public void OnClickEventBanner()
		{
			StartCoroutine(ShowEventPage());
		}

		/// <summary>
		/// Works like showNoticeWebview and shares its open flag, but uses the fixed event page URL
		/// instead of the URL from the home response.
		/// </summary>
		IEnumerator ShowEventPage()
		{
			Debug.Assert(_WebViewPrefab);
			
			if (_is_show_webview)
			{
				yield break;
			}
			
			_is_show_webview = true;
			
			// WebViewPopWindowのプレハブ
			var prefab = NGUITools.AddChild(_UIRoot, _WebViewPrefab);
			
			if (null == prefab)
			{
				yield break;
			}
			
			var target = prefab.GetComponent<WebViewPopWindow>();
			
			string url = "http://www.game-news.example/news/120/";
			
			target.openUrl = url;
			target.onShow();
			
			// 閉じるまで待つ
			while (!target.isClosed)
			{
				yield return null;
			}
			
			_is_show_webview = false;
		}
	}
}
