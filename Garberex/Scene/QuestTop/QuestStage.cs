/*
 * Builds the quest list for the current stage. Initialize rebuilds only when the stage in the
 * given QuestParam differs from the one shown: it destroys the old StageViewCtrl rows,
 * instantiates one per open quest from last to first with a frame between rows, then repositions
 * the grid. Each row reports a quest tap, which is written into QuestData.CurrentQuest before the
 * OnSelect delegates run, and a rating tap, which opens a QuestRatingDialog under the container
 * set through PanelViewContainer.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Garberex.Utility;
using Garberex.Connection.Model.Common;
using static Garberex.Scene.QuestTopScene;

namespace Garberex.Scene.QuestTop
{
    [RequireComponent(typeof(UIPanel))]
    public class QuestStage : MonoBehaviour
    {
        #region serialized memebers

        [Tooltip("ステージビューが表示されるパネル")]
        private GameObject _panelViewContainer;

        /// <summary>
        /// ステージビューが表示されるパネルの設定
        /// </summary>
        public GameObject PanelViewContainer
        {
            set { _panelViewContainer = value; }
        }

        [SerializeField, Tooltip("ステージタイトル表記ラベル")]
        private UILabel _TitleLabel = null;
        [SerializeField, Tooltip("ステージ情報表示ビューコンテナ")]
        private UIGrid _StageviewContainer = null;
        [SerializeField, Tooltip("ステージ表示プレハブ")]
        private GameObject _StageViewPrefab = null;
        [SerializeField, Tooltip("クエストレーティング表示プレハブ")]
        private GameObject _QuestRatingDialogPrefab = null;

        #endregion serialized memebers
        #region cache memebers

        /// <summary>
        /// キャッシュしているパネルUI
        /// </summary>
        private UIPanel _cache_panel = null;

        /// <summary>
        /// キャッシュしているパネルUIのgetter
        /// </summary>
        public UIPanel CachePanel
        {
            get { return _cache_panel ?? (_cache_panel = GetComponent<UIPanel>()); }
        }

        #endregion cache members

        #region public members

        /// <summary>
        /// ステージが選ばれたときのイベントデリゲートリスト
        /// </summary>
        public List<EventDelegate> OnSelect = new List<EventDelegate>();
        /// <summary>
        /// 地域選択へ戻った時のイベントデリゲートリスト
        /// </summary>
        public List<EventDelegate> OnCancel= new List<EventDelegate>();

        /// <summary>
        /// クエスト情報
        /// </summary>
        public QuestParam QuestData { get; private set; }
        /// <summary>
        /// 表示しているステージ情報
        /// </summary>
        public Garberex.Connection.Model.Common.QuestStage CurrentStageData { get; private set; }

        #endregion public members

        #region private members

        /// <summary>
        /// Rows created by the latest rebuild; destroyed and cleared on the next stage change.
        /// </summary>
        private List<StageViewCtrl> _stage_view_list = new List<StageViewCtrl>();

        #endregion private members

        #region MonoBehaviour members

        #endregion MonoBehaviour members

        /// <summary>
        /// 初期化処理
        /// </summary>
        public IEnumerator Initialize(QuestParam questData)
        {
            // When the same stage is passed again nothing runs, not even the QuestData assignment,
            // so the existing rows stay.
            if (null == CurrentStageData || CurrentStageData != questData.CurrentStage)
            {
                QuestData = questData;
                CurrentStageData = questData.CurrentStage;
                if (_TitleLabel)
                {
                    _TitleLabel.text = CurrentStageData.name;
                }

                if (null != _stage_view_list && 0 < _stage_view_list.Count)
                {
                    foreach (var target in _stage_view_list)
                    {
                        Destroy(target.gameObject);
                    }
                    _stage_view_list.Clear();
                }

                //逆順で構築（下が優先度の高い情報）
                for (var index = CurrentStageData.quests.Length - 1; 0 <= index; --index)
                {
                    var target_data = CurrentStageData.quests[index];
                    if (null == target_data || !target_data.is_open)
                    {
                        continue;
                    }
                    // Waiting on each setupView spreads row creation over frames, one row per
                    // frame, because setupView ends with yield return null.
                    yield return StartCoroutine(setupView(target_data));
                }
                // Runs after all rows exist so the grid lays them out together.
                _StageviewContainer.Reposition();
            }
        }

        #region private methods

        /// <summary>
        /// ステージビューのセットアップ
        /// </summary>
        /// <param name="targetQuest"></param>
        /// <returns></returns>
        private IEnumerator setupView(Quest targetQuest)
        {
            GameObject target = NGUITools.AddChild(_StageviewContainer.gameObject, _StageViewPrefab);
            if (null == target)
            {
                // A failed instantiation or a prefab without StageViewCtrl ends this row quietly;
                // the loop in Initialize moves on to the next quest.
                yield break;
            }

            StageViewCtrl stage_view = target.GetComponent<StageViewCtrl>();
            if (null == stage_view)
            {
                yield break;
            }

            stage_view.OnInitialize(targetQuest);

            //イベント登録
            stage_view.OnSelect += onSelectQuest;
            stage_view.OnSelectRating += onSelectRating;

            _stage_view_list.Add(stage_view);

            yield return null;
        }

        /// <summary>
        /// クエスト選択時のイベント処理
        /// </summary>
        /// <param name="targetQuestData">対象クエスト</param>
        private void onSelectQuest(Quest targetQuestData)
        {
            // Set first because the OnSelect listeners read the chosen quest from QuestData.
            QuestData.CurrentQuest = targetQuestData;
            EventDelegate.Execute(OnSelect);
        }

        /// <summary>
        /// レーティング表示時のイベント処理
        /// </summary>
        /// <param name="targetQuestData"></param>
        private void onSelectRating(Quest targetQuestData)
        {
            // A new dialog is created on every rating tap; it removes itself when closed.
            GameObject target = NGUITools.AddChild(_panelViewContainer, _QuestRatingDialogPrefab);
            if (null == target)
            {
                return;
            }

            QuestRatingDialog dialog = target.GetComponent<QuestRatingDialog>();
            if (null == dialog)
            {
                return;
            }

            dialog.OnInitialize(targetQuestData);
        }

        #endregion private methods
    }
}
