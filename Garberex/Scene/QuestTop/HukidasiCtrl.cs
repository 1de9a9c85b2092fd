/*
 * Positions and pops up the speech bubble used on the world map. UpdateView sets the text, moves
 * the bubble to the given point, pulls it back inside a ±520 box using half the widget's size,
 * shifts it 120 units vertically toward y = 0, then aims the arrow sprite back at the original
 * point and plays a scale-up tween from zero.
 */
using UnityEngine;
using DG.Tweening;

namespace Garberex.Scene.QuestTop
{
    [RequireComponent(typeof(UIWidget))]
    public class HukidasiCtrl : MonoBehaviour
    {
        #region serialized memebers

        [SerializeField, Tooltip("吹き出し矢印スプライト")]
        private UISprite _ArrowSprite;
        [SerializeField, Tooltip("吹き出し説明テキストラベル")]
        private UILabel _DescriptionLabel;

        #endregion serialized memebers

        #region private cache

        #region cache members
        
        private Transform _cache_transform = null;
        private UIWidget _cache_widget = null;
        
        #endregion cache members
        
        #region public cache members
        
        /// <summary>
        /// キャッシュしているトランスフォームのsetter/getter
        /// </summary>
        public Transform CacheTransform
        {
            get { return _cache_transform ?? (_cache_transform = transform); }
        }
        /// <summary>
        /// キャッシュしているウィジェットのsetter/getter
        /// </summary>
        public UIWidget CacheWidget
        {
            get { return _cache_widget ?? (_cache_widget = GetComponent<UIWidget>()); }
        }

        #endregion public cache members

        #endregion private cache
        #region public methods

        public void UpdateView(Vector3 point, string message)
        {
            if (_DescriptionLabel)
            {
                _DescriptionLabel.text = message;
            }
            var moveLimit = 520;

            CacheTransform.localPosition = point;
            var pos = CacheTransform.localPosition;
            // Halves by bit shift, so odd sizes round down (301 gives 150). The width half is used
            // for the x checks and the height half for the y checks.
            var half_hight = CacheWidget.width >> 1;
            var half_width = CacheWidget.height >> 1;

            //画面から大きく外れないように調整
            //→
            if (moveLimit < pos.x + half_hight)
            {
                pos.x += (moveLimit - (pos.x + half_hight));
            }
            //←
            if (pos.x - half_hight < -moveLimit)
            {
                pos.x -= (moveLimit + (pos.x - half_hight));
            }
            //↑
            if (moveLimit < pos.y + half_width)
            {
                pos.y += (moveLimit - (pos.y + half_width));
            }
            //↓
            if (pos.y - half_width < -moveLimit)
            {
                pos.y -= (moveLimit + (pos.y - half_width));
            }

            //矢印を下げるために調整
            if (0 < pos.y)
            {
                pos.y -= 120.0f;
            } else {
                pos.y += 120.0f;
            }
            CacheTransform.localPosition = pos;
            //位置情報によって吹き出しを出す位置を設定しなければならない
            if(_ArrowSprite)
            {
                // Offset from the bubble's final position back to the requested point. Continuing
                // the example, point (400, 0) and pos (370, 120) give (30, -120), so the arrow
                // takes the 180-degree branch with y -63 and x 30 + 120 = 150.
                var target_point = point - pos;
                if(0 < target_point.y)
                {
                    //↓向き（親の下向き）
                    _ArrowSprite.cachedTransform.localRotation = Quaternion.AngleAxis(0.0f, Vector3.forward);
                    var pos2 = _ArrowSprite.cachedTransform.localPosition;
                    pos2.y = 63.0f;
                    _ArrowSprite.cachedTransform.localPosition = pos2;
                    var pos3 = _ArrowSprite.cachedTransform.localPosition;
                    pos3.x = target_point.x - 120.0f;
                    _ArrowSprite.cachedTransform.localPosition = pos3;
                } else {
                    //↑向き（親の下向き）
                    _ArrowSprite.cachedTransform.localRotation = Quaternion.AngleAxis(180.0f, Vector3.forward);
                    var pos2 = _ArrowSprite.cachedTransform.localPosition;
                    pos2.y = -63.0f;
                    _ArrowSprite.cachedTransform.localPosition = pos2;
                    var pos3 = _ArrowSprite.cachedTransform.localPosition;
                    pos3.x = target_point.x + 120.0f;
                    _ArrowSprite.cachedTransform.localPosition = pos3;
                }
            }
            //完全に消した状態で始めて徐々に大きくする
            CacheTransform.localScale = Vector3.zero;
            CacheTransform.DOScale(new Vector3(1.0f, 1.0f), 0.4f).SetEase(Ease.OutBack);            
          }

        #endregion public methods
    }
}
