/*
 * Dialog listing a quest's three rating goals and whether each one is met. OnInitialize fills each
 * goal label and picks a lit or unlit star sprite from the matching status, skipping any
 * unassigned label or sprite; Start makes the close button destroy the whole dialog object.
 */
using UnityEngine;
using Garberex.Connection.Model.Common;

namespace Garberex.Scene.QuestTop
{
    public class QuestRatingDialog : MonoBehaviour
    {
        #region serialized members

        [SerializeField]
        private UIButton _close_button = null;

        [SerializeField]
        private UILabel _RatingLabel1 = null;
        [SerializeField]
        private UILabel _RatingLabel2 = null;
        [SerializeField]
        private UILabel _RatingLabel3 = null;
        [SerializeField]
        private UISprite _Star1 = null;
        [SerializeField]
        private UISprite _Star2 = null;
        [SerializeField]
        private UISprite _Star3 = null;

        #endregion serialized members

        #region cache members

        public UIButton CloseButton {
            // Falls back to a UIButton on this same object when none was assigned in the
            // inspector.
            get { return _close_button ?? (_close_button = GetComponent<UIButton>()); }
        }

        #endregion cache memebers

        #region MonoBehaviour methods

        // Use this for initialization
        void Start()
        {
            if (CloseButton)
            {
                EventDelegate.Add(CloseButton.onClick, () => {
                    // Destroys the dialog itself, so each opening from QuestStage instantiates a
                    // fresh one from the prefab.
                    Destroy(gameObject);
                });
            }
        }

        #endregion MonoBehaviour methods

        #region public methods

        /// <summary>
        /// データ初期化
        /// </summary>
        /// <param name="questData"></param>
        /// <returns></returns>
        public bool OnInitialize(Quest questData)
        {
            if (_RatingLabel1 != null)
            {
                // A goal of zero uses a separate fixed sentence instead of the count form.
                if (questData.rating.incorrect_count.goal == 0)
                {
                    _RatingLabel1.text = "王手失敗をしない";
                }
                else
                {
                    _RatingLabel1.text = string.Format("王手失敗が {0:D}回以下", questData.rating.incorrect_count.goal);
                }
            }
            if (_RatingLabel2 != null)
            {
                _RatingLabel2.text = string.Format("つめつめ成功率 {0:f2}%以上", questData.rating.correct_rate.goal);
            }
            if (_RatingLabel3 != null)
            {
                // The goal is divided by 1000 and shown with three decimals as seconds, e.g. 12500
                // becomes 12.500.
                _RatingLabel3.text = string.Format("平均解答時間 {0:f3}秒以内", questData.rating.avg_time.goal/1000f);
            }

            if (_Star1 != null)
            {
                // Only status 1 lights a star; any other value shows the unlit sprite of the same
                // slot.
                _Star1.spriteName = (questData.rating.incorrect_count.status == 1) ? "star_1" : "star_off_1";
            }
            if (_Star2 != null)
            {
                _Star2.spriteName = (questData.rating.correct_rate.status == 1) ? "star_2" : "star_off_2";
            }
            if (_Star3 != null)
            {
                _Star3.spriteName = (questData.rating.avg_time.status == 1) ? "star_3" : "star_off_3";
            }

            return true;
        }

        #endregion public methods
    }
}
