/*
 * Opens and closes a dialog by running an NGUI alpha tween and a DOTween scale tween together over
 * the same duration, with a sound on each. Both directions first kill any scale tween on the
 * transform and reset the alpha tween. That lets a close started mid-open, or the reverse, take
 * over from the running animation. The closing action runs from the alpha tween's finished
 * callback, so hiding or destroying waits until the fade ends.
 */
using UnityEngine;

using DG.Tweening;
using Garberex.Audio;
using Garberex.Utility;

namespace Garberex.Tween
{
    /// <summary>
    /// ダイアログの開閉アニメーション。
    /// 開く時は 0.1 倍から拡大しながらフェードイン、閉じる時は縮小しながらフェードアウトし、
    /// フェードが終わってから非表示または破棄する。
    /// </summary>
    public class DialogAction : MonoBehaviour
    {
        TweenAlpha _dialogTweenAlpha;

        /// <summary>
        /// 初回に追加し、開閉の時だけ有効にする
        /// </summary>
        TweenAlpha dialogTweenAlpha
        {
            get
            {
                if (_dialogTweenAlpha == null)
                {
                    // Created on first access and left disabled until an open or close enables it.
                    _dialogTweenAlpha = gameObject.AddComponent<TweenAlpha>();
                    _dialogTweenAlpha.enabled = false;
                    _dialogTweenAlpha.method = UITweener.Method.EaseOut;
                    // Uses the same duration as the scale tweens, so fade and scale end together.
                    _dialogTweenAlpha.duration = fadeDuration;
                }
                return _dialogTweenAlpha;
            }
        }

        [SerializeField]
        string _PlayOpenSeName = "se04_dialog";

        [SerializeField]
        string _PlayCloseSeName = "se04_dialog";

        float fadeDuration = 0.25f;
        Vector3 fadeInScale = new Vector3(0.1f, 0.1f, 0.1f);

        /// <summary>
        /// ダイアログを開く
        /// </summary>
        public void OpenTween()
        {
            transform.DOKill();
            PlaySE(_PlayOpenSeName);

            dialogTweenAlpha.from = 0.0f;
            dialogTweenAlpha.to = 1.0f;
            // 閉じる時の終了処理が残らないように置き換える
            dialogTweenAlpha.SetOnFinished(OpenTweenFinish);
            // Puts the tween back at its start so it replays with the new from and to values.
            dialogTweenAlpha.ResetToBeginning();
            dialogTweenAlpha.enabled = true;

            // Starts at 0.1 scale and grows to 1; OutBack briefly overshoots past 1 before
            // settling.
            transform.localScale = fadeInScale;
            transform.DOScale(Vector3.one, fadeDuration).SetEase(Ease.OutBack);
        }

        void OpenTweenFinish()
        {
        }

        /// <summary>
        /// ダイアログを閉じる。isDeactivate が true なら閉じ終わった後に非アクティブにする
        /// </summary>
        public void CloseTween(bool isDeactivate)
        {
            StartCloseTween(() =>
            {
                if (isDeactivate)
                {
                    NGUITools.SetActive(gameObject, false);
                }
            });
        }

        /// <summary>
        /// ダイアログを閉じ、閉じ終わった後に破棄する
        /// </summary>
        public void CloseTweenWithDestroy()
        {
            StartCloseTween(() =>
            {
                // Destroy はフレーム終わりなので先に隠す
                NGUITools.SetActive(gameObject, false);
                NGUITools.Destroy(gameObject);
            });
        }

        void StartCloseTween(EventDelegate.Callback onFinished)
        {
            transform.DOKill();
            PlaySE(_PlayCloseSeName);

            dialogTweenAlpha.from = 1.0f;
            dialogTweenAlpha.to = 0.0f;
            dialogTweenAlpha.SetOnFinished(onFinished);
            dialogTweenAlpha.ResetToBeginning();
            dialogTweenAlpha.enabled = true;

            // InBack grows slightly before shrinking to zero; the callback set above runs when the
            // fade finishes.
            transform.DOScale(Vector3.zero, fadeDuration).SetEase(Ease.InBack);
        }

        void PlaySE(string seName)
        {
            // An empty name set in the inspector turns that sound off.
            if (!string.IsNullOrEmpty(seName))
            {
                SingletonMonoBehaviour<AudioManager>.Instance.playSE(seName);
            }
        }
    }
}
