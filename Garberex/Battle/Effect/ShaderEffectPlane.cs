/*
 * Places a plane just past the effect camera's near clip so it fills the view, and shows a render
 * texture on it through swappable materials. getRenderTexture creates the screen-sized texture on
 * first use. changeMaterial carries that texture over to the boss or zako material.
 * startVanishingCR enables the capture camera and the effect layer, drives the shader's
 * "_ProgressValue" from 0 towards 1 each frame, and turns both off again when it ends. isVanishing
 * blocks overlapping runs.
 */
using System.Collections;
using Garberex.Utility;
using UnityEngine;

namespace Garberex.Battle.Effect {
    /// <summary>
    /// シェーダーを掛ける対象の Plane Prefab にアタッチするスクリプトです
    /// </summary>
    public class ShaderEffectPlane : Garberex.Utility.SingletonMonoBehaviour<ShaderEffectPlane> {
        /// <summary> エフェクトレイヤー </summary>
        [SerializeField]
        private GameObject effectLayer;
        [SerializeField]
        private Camera effectCamera;
        [SerializeField]
        private MeshRenderer meshRenderer;
        [SerializeField]
        private Material activeMaterial;
        [SerializeField]
        private Material zakoMaterial;
        [SerializeField]
        private Material bossMaterial;

        private RenderTexture renderTexture;

        public bool isVanishing { get; private set; }

        public override void Awake() {
            base.Awake();
        }

        private void Start() {
            // Placing the plane 0.01 past the near clip puts it in front of everything else this
            // camera renders.
            float distance = effectCamera.nearClipPlane+0.01f;
            transform.position = effectCamera.transform.position + effectCamera.transform.forward*distance;
            // LookAt aims the local forward axis at the camera. The 90° turn about x then points
            // local up at the camera, so a surface lying in the local XZ plane faces the view.
            transform.LookAt(effectCamera.transform);
            transform.Rotate(90, 0, 0);
            // Planeはデフォルトで1メートル四方の大きさ(スケール未指定のときのスケールは1)
            float planeSize = Mathf.Tan(effectCamera.fieldOfView * Mathf.Deg2Rad * 0.5f) * distance * 2.0f/10.0f;
            transform.localScale = new Vector3(planeSize * effectCamera.aspect, 1, planeSize);

            isVanishing = false;
            effectLayer.SetActive(false);
        }

        /// <summary>
        /// レンダーテクスチャー。
        /// 初めて呼ぶときにRenderTextureを作る。
        /// </summary>
        /// <returns></returns>
        public RenderTexture getRenderTexture() {
            // The texture is created once, at the screen size current at that moment, with a
            // 24-bit depth buffer.
            if (renderTexture == null) {
                renderTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
                renderTexture.Create();
                meshRenderer.material.mainTexture = renderTexture;
            }
            return renderTexture;
        }

        /// <summary>
        /// renderTexture is null until getRenderTexture has run, so a material switched before that
        /// gets no captured image.
        /// </summary>
        private void changeMaterial(Material material) {
            if (material != meshRenderer.material) {
                meshRenderer.material = material;
                material.mainTexture = renderTexture;
                activeMaterial = material;
            }
        }
        /// <summary>
        /// 破壊演出を行う。
        /// 演出開始時にマテリアルのプロパティを変更する。
        /// </summary>
        /// <returns></returns>
        public IEnumerator startVanishingCR(GameObject capturingCamera, bool isBoss) {
            // A second call during a run logs and ends immediately without touching the running
            // one.
            if (isVanishing) {
                Utility.NotEditor.Debug.LogError("既に敵消去演出中です");
                yield break;
            }

            // 確定で存在する要素と、ぼす・ザコによって変化する要素がある
            float progressValueMultiplier = 1;
            // Zako runs 0.5 s with exponential easing. Boss runs 8 s with linear progress scaled
            // by 0.3, so the boss shader only ever receives values from 0 to 0.3.
            float duration = 0.5f;

            if (isBoss) {
                progressValueMultiplier = 0.3f;
                duration = 8.0f;
                changeMaterial(bossMaterial);
                activeMaterial.SetFloat("_FadeLength", 0.2f);
                activeMaterial.SetFloat("_ShakeLength", 0.003f);
                Scene.SceneRoot<Scene.BattleScene>.Instance.battleStageCamera.startShake(0.001f, 0.002f);
                Garberex.Audio.AudioManager.Instance.playSE("se_bossdeath_1");
            } else {
                changeMaterial(zakoMaterial);
                activeMaterial.SetFloat("_MaxSlideAmount",0.1f);
                Garberex.Audio.AudioManager.Instance.playSE("se24_enemy_break");
            }

            isVanishing = true;
            capturingCamera.SetActive(true);
            effectLayer.SetActive(true);
            // Waits one frame after enabling the cameras, so the timer starts only once the
            // capture is active.
            yield return null;

            // Progress is measured with Time.time, so it follows scaled game time.
            float startTime = Time.time;
            float progressValue = 0.0f;
            bool isBossSePlayed = false;
            do {
                var deltaTime = Time.time - startTime;
                    progressValue = deltaTime / duration;

                    // Progress is clamped at 1, so the final frame sends the end value to the
                    // shader before the loop exits.
                    if (progressValue > 1 )
                    {
                        progressValue = 1.0f;
                    }
                if (isBoss) {
                    activeMaterial.SetFloat("_ProgressValue", progressValue * progressValueMultiplier);
                    // The second boss sound plays once, on the first frame after 2 s have passed.
                    if ( !isBossSePlayed && deltaTime > 2 ) {
                        Garberex.Audio.AudioManager.Instance.playSE("se_bossdeath_2");
                        isBossSePlayed = true;
                    }
                } else { 
                    activeMaterial.SetFloat("_ProgressValue",easingExpoIn(progressValue, 0.0f, 1.0f, 1.0f));
                }
                yield return null;
            } while (progressValue < 1.0f);

            // This clean-up runs only when the loop completes; stopping the coroutine early leaves
            // the layers on and isVanishing true.
            effectLayer.SetActive(false);
            capturingCamera.SetActive(false);
            isVanishing = false;
            
            if ( isBoss ) {
                Scene.SceneRoot<Scene.BattleScene>.Instance.battleStageCamera.stopShake();
            }
        }

        /// <summary>
        /// 指数関数的なイージングを返す。
        /// </summary>
        /// <param name="currentTime">経過時間</param>
        /// <param name="startValue">開始時の値</param>
        /// <param name="changeInValue">変化量</param>
        /// <param name="duration">全体の時間</param>
        /// <returns></returns>
        private float easingExpoIn(float currentTime,float startValue,float changeInValue,float duration) {
            // Computes c * 2^(10 * (t / d - 1)) + b. With b = 0, c = 1 and d = 1, t = 0.5 gives
            // 2^-5 = 0.03125 and t = 1 gives 1, while t = 0 gives about 0.001 instead of exactly
            // 0.
            return (changeInValue * Mathf.Pow(2, 10 * (currentTime / duration - 1)) + startValue);
        }
    }
}
