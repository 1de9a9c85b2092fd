/*
 * Drives a slide-in message dialog for battle: showMessage types text out one character at a time,
 * and showMessageArray runs it once per string. The single TweenPosition created in Awake handles
 * the slide in from x 1080, and with its endpoints swapped, the slide back out. onTweenComplete
 * clears isTweening and hides the object after an outward slide. isDisplaying records whether the
 * dialog is on screen, so only the first message slides in. isClicked is set by onClick and read
 * and reset by the wait coroutines.
 */
using UnityEngine;
using System.Collections;
using Garberex.Audio;
using Garberex.Const;
using Garberex.Utility;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Battle
{
    public class BattleTokinmaruDialog : MonoBehaviour
    {
        /// <summary>
        /// Lower bound in seconds per typed character. Each wait yields at least one frame, so at
        /// 60 frames per second a character takes two frames (0.0167, then 0.033, which passes
        /// 0.02).
        /// </summary>
        private const float TEXT_WAIT = 0.02f;
        private const float DIALOG_WAIT = 2f;
        private const string DEFAULT_SE = "se01_ok";

        [SerializeField] private UISprite tokinmaruSprite;
        [SerializeField] private UILabel tokinmaruLabel;
        [SerializeField] private GameObject buttonFull;
        [SerializeField] private GameObject nextIndicator;
        [SerializeField] private TweenAlpha alphaTweener;

        /// <summary>
        /// True from the start of a slide in until an outward slide or a fade finishes; while it is
        /// set, showMessage skips the entrance.
        /// </summary>
        private bool isDisplaying = false;
        private TweenPosition tween;
        /// <summary>
        /// Set when a slide starts and cleared by onTweenComplete; showMessage polls it so a new
        /// entrance waits for a slide still running.
        /// </summary>
        private bool isTweening;
        private bool isIncoming;
        /// <summary>
        /// Cleared at the start of every waitForTimeupOrClick, so only clicks during the current
        /// wait count; it stays true afterwards for callers to read.
        /// </summary>
        private bool isClicked;

        private void Awake()
        {
            NotEditor.Debug.Log("BattleTokinmaruDialog:Awake!!");

            // Created disabled so it only plays when incoming or outgoing enable it;
            // onTweenComplete disables it again.
            tween = this.gameObject.AddComponent<TweenPosition>();
            tween.enabled = false;
            tween.method = UITweener.Method.EaseOut;
            tween.duration = 0.25f;
            tween.SetOnFinished(onTweenComplete);

            this.gameObject.SetActive(false);
        }

        public void onClick()
        {
            NotEditor.Debug.Log("clicked");
            isClicked = true;
        }

        public void changeToUltimateTokinmaru()
        {
            if (tokinmaruSprite == null)
            {
                return;
            }
            tokinmaruSprite.spriteName = "tokinmaru2";
        }

        /// <summary>
        /// Ends on a click or once the summed frame time reaches waitTime; resetting isClicked
        /// first keeps an earlier click from ending this wait.
        /// </summary>
        private IEnumerator waitForTimeupOrClick(float waitTime)
        {
            isClicked = false;
            float currentTime = 0;
            while (!isClicked && currentTime < waitTime)
            {
                currentTime += Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// トキが一定秒数もしくはクリックを待ちながら複数メッセージを表示し続けます（2秒経過で次候補、クリックで全文表示・次候補移行）
        /// </summary>
        /// <param name="stringArray">格納された複数文字列を1つずつ表示します</param>
        /// <param name="isWaitForClickEnabled">メッセージをクリック待機表示するかしないか</param>
        public IEnumerator showMessageArray(string[] stringArray, bool isWaitForClickEnabled)
        {
            if (!isDisplaying)
            {
                this.gameObject.SetActive(true);
            }

            foreach (string message in stringArray)
            {
                // isOutgoingEnabled is false here, so the dialog stays on screen between messages.
                yield return StartCoroutine(showMessage(message, true, isWaitForClickEnabled, false, false));
                // 全文表示していない場合は2秒待つか何かクリックを待つ
                if (!isClicked)
                {
                    // isClicked still holds the result of the last character's wait, so a click
                    // that completed the text skips this pause.
                    yield return StartCoroutine(waitForTimeupOrClick(DIALOG_WAIT));
                }
            }
        }

        /// <summary>
        /// トキがメッセージを表示し、トキ画像の入場移動を行います。
        /// </summary>
        public IEnumerator showMessage(string messageText, bool isCenter = true, bool isWaitForClickEnabled = false, bool isOutgoingEnabled = false, bool isNextIndicatorEnabled = false)
        {
            NotEditor.Debug.Log("ときんまる: " + messageText);

            // 表示内容リセット
            tokinmaruLabel.text = string.Empty;
            enableNextIndicator(false);
            // クリック用ボタン
            if (isWaitForClickEnabled)
            {
                buttonFull.SetActive(true);
            }
            else
            {
                buttonFull.SetActive(false);
            }

            // Tween終了待機
            while (isTweening)
            {
                yield return null;
            }

            // 入場
            if (!isDisplaying)
            {
                incoming(isCenter);
            }

            // Tween終了待機
            while (isTweening)
            {
                yield return null;
            }

            // 全文表示カウント。クリックしたら全体表示する
            int current = 0;
            int last = messageText.Length;
            // Shows growing prefixes: for "abc" the label reads "a", "ab", then "abc". A click
            // during any wait jumps current to the length, which shows the full text and ends the
            // loop.
            while (current < last)
            {
                tokinmaruLabel.text = messageText.Substring(0, current + 1);
                yield return StartCoroutine(waitForTimeupOrClick(TEXT_WAIT));
                if (isClicked)
                {
                    current = messageText.Length;
                    tokinmaruLabel.text = messageText;
                }
                current++;
            }

            // 続くメッセージのインジケータ
            if (isNextIndicatorEnabled)
            {
                enableNextIndicator(true);
            }

            // クリック待機
            if (isWaitForClickEnabled)
            {
                while (!isClicked)
                {
                    yield return null;
                }
                buttonFull.SetActive(false);

                // The sound is skipped when no AudioManager instance exists.
                if (SingletonMonoBehaviour<AudioManager>.Instance != null)
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.playSE(DEFAULT_SE, 0f);
                }
            }

            // メッセージ終了から退場
            if (isOutgoingEnabled)
            {
                outgoing();
            }
        }

        /// <summary>
        /// isIncoming is false only after an outward slide, so only then is the dialog marked
        /// hidden and deactivated.
        /// </summary>
        private void onTweenComplete()
        {
            isTweening = false;
            tween.enabled = false;
            if (isIncoming == false) {
                isDisplaying = false;
                this.gameObject.SetActive(false);
            }
        }

        private void incoming(bool isCenter)
        {
            // This only logs; the new slide still replaces the running one.
            if (isTweening)
            {
                NotEditor.Debug.LogError("前回の Tween が完了していません");
            }
            isDisplaying = true;

            isTweening = true;
            isIncoming = true;

            this.gameObject.SetActive(true);
            // The rest position is the origin, or y 600 when not centred, and the start is 1080 to
            // the right: for example (1080, 600, 0) to (0, 600, 0) over 0.25 seconds with ease
            // out.
            Vector3 startPos = Vector3.zero;
            if (isCenter == false)
            {
                startPos.y = 600f;
            }

            Vector3 outPos = startPos;
            outPos.x = 1080f;

            tween.from = outPos;
            tween.to = startPos;
            tween.ResetToBeginning();
            tween.enabled = true;
        }

        public void outgoing()
        {
            if (!isDisplaying)
            {
                NotEditor.Debug.Log("ときんまるダイアログは表示されていません");
                return;
            }

            if (isTweening)
            {
                NotEditor.Debug.LogError("前回の Tween が完了していません");
            }

            isTweening = true;
            isIncoming = false;

            // Swaps the endpoints left by incoming, so the dialog moves from its rest position
            // back off to the right.
            Vector3 to = tween.from;
            tween.from = tween.to;
            tween.to = to;

            tween.ResetToBeginning();
            tween.enabled = true;
        }

        /// <summary>
        /// トキをフェードアウト
        /// </summary>
        public void fadeout(float duration)
        {
            alphaTweener.duration = duration;
            alphaTweener.SetOnFinished(onFadeoutComplete);
            alphaTweener.ResetToBeginning();
            alphaTweener.enabled = true;
        }

        public void onFadeoutComplete()
        {
            // Clearing isDisplaying makes the next showMessage slide in again.
            isDisplaying = false;
            alphaTweener.ResetToBeginning();
            this.gameObject.SetActive(false);
        }

        private void enableNextIndicator(bool enable)
        {
            nextIndicator.SetActive(enable);
        }
    }
}
