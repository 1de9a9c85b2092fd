/*
 * Plays a two-stage evolution effect in which the earlier unit is shown over a book and magic
 * square, material items animate while the camera shakes, then a white-out swaps to the evolved
 * unit and a success animation. A caller should run CreateMaterialItem before loadEvolutionImage,
 * because the loader hands the material icons to the item it creates. SettingAnimation, started in
 * Start, polls _isAnimationReady, which the loader sets at its end, and only then wires the book.
 * From there OnAnimationComplete chains each stage by object name and parameter, and it finally
 * deactivates this object and hands control to MitamaEvolutionScene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Garberex.Scene
{
    public class EvolutionAnimation : MonoBehaviour
    {
        //Unit_1
        [SerializeField]
        private Camera _animationCamera;
        [SerializeField]
        private AnimationControl _root_1;
        [SerializeField]
        private AnimationControl _book;
        [SerializeField]
        private AnimationControl _magicSquare;
        [SerializeField]
        private AnimationControl _unit_1;
        [SerializeField]
        private AnimationControl _white_out;

        //Unit_2
        [SerializeField]
        private AnimationControl _root_2;
        [SerializeField]
        private AnimationControl _success;
        [SerializeField]
        private AnimationControl _unit_2;
        [SerializeField]
        private AnimationControl _white_in;

        //Item Root
        [SerializeField]
        private GameObject _animationRoot;
        [SerializeField]
        private GameObject _itemPrefab_5;

        [SerializeField]
        private AnimationControl _rank_up;

        [SerializeField]
        private AnimationControl _bookMitamaTexture;
        [SerializeField]
        private AnimationControl _evolutionText;
        [SerializeField]
        private Texture2D _evolutionTexture;

        AnimationEvolMaterial evolMaterialItem;

        /// <summary>
        /// Each SE list pairs an animation clip name with a sound effect and a play time. These
        /// lists are passed to SetSESettings on the matching controls.
        /// </summary>
        List<AnimationControl.SESetList> unitSeSet = new List<AnimationControl.SESetList>()
        {
            new AnimationControl.SESetList(){ clipName="Unit_2",seName="se_shinka_1",playTime=1.5f},
        };

        List<AnimationControl.SESetList> bookSeSet = new List<AnimationControl.SESetList>()
        {
            new AnimationControl.SESetList(){ clipName="book_4",    seName="se_shinka_2",   playTime=1.25f},
        };

        /// <summary>
        /// The white-out clip "flash" has two entries, at play times 0 and 1.
        /// </summary>
        List<AnimationControl.SESetList> whiteOutSet = new List<AnimationControl.SESetList>()
        {
            new AnimationControl.SESetList(){ clipName="flash",seName="se_shinka_4",playTime=0f        },
            new AnimationControl.SESetList(){ clipName="flash",seName="se_shinka_5",playTime=1f     },
        };

        List<AnimationControl.SESetList> whiteInSet = new List<AnimationControl.SESetList>()
        {
            new AnimationControl.SESetList(){ clipName="white_in",seName="se_shinka_6",playTime=1f    },
        };

        /// <summary>
        /// This flag gates SettingAnimation. loadEvolutionImage sets it to true after all textures
        /// are requested, and outside code can also set it through the property.
        /// </summary>
        private bool _isAnimationReady = false;
        public bool isAnimationReady { get { return _isAnimationReady; } set { _isAnimationReady = value; } }

        private Texture2D before_mitamaImage, after_mitamaImage;

        /// <summary>
        /// This is the resting camera position. The shake adds random offsets to it, and
        /// StopCameraShake restores it.
        /// </summary>
        private Vector3 cameraBasePos = Vector3.zero;

        void OnEnable()
        {
            // The base position is recorded only when a camera is assigned. Otherwise it stays at
            // Vector3.zero.
            if (_animationCamera != null) 
            {
                cameraBasePos = _animationCamera.transform.localPosition;
            }

            // Every stage root starts hidden on each enable. SettingAnimation and the completion
            // chain turn them on in order.
            _root_1.gameObject.SetActive(false);
            _white_out.gameObject.SetActive(false);
            _root_2.gameObject.SetActive(false);
            _rank_up.gameObject.SetActive(false);
        }

        void Start()
        {
            StartCoroutine(SettingAnimation());
        }

        // 画像読み込み専用コルーチン
        public IEnumerator loadEvolutionImage(string before_id, string after_id, string matId_1,string matId_2, string matId_3, string matId_4,string matId_5)
        {
            // Both unit textures come from the same bundle path and are keyed by the id passed in.
            // A null request logs a warning and skips that texture, but loading continues.
            var beforeMitamaRequest = AssetBundleManager.LoadAssetAsync("mitama/main.unity3d", before_id, typeof(Texture2D));
            if (beforeMitamaRequest != null)
            {
                yield return StartCoroutine(beforeMitamaRequest);
                before_mitamaImage = beforeMitamaRequest.GetAsset<Texture2D>();

                //みたまアセットがあれば
                if (before_mitamaImage != null)
                {
                    // GetAnimator is called on the unit before ChangeTexture.
                    _unit_1.GetAnimator();
                    _unit_1.ChangeTexture(before_mitamaImage);

                    // The pre-evolution texture is applied twice, to the unit and to the book's
                    // texture control.
                    _bookMitamaTexture.ChangeTexture(before_mitamaImage);
                }
            }
            else { Garberex.Utility.NotEditor.Debug.LogWarning("進化前みたまアセットロード失敗"); }

            var afterMitamaRequest = AssetBundleManager.LoadAssetAsync("mitama/main.unity3d", after_id, typeof(Texture2D));
            if (afterMitamaRequest != null)
            {
                yield return StartCoroutine(afterMitamaRequest);
                after_mitamaImage = afterMitamaRequest.GetAsset<Texture2D>();

                //みたまアセットがあれば
                if (after_mitamaImage != null)
                {
                    _unit_2.GetAnimator();
                    _unit_2.ChangeTexture(after_mitamaImage);
                }
            }
            else { Garberex.Utility.NotEditor.Debug.LogWarning("進化後みたまアセットロード失敗"); }

            //画像取得 マナ
            if (Garberex.Utility.SingletonMonoBehaviour<Garberex.Textures.TextureManager>.Instance)
            {
                // The five material ids are resolved to item icons in argument order. The array is
                // then passed to the material item, so evolMaterialItem must already exist from
                // CreateMaterialItem.
                List<Texture2D> matTexrues = new List<Texture2D>();

                matTexrues.Add(Garberex.Utility.SingletonMonoBehaviour<Garberex.Textures.TextureManager>.Instance.getItmeIconTexture(matId_1));
                matTexrues.Add(Garberex.Utility.SingletonMonoBehaviour<Garberex.Textures.TextureManager>.Instance.getItmeIconTexture(matId_2));
                matTexrues.Add(Garberex.Utility.SingletonMonoBehaviour<Garberex.Textures.TextureManager>.Instance.getItmeIconTexture(matId_3));
                matTexrues.Add(Garberex.Utility.SingletonMonoBehaviour<Garberex.Textures.TextureManager>.Instance.getItmeIconTexture(matId_4));
                matTexrues.Add(Garberex.Utility.SingletonMonoBehaviour<Garberex.Textures.TextureManager>.Instance.getItmeIconTexture(matId_5));
                evolMaterialItem.SetChangeTextures(matTexrues.ToArray());
            }

            // This is set even when an asset request failed, so the animation still proceeds
            // without that texture.
            _isAnimationReady = true;
        }

        IEnumerator SettingAnimation()
        {
            //画像取得待ち
            while (!_isAnimationReady) { yield return 0; }

            //ルート1
            _root_1.gameObject.SetActive(true);
            // Stage one starts here. The unit and the book receive their SE lists, and the book
            // registers clip events for parameters 1 and 2 and begins at parameter 1. Its
            // completion events drive OnAnimationComplete.
            _unit_1.GetAnimator();
            _unit_1.SetSESettings(unitSeSet);

            _book.GetAnimator();
            _book.AnimationComplete += OnAnimationComplete;
            _book.SetSESettings(bookSeSet);
            _book.SetClipEvent("SetIntParameter", 1);
            _book.SetClipEvent("SetIntParameter", 2);
            _book.currentParam = 1;

            _magicSquare.GetAnimator();
        }

        public void CreateMaterialItem(int matCount)
        {
            Garberex.Utility.NotEditor.Debug.Log("CreateMaterialItem => " + matCount);

            // Only a count of 5 creates an item. Any other count leaves evolMaterialItem unset.
            switch (matCount)
            {
                case 5:
                    {
                        GameObject newItem = Instantiate(_itemPrefab_5) as GameObject;
                        // The instance is parented under the animation root. Its top part stays
                        // hidden until the book reaches parameter 2.
                        newItem.transform.parent = _animationRoot.transform;
                        newItem.SetActive(true);
                        evolMaterialItem = newItem.GetComponent<AnimationEvolMaterial>();
                        evolMaterialItem.materialCount = matCount;
                        evolMaterialItem.isEnableItemTop(false);
                    }
                    break;
                default: break;
            }

        }

        public void OnAnimationComplete(object sender, AnimationControl.AnimationControlEventArgs e)
        {
            // This is the single completion handler for every subscribed control. It advances the
            // sequence book(1) to the magic square, book(2) to the material finish animation and
            // camera shake, "item_1_end"(1) to the white-out, "white_out"(1) to the stage two
            // swap, and "success"(1) to the finish coroutines.
            switch (e.objName)
            {
                case "book":
                    if (e.param == 1)
                    {
                        _magicSquare.PlayAnimator("Magic_square_1", true);

                        // Moving the book to parameter 2 arms its second clip event, which leads
                        // to the e.param == 2 branch.
                        _book.currentParam = 2;
                    }
                    if (e.param == 2)
                    {
                        //進化魔法べんちとスタート
                        _book.currentParam = 3;

                        evolMaterialItem.isEnableItemTop(true);
                        evolMaterialItem.SetMaterialSESettings();

                        // The material item's finish animation joins the same handler with its own
                        // parameter 1 event.
                        AnimationControl finishAnimation = evolMaterialItem.GetFinishAnimation();
                        finishAnimation.AnimationComplete += OnAnimationComplete;
                        finishAnimation.SetClipEvent("SetIntParameter", 1);
                        finishAnimation.currentParam = 1;

                        //カメラブレ
                        CallCameraShake(0.5f, 0.05f);
                    }
                    break;
                case "item_1_end":
                    if (e.param == 1)
                    {
                        //ゆれゆれカメラストップ
                        StopCameraShake();

                        //アイテム終了後、ホワイトアウト
                        _white_out.gameObject.SetActive(true);
                        _white_out.GetAnimator();
                        _white_out.SetSESettings(whiteOutSet);
                        _white_out.AnimationComplete += OnAnimationComplete;
                        _white_out.SetClipEvent("SetIntParameter", 1);
                        _white_out.currentParam = 1;

                        evolMaterialItem.isEnableItemTop(false);
                    }
                    break;
                case "white_out":
                    if (e.param == 1)
                    {
                        // During the white-out, the evolution text texture is set and the stage
                        // one root is swapped for the stage two root.
                        _evolutionText.ChangeTexture(_evolutionTexture);

                        _root_1.gameObject.SetActive(false);
                        _root_2.gameObject.SetActive(true);

                        //ホワイト終了後
                        _white_in.GetAnimator();
                        _white_in.SetSESettings(whiteInSet);

                        _success.GetAnimator();
                        _success.AnimationComplete += OnAnimationComplete;
                        _success.SetClipEvent("SetIntParameter", 1);
                        _success.currentParam = 1;

                        // The white-out object is hidden only after its completion event has been
                        // handled.
                        _white_out.gameObject.SetActive(false);
                    }
                    break;
                case "success":
                    if (e.param == 1)
                    {
                        _success.currentParam = 2;
                        // FinishAnimationPlay waits 0.5 s, and RankUpExpUpdate then waits another
                        // 1 s, so the handoff comes about 1.5 s after success completes.
                        StartCoroutine(FinishAnimationPlay());
                    }
                    break;
            }
        }

        /// <summary>
        /// This waits waitTime seconds, then sets the control's parameter before playing the clip,
        /// so the clip runs with the new parameter already in place.
        /// </summary>
        IEnumerator WaitPlayNextAnima(AnimationControl targetCtr, string clipName, int nextParam, float waitTime = 0)
        {
            yield return new WaitForSeconds(waitTime);
            targetCtr.currentParam = nextParam;
            targetCtr.PlayAnimator(clipName, true);
        }

        //アニメーション終了時
        IEnumerator FinishAnimationPlay()
        {
            //次にrankup演出
            yield return new WaitForSeconds(0.5f);
            StartCoroutine(RankUpExpUpdate(1f));
        }

        IEnumerator RankUpExpUpdate(float waitTime = 0)
        {
            yield return new WaitForSeconds(waitTime);

            // This object is deactivated before the evolution scene is notified.
            gameObject.SetActive(false);

            SceneRoot<Garberex.Scene.MitamaEvolutionScene>.Instance.OnClickEvolutionEvent();
        }

        private void CallCameraShake(float waitTime = 0, float shakeInterval = 0.05f)
        {
            // InvokeRepeating calls RanCameraShake by name. A rename of that method breaks both
            // this call and the CancelInvoke in StopCameraShake.
            InvokeRepeating("RanCameraShake", waitTime, shakeInterval);
        }

        private void RanCameraShake()
        {
            // Offsets only go upward from the base. With a base of (0,0,z), x falls in 0 to 0.5
            // and y in 0 to 0.2, and z is kept.
            Vector3 randomPos = new Vector3(Random.Range(cameraBasePos.x, cameraBasePos.x + 0.5f),
                                            Random.Range(cameraBasePos.y, cameraBasePos.y + 0.2f),
                                            cameraBasePos.z);

            _animationCamera.transform.localPosition = randomPos;
        }

        private void StopCameraShake()
        {
            CancelInvoke("RanCameraShake");
            _animationCamera.transform.localPosition = cameraBasePos;
        }
    }
}
