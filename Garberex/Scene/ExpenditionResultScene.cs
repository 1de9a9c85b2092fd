/*
 * Shows the outcome of a completed expedition in two panel views, Top then Reward. Start waits for
 * audio and starts the main BGM, wires the submit button, and preloads icons for every dropped
 * item. It then removes the finished expedition from the shared status list and enters the
 * Initialize state, which moves on to Top. Submit moves from Top to Reward, and from Reward it
 * loads ExpenditionScene with the same, now trimmed, scene parameter. updateViewState serialises
 * changes through isTransitionState, disposing the old panel and then creating and initialising
 * the new one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garberex.Utility;
using Garberex.Assets;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using ExpenditionStatus = Garberex.Connection.Model.Common.ExpenditionStatus;
using AdditionalDrop = Garberex.Connection.Model.Common.AdditionalDrop;
using Garberex.Scene.ExpenditionResult;

namespace Garberex.Scene
{
    [RequireComponent(typeof(ItemIconCache))]
    [RequireComponent(typeof(MitamaIconCache))]
    [RequireComponent(typeof(DemoniconCache))]
    public class ExpenditionResultScene : SceneRoot<ExpenditionResultScene>
    {
        [SerializeField]
        private UIButton _SubmitButton;
        [SerializeField]
        private UILabel _ExpenditionNameLabel;
        [SerializeField]
        private GameObject _ViewContainer;
        [SerializeField]
        private GameObject _TopViewPrefab;
        [SerializeField]
        private GameObject _RewardViewPrefab;

        public SceneParam sceneParam
        {
            get
            {
                // The "as" cast gives null if the base parameter is not this SceneParam type.
                return (base.sceneParam as SceneParam);
            }
        }

        private ItemIconCache _cache_item_icon;
        public ItemIconCache CacheItemIcon
        {
            get
            {
                return _cache_item_icon ?? (_cache_item_icon = base.GetComponent<ItemIconCache>());
            }
        }

        private MitamaIconCache _cache_mitama_icon;
        public MitamaIconCache CacheMitamaIcon
        {
            get
            {
                return _cache_mitama_icon ?? (_cache_mitama_icon = base.GetComponent<MitamaIconCache>());
            }
        }

        private DemoniconCache _cache_demon_icon;
        public DemoniconCache CacheDemonIcon
        {
            get
            {
                return _cache_demon_icon ?? (_cache_demon_icon = base.GetComponent<DemoniconCache>());
            }
        }

        private ExpenditionComplate _expendition_complate_data;
        public ExpenditionComplate ExpenditionComplateData
        {
            get
            {
                // The completion data is read from sceneParam on first access and cached after
                // that.
                return _expendition_complate_data ?? (_expendition_complate_data = sceneParam.expenditionCompleteData);
            }
        }

        private TopPanel _top_view;
        private RewardPanel _reward_view;

        public enum State
        {
            Initialize,
            Top,
            Reward,
        }

        private State _current_view_state;

        public class SceneParam : ExpenditionScene.SceneParam
        {
            public ExpenditionComplate expenditionCompleteData;
        }

        /// <summary>
        /// This flag is true while updateViewState runs. Clicks are ignored and other transitions
        /// wait until it is cleared.
        /// </summary>
        protected bool isTransitionState { get; private set; }

        private IEnumerator Start()
        {
            // 準備が終わるまで待つ

            while (!Garberex.Utility.SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.isInitted)
            {
                yield return 0;
            }

            Garberex.Utility.SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.getReadyForBGM(new string[] { "bgm01_main_theme" });
            while (!Garberex.Utility.SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.isReady)
            {
                yield return 0;
            }
            Garberex.Utility.SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.playBGM("bgm01_main_theme");


            if (_SubmitButton)
            {
                EventDelegate.Add(_SubmitButton.onClick, new EventDelegate.Callback(() =>
                {
                    if (isTransitionState)
                    {
                        return;
                    }
                    // Clicks in the Initialize state fall through and do nothing.
                    switch (_current_view_state)
                    {
                        case State.Top:
                            {
                                StartCoroutine(this.updateViewState(State.Reward));
                            }
                            break;
                        case State.Reward:
                            {
                                // The same parameter object is passed on, so ExpenditionScene
                                // receives the status list as trimmed further down in Start.
                                SceneLoader.Instance.loadScene("ExpenditionScene", this.sceneParam, SceneLoader.TransitType.BlackFade);
                            }
                            break;
                    }
                }));
            }

            if (CacheItemIcon)
            {
                // This collects unique item ids from the drops and then from each additional
                // drop's items, skipping nulls. For example, drops 3, 5, 3 and additional drops 5,
                // 7 give [3, 5, 7].
                List<int> item_ids = new List<int>();
                foreach (Item item_data in sceneParam.expenditionCompleteData.drops)
                {
                    if (item_data == null)
                    {
                        continue;
                    }
                    if (item_ids.Contains(item_data.id))
                    {
                        continue;
                    }
                    item_ids.Add(item_data.id);
                }
                foreach (AdditionalDrop additional_drop_data in sceneParam.expenditionCompleteData.additional_drop)
                {
                    if (additional_drop_data == null)
                    {
                        continue;
                    }
                    foreach (Item item_data in additional_drop_data.items)
                    {
                        if (item_data == null)
                        {
                            continue;
                        }
                        if (item_ids.Contains(item_data.id))
                        {
                            continue;
                        }
                        item_ids.Add(item_data.id);
                    }
                }
                // Icons are loaded before any panel is built, so panels can read them from the
                // cache.
                yield return CacheItemIcon.Load(item_ids.ToArray());
            }

            if ((sceneParam != null) && (sceneParam.expenditionCompleteData != null) && (sceneParam.expenditionStatusData != null))
            {
                // Every status entry whose id matches the completed expedition is removed, and
                // current_count is resynced. For example, 3 entries with one match leave a count
                // of 2.
                sceneParam.expenditionStatusData.status.RemoveAll((ExpenditionStatus a) =>
                {
                    return (a.id == sceneParam.expenditionCompleteData.status.id);
                });
                sceneParam.expenditionStatusData.current_count = sceneParam.expenditionStatusData.status.Count;
            }

            // force is needed here because _current_view_state starts at its default value,
            // Initialize, which equals the requested state.
            yield return StartCoroutine(this.updateViewState(State.Initialize, true));

            base.isReady = true;
        }

        private IEnumerator updateViewState(State newState, bool force = false)
        {
            // A caller that arrives during a transition polls once per frame until the running one
            // clears the flag.
            while (this.isTransitionState)
            {
                yield return new WaitForEndOfFrame();
            }
            this.isTransitionState = true;

            if (force ||
                (_current_view_state != newState))
            {
                #region Stateの終了処理

                // The outgoing state's panel is disposed first. Its slide-out and destroy can
                // still be running while the new panel is created.
                switch (_current_view_state)
                {
                    case State.Initialize: break;
                    case State.Top:
                        {
                            if (null != _top_view)
                            {
                                _top_view.Dispose();
                                _top_view = null;
                            }
                        }
                        break;
                    case State.Reward:
                        {
                            if (null != _reward_view)
                            {
                                _reward_view.Dispose();
                                _reward_view = null;
                            }
                        }
                        break;
                }

                #endregion

                _current_view_state = newState;

                #region Stateの初期化処理

                switch (newState)
                {
                    case State.Initialize:
                        {
                            if (_ExpenditionNameLabel)
                            {
                                _ExpenditionNameLabel.text = this.ExpenditionComplateData.status.expendition.name;
                            }
                            // This nested call is started but not awaited. It waits in the loop
                            // above until this transition clears isTransitionState, then it moves
                            // to Top.
                            StartCoroutine(this.updateViewState(State.Top));
                        }
                        break;
                    case State.Top:
                        {
                            _top_view = this.createViewPanel<TopPanel>(_TopViewPrefab);
                            // The transition stays locked until the new panel's Initialize
                            // coroutine, including its OnInitialize, finishes.
                            yield return StartCoroutine(_top_view.Initialize(this));
                        }
                        break;
                    case State.Reward:
                        {
                            _reward_view = this.createViewPanel<RewardPanel>(_RewardViewPrefab);
                            yield return StartCoroutine(_reward_view.Initialize(this));
                        }
                        break;
                }

                #endregion
            }

            this.isTransitionState = false;
        }

        private Type createViewPanel<Type>(GameObject viewPrefab)
            where Type : BasePanel
        {
            Type result = null;
            // NGUITools.AddChild instantiates the prefab under the container. The result is null
            // if the instance or the requested component is missing.
            GameObject instance = NGUITools.AddChild(_ViewContainer, viewPrefab);
            if (instance)
            {
                result = instance.GetComponent<Type>();
            }
            return (result);
        }
    }
}
