/*
 * Shows and hides a panel by sliding it horizontally with DOTween while fading its alpha with an
 * NGUI TweenAlpha. Showing snaps the panel to x = 1300, slides it to the origin and fades alpha
 * from 0 to 1. Closing slides it to x = -1300, fades alpha from 1 to 0 and then deactivates the
 * GameObject. Both first kill running transform tweens and play the configured SE if one is set.
 * Both run the caller's callback when the alpha tween finishes; the move and the fade share one
 * duration.
 */
using UnityEngine;
using Garberex.Audio;
using Garberex.Utility;
using DG.Tweening;

namespace Garberex.Tween {
    /// <summary>
    /// スライドする用の画面アニメーション
    /// </summary>
    public class PanelSlideAction : APanelAction {

        /// <summary>
        /// Access this only through panelTweenAlpha, which creates the component the first time it
        /// is used.
        /// </summary>
        TweenAlpha _panelTweenAlpha;
        /// <summary>
        /// The slide positions are local offsets: the panel enters from the right and leaves to the
        /// left.
        /// </summary>
        Vector3 fadeInPosition = new Vector3(1300,0,0);
        Vector3 completePosition = Vector3.zero;
        Vector3 fadeOutPosition = new Vector3(-1300, 0, 0);

        /// <summary>
        /// This duration is shared by the alpha tween and both DOLocalMove calls, so the fade and
        /// the slide end together.
        /// </summary>
        float fadeDuration = 0.3f;

        [SerializeField]
        string _PlaySeName = string.Empty;

        TweenAlpha panelTweenAlpha
        {
            get
            {
                if (_panelTweenAlpha == null)
                {
                    // The added tween is disabled at once, so it does not play before a show or
                    // close sets its from and to values.
                    _panelTweenAlpha = gameObject.AddComponent<TweenAlpha>();
                    _panelTweenAlpha.enabled = false;
                    _panelTweenAlpha.method = UITweener.Method.EaseOut;
                    _panelTweenAlpha.duration = fadeDuration;
                }
                return _panelTweenAlpha;
            }
        }

        /// <summary>
        /// 画面を出し始める時の処理(コンポーネントのAwake相当)
        /// </summary>
        public override void ShowPanelAction(System.Action OnComplate = null)
        {
            // Killing running tweens keeps a close that is interrupted by a show from still moving
            // the panel.
            transform.DOKill();

            if (!string.IsNullOrEmpty(_PlaySeName))
            { SingletonMonoBehaviour<AudioManager>.Instance.playSE(_PlaySeName); }

            panelTweenAlpha.from = 0;
            panelTweenAlpha.to = 1;
            // The callback hangs on the alpha tween, not the move, so OnComplate runs when the
            // fade ends.
            panelTweenAlpha.SetOnFinished(() => {

                if (OnComplate != null)
                { OnComplate(); }

                ShowPanelFinish();
            });
            // Resetting before enabling restarts the fade from its new from value, even if an
            // earlier run had finished.
            panelTweenAlpha.ResetToBeginning();
            panelTweenAlpha.enabled = true;
            // Showing snaps to the entry position before sliding; closing does not snap and slides
            // from wherever the panel is.
            transform.localPosition = fadeInPosition;
            transform.DOLocalMove(completePosition, fadeDuration);
        }

        /// <summary>
        /// 画面を出し終わった時の処理(最初のUpdate直前相当)
        /// </summary>
        void ShowPanelFinish()
        {
        }

        /// <summary>
        /// 画面を閉じ始める時の処理
        /// </summary>
        public override void ClosePanelAction(System.Action OnComplate = null)
        {
            // Any show slide still running is stopped so it does not fight the closing slide.
            transform.DOKill();

            if (!string.IsNullOrEmpty(_PlaySeName))
            { SingletonMonoBehaviour<AudioManager>.Instance.playSE(_PlaySeName, 0); }

            panelTweenAlpha.from = 1;
            panelTweenAlpha.to = 0;
            panelTweenAlpha.SetOnFinished(() => {

                if (OnComplate != null)
                { OnComplate(); }

                ClosePanelFinish();
            });
            panelTweenAlpha.ResetToBeginning();
            panelTweenAlpha.enabled = true;
            // The slide starts from the current position, which is the origin after a finished
            // show.
            transform.DOLocalMove(fadeOutPosition, fadeDuration);
        }

        /// <summary>
        /// 画面を閉じ終わった時の処理(ゲームオブジェクトが消える前相当)
        /// </summary>
        void ClosePanelFinish()
        {
            // The panel is deactivated only after the fade-out finishes and after OnComplate has
            // run.
            NGUITools.SetActive(gameObject, false);
        }
    }
}
