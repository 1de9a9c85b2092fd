/*
 * Drives the tutorial as a linear sequence of StepIds that survives scene loads. Initialize sets
 * the starting step, ResumeStep or NextStep pick a target, and Transite stores the step on the
 * server and then loads the scene tied to it. CurrentStep changes only after the server accepts
 * the update, and a step's scene is loaded only when the step really changed or the call was
 * forced. The UserSetting step stores the koma choice, and its server callback advances to the
 * next step.
 */
using UnityEngine;
using System.Collections;
using Garberex.Utility;
using Garberex.UI;
using Garberex.Const;
using Garberex.Connection;
using Garberex.Scene;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Tutorial.Dialog;


namespace Garberex.Tutorial
{

    public class TutorialManager : SingletonMonoBehaviour<TutorialManager>
    {
        #region private

        /// <summary>
        /// Guard flags: while set, UpdateStep or Transite return null and the new request is
        /// dropped, not queued.
        /// </summary>
        private bool _is_running_update_step;
        private bool _is_running_transite;

        #endregion

        #region プロパティ

        /// <summary>
        /// 開始されているか
        /// </summary>
        public bool isInitialized { get; private set; }

        /// <summary>
        /// チュートリアルが全て完了しているか
        /// </summary>
        public bool isDone
        {
            get
            {
                // Before Initialize, CurrentStep holds the enum's zero value, so isDone and
                // isRunning reflect that value.
                return CurrentStep == StepIds.End;
            }
        }

        public bool isRunning
        {
            get
            {
                return !isDone;
            }
        }

        #region アタック駒

        private Garberex.Scene.SceneRootBase _current_scene;
        public Garberex.Scene.SceneRootBase CurrentScene
        {
            get
            {
                return _current_scene;
            }
            set
            {
                // Changing the scene clears the cached UIRoot so the next CurrentSceneUi read
                // searches the new scene.
                if (_current_scene != value)
                {
                    _current_scene = value;
                    _current_scene_ui = null;
                }
            }
        }

        private UIRoot _current_scene_ui;
        public UIRoot CurrentSceneUi
        {
            get
            {
                // If the scene has no UIRoot the cache stays null and the search repeats on each
                // read; CurrentScene must be set first or this throws.
                return _current_scene_ui ?? (_current_scene_ui = CurrentScene.GetComponentInChildren<UIRoot>());
            }
        }
        #endregion

        #endregion

        [SerializeField]
        private GameObject _KomaSelectDialogPrefab;
        public StepIds CurrentStep { get; private set; }


        #region MonoBehaviourEvent
        /// <summary>
        /// 起動時
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            // Kept across scene loads because each transition below loads a new scene; only the
            // End step destroys it.
            DontDestroyOnLoad(this.gameObject);
        }

        #endregion

        #region 進行加工

        /// <summary>
        /// When set, the battle step uses the full rule tutorial instead of the boss-only one.
        /// </summary>
        public bool isShowRule;

        /// <summary>
        /// The int is cast to StepIds without a range check, the result is always true, and no
        /// server call is made.
        /// </summary>
        public bool Initialize(int initStep)
        {
            Debug.LogFormat("<color=red>[Tutorial]</color> Initialize. step={0}", initStep);

            CurrentStep = (StepIds)initStep;

            isInitialized = true;

            return true;
        }

