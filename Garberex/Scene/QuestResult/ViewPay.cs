

/*
 * Runs the reward part of the quest result screen. It shows gained exp and coin counters, one
 * MitamaView per mitama, an optional reward item and, for quests without quest_gacha, a rating
 * panel with goals, results and stars. OnInitialize builds all of this from ParentView.sceneParam,
 * spawning MitamaView instances under the grid and keeping them in _mitama_view_list. OnProcess
 * counts the exp and coin totals up along an easing curve while driving every MitamaView each
 * frame. It returns true only after the counters and all views have finished.
 */
using System.Collections;
using System.Collections.Generic;

using Master;
using Master.Serialize;

using Garberex.Audio;
using Garberex.Effect;
using Garberex.Utility;
using Garberex.UI;


using UnityEngine;
using Garberex.Helper;
using static Garberex.Connection.Model.Common.Quest;
using DG.Tweening;

namespace Garberex.Scene.QuestResult
{
    public sealed class ViewPay : AView
    {
        [SerializeField]
        private UILabel _GainExpLabel;

        [SerializeField]
        private UILabel _GainKobanLabel;

        [SerializeField]
        private UILabel _DifficultyLabel;

        [SerializeField]
        private UISprite _GainItemIconSprite;

        [SerializeField]
        private UILabel _GainItemNameLabel;
//--------------------------

        [SerializeField]
        private GameObject _MitamaViewPrefab;

        [SerializeField]
        private UIGrid _MitamaViewGrid;

        /// <summary>
        /// Seconds the exp and coin counters take to reach their totals.
        /// </summary>
        [SerializeField]
        private float _DurationTime = 1.0f;
//--------------------------

        [SerializeField]
        private UILabel _QuestDifficalLabel;

        [SerializeField]
        private UISprite _RewardPanel;

        [SerializeField]
        private UITexture _RewardItemTexture;

        [SerializeField]
        private UILabel _RewardItemLabel;

        [SerializeField]
        private UILabel _RewardItemNumLabel;


        [SerializeField]
        private UISprite _RatingPanel;

        [SerializeField]
        private UILabel[] _RatingGoalLabel;

        [SerializeField]
        private UILabel[] _RatingResultLabel;

        [SerializeField]
        private UISprite[] _RatingStarSprite;
//--------------------------

        private List<MitamaView> _mitama_view_list = new List<MitamaView>();

        /// <summary>
        /// Set once the counters reach their totals, after which they are no longer updated.
        /// </summary>
        private bool numberProcCompleted = false;

        /// <summary>
        /// Countdown before the next counting tick sound.
        /// </summary>
        float se_elapsed = 0.0f;


        public ViewPay()
        {
        }

