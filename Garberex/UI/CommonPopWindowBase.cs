/*
 * Base for pop-up windows that grow in and shrink out. Showing plays the open sound, fades alpha 0
 * to 1 and scales from 0.1 to 1 with an overshooting ease over 0.25 seconds. Closing fades out
 * while stretching X to 2 and Y to fadeOutScaleY, then destroys the object when the fade ends.
 * ConnectionCommonDialog and BeginnerPopWindow close through onClose.
 */
using UnityEngine;
using DG.Tweening;

namespace Garberex.UI
{
    public class CommonPopWindowBase : MonoBehaviour
    {
        /// <summary>
        /// Set as soon as onClose starts the close animation, before the object is destroyed.
        /// </summary>
        public bool isClosed { get; protected set; }
        public Garberex.Utility.Delegate.VoidDelegate onShowTweenCompleteCallback = null;

        private TweenAlpha _popTweenAlpha = null;

        [SerializeField]
        private string _popOpenSeName = "se04_dialog";

        [SerializeField]
        private string _popCloseSeName = "se04_dialog";

        private float fadeDuration = 0.25f;
        private float fadeInScale = 0.1f;
        private float fadeOutScaleX = 2.0f;
        /// <summary>
        /// Has no initializer, so it is 0 and the close tween flattens the window vertically.
        /// </summary>
        private float fadeOutScaleY;

        public void onShow()
        {
            ShowPopAction();
        }

        public void onClose()
        {
            this.ClosePopAction();
            isClosed = true;
        }

        private TweenAlpha popTweenAlpha
        {
            get
            {
                // Added once on first use and kept disabled until a show or close enables it.
                if (_popTweenAlpha == null)
                {
                    _popTweenAlpha = this.gameObject.AddComponent<TweenAlpha>();
                    _popTweenAlpha.enabled = false;
                    _popTweenAlpha.method = UITweener.Method.EaseOut;
                    _popTweenAlpha.duration = this.fadeDuration;
                }

                return _popTweenAlpha;
            }
        }


        public void ShowPopAction()
        {
            if (!string.IsNullOrEmpty(this._popOpenSeName))
            {
                Garberex.Utility.SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.playSE(this._popOpenSeName);
            }

            this.popTweenAlpha.from = 0.0f;
            this.popTweenAlpha.to = 1.0f;
            // The alpha tween, not the scale tween, triggers the completion callback; both last
            // fadeDuration.
            this.popTweenAlpha.SetOnFinished(this.ShowPanelFinish);
            this.popTweenAlpha.ResetToBeginning();
            this.popTweenAlpha.enabled = true;
            this.transform.localScale = new Vector3(this.fadeInScale, this.fadeInScale, this.fadeInScale);
            this.transform.DOScale(1.0f, this.fadeDuration).SetEase(Ease.OutBack);
        }

        private void ShowPanelFinish()
        {
			if( onShowTweenCompleteCallback != null ) {
				onShowTweenCompleteCallback();
			}
        }

        public void ClosePopAction()
        {
            // Killing the transform's tweens stops a running open scale before the close scales
            // start.
            this.transform.DOKill();

            if (!string.IsNullOrEmpty(this._popCloseSeName))
            {
                Garberex.Utility.SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.playSE(this._popCloseSeName);
            }

            this.popTweenAlpha.from = 1.0f;
            this.popTweenAlpha.to = 0.0f;
            // Destroy runs when the alpha fade finishes; SetOnFinished replaces the show callback
            // if the open fade was still running.
            this.popTweenAlpha.SetOnFinished(this.ClosePopFinish);
            this.popTweenAlpha.ResetToBeginning();
            this.popTweenAlpha.enabled = true;
            this.transform.DOScaleX(this.fadeOutScaleX, this.fadeDuration).SetEase(Ease.OutCubic);
            this.transform.DOScaleY(this.fadeOutScaleY, this.fadeDuration).SetEase(Ease.OutCubic);
        }

        private void ClosePopFinish()
        {
            Destroy(this.gameObject);
        }
    }
}