        /// <summary>
        /// Stepの更新
        /// </summary>
        /// <param name="newStep"></param>
        /// <returns></returns>
        public Coroutine UpdateStep(StepIds newStep)
        {
            // While a step update is in flight, further calls get null and change nothing.
            if (_is_running_update_step)
            {
                return null;
            }
            return StartCoroutine(updateStep(newStep));
        }
        private IEnumerator updateStep(StepIds newStep)
        {
            _is_running_update_step = true;
            // すでにログイン済みだったらサーバーに更新リクエストする
            if (SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance && !string.IsNullOrEmpty(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_token))
            {
                // Reached only with a user token; otherwise the step is not stored and CurrentStep
                // does not change.
                var service  = new UserUpdateTutorialService();
                service.request.step = (int)newStep;
                service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) =>
                {
                    UserUpdateTutorialService sender = _sender as UserUpdateTutorialService;
                    // CurrentStep advances only on result 0; any other result leaves it at the old
                    // step.
                    if (sender.response.response.result == 0)
                    {
                        CurrentStep = newStep;
                        Debug.LogFormat("<color=red>[Tutorial]</color> Update. step={0}", newStep);
                    }
                };
                // The guard flag is cleared only after this request yields back.
                yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<UserUpdateTutorialStep>(service);
            }
            _is_running_update_step = false;
            yield break;
        }

        /// <summary>
        /// 現在のstepから再開
        /// </summary>
        /// <returns></returns>
        public Coroutine ResumeStep()
        {
            // A step with numeric value 0 advances through NextStep; any other step is forced, so
            // its scene is loaded again even though the step is unchanged.
            switch (CurrentStep)
            {
                case 0:
                    return NextStep();

                default:
                    return Transite(CurrentStep, true);
            }
        }

        /// <summary>
        /// 次のStepに進める
        /// </summary>
        /// <returns></returns>
        public Coroutine NextStep()
        {
            // Maps each step to its successor, Initialize through Play1stHome to End; a step
            // outside this chain, such as End, maps to itself and the method returns null.
            StepIds transiteStep = CurrentStep;
            switch (CurrentStep)
            {
                case StepIds.Initialize:
                    transiteStep = StepIds.UserSetting;
                    break;

                case StepIds.UserSetting:
                    transiteStep = StepIds.PlayOpening;
                    break;

                case StepIds.PlayOpening:
                    transiteStep = StepIds.PlayOpSenario;
                    break;
                case StepIds.PlayOpSenario:
                    transiteStep = StepIds.PlayBattle;
                    break;
                case StepIds.PlayBattle:
                    transiteStep = StepIds.PlayEdSenario;
                    break;
                case StepIds.PlayEdSenario:
                    transiteStep = StepIds.Play1stHome;
                    break;
                case StepIds.Play1stHome:
                    transiteStep = StepIds.End;
                    break;

                default:
                    break;
            }

            if (CurrentStep != transiteStep)
            {
                return Transite(transiteStep);
            }

            return null;
        }

        /// <summary>
        /// 指定のstepに遷移
        /// </summary>
        /// <param name="transiteStep"></param>
        /// <returns></returns>
        public Coroutine Transite(StepIds transiteStep, bool force = false)
        {
            // A second call while a transition runs is dropped and returns null.
            if (_is_running_transite)
            {
                return null;
            }
            return StartCoroutine(transite(transiteStep, force));
        }
        private IEnumerator transite(StepIds transiteStep, bool force = false)
        {
            _is_running_transite = true;
            Debug.LogFormat("<color=red>[Tutorial]</color> Transite. step={0} => step={1}", CurrentStep, transiteStep);

            // The step is captured before the update so the check below can tell whether the
            // server accepted it.
            var step_origin = CurrentStep;
            if (CurrentStep != transiteStep)
            {
                // Runs updateStep inline rather than through UpdateStep, so its busy flag is not
                // checked here.
                yield return updateStep(transiteStep);
            }

            // Example: going from PlayOpening to PlayOpSenario without a user token leaves
            // CurrentStep at PlayOpening, so no scene loads unless force is true.
            if (force || step_origin != CurrentStep)
            {
                // 所定の遷移
                switch (transiteStep)
                {
                    case StepIds.UserSetting:
                        // Stores koma style 2 and, once the server accepts it, calls NextStep;
                        // this coroutine is not awaited by the transition.
                        StartCoroutine(updateKomaSelect(2));
                        break;

                    case StepIds.PlayOpening:
                        {
                            if (SingletonMonoBehaviour<SceneLoader>.Instance)
                            {
                                SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("OpeningScene", SceneLoader.TransitType.WhileFade);
                            }
                        }
                        break;

                    // Both scenario steps load the same scene and differ only in adventure_id.
                    case StepIds.PlayOpSenario:
                        {
                            if (SingletonMonoBehaviour<SceneLoader>.Instance)
                            {
                                SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("TutorialScenarioScene", new TutorialScenarioScene.SceneParam()
                                    {
                                        adventure_id = 50000
                                    }, SceneLoader.TransitType.WhileFade);
                            }
                        }
                        break;

                    case StepIds.PlayEdSenario:
                        {
                            if (SingletonMonoBehaviour<SceneLoader>.Instance)
                            {
                                SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("TutorialScenarioScene", new TutorialScenarioScene.SceneParam()
                                    {
                                        adventure_id = 50001
                                    }, SceneLoader.TransitType.WhileFade);
                            }
                        }
                        break;

                    case StepIds.PlayBattle:
                        {
                            if (SingletonMonoBehaviour<SceneLoader>.Instance)
                            {
                                // ルール説明を見ているか確認する
                                loadBattleTutorialState();
                                // Uses the full rule tutorial when isShowRule is set or the saved
                                // file says it was shown, and saves that choice; e.g. neither true
                                // gives Boss and saves false, while either true gives All and
                                // saves true, so later entries also pick All.
                                var actTutorialState = ConstBattle.TutorialState.None;
                                if (isShowRule || battleTutorialState != null && battleTutorialState.isShowRule)
                                {
                                    actTutorialState = ConstBattle.TutorialState.All;
                                    saveBattleTutorialState(true);
                                }
                                else
                                {
                                    actTutorialState = ConstBattle.TutorialState.Boss;
                                    saveBattleTutorialState(false);
                                }

                                SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("BattleScene", new BattleScene.SceneParam()
                                {
                                    isTutorial = true,
                                    tutorialState = actTutorialState
                                }, SceneLoader.TransitType.WhileFade);
                                
                            }
                        }
                        break;
                    case StepIds.Play1stHome:
                        {
                            if (SingletonMonoBehaviour<SceneLoader>.Instance)
                            {
                                SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("HomeScene", SceneLoader.TransitType.BlackSlide);
                            }
                        }
                        break;
                    case StepIds.End:
                        {
                            // Destroy takes effect at the end of the frame, after this coroutine
                            // has already reset its flag and finished.
                            Destroy(this.gameObject);
                        }
                        break;


                    default:
                        break;
                }
            }

            _is_running_transite = false;
            yield break;
        }

        /// <summary>
        /// 駒選択
        /// </summary>
        /// <param name="selectKomaId"></param>
        /// <returns></returns>
        private IEnumerator updateKomaSelect(int selectKomaId)
        {
            // The local setting changes at once, even when the server request below is skipped or
            // fails.
            SingletonMonoBehaviourAuto<GameDataManager>.Instance.UserSetting.koma_style = selectKomaId;

            // すでにログイン済みだったらサーバーに更新リクエストする
            if (SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance && !string.IsNullOrEmpty(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_token))
            {
                var service = new UserUpdateKomaService();
                service.request.koma_style = selectKomaId;
                service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) =>
                {
                    UserUpdateKomaService sender = _sender as UserUpdateKomaService;
                    // Success moves the tutorial on with NextStep, which from UserSetting goes to
                    // PlayOpening.
                    if (sender.response.response.result == 0)
                    {
                        this.NextStep();
                    }
                };
                yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<UserUpdateKoma>(service);
            }
        }

        //サーバーに問題があったとき用
        private class BattleTutorialState
        {
            public const string SAVE_FILENAME = "battle_tutorial_state.dat";
            public bool isShowRule;
        }

        private void loadBattleTutorialState()
        {
            // The loaded result is kept as is; the battle check treats a null result as rule not
            // shown.
            battleTutorialState = PersistentData.Load<BattleTutorialState>(BattleTutorialState.SAVE_FILENAME);
        }

        private void saveBattleTutorialState(bool isShowRule)
        {
            // Replaces the cached state and writes it to battle_tutorial_state.dat.
            battleTutorialState = new BattleTutorialState()
            {
                isShowRule = isShowRule
            };
            PersistentData.Save(battleTutorialState, BattleTutorialState.SAVE_FILENAME);
        }
        private BattleTutorialState battleTutorialState = null;
        #endregion

    }
}