        public override bool OnInitialize(QuestResultScene parent)
        {
            if (!base.OnInitialize(parent))
            {
                return false;
            }

            //--------------------------
            bool result = true;

            // 1. 御霊、キャラ
            if (this._MitamaViewPrefab)
            {
                // Each mitama gets its own prefab instance under the grid. One failing Initialize
                // makes OnInitialize return false, but the remaining views are still built.
                foreach (var mitama in ParentView.sceneParam.mitama_list)
                {
                    MitamaView mitama_view = null;

                    var view_copy = NGUITools.AddChild(this._MitamaViewGrid.gameObject, this._MitamaViewPrefab);
                    if (view_copy)
                    {
                        mitama_view = view_copy.GetComponent<MitamaView>();
                        result &= mitama_view.Initialize(mitama);
                    }

                    if (null != mitama_view)
                    {
                        _mitama_view_list.Add(mitama_view);
                    }
                }

            }
            
            // 2. 経験値
            if (this._GainExpLabel)
            {
                // Both counters start at 0, and OnProcess counts them up.
                this._GainExpLabel.text = string.Format("{0:#,0}", 0);
            }

            // 3. バトルコイン
            if (this._GainKobanLabel)
            {
                this._GainKobanLabel.text = string.Format("{0:#,0}", 0);
            }

            // A non-null RewardItem shows the panel with its icon, a name-and-count label and an
            // "x" count such as "x3". Otherwise the panel is hidden.
            if (parent.sceneParam.RewardItem != null)
            {
                var item = ParentView.sceneParam.RewardItem;
                this._RewardPanel.gameObject.SetActive(true);
                if (this._RewardItemTexture)
                {
                    StartCoroutine(SetItemIcon(item.asset_id));
                }

                if (this._RewardItemLabel)
                {
                    this._RewardItemLabel.text = ParentView.sceneParam.RewardItem.name + " " + ParentView.sceneParam.RewardItem.num.ToString() + "個";
                }

                if (this._RewardItemNumLabel)
                {
                    this._RewardItemNumLabel.text = "x" + ParentView.sceneParam.RewardItem.num.ToString();
                }
            }
            else
            {
                this._RewardPanel.gameObject.SetActive(false);
            }

            // The rating panel is filled only when quest_gacha is null; otherwise it is hidden.
            if (ParentView.sceneParam.QuestEndParam.quest_gacha == null)
            {
                var score = ParentView.sceneParam.QuestEndParam.score;
                var before_rating = ParentView.sceneParam.QuestEndParam.before_quest.rating;
                var rating = ParentView.sceneParam.QuestEndParam.quest.rating;
                // A criterion counts as achieved when either the stored rating status or this
                // run's score result equals 1. The order (incorrect count, correct rate, average
                // time) matches the label and star arrays.
                bool[] statuses = { rating.incorrect_count.status == 1 || score.incorrect_count.result == 1,
                                    rating.correct_rate.status == 1 || score.correct_rate.result == 1,
                                    rating.avg_time.status == 1 || score.avg_time.result == 1};
                // Each array needs at least three entries, and each entry may be null and is then
                // skipped.
                if (this._RatingGoalLabel.Length >= 3)
                {
                    string goalColor1 = "[ffffff]";
                    string goalColor2 = "[646464]";
                    if (this._RatingGoalLabel[0] != null)
                    {
                        string incorrectCountText;
                        // A goal of zero uses its own fixed text instead of the count format.
                        if (rating.incorrect_count.goal == 0)
                        {
                            incorrectCountText = "王手失敗をしない";
                        }
                        else
                        {
                            incorrectCountText = string.Format("王手失敗回数 {0:D}回以下", rating.incorrect_count.goal);
                        }
                        this._RatingGoalLabel[0].text = (statuses[0] ? goalColor1 : goalColor1) + incorrectCountText + "[-]";
                    }
                    if (this._RatingGoalLabel[1] != null)
                    {
                        this._RatingGoalLabel[1].text = (statuses[1] ? goalColor1 : goalColor1) + string.Format("つめつめ成功率 {0:f2}%以上", rating.correct_rate.goal) + "[-]";
                    }
                    if (this._RatingGoalLabel[2] != null)
                    {
                        // avg_time values are divided by 1000 and shown with three decimals, so
                        // 12345 becomes 12.345.
                        this._RatingGoalLabel[2].text = (statuses[2] ? goalColor1 : goalColor1) + string.Format("平均解答時間 {0:f3}秒以内", rating.avg_time.goal / 1000.0f) + "[-]";
                    }
                }

                if (this._RatingResultLabel.Length >= 3)
                {
                    string resultColor1 = "[40c8c8]";
                    string resultColor2 = "[c00000]";
                    if (this._RatingResultLabel[0] != null)
                    {
                        // The colour follows this run's score result, while the number shown is
                        // the rating's best value.
                        this._RatingResultLabel[0].text = (score.incorrect_count.result == 1 ? resultColor1 : resultColor2) + string.Format("王手失敗回数 {0:D}回", rating.incorrect_count.best) + "[-]";
                    }
                    if (this._RatingResultLabel[1] != null)
                    {
                        this._RatingResultLabel[1].text = (score.correct_rate.result == 1 ? resultColor1 : resultColor2) + string.Format("つめつめ成功率 {0:f2}%", rating.correct_rate.best) + "[-]";
                    }
                    if (this._RatingResultLabel[2] != null)
                    {
                        this._RatingResultLabel[2].text = (score.avg_time.result == 1 ? resultColor1 : resultColor2) + string.Format("平均解答時間 {0:f3}秒", rating.avg_time.best / 1000.0f) + "[-]";
                    }
                }

                if (this._RatingStarSprite.Length >= 3)
                {
                    if (this._RatingStarSprite[0] != null)
                    {
                        // The stars use the same achieved flags as the goal labels.
                        this._RatingStarSprite[0].spriteName = (statuses[0] ? "star_1" : "star_off_1");
                    }
                    if (this._RatingStarSprite[1] != null)
                    {
                        this._RatingStarSprite[1].spriteName = (statuses[1] ? "star_2" : "star_off_2");
                    }
                    if (this._RatingStarSprite[2] != null)
                    {
                        this._RatingStarSprite[2].spriteName = (statuses[2] ? "star_3" : "star_off_3");
                    }
                }
            }
            else
            {
                _RatingPanel.gameObject.SetActive(false);
            }
            return result;
        }

