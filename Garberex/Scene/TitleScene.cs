/*
 * Runs the title screen. On start it waits for audio to be ready, then shows a splash panel while
 * it registers or reuses a saved user, checks the app version and logs in, and finally reveals the
 * title panel with the version and user code labels. The start button drives onProcess, which
 * chains regulation consent, birthday entry, asset download and master loading, then changes scene
 * to a resumed battle, the home scene or the tutorial. Several of these steps start onProcess
 * again after their dialog closes. Each button press first disables that button's collider, and
 * handlers re-enable it later, while shared flags such as _isValidVersion, _isReconnectEnabled and
 * the running guards coordinate the coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

using Garberex.Const;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Data.User;
using Garberex.Scene.Title;
using Garberex.Utility;
using Garberex.Connection;
using Garberex.UI;
using Garberex.Tutorial;
using Garberex.Audio;

namespace Garberex.Scene
{
    /// <summary>
    /// Title 画面の処理
    /// </summary>
    public class TitleScene : SceneRoot<TitleScene>
    {
        // アサインで設定されるメンバ
        [SerializeField] GameObject _DialogContainer;
        /// <summary>
        /// Each dialog prefab is instantiated under _DialogContainer with NGUITools.AddChild when
        /// needed. If the instance or its expected component is missing, the calling coroutine or
        /// method simply stops without showing anything.
        /// </summary>
        [SerializeField] GameObject _RegulationDialogPrefab;
        [SerializeField] GameObject _AssetDownloadDialogPrefab;
        [SerializeField] GameObject _AssetDownloadDialogProgressPrefab;
        [SerializeField] GameObject _AssetDownloadErrorDialogPrefab;
        [SerializeField] GameObject _ResumeDialogPrefab;
        [SerializeField] GameObject _ResumeOkDialogPrefab;
        [SerializeField] GameObject _ResumeConfirmDialogPrefab;
        [SerializeField] GameObject _WebViewPrefab;
        [SerializeField] GameObject _CacheClearDialogPrefab;
        [SerializeField] GameObject _CacheClearFinishDialogPrefab;
        [SerializeField] GameObject _BirthdayDialogPrefab;
        [SerializeField] GameObject _BirthdayErrorDialogPrefab;
        [SerializeField] GameObject _VersionAlertDialogPrefab;

        /// <summary>
        /// OnClickButton disables a button's collider on every press, so dialog callbacks re-enable
        /// these two when their flow ends.
        /// </summary>
        [SerializeField] GameObject _StartButton;
        [SerializeField] GameObject _RegulationButton;

        /// <summary>
        /// Unlike the dialog prefabs, this one is created with Instantiate and then parented to the
        /// dialog container by hand in CoTransferExec.
        /// </summary>
        [SerializeField]
        private GameObject transferPopwindowPrefab;

        /// <summary>
        /// Kept inactive during the splash and switched on together with the title panel.
        /// </summary>
        [SerializeField]
        private GameObject spriteStudioCamera;

        /// <summary>
        /// Both labels are optional; proceedStartUp checks each for null before writing to it.
        /// </summary>
        [SerializeField] UILabel _VersionLabel;
        [SerializeField] UILabel _FriendCodeLabel;

        /// <summary>
        /// Column index into voiceTbl, chosen once per startup so the title voice and the departure
        /// voice come from the same column.
        /// </summary>
        private int mVoiceIdx = 0;
        /// <summary>
        /// Four rows by nine columns. Row 2 plays when the title appears and row 3 when leaving for
        /// battle or home; with mVoiceIdx 4, both entries come from the fifth column.
        /// </summary>
        private readonly string[,] voiceTbl = new string[,]
        {
        {"asumi_chara_0017","kaname_chara_0017","ginga_chara_0017","zenji_chara_0017","touma_chara_0017","tsubasa_chara_0017","kanon_chara_0017","tokinmaru_chara_0009","kiou_chara_006"},
        {"asumi_chara_0018","kaname_chara_0018","ginga_chara_0018","zenji_chara_0018","touma_chara_0018","tsubasa_chara_0018","kanon_chara_0018","tokinmaru_chara_0010","kiou_chara_005"},
        {"asumi_chara_0019","kaname_chara_0019","ginga_chara_0019","zenji_chara_0019","touma_chara_0019","tsubasa_chara_0019","kanon_chara_0019","tokinmaru_chara_0011","kiou_chara_007_b"},
        {"asumi_chara_0021","kaname_chara_0021","ginga_chara_0021","zenji_chara_0021","touma_chara_0021","tsubasa_chara_0021","kanon_chara_0021","tokinmaru_chara_0013","kiou_chara_004"}
        };

        /// <summary>
        /// Shown while authentication runs and hidden once the title panel appears.
        /// </summary>
        [SerializeField]
        UnityEngine.GameObject splashPanel;

        [SerializeField]
        UnityEngine.GameObject titlePanel;

        /// <summary>
        /// Remembered on press so CoTransferExec can re-enable the same collider after the transfer
        /// popup closes.
        /// </summary>
        private BoxCollider button4_Collider;

        /// <summary>
        /// Set by the login callback before its result is checked, and read only to fill the friend
        /// code label.
        /// </summary>
        private Login _LoginData = null;
        /// <summary>
        /// Start sets this to true before authentication, so a missing version response leaves the
        /// start button usable; the version callback overwrites it.
        /// </summary>
        private bool _isValidVersion = false;
        /// <summary>
        /// Store address from the version response, opened by checkVersion.
        /// </summary>
        private string _storeURL = null;
        /// <summary>
        /// When the version response reports true, authProcess switches the connection target and
        /// asks for a restart.
        /// </summary>
        private bool _isApply = false;
        /// <summary>
        /// Ensures the target switch happens at most once, so the restarted startup does not switch
        /// and restart again endlessly.
        /// </summary>
        private bool _isVersionChecked = false;
        /// <summary>
        /// Set by authProcess to tell proceedStartUp to run the whole startup again; proceedStartUp
        /// clears it before restarting.
        /// </summary>
        private bool _isReconnectEnabled = false;

        /// <summary>
        /// Set to true only by a "yes" in confirmResumeBattle and read by onProcess once that
        /// coroutine finishes.
        /// </summary>
        private bool isBattleResume = false;
        /// <summary>
        /// Guard flags: onProcess does nothing while either is true, and each owning coroutine
        /// clears its flag when it finishes.
        /// </summary>
        private bool _is_running_download_asset = false;
        private bool _is_running_regulation = false;


        /// <summary>
        /// 初回起動処理
        /// </summary>
        IEnumerator Start()
        {
            // Camera and title stay hidden until authentication completes in proceedStartUp.
            spriteStudioCamera.SetActive(false);
            titlePanel.SetActive(false);

            // Default to valid so the start button works if the version check gives no data.
            _isValidVersion = true;
            // Waits for the audio manager to initialise, asks it to prepare the title BGM, then
            // waits until that BGM is ready, so playBGM later in proceedStartUp has no loading
            // delay.
            yield return new WaitUntil(() => SingletonMonoBehaviour<AudioManager>.Instance.isInitted);
            SingletonMonoBehaviour<AudioManager>.Instance.getReadyForBGM("bgm01_main_theme");
            yield return new WaitUntil(() => SingletonMonoBehaviour<AudioManager>.Instance.isReady);
            // Marks the scene ready once audio can play; the startup sequence then runs as its own
            // coroutine.
            this.isReady = true;

            this.StartCoroutine(this.proceedStartUp());
        }

        /// <summary>
        /// スプラッシュからタイトルへの遷移を行う処理を呼ぶ共通関数
        /// </summary>
        private IEnumerator proceedStartUp()
        {
            // ユーザーデータ、認証を初期化
            _user_data = PersistentData.Load<UserData>(UserData.SAVE_FILENAME);
            // A failed load or a first run gives a fresh UserData that is not yet authed, so
            // authProcess registers a new user.
            if (_user_data == null)
            {
                _user_data = new UserData();
            }
            // Authentication runs concurrently with the two-second splash wait; the yield on
            // co_auth below then waits for it. The title therefore appears after two seconds or
            // after authentication, whichever is later.
            Coroutine co_auth = this.StartCoroutine(this.authProcess(_user_data));

            // The integer overload excludes the upper bound, giving 0 to 8, which matches the nine
            // columns of voiceTbl.
            mVoiceIdx = Random.Range(0, 9);
            splashPanel.SetActive(true);
            yield return new WaitForSeconds(2.0f);
            yield return co_auth;

            // After authProcess switches the connection target, the whole startup reruns: user
            // data is reloaded and authentication repeats against the new target.
            // _isVersionChecked stops the second pass from switching again.
            if (_isReconnectEnabled)
            {
                _isReconnectEnabled = false;
                this.StartCoroutine(this.proceedStartUp());
                yield break;
            }

            splashPanel.SetActive(false);
            titlePanel.SetActive(true);
            spriteStudioCamera.SetActive(true);
            
            if(_VersionLabel != null)
            {
                // Version text comes from the native environment, the same value sent in the
                // version check request.
                _VersionLabel.text = "Version: " + NativeEnvironment.GetVersionName();
            }
            if(_FriendCodeLabel != null)
            {
                // _LoginData is null when login was skipped for an invalid version or its callback
                // never ran, and the label is then cleared.
                if(_LoginData != null)
                {
                    _FriendCodeLabel.text = "ID: " + _LoginData.user_code;
                }
                else
                {
                    _FriendCodeLabel.text = string.Empty;
                }
            }

            // The title voice from row 2 plays one second after the BGM starts.
            SingletonMonoBehaviour<AudioManager>.Instance.playBGM("bgm01_main_theme");
            yield return new WaitForSeconds(1.0f);
            SingletonMonoBehaviour<AudioManager>.Instance.playVoice(voiceTbl[2, mVoiceIdx], 0f);
        }

        /// <summary>
        /// バージョンアップを促すダイアログを表示して終了
        /// </summary>
        IEnumerator checkVersion()
        {
            // Does nothing unless the version is invalid; with a valid version the coroutine ends
            // at once.
            if (_isValidVersion == false)
            {
                bool isResponded = false;
                // Shows the version alert; a missing prefab or component ends the coroutine
                // without leaving the scene.
                GameObject prefab = NGUITools.AddChild(_DialogContainer, _VersionAlertDialogPrefab);
                if (null == prefab) yield break;

                SimpleYesNoDialog errorDialog = prefab.GetComponent<SimpleYesNoDialog>();
                if (null == errorDialog) yield break;

                // Both answers close the dialog and lead to the store page, so the choice does not
                // matter here.
                errorDialog.OnSelect += (bool submit) =>
                {
                    isResponded = true;
                    errorDialog.Close();
                };
                errorDialog.Open();

                // ダイアログが消えるのを待つ
                yield return new WaitUntil(() => isResponded);

                // Opens the store address received from the version response.
                Application.OpenURL(_storeURL);
                
                // After a short pause the title scene is reloaded, so returning to the app starts
                // the whole startup over again.
                yield return new WaitForSeconds(0.5f);

                SingletonMonoBehaviour<SceneLoader>.Instance.loadScene(
                            "TitleScene",
                            SceneLoader.TransitType.BlackSlide
                );
            }
        }

        /// <summary>
        /// ボタンが押されたら呼ぶイベント
        /// </summary>
        /// <param name="target"></param>
        public void OnClickButton(GameObject target)
        {
            // A null target is ignored, and no collider is disabled for it.
            if (null == target)
            {
                return;
            }

            // The collider goes off before dispatch so repeat taps are ignored; each branch
            // re-enables it at its own time, Button1 and Button2 immediately, the others when
            // their dialog or view finishes.
            target.GetComponent<BoxCollider>().enabled = false;
            // Dispatch depends on the GameObject name, so renaming a button in the scene silently
            // breaks its handler.
            if ("StartButton" == target.name)
            {
                // An invalid version routes the start button to the update prompt instead of the
                // normal flow.
                if (!_isValidVersion)
                {
                    StartCoroutine(checkVersion());
                    return;
                }
                StartCoroutine(this.onProcess());
            }
            else if ("RegulationButton" == target.name)
            {
                StartCoroutine(this.showRegulationWebview());
            }
            else if ("Button4" == target.name)
            {
                // Stored in a field because CoTransferExec takes no parameter.
                button4_Collider = target.GetComponent<BoxCollider>();
                StartCoroutine(CoTransferExec());
            }
            else if ("Button3" == target.name)
            {
                // The button is passed along so the cache clear coroutine can re-enable it at the
                // end.
                StartCoroutine(CoCacheClear(target));
            }
            else if ("Button2" == target.name)
            {
                // The web view is not awaited, so the button is usable again right away.
                this.showWebView("http://game.example/gamecontact/");
                target.GetComponent<BoxCollider>().enabled = true;

            }
            else if ("Button1" == target.name)
            {
                // Opens an external page, and the button is re-enabled directly afterwards.
                Application.OpenURL("http://game.example/");

                target.GetComponent<BoxCollider>().enabled = true;
            }
        }

        /// <summary>
        /// Set in proceedStartUp and read by onProcess and checkBirthday, which both assume it is
        /// already loaded.
        /// </summary>
        private UserData _user_data = null;

        /// <summary>
        /// 認証処理
        /// </summary>
        IEnumerator authProcess(UserData userData)
        {
            // Registration happens only for users not yet authed; a saved authed user skips
            // straight to the version check.
            if (userData.isAuthed == false)
            {
                // 未登録ならば登録
                RegistService service = new RegistService();
                // On result 0 the new id and token are stored and saved to disk. On any other
                // result nothing is stored, and the following steps use whatever id and token
                // userData already held.
                service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) =>
                {
                    RegistService s = _sender as RegistService;
                    if (s != null && s.response.regist.result == 0)
                    {
                        // 登録成功なら保持
                        userData.id = s.response.regist.data.user_id;
                        userData.token = s.response.regist.data.user_token;
                        PersistentData.Save<UserData>(userData, UserData.SAVE_FILENAME);
                    }
                    else
                    {
                        // サーバー側の登録に失敗した時の処理
                    }
                };
                // Waits for the registration request so the id and token are in place before they
                // are copied below.
                yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<Regist>(service);
            }

            //  接続インスタンスに認証情報を登録
            SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_id = userData.id;
            SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_token = userData.token;
            {
                //システムバージョン情報の取得
                SystemVersionService service = new SystemVersionService();
                // The version request sends the platform name and the native version string.
                service.request.platform = "android";
                service.request.version = NativeEnvironment.GetVersionName();
                service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) =>
                {
                    SystemVersionService s = _sender as SystemVersionService;
                    // Missing data leaves the earlier values, so _isValidVersion stays true from
                    // Start.
                    if (s == null || s.response.system_version.data == null)
                    {
                        return;
                    }

                    _isValidVersion = s.response.system_version.data.is_valid;
                    _storeURL = s.response.system_version.data.store_url;
                    _isApply = s.response.system_version.data.is_apply;
                };
                yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<SystemVersion>(service);

                // On the first pass with the apply flag set, stage access is forced, the asset
                // bundle manager reinitialises and authentication ends without logging in.
                // proceedStartUp then sees _isReconnectEnabled and restarts the startup.
                if(_isApply && !_isVersionChecked)
                {
                    Debug.Log("申請バージョンのためアクセス先をステージに変更します");
                    _isVersionChecked = true;
                    _isReconnectEnabled = true;
                    ConstConfig.isForceToStageEnabled = true;
                    SingletonMonoBehaviour<AssetBundleManager>.Instance.forceToInit();

                    yield return new WaitUntil(() => SingletonMonoBehaviour<AssetBundleManager>.Instance.isReady);
                    yield break;
                }

            }
            // Login is skipped for an invalid version, which leaves _LoginData null; the start
            // button then leads to checkVersion.
            if (_isValidVersion)
            {
                LoginService service = new LoginService();
                service.request.user_id = userData.id;
                service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) =>
                {
                    LoginService s = _sender as LoginService;
                    if (s == null)
                    {
                        return;
                    }
                    // Kept even when the result is nonzero, so the friend code label can still be
                    // filled.
                    _LoginData = s.response.login.data;
                    if (s != null && s.response.login.result == 0)
                    {
                        // 認証情報を接続インスタンスに登録
                        SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.access_token = s.response.login.data.access_token;
                        // DateTime.Parse throws a FormatException if the expiry string cannot be
                        // parsed.
                        SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.expired_at = System.DateTime.Parse(s.response.login.data.expired_at);
                        // サーバー側に登録されているユーザー設定を記憶
                        SingletonMonoBehaviourAuto<GameDataManager>.Instance.UserSetting = s.response.login.data.user_setting;

                        // 駒スタイルのロード
                        SingletonMonoBehaviourAuto<GameDataManager>.Instance.loadKomaStyle();

                        // チュートリアル進行状況の取得と復帰
                        if (SingletonMonoBehaviour<TutorialManager>.Instance)
                        {
                            // Restores tutorial progress from the server step. A finished tutorial
                            // destroys its manager, so later code treats a missing manager as
                            // done.
                            SingletonMonoBehaviour<TutorialManager>.Instance.Initialize(s.response.login.data.tutorial_step);
                            if (SingletonMonoBehaviour<TutorialManager>.Instance.isDone)
                            {
                                GameObject.Destroy(SingletonMonoBehaviour<TutorialManager>.Instance.gameObject);
                            }
                        }
                    }
                    else
                    {
                        // サーバー側のログインに失敗した時の処理
                    }
                };
                yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<Login>(service);
            }
        }

        /// <summary>
        /// 「はじめる」が押された時に呼ぶ共通処理
        /// </summary>
        private IEnumerator onProcess()
        {
            // Guards against a call through a path other than the version-checked start button.
            if (!_isValidVersion)
            {
                yield break;
            }

            // Blocks a second run while a download or the regulation web view is in progress.
            if (_is_running_download_asset || _is_running_regulation)
            {
                yield break;
            }

            // Until the regulation is accepted, this run ends after opening the consent dialog.
            // Accepting saves the flag and starts onProcess again; declining only re-enables the
            // start button.
            if (_user_data != null && !_user_data.isReadedRegulation)
            {
                Debug.Log("Open Regulation.");
                GameObject prefab = NGUITools.AddChild(_DialogContainer, _RegulationDialogPrefab);
                if (null == prefab) yield break;

                Garberex.Scene.Title.RegulationDialog dialog = prefab.GetComponent<Garberex.Scene.Title.RegulationDialog>();
                if (null == dialog) yield break;

                dialog.OnSelect += (bool submit) =>
                {
                    if (submit)
                    {
                        _user_data.isReadedRegulation = true;
                        PersistentData.Save<UserData>(_user_data, UserData.SAVE_FILENAME);

                        this.StartCoroutine(this.onProcess());
                    }
                    else
                    {
                        _user_data.isReadedRegulation = false;
                    }

                    dialog.Close();

                    _StartButton.GetComponent<BoxCollider>().enabled = true;
                };
                // The regulation link opens the web view; its own guard stops duplicate views.
                dialog.OnOpenRegulation += () => 
                {
                    this.StartCoroutine(this.showRegulationWebview());
                };

                dialog.Open(_user_data);

                yield break;
            }

            // 誕生日未入力なら確認ダイアログを出す
            yield return this.checkBirthday();

            //ダウンロード有無の確認
            if (SingletonMonoBehaviour<AssetBundleManager>.Instance)
            {
                Debug.Log("wait ready...");
                // The download information is only valid once the asset bundle manager is ready.
                yield return new WaitUntil(() => SingletonMonoBehaviour<AssetBundleManager>.Instance.isReady);

                // Shows needed versus free bytes. On accept, if the needed bytes exceed free space
                // (say 300 MB against 200 MB) the out-of-space error appears; otherwise the
                // download starts and later re-enters onProcess.
                if (AssetBundleManager.DownloadInfo.isRequiredToDownload)
                {
                    GameObject prefab = NGUITools.AddChild(_DialogContainer, _AssetDownloadDialogPrefab);
                    if (null == prefab) yield break;

                    AssetDownloadDialog dialog = prefab.GetComponent<AssetDownloadDialog>();
                    if (null == dialog) yield break;

                    dialog.OnSelect += (bool submit) =>
                    {
                        if (submit)
                        {
                            if (
                                AssetBundleManager.DownloadInfo.calcDownloadingBytes() >
                                DiskCheck.CheckAvailableSpace()
                            )
                            {
                                this.showOutOfSpaceError();
                            }
                            else
                            {
                                this.StartCoroutine(this.startAssetDownload());
                            }
                        }

                        // The start button comes back at once; the download guard blocks onProcess
                        // while the download runs.
                        dialog.Close();

                        _StartButton.GetComponent<BoxCollider>().enabled = true;
                    };
                    dialog.Open(
                        AssetBundleManager.DownloadInfo.calcDownloadingBytes(),
                        DiskCheck.CheckAvailableSpace()
                    );

                    yield break;
                }
            }

            //ダウンロードが無ければ、続いて Master のロードを行う
            if (SingletonMonoBehaviour<Master.MasterManager>.Instance)
            {
                // Master data loads only when no download is pending, and it is awaited before any
                // scene change.
                yield return this.StartCoroutine(SingletonMonoBehaviour<Master.MasterManager>.Instance.Load());
            }

            // チュートリアル中ならば、チュートリアル再開処理を呼び、それ以外は画面移動
            if (null == SingletonMonoBehaviour<TutorialManager>.Instance || SingletonMonoBehaviour<TutorialManager>.Instance.isDone)
            {
                if (SingletonMonoBehaviour<SceneLoader>.Instance)
                {
                    // 再開データあるならば、再開確認処理
                    if (BattleScene.CheckIfResumeAvailable())
                    {
                        yield return this.StartCoroutine(this.confirmResumeBattle());

                        // 再開するならば、再開情報付きで BattleScene に遷移する
                        if (this.isBattleResume)
                        {
                            // The resume flag tells the battle scene to rebuild from saved data.
                            BattleScene.SceneParam battleSceneParam = new BattleScene.SceneParam();
                            battleSceneParam.isResume = true;

                            // Any playing voice stops first so the row 3 departure voice does not
                            // overlap it.
                            SingletonMonoBehaviour<AudioManager>.Instance.stopVoice();
                            SingletonMonoBehaviour<AudioManager>.Instance.playVoice(voiceTbl[3, mVoiceIdx], 0f);

                            SingletonMonoBehaviour<SceneLoader>.Instance.loadScene(
                                "BattleScene",
                                battleSceneParam,
                                SceneLoader.TransitType.BlackSlide
                            );

                            // 戦闘シーン再開はここで終了
                            yield break;
                        }
                    }

                    // Reached when there is no resume data or the player declined and confirmed
                    // deletion.
                    SingletonMonoBehaviour<AudioManager>.Instance.stopVoice();
                    SingletonMonoBehaviour<AudioManager>.Instance.playVoice(voiceTbl[3, mVoiceIdx], 0f);

                    // HOMEシーンへ遷移
                    HomeScene.SceneParam sceneParam = new HomeScene.SceneParam
                    {
                        isFirstAppear = true
                    };
                    SingletonMonoBehaviour<SceneLoader>.Instance.loadScene(
                                "HomeScene",
                                sceneParam,
                                SceneLoader.TransitType.BlackSlide
                    );
                }
            }
            else
            {
                // チュートリアル中ならば、チュートリアル処理へ
                TutorialManager.Instance.ResumeStep();
            }
        }

        /// <summary>
        /// 誕生日が未入力なら入力を促す
        /// </summary>
        /// <returns></returns>
        IEnumerator checkBirthday()
        {
            // Repeats until the server accepts a birthday; an invalid date shows an error dialog
            // and loops back to entry.
            while (_user_data.isSetBirthday == false)
            {
                // ダイアログ表示
                bool isResponded = false;
                GameObject prefab = NGUITools.AddChild(_DialogContainer, _BirthdayDialogPrefab);
                if (null == prefab) yield break;

                BirthdayDialog dialog = prefab.GetComponent<BirthdayDialog>();
                if (null == dialog) yield break;

                dialog.OnSelect += (bool submit) =>
                {
                    isResponded = true;
                    dialog.Close();
                };
                dialog.Open();

                // ダイアログが消えるのを待つ
                yield return new WaitUntil(() => isResponded);

                #region 誕生日登録サービス呼び出し
                // Both flags are reset on each pass and set only by the service callback.
                bool isBirthdayError = false;
                bool isUnknownError = false;
                UserUpdateBirthdayService service = new UserUpdateBirthdayService();
                // The entered date is read from the dialog after it was closed in OnSelect.
                service.request.year = dialog.year;
                service.request.month = dialog.month;
                service.request.day = dialog.day;

                service.ServiceCallBack += (_sender, e) =>
                {
                    UserUpdateBirthdayService s = _sender as UserUpdateBirthdayService;
                    // A null response sets neither flag and leaves isSetBirthday false, so the
                    // loop shows the entry dialog again.
                    if (s == null || s.response == null || s.response.response == null)
                    {
                        Debug.LogError("UserUpdateBirthdayService のレスポンスが null です");
                        return;
                    }

                    // Result 0 stores the birthday, 1 means an invalid date, and any other value
                    // shows the server error dialog and ends the coroutine.
                    if (s.response.response.result == 0)
                    {
                        Debug.Log("誕生日設定完了");
                        _user_data.isSetBirthday = true;
                    }
                    else if (s.response.response.result == 1)
                    {
                        Debug.LogWarning("誕生日が不正な日付");
                        isBirthdayError = true;
                    }
                    else
                    {
                        Debug.LogError("誕生日設定が不明なエラー");
                        isUnknownError = true;
                        StartCoroutine(ServerConnectionManager.Instance.showErrorDialog<UserUpdateBirthday>(s.response.response));
                    }
                };

                yield return ServerConnectionManager.Instance.Request<UserUpdateBirthday>(service);
                
                // An unknown error leaves without saving, and isSetBirthday stays false.
                if (isUnknownError)
                {
                    yield break;
                }

                // The error dialog must be dismissed before the loop asks again.
                if(isBirthdayError)
                {
                    isResponded = false;
                    prefab = NGUITools.AddChild(_DialogContainer, _BirthdayErrorDialogPrefab);
                    if (null == prefab) yield break;

                    SimpleYesNoDialog errorDialog = prefab.GetComponent<SimpleYesNoDialog>();
                    if (null == errorDialog) yield break;

                    errorDialog.OnSelect += (bool submit) =>
                    {
                        isResponded = true;
                        errorDialog.Close();
                    };
                    errorDialog.Open();

                    // ダイアログが消えるのを待つ
                    yield return new WaitUntil(() => isResponded);

                    // A short pause separates the closing error dialog from the next entry dialog.
                    yield return new WaitForSeconds(0.5f);
                }
                #endregion

            }

            // Reached after the loop ends, including when the birthday was already set on entry,
            // and saves the updated flag.
            PersistentData.Save<UserData>(_user_data, UserData.SAVE_FILENAME);
        }

        /// <summary>
        /// 戦闘再開を問う
        /// </summary>
        private IEnumerator confirmResumeBattle()
        {
            // The whole exchange repeats only when the player declines the resume and then cancels
            // the deletion.
            bool isReconfirm;
            do
            {
                isReconfirm = false;
                // 戦闘再開確認ダイアログ表示
                GameObject prefab = NGUITools.AddChild(_DialogContainer, _ResumeDialogPrefab);
                if (null == prefab) yield break;

                SimpleYesNoDialog dialog = prefab.GetComponent<SimpleYesNoDialog>();
                if (null == dialog) yield break;

                bool isResponded = false;
                dialog.OnSelect += (bool submit) =>
                {
                    // Only sets the flag to true; a "no" leaves its earlier value.
                    if (submit) this.isBattleResume = true;
                    dialog.Close();

                    isResponded = true;
                };
                dialog.Open();

                // ダイアログが消えるのを待つ
                yield return new WaitUntil(() => isResponded);

                // 戦闘再開確認ダイアログで「はい」ならば、OK確認ダイアログ表示
                if (this.isBattleResume)
                {
                    // 戦闘再開確認ダイアログ表示
                    prefab = NGUITools.AddChild(_DialogContainer, _ResumeOkDialogPrefab);
                    if (null == prefab) yield break;

                    dialog = prefab.GetComponent<SimpleYesNoDialog>();
                    if (null == dialog) yield break;

                    isResponded = false;
                    dialog.OnSelect += (bool submit) =>
                    {
                        dialog.Close();

                        isResponded = true;
                    };
                    dialog.Open();

                    // ダイアログが消えるのを待つ
                    yield return new WaitUntil(() => isResponded);
                }
                // 戦闘再開確認ダイアログで「いいえ」ならば、再確認ダイアログ表示
                else
                {
                    // 戦闘再開確認ダイアログ表示
                    prefab = NGUITools.AddChild(_DialogContainer, _ResumeConfirmDialogPrefab);
                    // After "no", a second dialog asks whether to discard: yes deletes the resume
                    // data, no sets isReconfirm and returns to the first dialog.
                    if (null == prefab) yield break;

                    dialog = prefab.GetComponent<SimpleYesNoDialog>();
                    if (null == dialog) yield break;

                    isResponded = false;
                    dialog.OnSelect += (bool submit) =>
                    {
                        if (submit)
                        {
                            // ここで再開データ削除しないと、再開ボタンをタップしたタイミングによっては、
                            // 再開データについて不整合になる可能性が高くなるので注意
                            BattleScene.DeleteResumeData();
                        }
                        else
                        {
                            isReconfirm = true;
                        }

                        dialog.Close();

                        isResponded = true;
                    };
                    dialog.Open();

                    // ダイアログが消えるのを待つ
                    yield return new WaitUntil(() => isResponded);
                }
            } while (isReconfirm);

        }

        /// <summary>
        /// ダウンロードできる空き領域がないことをダイアログで通知する処理
        /// </summary>
        private void showOutOfSpaceError()
        {
            // 「はじめる」ボタンを再び押せないようにする
            _StartButton.GetComponent<BoxCollider>().enabled = false;

            // The error prefab reuses AssetDownloadDialog and gets the same needed and free byte
            // counts, so the shortfall is visible; closing it re-enables the start button.
            GameObject prefab = NGUITools.AddChild(_DialogContainer, this._AssetDownloadErrorDialogPrefab);
            if (null == prefab) return;

            AssetDownloadDialog dialog = prefab.GetComponent<AssetDownloadDialog>();
            if (null == dialog) return;

            dialog.OnSelect += (bool submit) =>
            {
                dialog.Close();

                _StartButton.GetComponent<BoxCollider>().enabled = true;
            };

            dialog.Open(
                AssetBundleManager.DownloadInfo.calcDownloadingBytes(),
                DiskCheck.CheckAvailableSpace()
            );
        }

        /// <summary>
        /// ダウンロードの開始処理
        /// </summary>
        private IEnumerator startAssetDownload()
        {
            // The flag prevents parallel downloads, and completion clears it before onProcess runs
            // again.
            if (this._is_running_download_asset) yield break;
            this._is_running_download_asset = true;

            AssetDownloadProgressDialog progressDialog = null;
            // The progress dialog is optional; the download proceeds without it if the prefab or
            // component is missing.
            GameObject prefab = NGUITools.AddChild(_DialogContainer, _AssetDownloadDialogProgressPrefab);
            if (prefab)
            {
                progressDialog = prefab.GetComponent<AssetDownloadProgressDialog>();
            }
            if (progressDialog)
            {
                progressDialog.Open(
                    AssetBundleManager.DownloadInfo.calcDownloadingBytes()
                );
            }

            //現在のキャッシュをアンロードしておく
            SingletonMonoBehaviour<AssetBundleManager>.Instance.ForceUnload();
            // Already unloaded bundles are replaced only if a download is still required.
            if (AssetBundleManager.DownloadInfo.isRequiredToDownload)
            {
                // The download is started without waiting; the loop below polls completion each
                // frame.
                this.StartCoroutine(SingletonMonoBehaviour<AssetBundleManager>.Instance.downloadAssetBundlesForCache());

                // Progress is downloaded over total bytes, so 50,000,000 of 200,000,000 shows
                // 0.25; the float casts avoid integer division, which would read 0 until done.
                while (!AssetBundleManager.DownloadInfo.isDownloadCompleted)
                {
                    //note: ダウンロードバイト数は常に int で入るので、精神衛生上キャストを笑う
                    float ratio =
                            (float)AssetBundleManager.DownloadInfo.totalBytesDownloaded /
                            (float)AssetBundleManager.DownloadInfo.calcDownloadingBytes();

                    if (progressDialog)
                    {
                        progressDialog.UpdateProgress(ratio);
                    }
                    yield return new WaitForEndOfFrame();
                }

                if (progressDialog)
                {
                    // Sets a full bar once the loop sees completion.
                    progressDialog.UpdateProgress(1f);
                }
            }

            Debug.Log("Download Manifest and TSV.");
            // The manifest and TSV download happens even when no bundles were needed.
            yield return SingletonMonoBehaviour<AssetBundleManager>.Instance.DownloadManifestAndTSV();

            if (progressDialog)
            {
                progressDialog.Close();
            }

            bool isResponded = false;
            // Completion reuses the cache clear finish prefab as its notice.
            GameObject completeDialogPrefab = NGUITools.AddChild(
                _DialogContainer,
                this._CacheClearFinishDialogPrefab
            );
            if (null == completeDialogPrefab) yield break;

            SimpleYesNoDialog completeDialog = completeDialogPrefab.GetComponent<SimpleYesNoDialog>();
            if (null == completeDialog) yield break;

            completeDialog.OnSelect += (bool submit) =>
            {
                isResponded = true;
                completeDialog.Close();
            };
            completeDialog.Open();

            // ダイアログが消えるのを待つ
            yield return new WaitUntil(() => isResponded);

            // The guard is cleared before re-entering so onProcess passes its check, re-reads the
            // download state and moves on.
            this._is_running_download_asset = false;
            this.StartCoroutine(this.onProcess());
        }

        /// <summary>
        /// 規約ページ（規約がアタッチされたWebView）表示
        /// </summary>
        private IEnumerator showRegulationWebview()
        {
            // Blocks a second regulation view; the flag also makes onProcess wait.
            if (this._is_running_regulation) yield break;
            this._is_running_regulation = true;

            GameObject prefab = NGUITools.AddChild(_DialogContainer, _WebViewPrefab);
            if (null == prefab) yield break;

            //URL設定を規約に変更
            WebViewPopWindow target = prefab.GetComponent<WebViewPopWindow>();
            // Points the shared web view prefab at the fixed terms page before showing it.
            target.openUrl = "http://game.example/official/kiyaku.html";

            target.onShow();
            // アプリ内ブラウザを閉じた時の処理
            while (!target.isClosed)
            {
                // Polls each frame until the view closes, then re-enables the regulation button
                // and clears the guard.
                yield return null;
            }
            _RegulationButton.GetComponent<BoxCollider>().enabled = true;
            this._is_running_regulation = false;
        }

        /// <summary>
        /// WebView を読ませたときに呼ぶ処理
        /// <para>
        /// お問い合わせはこれを使って表示を行います。
        /// </para>
        /// </summary>
        /// <param name="openUrl">読み込むページの URL</param>
        private void showWebView(string openUrl)
        {
            // Not awaited; the contact button is re-enabled by the caller without waiting for
            // close.
            GameObject prefab = NGUITools.AddChild(_DialogContainer, _WebViewPrefab);
            if (null == prefab) return;

            WebViewPopWindow webViewPop = prefab.GetComponent<WebViewPopWindow>();
            webViewPop.openUrl = openUrl;
            webViewPop.onShow();
        }

        /// <summary>
        /// 引き継ぎポップアップを呼ぶ処理
        /// </summary>
        /// <returns></returns>
        private IEnumerator CoTransferExec()
        {
            // Instantiate plus manual parenting places the popup under the dialog container.
            GameObject go = Instantiate(transferPopwindowPrefab);
            go.transform.parent = _DialogContainer.transform;

            TransferPopWindow settingViewPop = go.GetComponent<TransferPopWindow>();
            // Opens the popup on its first detail type.
            settingViewPop.detailType = TransferPopWindow.Detailtype.TYPE_4_1;
            settingViewPop.onShow();
            while (!settingViewPop.isClosed)
            {
                yield return null; // 即抜けると決定＆閉じる操作の間にボタンが押されるので、Detailtype の切り替えが始まらず、最初の画面が戻された時のままになる
            }

            //タイトルボタンを戻す
            if (button4_Collider != null) button4_Collider.enabled = true;
        }

        /// <summary>
        /// キャッシュクリアボタンが呼び出すダイアログを表示して
        /// キャッシュを消して初期化し直す処理
        /// <para>
        /// ダイアログ表示中にはボタンを押せなくし
        /// OK が押された場合は、キャッシュをクリアし、AssetBundleManager を初期化し直します。
        /// </para>
        /// </summary>
        /// <param name="clickedButton">
        /// 呼び出し元となるボタン
        /// </param>
        private IEnumerator CoCacheClear(GameObject clickedButton)
        {
            // A missing prefab or component ends the coroutine early, and the clicked button stays
            // disabled.
            GameObject prefab = NGUITools.AddChild(_DialogContainer, _CacheClearDialogPrefab);
            if (null == prefab) yield break;

            SimpleYesNoDialog dialog = prefab.GetComponent<SimpleYesNoDialog>();
            if (null == dialog) yield break;

            bool isResponded = false;
            bool isOk = false;
            dialog.OnSelect += (bool submit) =>
            {
                // isOk records a confirmation, and isResponded ends the wait for either answer.
                if (submit) isOk = true;

                dialog.Close();
                isResponded = true;
            };
            dialog.Open();

            // ダイアログが消えるのを待つ
            yield return new WaitUntil(() => isResponded);

            //「OK」ボタンが押されたのなら、キャッシュをクリアして初期化し直す
            if (isOk)
            {
                //キャッシュをクリアして TSV を削除する
                if (null == SingletonMonoBehaviour<AssetBundleManager>.Instance)
                {
                    Debug.LogError("AssetBundleManager がありません");
                }
                else
                {
                    // Clears cached bundles and TSV, then reinitialises and waits for readiness,
                    // so the next start press sees the fresh download state.
                    AssetBundleManager.cleanCacheAndDeleteTSV();

                    //AssetBundleManager を ForceInit する
                    SingletonMonoBehaviour<AssetBundleManager>.Instance.forceToInit();
                    yield return new WaitUntil(() => SingletonMonoBehaviour<AssetBundleManager>.Instance.isReady);
                }

                // The finish dialog appears even when the asset bundle manager was missing.
                prefab = NGUITools.AddChild(_DialogContainer, _CacheClearFinishDialogPrefab);
                if (null == prefab) yield break;

                dialog = prefab.GetComponent<SimpleYesNoDialog>();
                if (null == dialog) yield break;

                dialog.OnSelect += (bool submit) =>
                {
                    dialog.Close();
                };
                // Nothing waits for this dialog to close; the button below is re-enabled as soon
                // as it opens, or straight after a cancel.
                dialog.Open();
            }

            //タイトルボタンを戻す
            clickedButton.GetComponent<BoxCollider>().enabled = true;
        }
    }
}
