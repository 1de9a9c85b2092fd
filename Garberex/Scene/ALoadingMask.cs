/*
 * Base for loading overlays that sit on a UIRoot object with a BoxCollider. It lazily caches both
 * components and converts the screen size into UIRoot units. Subclasses start their fades as
 * coroutines and return them, so a caller can yield until the fade ends.
 */
using UnityEngine;

namespace Garberex.Scene
{
    [RequireComponent(typeof(UIRoot))]
    [RequireComponent(typeof(BoxCollider))]
    public abstract class ALoadingMask : MonoBehaviour
    {
        private UIRoot _cache_ui_root;
        /// <summary>
        /// cache component
        /// </summary>
        public UIRoot CacheUiRoot
        {
            get { return _cache_ui_root ?? (_cache_ui_root = GetComponent<UIRoot>()); }
        }

        private BoxCollider _cache_box_collider;
        /// <summary>
        /// cache component
        /// </summary>
        public BoxCollider CacheBoxCollider
        {
            get { return _cache_box_collider ?? (_cache_box_collider = GetComponent<BoxCollider>()); }
        }

        /// <summary>
        /// 現在のスクリーン幅を所得（ベース解像度で換算）
        /// </summary>
        /// <returns></returns>
        protected int getScreenWidth()
        {
            // Gives half the screen width in UIRoot units, using integer maths with the product
            // taken before dividing; e.g. 1920x1080 with activeHeight 720 gives 1920*720/2160 =
            // 640.
            return Screen.width * CacheUiRoot.activeHeight / (Screen.height * 2);
        }

        /// <summary>
        /// 現在のスクリーン高さを取得（ベース解像度で換算）
        /// </summary>
        /// <returns></returns>
        protected int getScreenHeight()
        {
            // Screen.height cancels out, so this is activeHeight/2, e.g. 720 gives 360.
            return Screen.height * CacheUiRoot.activeHeight / (Screen.height * 2);
        }

        public abstract Coroutine FadeIn();

        public abstract Coroutine FadeOut();
    }
}