        /// <summary>
        /// Loads the reward icon from the item/icon bundle and sets it to 128 by 128 once the load
        /// finishes.
        /// </summary>
        public IEnumerator SetItemIcon(string asset_id)
        {
            AssetBundleLoadAssetOperation itemIconRequest = AssetBundleManager.LoadAssetAsync("item/icon.unity3d", asset_id, typeof(Texture2D));
            if (itemIconRequest != null)
            {
                yield return StartCoroutine(itemIconRequest);
                Texture2D icon = itemIconRequest.GetAsset<Texture2D>();
                this._RewardItemTexture.mainTexture = icon;
                this._RewardItemTexture.width = 128;
                this._RewardItemTexture.height = 128;
            }
        }

        public override bool OnProcess(float ep)
        {
            if (!base.OnProcess(ep))
            {
                return false;
            }
            //--------------------------

            if (!this.numberProcCompleted)
            {
                // ep is used as time since the view started, so progress reaches 1 once ep passes
                // _DurationTime.
                float _num = Mathf.Min(ep / this._DurationTime, 1.0f);

                float n = (1.0f - _num) * (1.0f - _num);
                // a + b equals 2t - t squared, a quadratic ease-out. At t = 0.5 the counter shows
                // 0.75 of the gain, so 1000 exp reads 750.
                float a = 2.0f * (1.0f - _num) * _num;
                float b = _num * _num;

                if (this._GainExpLabel)
                {
                    // Only the gain, the final total minus the starting total, is counted up.
                    float gainExp = ParentView.sceneParam.Exp - ParentView.sceneParam.ExpOrigin;
                    this._GainExpLabel.text = string.Format("{0:#,0}", Mathf.FloorToInt(a * gainExp + b * gainExp));
                }

                if (this._GainKobanLabel)
                {
                    float gainCoin = ParentView.sceneParam.Coin - ParentView.sceneParam.CoinOrigin;
                    this._GainKobanLabel.text = string.Format("{0:#,0}", Mathf.FloorToInt(a * gainCoin + b * gainCoin));
                }

                // アニメ終了時
                if (_num >= 1.0f)
                {
                    // When the counters finish, the end sound plays once and the flag stops
                    // further counter updates.
                    this.numberProcCompleted = true;
                    AudioManager.Instance.playSE("se09_koma_move");
                }
                else
                {
                    // While counting, a tick sound plays whenever se_elapsed is zero or below.
                    // se_elapsed is then set to 0.1 and reduced by ep on later calls.
                    if (se_elapsed <= 0.0f)
                    {
                        AudioManager.Instance.playSE("se05_get");
                        se_elapsed = 0.1f;
                    }
                    else
                    {
                        se_elapsed -= ep;
                    }
                }
            }

            bool getNext = true;
            // Every view's OnProcess is called even after one reports false, so all mitama
            // animations advance together.
            foreach (var mitama_view in _mitama_view_list)
            {
                if (!mitama_view.OnProcess(ep))
                {
                    getNext = false;
                }
            }
            // True only when the counters and every MitamaView are done. With no mitama views, the
            // counters alone decide.
            return this.numberProcCompleted && getNext;
        }
    }
}
