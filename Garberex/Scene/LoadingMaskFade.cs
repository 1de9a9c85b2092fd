/*
 * Full-screen loading overlay that fades a background texture between two alpha levels and spins
 * an animation object every frame. It survives scene loads and sizes the texture to the screen on
 * Start. It also plays a sound effect when an AudioManager exists. FadeIn and FadeOut return the
 * running coroutine so a caller can yield until the fade ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garberex.Audio;

namespace Garberex.Scene
{
    public class LoadingMaskFade : ALoadingMask
    {
        [SerializeField]
        private UITexture _bgTexture;
        //明るさ下限
        [SerializeField]
        private float _tweenBgAlphaMin;
        //明るさ上限
        [SerializeField]
        private float _tweenBgAlphaMax;
        //アニメーション
        [SerializeField]
        private GameObject _animationTarget;
        //トゥイーン時間
        [SerializeField]
        private float _tweenTime = 1f;

        //アニメーション回転量
        [SerializeField]
        private float _animationRotateRate = 360f;

        private void Awake()
        {
            // Survives scene loads, so one instance can stay up while scenes change beneath it.
            DontDestroyOnLoad(gameObject);
        }

        private void Start()
        {
            if (_bgTexture)
            {
                _bgTexture.alpha = 0f;
                // The screen helpers return half-sizes, so doubling makes the texture span the
                // whole screen in UIRoot units.
                _bgTexture.width = getScreenWidth() * 2;
                _bgTexture.height = getScreenHeight() * 2;
            }
            if (AudioManager.Instance)
            {
                AudioManager.Instance.playSE("se06_map_symbol", 0.0f);
            }
        }

        private void Update()
        {
            // Turns the target about z at _animationRotateRate degrees per second; e.g. 360 gives
            // one turn per second at any frame rate.
            _animationTarget.transform.Rotate(new Vector3(0, 0, _animationRotateRate * Time.deltaTime));
        }

        public override Coroutine FadeIn()
        {
            return StartCoroutine(fadeIn());
        }

        private IEnumerator fadeIn()
        {
            // With no texture the coroutine ends at once, so a caller yielding on FadeIn continues
            // immediately.
            if (null == _bgTexture)
            {
                yield break;
            }

            var time = 0.0f;
            do
            {
                // a, b and c are quadratic Bézier weights that always sum to 1. With control
                // points Min, Max, Max, alpha eases from Min toward Max; e.g. t = 0.5 gives
                // 0.25*Min + 0.75*Max.
                var t = Mathf.Min(time / _tweenTime, 1.0f);
                var a = (1 - t) * (1 - t);
                var b = 2 * (1 - t) * t;
                var c = t * t;
                _bgTexture.alpha = a * _tweenBgAlphaMin + b * _tweenBgAlphaMax + c * _tweenBgAlphaMax;

                // Time advances by the fixed timestep once per rendered frame, so a fade lasts
                // about _tweenTime/fixedDeltaTime frames whatever the frame rate; e.g. 1/0.02
                // gives 50 frames.
                time += Time.fixedDeltaTime;

                yield return null;
            } while (time < _tweenTime);

            yield return null;
        }

        public override Coroutine FadeOut()
        {
            return StartCoroutine(fadeOut());
        }

        private IEnumerator fadeOut()
        {
            if (null == _bgTexture)
            {
                yield break;
            }

            var time = 0.0f;
            do
            {
                var t = Mathf.Min(time / _tweenTime, 1.0f);
                var a = (1 - t) * (1 - t);
                var b = 2 * (1 - t) * t;
                var c = t * t;
                // Control points Max, Max, Min keep alpha near Max at first and drop it to Min
                // late; e.g. t = 0.5 gives 0.75*Max + 0.25*Min.
                _bgTexture.alpha = a * _tweenBgAlphaMax + b * _tweenBgAlphaMax + c * _tweenBgAlphaMin;

                time += Time.fixedDeltaTime;

                yield return null;
            } while (time < _tweenTime);

            yield return null;
        }
    }
}
