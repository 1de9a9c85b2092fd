/*
 * Loading overlay that sweeps a background sprite across the screen while fading it, shows or
 * fades a tips image, and slides a character in and out. Awake hides the sprite and the tips image
 * and parks the character at its offset. Start begins loading a random tips texture from an asset
 * bundle and sizes the sprite to the screen height. FadeIn widens the sprite from the right and
 * then shows a square. FadeOut hides the square, turns the sprite and shrinks it from the left.
 * Both fades return their coroutine so callers can wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garberex.Audio;
using Garberex.Utility;

namespace Garberex.Scene
{
    public class LoadingMaskSlide : ALoadingMask
    {
        [SerializeField]
        private UISprite _bgSprite;
        [SerializeField]
        private GameObject _bgSquare;
        [SerializeField]
        private float _tweenBgAlphaMin;
        [SerializeField]
        private float _tweenBgAlphaMax;
        [SerializeField]
        private GameObject _animationTarget;
        //TipsImageの格納先
        [SerializeField]
        private UITexture _TipsImage;
        //TargetCharaを格納するためのTransform
        [SerializeField]
        private Transform _TargetChara;
        //TargetCharaの横移動量
        [SerializeField]
        private Vector3 _TargetCharaTransitePosition;
        //TargetCharaの初期座標
        private Vector3 _target_chara_position_origin;

        [SerializeField]
        private float _tweenTime = 1f;
        [SerializeField]
        private float _animationRotateRate = 360f;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);

            // The sprite and tips image start invisible, so nothing shows before FadeIn.
            if (_bgSprite)
            {
                _bgSprite.alpha = 0f;
            }
            if (_TipsImage)
            {
                _TipsImage.alpha = 0f;
            }
            if (_TargetChara)
            {
                // The inspector position is saved as the resting point before the character is
                // moved away, and both fades place the character relative to this origin.
                _target_chara_position_origin = _TargetChara.transform.localPosition;
                _TargetChara.transform.localPosition = _TargetCharaTransitePosition;
            }
        }

        private void Start()
        {
            // The tips load runs without being awaited, so the mask can fade in before a tips
            // texture is assigned.
            StartCoroutine(loadTipsImage());

            if (AudioManager.Instance)
            {
                AudioManager.Instance.playSE("se06_map_symbol", 0.0f);
            }
            if (_bgSprite)
            {
                // Doubled half-height plus the border magnitude on each side; e.g. half-height 360
                // and border 20 give 760.
                _bgSprite.height = (Mathf.CeilToInt(getScreenHeight() + _bgSprite.border.magnitude) * 2);
            }
        }

        private void Update()
        {
            if (_animationTarget)
            {
                _animationTarget.transform.Rotate(new Vector3(0, 0, _animationRotateRate * Time.deltaTime));
            }
        }

        /// <summary>
        /// フェードイン
        /// </summary>
        public override Coroutine FadeIn()
        {
            return StartCoroutine(fadeIn());
        }
        private IEnumerator fadeIn()
        {
            if (null == _bgSprite)
            {
                yield break;
            }

            var start_position = _bgSprite.cachedTransform.localPosition;
            // Places the sprite half a screen width plus the border magnitude right of centre
            // before it widens.
            start_position.x = 0 + (getScreenWidth() + _bgSprite.border.magnitude);
            _bgSprite.cachedTransform.localPosition = start_position;
            _bgSprite.cachedTransform.Rotate(Vector3.forward, 0);
            _bgSprite.alpha = 1f;

            var time = 0.0f;
            do
            {
                var t = Mathf.Min(time / _tweenTime, 1.0f);
                var a = (1 - t) * (1 - t);
                var b = 2 * (1 - t) * t;
                var c = t * t;
                _bgSprite.alpha = a * _tweenBgAlphaMin + b * _tweenBgAlphaMax + c * _tweenBgAlphaMax;
                // Width eases from 0 to twice (half-width + border); e.g. half-width 640 and
                // border 20 give floor(0.75*660)*2 = 990 at t = 0.5 and 1320 at the end.
                _bgSprite.width = Mathf.FloorToInt(a * 0 + b * (getScreenWidth() + _bgSprite.border.magnitude) + c * (getScreenWidth() + _bgSprite.border.magnitude)) * 2;
                if (_TipsImage)
                {
                    // The weights sum to 1, so the tips image is fully opaque from the first frame
                    // of the fade-in.
                    _TipsImage.alpha = a * 1f + b * 1f + c * 1f;
                }
                if (_TargetChara)
                {
                    // Moves the character from origin + offset at t = 0 to the origin at t = 1.
                    _TargetChara.transform.localPosition = _target_chara_position_origin + (a * _TargetCharaTransitePosition + b * Vector3.zero + c * Vector3.zero);
                }

                time += Time.fixedDeltaTime;

                yield return null;
            } while (time < _tweenTime);

            yield return null;

            // The square appears only after the sweep ends, and fadeOut hides it before its own
            // sweep.
            _bgSquare.SetActive(true);
        }

        /// <summary>
        /// フェードアウト
        /// </summary>
        public override Coroutine FadeOut()
        {
            return StartCoroutine(fadeOut());
        }
        private IEnumerator fadeOut()
        {
            if (null == _bgSprite)
            {
                yield break;
            }

            _bgSquare.SetActive(false);

            var start_position = _bgSprite.cachedTransform.localPosition;
            // Starts on the opposite side, half a screen width plus twice the border left of
            // centre.
            start_position.x = 0 - (getScreenWidth() + _bgSprite.border.magnitude * 2);
            _bgSprite.cachedTransform.localPosition = start_position;
            // Rotate is relative, so each fade-out turns the sprite a further half turn about z.
            _bgSprite.cachedTransform.Rotate(Vector3.forward, 180);
            _bgSprite.alpha = 1f;

            var time = 0.0f;
            do
            {
                var t = Mathf.Min(time / _tweenTime, 1.0f);
                var a = (1 - t) * (1 - t);
                var b = 2 * (1 - t) * t;
                var c = t * t;
                _bgSprite.alpha = a * _tweenBgAlphaMax + b * _tweenBgAlphaMax + c * _tweenBgAlphaMin;
                // Width shrinks from 2*(half-width + 2*border) to 2*border; e.g. 640 and 20 give
                // 1360 down to 40.
                _bgSprite.width = Mathf.FloorToInt(_bgSprite.border.magnitude + a * (getScreenWidth() + _bgSprite.border.magnitude) + b * 0 + c * 0) * 2;
                if (_TipsImage)
                {
                    // Only weight a remains, so tips alpha falls as (1 - t)^2, from 1 to 0.
                    _TipsImage.alpha = a * 1f + b * 0f + c * 0f;
                }
                if (_TargetChara)
                {
                    // Carries on from the origin to origin - offset, so the character leaves on
                    // the side opposite to where it came in.
                    _TargetChara.transform.localPosition = _target_chara_position_origin - (a * Vector3.zero + b * Vector3.zero + c * _TargetCharaTransitePosition);
                }

                time += Time.fixedDeltaTime;

                yield return null;
            } while (time < _tweenTime);

            yield return null;
        }
        /// <summary>
        /// tipsImageの格納
        /// assetにexportされているものからrandomで取り出し
        /// </summary>
        /// <returns></returns>
        private IEnumerator loadTipsImage()
        {
            // Nothing is loaded when no AssetBundleManager instance exists.
            if (SingletonMonoBehaviour<AssetBundleManager>.Instance != null)
            {
                //ランダムにtextureに使用するAssetを選択
                int textureNo = UnityEngine.Random.Range(1, 20);
                // Range with int arguments excludes the upper bound, so the number is 1 to 19;
                // e.g. 7 gives the asset name tips_007.
                var filename = string.Format("{0}{1:000}", "tips_", textureNo);

                //非同期にAssetをロード
                AssetBundleLoadAssetOperation testureAssetRequest = AssetBundleManager.LoadAssetAsync("tips.unity3d", filename, typeof(Texture2D));

                // A null operation or a missing texture ends the load after a log message, and the
                // tips image keeps its current texture.
                if (testureAssetRequest == null)
                {
                    Debug.LogError("AssetBundleLoadAssetOperation is null: " + filename);
                    yield break;
                }

                //終了を待機
                yield return StartCoroutine(testureAssetRequest);

                //assetを取得
                Texture2D textureAsset = testureAssetRequest.GetAsset<Texture2D>();
                if (textureAsset == null)
                {
                    Debug.LogWarning("tipsImageを読み込めませんでした: " + filename);
                    yield break;
                }
                _TipsImage.mainTexture = textureAsset;
            }
        }
    }
}
