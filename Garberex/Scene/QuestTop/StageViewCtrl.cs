/*
 * Shows one quest row in a stage list: name, clear mark, three rating stars, a got-reward icon and
 * a reward item icon. OnInitialize fills these from the Quest and starts an asset bundle load for
 * the reward icon; Start wires the row button to OnSelect and the rating button to OnSelectRating,
 * both passing the quest stored at click time. QuestStage subscribes to both events for each row
 * it creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garberex.Connection.Model.Common;

namespace Garberex.Scene.QuestTop
{
    [RequireComponent(typeof(UIButton))]
    public class StageViewCtrl : MonoBehaviour
    {
        #region cache members

        private Transform _cache_transform = null;
        /// <summary>
        /// Set only from the inspector; CacheButton returns it as is, so it may be null and Start
        /// then wires no row click.
        /// </summary>
        [SerializeField]
        private UIButton _cache_button = null;
        [SerializeField]
        private UIButton _rating_button = null;

        // 報酬アイテム表示用
        [SerializeField]
        private UITexture _RewardItem = null;
        // 報酬獲得済みアイコン
        [SerializeField]
        private UISprite _GetIcon = null;

        #endregion cache memebers

        #region public cache members

        /// <summary>
        /// キャッシュしているトランスフォーム
        /// </summary>
        public Transform CacheTransform
        {
            get { return _cache_transform ?? (_cache_transform = transform); }
        }

        /// <summary>
        /// リストボタン
        /// </summary>
        public UIButton CacheButton
        {
            get { return _cache_button; }
        }

        /// <summary>
        /// レーティングボタン
        /// </summary>
        public UIButton RatingButton
        {
            get { return _rating_button; }
        }

        #endregion public cache memebers

        #region serialized members

        [SerializeField, Tooltip("ステージ名ラベル")]
        private UILabel _StageNameLabel = null;
        [SerializeField, Tooltip("クリア表示スプライト")]
        private UISprite _ClearSprite = null;
        [SerializeField, Tooltip("レーティング情報表示スプライトリスト（3固定）")]
        private List<UISprite> _RatingStatusSpriteList= null;

        #endregion serialized memebers

        #region public members

        /// <summary>
        /// ステージ選択時のイベントデリゲート
        /// </summary>
        public Action<Quest> OnSelect = (Quest a) => {};
        /// <summary>
        /// Raised by the rating button; QuestStage uses it to open the rating dialog.
        /// </summary>
        public Action<Quest> OnSelectRating = (Quest a) => {};

        /// <summary>
        /// クエスト情報を取得する
        /// </summary>
        public Quest QuestData
        {
            get { return _quest_data; }
        }

        #endregion public members


        #region private members

        private Quest _quest_data = null;

        #endregion private members

        #region MonoBehaviour methods

        /// <summary>
        /// Handlers are added once here and read QuestData when clicked, so calling OnInitialize
        /// before or after Start still sends the latest quest.
        /// </summary>
        void Start()
        {
            if (CacheButton)
            {
                EventDelegate.Add(CacheButton.onClick, () => {
                    OnSelect(QuestData);
                });
            }

            if (RatingButton)
            {
                EventDelegate.Add(RatingButton.onClick, () => {
                    OnSelectRating(QuestData);
                });
            }
        }
        #endregion MonoBehaviuor methods

        /// <summary>
        /// クエストの状態更新（新たに更新データを作成して渡す）
        /// </summary>
        /// <param name="questData"></param>
        /// <returns></returns>
        public bool OnInitialize(Quest questData)
        {
            _quest_data = questData;
            if (_StageNameLabel)
            {
                // QuestData is read without a null check, so questData has to be non-null.
                _StageNameLabel.text = QuestData.name;
            }
            if (_ClearSprite)
            {
                NGUITools.SetActive(_ClearSprite.gameObject, QuestData.is_cleared);
            }
            if (_RatingStatusSpriteList != null)
            {
                // Same rule as the rating dialog: status 1 lights the star, any other value shows
                // the unlit sprite.
                _RatingStatusSpriteList[0].spriteName = (QuestData.rating.incorrect_count.status == 1) ? "star_1" : "star_off_1";
                _RatingStatusSpriteList[1].spriteName = (QuestData.rating.correct_rate.status == 1) ? "star_2" : "star_off_2";
                _RatingStatusSpriteList[2].spriteName = (QuestData.rating.avg_time.status == 1) ? "star_3" : "star_off_3";
            }

            if (_GetIcon)
            {
                // The got-reward icon follows is_cleared, like the clear sprite above.
                NGUITools.SetActive(_GetIcon.gameObject, QuestData.is_cleared);
            }
    
            // 報酬アイコンの設定
            if (_RewardItem) {
                if (QuestData.reward != null) {
                    // Only the asset id is passed; the icon arrives later from the coroutine.
                    StartCoroutine(SetRewardIcon(QuestData.reward.asset_id));
                }
                else {
                    NGUITools.SetActive(_GetIcon.gameObject, false );
                }
            }
    
            return true;
        }

        // 報酬アイコンを用意する
        public IEnumerator SetRewardIcon(string rewardId) {

            // The id is the asset name inside the item/icon.unity3d bundle. When LoadAssetAsync
            // returns null, the texture is left unchanged.
            var rewardIconRequest = AssetBundleManager.LoadAssetAsync("item/icon.unity3d",rewardId, typeof(Texture2D));
            if (rewardIconRequest != null)
            {
                yield return StartCoroutine(rewardIconRequest);
                Texture2D asset = rewardIconRequest.GetAsset<Texture2D>();
                _RewardItem.mainTexture = asset;
            }
        }
    }
}
