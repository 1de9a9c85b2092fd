/*
 * Animates a panel in and out: showing slides it from x=1300 to the origin while fading alpha 0 to
 * 1, and closing slides it to x=-1300 while fading to 0 and then destroys the object. Both moves
 * run on DOTween and last 0.3 seconds. Completion is driven by an NGUI TweenAlpha added lazily,
 * whose finish callback runs the caller's action and then either the show callback or Destroy.
 */
using UnityEngine;
using DG.Tweening;

namespace Garberex.UI
{
	public class CommonPanelSlideBase : MonoBehaviour 
	{
		/// <summary>
		/// Set as soon as closing starts, not when the object is destroyed.
		/// </summary>
		public bool isClosed { get; protected set; }
		public Garberex.Utility.Delegate.VoidDelegate onShowTweenCompleteCallback = null;

		private TweenAlpha _panelTweenAlpha = null;
        
        [SerializeField]
        private string _slideInSeName = "se04_dialog";

        [SerializeField]
        private string _slideOutSeName = "se04_dialog";

        private Vector3 fadeInPosition = new Vector3(1300, 0, 0);
        private Vector3 completePosition = Vector3.zero;
        private Vector3 fadeOutPosition = new Vector3(-1300, 0, 0);
        private float fadeDuration = 0.3f;

		public void onShow()
		{
			ShowPanelAction();
		}
		
		public void onClose()
		{
            this.ClosePanelAction();
            isClosed = true;
        }

        private TweenAlpha panelTweenAlpha
        {
            get
            {
                // Created once and left disabled so it does not play until a show or close enables
                // it.
                if (_panelTweenAlpha == null)
                {
                    _panelTweenAlpha = this.gameObject.AddComponent<TweenAlpha>();
                    _panelTweenAlpha.enabled = false;
                    _panelTweenAlpha.method = UITweener.Method.EaseOut;
                    _panelTweenAlpha.duration = this.fadeDuration;
                }

                return _panelTweenAlpha;
            }
        }

        public void ShowPanelAction(System.Action OnComplate = null)
        {
            // Stops any running move, so a close can interrupt a show and the reverse.
            this.transform.DOKill();

            if (!string.IsNullOrEmpty(this._slideInSeName))
            {
                Garberex.Utility.SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.playSE(this._slideInSeName);
            }

            this.panelTweenAlpha.from = 0.0f;
            this.panelTweenAlpha.to = 1.0f;
            // SetOnFinished replaces the earlier finish callback, so a close started mid-show
            // drops the show's completion.
            this.panelTweenAlpha.SetOnFinished(() =>
            {
                if (OnComplate != null)
                {
                    OnComplate();
                }
                this.ShowPanelFinish();
            });
            // Rewinding before enabling makes the fade start at the from value even when the tween
            // is reused.
            this.panelTweenAlpha.ResetToBeginning();
            this.panelTweenAlpha.enabled = true;
            this.transform.localPosition = this.fadeInPosition;
            this.transform.DOLocalMove(this.completePosition, this.fadeDuration);
        }

        private void ShowPanelFinish()
        {
			if( onShowTweenCompleteCallback != null ) {
				onShowTweenCompleteCallback();
			}
        }

        public void ClosePanelAction(System.Action OnComplate = null)
        {
            this.transform.DOKill();

            if (!string.IsNullOrEmpty(this._slideOutSeName))
            {
                Garberex.Utility.SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.playSE(this._slideOutSeName);
            }

            this.panelTweenAlpha.from = 1.0f;
            this.panelTweenAlpha.to = 0.0f;
            this.panelTweenAlpha.SetOnFinished(() =>
            {
                if (OnComplate != null)
                {
                    OnComplate();
                }
                this.ClosePanelFinish();
            });
            this.panelTweenAlpha.ResetToBeginning();
            this.panelTweenAlpha.enabled = true;
            // No start position is set, so the slide-out begins wherever the panel currently is.
            this.transform.DOLocalMove(this.fadeOutPosition, this.fadeDuration);
        }

        private void ClosePanelFinish()
        {
            Destroy(this.gameObject);
        }
    }
}
