/*
 * Shows a round counter for a battle: a label, one pointer sprite and one progress bar per round,
 * slid in and out by a single position tween. show clamps its inputs to the number of pointers,
 * stores them, redraws pointers and bars through ready, then optionally plays the slide-in. hide
 * either slides out and deactivates when the tween finishes, or deactivates at once. startProgress
 * fills the current round's bar with DOTween and, once it is full, reveals the next pointer.
 * roundLength and currentRound are set only by show, so startProgress works on whatever round show
 * last stored.
 */
using DG.Tweening;
using Garberex.Utility;
using Garberex.Utility.NotEditor;
using UnityEngine;
using Debug = Garberex.Utility.NotEditor.Debug;


namespace Garberex.Battle.UI {
	// ------------------------------------------------------------

	public class RoundIndicator : SingletonMonoBehaviour<RoundIndicator> {

		[SerializeField]
		private UILabel				labelRound;

		[SerializeField]
		private UISprite[]			roundPointerArray;

		[SerializeField]
		private UIProgressBar[]		roundProgressBarArray;

		// ------------------------------------------------------------

		[SerializeField]
		private TweenPosition		incomingTweener;

		// ------------------------------------------------------------

		private int					roundLength;
		private int					currentRound;

		// ------------------------------------------------------------

		public override void Awake () {
			base.Awake();

			// The indicator starts hidden; ready is what turns it back on.
			gameObject.SetActive(false);
		}

		// ================================================================
		// UI
		// ================================================================

		private void clear () {
			// clear hides every pointer and bar so that ready can re-enable exactly the ones up to
			// the current round.
			foreach (UISprite roundPointer in roundPointerArray) {
				roundPointer.gameObject.SetActive(false);
			}

			foreach (UIProgressBar roundProgressBar in roundProgressBarArray) {
				roundProgressBar.gameObject.SetActive(false);
			}
		}

		private void ready () {
			clear();

			// Inclusive loop: for currentRound 1 it shows pointers 0 and 1, fills bar 0 and
			// empties bar 1. It indexes roundProgressBarArray with the same i, so that array must
			// be at least as long as the pointers in use.
			for (int i = 0; i <= currentRound; i++) {
				roundPointerArray[i].gameObject.SetActive(true);
				UIProgressBar progressBar = roundProgressBarArray[i];
				progressBar.gameObject.SetActive(true);
				if (i < currentRound) {
					progressBar.value = 1f;
				}
				else {
					progressBar.value = 0f;
				}
			}

			// Rounds are zero-based inside and one-based on screen: roundLength 3 with
			// currentRound 1 reads 2 / 3.
			labelRound.text = string.Format("ラウンド {0} / {1}", currentRound+1, roundLength);

			gameObject.SetActive(true);
		}

		// ================================================================
		// 画面登場
		// ================================================================


		public void show (int roundLength, int currentRound, float incomingDuration) {

			// Out-of-range values are logged and clamped to the pointer count. With 3 pointers, 5
			// rounds becomes 3 and a currentRound of 4 becomes 2.
			if (roundLength > roundPointerArray.Length) {
				Debug.LogError("対応ラウンド数ではありません: " + roundLength);
				roundLength = roundPointerArray.Length;
			}
			if (currentRound >= roundPointerArray.Length) {
				Debug.LogError("対応ラウンド数ではありません: " + currentRound);
				currentRound = roundPointerArray.Length - 1;
			}


			this.roundLength	= roundLength;
			this.currentRound	= currentRound;

			ready();

			// A duration of zero or less shows the indicator in place without tweening.
			if (incomingDuration > 0f) {
				incoming(incomingDuration);
			}

		}

		// ------------------------------------------------------------

		private void incoming (float duration) {
			incomingTweener.duration = duration;
			incomingTweener.method = UITweener.Method.EaseOut;
			// Clearing the finish handlers drops any onHideComplete left by an earlier outgoing,
			// so the indicator is not deactivated right after it slides in.
			incomingTweener.onFinished.Clear();
			incomingTweener.PlayForward();
			incomingTweener.ResetToBeginning();
		}

		// ================================================================
		// 画面終了
		// ================================================================

		public void hide (float outgoingDuration) {


			if (outgoingDuration > 0f) {
				outgoing(outgoingDuration);
			} else {
				gameObject.SetActive(false);
			} 
			
		}

		// ------------------------------------------------------------

		private void outgoing (float duration) {
			incomingTweener.duration = duration;
			// The slide-out reuses the slide-in tweener played backwards, and onHideComplete
			// deactivates the object only after that finishes.
			incomingTweener.AddOnFinished(onHideComplete);
			incomingTweener.PlayReverse();
			incomingTweener.ResetToBeginning();
			incomingTweener.method = UITweener.Method.EaseIn;
		}

		private void onHideComplete () {
			gameObject.SetActive(false);
		}

		// ------------------------------------------------------------

		// ================================================================
		// ラウンド進行
		// ================================================================

		public void startProgress(float duration) {


			// Tweens a value from 0 to 1 over duration, sending each step to onProgress and the
			// end to onComplete. currentRound is not advanced here.
			DOTween.To(onProgress, 0, 1, duration)
				.SetEase(Ease.InOutQuad)
				.OnComplete(onComplete)
				;
		}

		// ------------------------------------------------------------

		private void onProgress (float value) {
			roundProgressBarArray[currentRound].value = value;
		}

		private void onComplete () {
			Debug.Log("ラウンド進行バー完了");

			// On the last pointer there is no next one, so nothing is revealed.
			if (currentRound + 1 < roundPointerArray.Length) {
				roundPointerArray[currentRound + 1].gameObject.SetActive(true);
			}
		}

		// ------------------------------------------------------------


	}

}
