/*
 * Shows one stage entry with its name and a lock state. OnInitialize stores the stage, writes its
 * name, and for an open stage hides the lock sprite and shows the select button, or the reverse
 * for a closed one; Start wires the button so a click passes this component to OnSelect.
 */
using UnityEngine;
using System;
using Garberex.Connection.Model.Common;

namespace Garberex.Scene.QuestTop
{
    public class StageSymbol : MonoBehaviour
    {
        #region cache memebers

        private Transform _cache_transform = null;

        #endregion cache memebers

        public Transform CacheTransform
        {
            get { return _cache_transform ?? (_cache_transform = transform); }
        }

        #region serialized members

        [SerializeField, Tooltip("ステージシンボル決定ボタン")]
        private UIButton _SelectButton = null;
        [SerializeField, Tooltip("ステージ名表示用ラベル")]
        private UILabel _StageNameLabel = null;
        [SerializeField, Tooltip("未開放ロック表示スプライト")]
        private UISprite _LockSprite = null;

        #endregion serialized members

        #region public members

        /// <summary>
        /// 表示テキストが押された時のイベント
        /// </summary>
        public Action<StageSymbol> OnSelect = (StageSymbol a) => {};

        /// <summary>
        /// クエストステージ情報
        /// </summary>
        public Garberex.Connection.Model.Common.QuestStage QuestStageData { get; private set; }

        #endregion public members

        #region MonoBehaviour methods

        void Start()
        {
            if (_SelectButton)
            {
                EventDelegate.Add(_SelectButton.onClick, () => {
                    // Passes the component itself; the receiver reads QuestStageData from it.
                    OnSelect(this);
                });
            }
        }

        #endregion MonoBehaviuor methods

        /// <summary>
        /// ステージ情報初期化
        /// </summary>
        /// <param name="questData">クエスト地域情報</param>
        /// <returns></returns>
        public bool OnInitialize(Garberex.Connection.Model.Common.QuestStage questData)
        {
            // Assigned before the null check, so a null argument also clears any earlier stage and
            // returns false without touching the UI.
            QuestStageData = questData;
            if (null == QuestStageData)
            {
                return false;
            }

            if (_StageNameLabel)
            {
                _StageNameLabel.text = QuestStageData.name;
            }
            // A closed stage hides the button entirely rather than disabling it, so it cannot be
            // clicked.
            if (QuestStageData.is_open)
            {
                //解放
                if (_LockSprite)
                {
                    NGUITools.SetActive(_LockSprite.gameObject, false);
                }
                if (_SelectButton)
                {
                    NGUITools.SetActive(_SelectButton.gameObject, true);
                }
            }
            else
            {
                //凍結中
                if (_LockSprite)
                {
                    NGUITools.SetActive(_LockSprite.gameObject, true);
                }
                if (_SelectButton)
                {
                    NGUITools.SetActive(_SelectButton.gameObject, false);
                }
            }
            return true;
        }

    }
}
