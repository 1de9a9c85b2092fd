/*
 * Slides the board panel in and out with DOTween. Awake records the placed position and a start
 * point 1200 units lower. incoming activates the object and tweens it up to the placed position;
 * outgoing tweens it back down and deactivates it when that tween ends. isActive changes as soon
 * as either tween starts and blocks repeated calls in the same direction.
 */
using UnityEngine;
using DG.Tweening;
using Garberex.Utility;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Battle {
    /// <summary>
    /// バトル画面での盤面ウィンドウのインアウト処理を担当します。
    /// </summary>
    public class BoardPanel : MonoBehaviour {

        private Vector3 originalPos;
        private Vector3 incomingPos;

        void Awake() {
            this.originalPos = this.transform.localPosition;
            this.incomingPos = this.originalPos;
            this.incomingPos.y -= 1200;
        }
        /// <summary>
        /// 表示されていますか？
        /// </summary>
        public bool isActive { get; private set; }

        /// <summary>
        /// 盤面ウィンドウを初期位置にリセットする。
        /// </summary>
        public void resetPosToIncoming() {
            // Moves the panel to the start point at once, with no tween, so the next incoming
            // slides up from there.
            this.gameObject.SetActive(false);
            this.transform.localPosition = this.incomingPos;
            this.isActive = false;
        }
        /// <summary>
        /// 表示する。
        /// </summary>
        public void incoming(float duration) {
            if (this.isActive) {
                Debug.Log("BoardPanel は表示済みです");
                return;
            }
            this.gameObject.SetActive(true);
            // Kills a running outgoing tween without completing it, so its OnComplete cannot
            // deactivate the panel after it has been shown again.
            this.transform.DOKill();
            // With snapping on, the tween rounds positions to whole numbers while moving.
            this.transform.DOLocalMove(this.originalPos, duration, true)
                .SetEase(DG.Tweening.Ease.OutCubic);

            this.isActive = true;
        }
        /// <summary>
        /// 非表示にする。
        /// </summary>
        public void outgoing(float duration) {
            if (!this.isActive) {
                Debug.Log("BoardPanel は既に非表示です");
                return;
            }
            // トゥイーン終了時のコールバックで非表示にしています。
            this.transform.DOKill();
            this.transform.DOLocalMove(this.incomingPos, duration, true)
                .SetEase(DG.Tweening.Ease.InCubic)
                .OnComplete(onOutgoingComplete);

            // Set when the tween starts rather than when it ends, so incoming can interrupt the
            // slide partway.
            this.isActive = false;
        }
        /// <summary>
        /// アウトゴーイング（非表示にする）処理完了時のコールバック
        /// </summary>
        private void onOutgoingComplete() {
            this.gameObject.SetActive(false);
        }
    }
}
