/*
 * Base for scene roots. It holds the parameter and the readiness flag that SceneLoader writes and
 * reads, and it defines the willAppear and didAppear hooks. While enabled it is NGUI's
 * fall-through target and the TutorialManager's current scene, so presses and drags that no widget
 * handles arrive in OnPress and OnDrag. Those convert the touch to a world point and call
 * playTouchEffect. proceedAppear runs the two hooks one frame apart for scenes shown without the
 * loader.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Reflection;

using Garberex.Scene;
using Garberex.Tutorial;
using Garberex.Utility;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Scene
{
    public class SceneRootBase : MonoBehaviour
    {
        // パーティクルを再生してよい最小間隔.
        const double PLAY_TOUCH_EFFECT_INTERVAL = 1.0f / 30.0f;       // 30Fps に変更 (#6440)
        // パーティクルが消滅するまでの秒数.
        const float PLAY_TOUCH_EFFECT_ALIVE_TIME = 0.4f;            // 0.4秒が適切だと思われます (#6434)
        // パーティクルのレンダーキュー.
        const int PLAY_TOUCH_EFFECT_RENDER_QUEUE = 4000;
        [SerializeField]
        private bool _isPlayTouchEffect = true;
        [SerializeField]
        private GameObject _TouchEffect;

        /// <summary>
        /// Lazily loads the default prefab from Resources when none is assigned in the inspector;
        /// if the load fails it stays null and is retried on each access.
        /// </summary>
        public GameObject TouchEffect
        {
            get
            {
                if (null == _TouchEffect)
                {
                    _TouchEffect = Resources.Load<GameObject>("TouchEffect/ef_tap");
                }
                return _TouchEffect;
            }
        }

        /*!
         * この Scene が受け取った sceneParam
         */
        public object sceneParam
        {
            get;
            set;
        }

        /*!
         * タッチエフェクトを再生した時刻
         */
        DateTime _prev_play_touch_effect = DateTime.Now;
        /*!
         * キャッシュした Ui ルート
         * 当オブジェクトは、一度 Instantiate したら削除しないため、
         * キャッシュしても問題はないと思うのでキャッシュします。
         * 
         * そのため、出来るだけ、Awake あたりで呼んでおくといいかもしれません
         */
        UIRoot _cache_ui_root;

        protected UIRoot CacheUiRoot
        {
            get
            {
                // A null result is not cached, so the search repeats on every access until a
                // UIRoot exists under this object.
                if (null == _cache_ui_root)
                {
                    _cache_ui_root = this.GetComponentInChildren<UIRoot>();
                }

                return _cache_ui_root;
            }
        }

        private void OnEnable()
        {
            // Unhandled NGUI events go to this object, which is how OnPress and OnDrag receive
            // taps; OnDisable clears it again.
            UICamera.fallThrough = this.gameObject;
            if(SingletonMonoBehaviour<TutorialManager>.Instance)
            {
                SingletonMonoBehaviour<TutorialManager>.Instance.CurrentScene = this;
            }
        }

        private void OnDisable()
        {
            UICamera.fallThrough = null;
            if(SingletonMonoBehaviour<TutorialManager>.Instance)
            {
                SingletonMonoBehaviour<TutorialManager>.Instance.CurrentScene = null;
            }
        }

        private void OnPress(bool pressed)
        {
            // 押したときにタッチエフェクト発動
            if (pressed && UICamera.currentTouch != null)
            {
                // Presses pass force=true and skip the interval check; the z of 10 places the
                // effect 10 units in front of the current camera.
                playTouchEffect(
                    UICamera.currentCamera.ScreenToWorldPoint(
                        new Vector3(UICamera.currentTouch.pos.x, UICamera.currentTouch.pos.y, 10)
                    )
                    , true
                );
            }
        }

        private void OnDrag(UnityEngine.Vector2 delta)
        {
            // ドラッグ時にタッチエフェクト発動
            if (UICamera.currentTouch != null)
            {
                // Drags are throttled: at 60 events per second, about 0.017 s apart, roughly every
                // second one passes the 1/30 s interval.
                playTouchEffect(
                    UICamera.currentCamera.ScreenToWorldPoint(
                        new Vector3(UICamera.currentTouch.pos.x, UICamera.currentTouch.pos.y, 10)
                    )
                    , false
                );
            }
        }

        /// <summary>
        /// SceneLoader polls isReady every frame after loading and waits until the scene sets it
        /// true.
        /// </summary>
        protected bool _isReady;
        /// <summary>
        /// シーン切りかえ完了検知ターゲット
        /// </summary>
        /// <value><c>true</c> if is ready; otherwise, <c>false</c>.</value>
        public virtual bool isReady
        {
            get
            {
                return _isReady;
            }
            set
            {
                _isReady = value;
            }
        }


        /// <summary>
        /// 次のシーンが表示される直前に呼ばれる
        /// </summary>
        /// <description>
        /// ローディングマスクがフェードアウトして
        /// 表示される直前に呼ばれる
        /// </description>
        public virtual void willAppear()
        {
            // Logs the runtime type, so an override that does not call base stays silent.
            NotEditor.Debug.Log(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "()"
                    + "\nローディングマスクがフェードアウトする直前に呼ばれます。 virtual.");
        }

        /// <summary>
        /// 次のシーンが表示された直後に呼ばれる
        /// </summary>
        /// <description>
        /// ローディングマスクがフェードアウトし
        /// 表示された直後に呼ばれる
        /// </description>
        public virtual void didAppear()
        {
            NotEditor.Debug.Log(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name + "()"
                    + "\nローディングマスクがフェードアウト完了すると呼ばれます。 virtual.");
        }

        protected IEnumerator proceedAppear()
        {
            // The yields put willAppear and didAppear in separate frames, after the frame in which
            // isReady was set.
            yield return 0;
            this.willAppear();
            yield return 0;
            this.didAppear();
        }

        /// <summary>
        /// タッチエフェクトを再生する
        /// </summary>
        /// <param name="position">Position.</param>
        /// <param name="force">強制再生フラグ(true=強制、false非強制(default))</param>
        protected void playTouchEffect(Vector3 position, bool force = false)
        {
            if (null == CacheUiRoot || null == TouchEffect)
            {
                return;
            }

            DateTime now = DateTime.Now;
            // Forced effects also reset the timer, so a drag right after a press is suppressed for
            // about 0.033 s.
            if (true == force || PLAY_TOUCH_EFFECT_INTERVAL <= (now - _prev_play_touch_effect).TotalSeconds)
            {
                _prev_play_touch_effect = now;
                GameObject effect_obj = (GameObject)GameObject.Instantiate(TouchEffect, position, Quaternion.identity);
                if (null == effect_obj)
                {
                    return;
                }

                // パーティクルのレンダーキュー設定
                Renderer[] renderers = effect_obj.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in renderers)
                {
                    // Reading material gives each renderer its own instance, so the queue of 4000
                    // does not touch the shared prefab material.
                    r.material.renderQueue = PLAY_TOUCH_EFFECT_RENDER_QUEUE;
                }

                // パーティクルのレイヤ設定
                NGUITools.SetLayer(effect_obj, CacheUiRoot.gameObject.layer);
                // パーティクルの消滅設定.
                Destroy(effect_obj, PLAY_TOUCH_EFFECT_ALIVE_TIME);
            }
        }
    }
}
