/*
 * Animates a panel opening and closing by pairing an NGUI alpha fade with a DOTween scale tween of
 * equal duration, optionally playing a sound effect first. Showing fades in while growing from
 * zero with an overshoot, and closing fades out while shrinking, then deactivates the GameObject.
 * Both directions reuse one lazily added TweenAlpha component.
 */
using UnityEngine;

using DG.Tweening;
using Garberex.Audio;
using Garberex.Utility;

namespace Garberex.Tween
{
    public class PanelPopupAction : APanelAction
    {
        TweenAlpha _panelTweenAlpha;

        /// <summary>
        /// Added on first use and left disabled until a show or close enables it; its duration is
        /// copied from fadeDuration only at creation.
        /// </summary>
        TweenAlpha panelTweenAlpha
        {
            get
            {
                if (_panelTweenAlpha == null)
                {
                    _panelTweenAlpha = gameObject.AddComponent<TweenAlpha>();
                    _panelTweenAlpha.enabled = false;
                    _panelTweenAlpha.method = UITweener.Method.EaseOut;
                    _panelTweenAlpha.duration = fadeDuration;
                }

                return _panelTweenAlpha;
            }
        }

        [SerializeField]
        string _PlaySeName = string.Empty;

        float fadeDuration = 0.3f;

        public override void ShowPanelAction(System.Action OnComplate = null)
        {
            // Stops this transform's running tweens so a show started mid-close does not compete
            // with the shrink.
            transform.DOKill();

            if (!string.IsNullOrEmpty(_PlaySeName))
            {
                SingletonMonoBehaviour<AudioManager>.Instance.playSE(_PlaySeName);
            }

            panelTweenAlpha.from = 0.0f;
            panelTweenAlpha.to = 1.0f;
            // Completion follows the alpha tween, which ends with the scale tween because both use
            // fadeDuration.
            panelTweenAlpha.SetOnFinished(() =>
            {                
                if (OnComplate != null)
                    OnComplate();

                ShowPanelFinish();
            });
            // Restarts the fade from its start value even if an earlier run left it finished.
            panelTweenAlpha.ResetToBeginning();
            panelTweenAlpha.enabled = true;

            transform.localScale = Vector3.zero;
            transform.DOScale(Vector3.one, fadeDuration).SetEase(Ease.OutBack);
        }

        void ShowPanelFinish()
        {
            
        }

        public override void ClosePanelAction(System.Action OnComplate = null)
        {
            transform.DOKill();

            if (!string.IsNullOrEmpty(_PlaySeName))
            {
                SingletonMonoBehaviour<AudioManager>.Instance.playSE(_PlaySeName);
            }

            panelTweenAlpha.from = 1.0f;
            panelTweenAlpha.to = 0.0f;
            panelTweenAlpha.SetOnFinished(() =>
            {
                if (OnComplate != null)
                    OnComplate();

                ClosePanelFinish();
            });
            panelTweenAlpha.ResetToBeginning();
            panelTweenAlpha.enabled = true;

            transform.DOScale(Vector3.zero, fadeDuration).SetEase(Ease.InBack);
        }

        void ClosePanelFinish()
        {
            // Runs after OnComplate, so that callback still sees the panel active.
            NGUITools.SetActive(gameObject, false);
        }
    }
}
