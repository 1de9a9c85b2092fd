/*
 * Shows a combo count as a centred row of digit sprites taken from a pool. show scales the row in
 * from 2x while fading alpha from 0 to 1. When that fade finishes, its callback starts outgoingCR,
 * which holds the row for 0.5 s and then fades it out. onFinish then releases the sprites and
 * hides the object. The single TweenAlpha serves both fades, and its onFinished callback carries
 * the chain from one phase to the next. Calling show again mid-animation stops the coroutine and
 * the scale tween and returns all sprites before it builds the new number.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Garberex.Battle.Effect {
    public class ComboCtrl : MonoBehaviour {

        /// <summary>
        /// The horizontal distance in local units between the centres of neighbouring digits.
        /// </summary>
        private const float DIGIT_WIDTH = 128f;
        private const float INCOMING_DURATION = 0.25f;
        private const float STILL_DURATION = 0.5f;
        private const float OUTGOING_DURATION = 0.25f;
        private const string NUMBER_SPRITE_BASE_NAME = "txt_combo_number_";
        private Vector3 START_SCALE = new Vector3(2, 2, 1);

        /// <summary> 各桁の数値表示Prefab </summary>
        [SerializeField]
        private UISprite comboNumberTemplate;
        /// <summary> 数値の下位桁から上位桁へ向かって並ぶSprite配列 </summary>
        private UISprite[] comboNumberArray;

        [SerializeField]
        private TweenAlpha alphaTweener;

        /// <summary>
        /// Pool of copies of comboNumberTemplate, built in Awake.
        /// </summary>
        private GameObjectPool<UISprite> numberSpritePool;
        private List<int> numberList = new List<int>() { Capacity = 4};

        private void Awake() {
            // The template is hidden so that only pooled copies are visible, and the whole object
            // stays inactive until show.
            numberSpritePool = new GameObjectPool<UISprite>(comboNumberTemplate.gameObject, 4);
            comboNumberTemplate.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// combo come x1  spriteName == "txt_combo_number_1"
        /// </summary>
        /// <param name="number"></param>
        private void createNumbers(int number) {
            // Digits are collected least significant first, and do/while makes 0 produce the
            // single digit "0". For example, 123 gives [3, 2, 1] and startPos = 128 * 2 / 2 = 128,
            // so the digits land at x = 128, 0 and -128 and read "123" centred on 0.
            numberList.Clear();
            do {
                var rest = number % 10;
                numberList.Add(rest);
                number = number / 10;
            } while (number != 0);

            var startPos = DIGIT_WIDTH * (numberList.Count - 1) / 2;
                
            for ( int i = 0, len = numberList.Count; i < len; i++) {
                var createdSprite = numberSpritePool.createObject();
                createdSprite.spriteName = NUMBER_SPRITE_BASE_NAME + numberList[i].ToString();
                createdSprite.transform.parent = comboNumberTemplate.transform.parent;
                createdSprite.transform.localScale = Vector3.one;
                createdSprite.transform.localPosition = new Vector3( startPos  - DIGIT_WIDTH * i, 0, 0);
            }
          
        }

        public void show(int number = 999) {
            // Clears any earlier run (the hold coroutine, the scale tween and the shown digits)
            // before anything is drawn again.
            StopAllCoroutines();
            transform.DOKill();
            numberSpritePool.releaseAll();
            gameObject.SetActive(true);
            createNumbers(number);
            transform.localScale = START_SCALE;
            transform.DOScale(Vector3.one, INCOMING_DURATION).SetEase(Ease.OutBack);
            alphaTweener.duration = INCOMING_DURATION;
            alphaTweener.from = 0f;
            alphaTweener.to = 1f;
            alphaTweener.SetOnFinished(onIncomingComplete);
            alphaTweener.PlayForward();
            alphaTweener.ResetToBeginning();
            alphaTweener.enabled = true;
        }

        private void onIncomingComplete() {
            // Clears this callback before the outgoing phase registers onFinish on the same
            // tweener.
            alphaTweener.onFinished.Clear();
            // 暫時表示
            StartCoroutine(outgoingCR());
        }

        private IEnumerator outgoingCR() {
            // The digits stay fully visible for 0.5 s, so a full run lasts about 0.25 + 0.5 + 0.25
            // = 1 s.
            yield return new WaitForSeconds(STILL_DURATION);
            alphaTweener.duration = OUTGOING_DURATION;
            alphaTweener.from = 1f;
            alphaTweener.to = 0f;
            alphaTweener.SetOnFinished(onFinish);
            alphaTweener.PlayForward();
            alphaTweener.ResetToBeginning();
            alphaTweener.enabled = true;
        }



        /// <summary>
        /// Last step of the chain: returns the digits to the pool, drops the callback and hides the
        /// display.
        /// </summary>
        private void onFinish() {
            numberSpritePool.releaseAll();
            alphaTweener.onFinished.Clear();
            gameObject.SetActive(false);
        }

    }
}
