/*
 * Extends QuestTopScene with a test area map. Start loads the area-1 background prefab from an
 * asset bundle and places it under areaMapRoot without its own cameras. It then waits for
 * AudioManager, plays the main BGM and builds the map before setting isReady. CreateAreaMap
 * collects the symbol objects and the cameras and then sets searchStart. From then on, Update
 * projects each symbol through the area camera every frame and shows the matching _questList entry
 * over it through the UI camera, hiding the entry when the symbol leaves the view. onClickBgTest
 * separately loads or unloads an additive background scene and hands its camera to bgController.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garberex.Utility;
using Garberex.Audio;
using UnityEngine.SceneManagement;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Scene
{
    public class TestQuestTopScene : QuestTopScene
    {
        /// <summary>
        /// Receives whichever camera should be panned by dragging; the map camera and the test
        /// scene's camera both get assigned here.
        /// </summary>
        [SerializeField]
        private TestBgController bgController;

        [SerializeField]
        GameObject areaMapRoot;
        [SerializeField]
        GameObject areaMapPrefab;

        [SerializeField]
        private List<GameObject> _questList;

        private Camera uiCamera;

        private Camera areaCamera;

        /// <summary>
        /// Keeps Update idle until CreateAreaMap has filled areaObjList, areaCamera and uiCamera.
        /// </summary>
        private bool searchStart = false;

        /// <summary>
        /// Update maps these names to _questList indexes in this same order (symbol_1_2 to 0
        /// through symbol_1_4 to 4), so _questList needs at least five entries in that order.
        /// </summary>
        private string[] areaObjName = { "symbol_1_2", "symbol_1_3", "symbol_1_5", "symbol_1_1", "symbol_1_4" };
        private List<GameObject> areaObjList;


        GameObject bundleAreaObj;

        IEnumerator Start()
        {
            // With 1 the bundle path becomes assets/bundle/quest/bg/area1/prefab/area1bg.unity3d
            // and the asset name AREA1BG.
            AssetBundleLoadAssetOperation operation = AssetBundleManager.LoadAssetAsync(
                        string.Format( "assets/bundle/quest/bg/area{0}/prefab/area{0}bg.unity3d", 1), 
                        string.Format( "AREA{0}BG", 1), typeof(GameObject));
            // If no operation is returned, bundleAreaObj stays null and the camera and layer steps
            // below are skipped.
            if (operation != null)
            {
                yield return operation;

                GameObject target_prefab = operation.GetAsset<GameObject>();
                if (target_prefab)
                {
                    bundleAreaObj = GameObject.Instantiate(target_prefab) as GameObject;
                    bundleAreaObj.transform.parent = areaMapRoot.transform;
                }
            }
            if (null != bundleAreaObj)
            {

                // Every camera inside the prefab instance is destroyed with its GameObject, and
                // NGUITools.SetLayer moves the whole instance onto areaMapRoot's layer.
                Camera[] cameras = bundleAreaObj.GetComponentsInChildren<Camera>();
                foreach (var camera in cameras)
                {
                    GameObject.Destroy(camera.gameObject);
                }
                NGUITools.SetLayer(bundleAreaObj, areaMapRoot.layer);

            }
            // The BGM request waits for initialisation, and playback waits until getReadyForBGM
            // has made the clip ready.
            while (!SingletonMonoBehaviour<AudioManager>.Instance.isInitted)
            {
                yield return 0;
            }
            SingletonMonoBehaviour<AudioManager>.Instance.getReadyForBGM(new string[] { "bgm01_main_theme" });
            while(!SingletonMonoBehaviour<AudioManager>.Instance.isReady)
            {
                yield return 0;
            }
            SingletonMonoBehaviour<AudioManager>.Instance.playBGM("bgm01_main_theme");
            

            yield return StartCoroutine(CreateAreaMap());
            this.isReady = true;
        }

        /// <summary>
        /// Tracks whether the additive background scene is loaded, so each click alternates between
        /// loading and unloading it.
        /// </summary>
        private bool isBgLoaded = false;

        private IEnumerator loadOrUnloadBG()
        {
            string bgSceneName = "AREA1_1";
            string areaCameraObjectName = "AreaCamera";

            if (isBgLoaded)
            {
                // Clearing cameraTransform makes TestBgController ignore drags until a camera is
                // assigned again.
                SceneManager.UnloadScene(bgSceneName);
                bgController.cameraTransform = null;
                isBgLoaded = false;
            }
            else
            {
                AsyncOperation operation = SceneManager.LoadSceneAsync(bgSceneName, LoadSceneMode.Additive);

                yield return operation;

                //カメラを探して取ってくる
                GameObject areaCameraObject = GameObject.Find(areaCameraObjectName);
                if (areaCameraObject == null)
                {
                    NotEditor.Debug.LogError("エリアのカメラが見つかりませんでした");
                }
                else
                {
                    Camera areaCamera = areaCameraObject.GetComponent<Camera>();
                    bgController.cameraTransform = areaCamera.transform;
                }
                // Set even when the camera was not found, so the next click still unloads the
                // scene.
                isBgLoaded = true;
            }
        }

        public void onClickBgTest()
        {
            StartCoroutine(loadOrUnloadBG());
        }

        private IEnumerator CreateAreaMap()
        {
            // エリアマップ用に取得する
            areaObjList = new List<GameObject>();
            // Names with no object in the scene are skipped; each found one also waits one frame
            // through CreateAreaLabel.
            for (int i = 0; i < areaObjName.Length; ++i)
            {
                GameObject areaObj = GameObject.Find(areaObjName[i]);
                if (areaObj != null)
                {
                    areaObjList.Add(areaObj);
                    yield return StartCoroutine(CreateAreaLabel());
                }
            }

            areaCamera = areaMapRoot.GetComponentInChildren<Camera>();
            // Without a camera under areaMapRoot, bgController keeps its previous camera and
            // areaCamera stays null.
            if (areaCamera != null)
            {
                bgController.cameraTransform = areaCamera.transform;
            }

            // An object named uiCamera with a Camera must exist, or this lookup throws.
            uiCamera = GameObject.Find("uiCamera").GetComponent<Camera>();

            searchStart = true;
        }

        void Update()
        {
            if (searchStart)
            {
                foreach (GameObject obj in areaObjList)
                {
                    Vector3 pos = areaCamera.WorldToViewportPoint(obj.transform.position);
                    // Viewport coordinates from 0 to 1 on both axes mean the symbol is on screen:
                    // (0.5, 0.5) shows its quest entry, and (1.2, 0.5) hides it.
                    if (0f <= pos.x && pos.x <= 1f && 0f <= pos.y && pos.y <= 1f)
                    {
                        Vector3 referencePos = Vector3.zero;
                        Vector3 localPos = Vector3.zero;
                        NotEditor.Debug.Log("name => " + obj.name + " point => " + pos);

                        switch (obj.name)
                        {
                            case ("symbol_1_2"):
                                _questList[0].SetActive(true);
                                // The same viewport point is mapped through the UI camera to put
                                // the entry over the symbol. It is then raised 180 local units on
                                // y, and local z is set to 0.
                                referencePos = uiCamera.ViewportToWorldPoint(pos);
                                _questList[0].transform.position = referencePos;

                                localPos = _questList[0].transform.localPosition;
                                localPos.y += 180;
                                localPos.z = 0;
                                _questList[0].transform.localPosition = localPos;
                                break;
                            case ("symbol_1_3"):
                                _questList[1].SetActive(true);
                                referencePos = uiCamera.ViewportToWorldPoint(pos);
                                _questList[1].transform.position = referencePos;

                                localPos = _questList[1].transform.localPosition;
                                localPos.y += 180;
                                localPos.z = 0;
                                _questList[1].transform.localPosition = localPos;
                                break;
                            case ("symbol_1_5"):
                                _questList[2].SetActive(true);
                                referencePos = uiCamera.ViewportToWorldPoint(pos);
                                _questList[2].transform.position = referencePos;

                                localPos = _questList[2].transform.localPosition;
                                localPos.y += 180;
                                localPos.z = 0;
                                _questList[2].transform.localPosition = localPos;
                                break;
                            case ("symbol_1_1"):
                                _questList[3].SetActive(true);
                                referencePos = uiCamera.ViewportToWorldPoint(pos);
                                _questList[3].transform.position = referencePos;

                                localPos = _questList[3].transform.localPosition;
                                localPos.y += 180;
                                localPos.z = 0;
                                _questList[3].transform.localPosition = localPos;
                                break;
                            case ("symbol_1_4"):
                                _questList[4].SetActive(true);
                                referencePos = uiCamera.ViewportToWorldPoint(pos);
                                _questList[4].transform.position = referencePos;

                                localPos = _questList[4].transform.localPosition;
                                localPos.y += 180;
                                localPos.z = 0;
                                _questList[4].transform.localPosition = localPos;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // Off-screen symbols hide their entry.
                        switch (obj.name)
                        {
                            case ("symbol_1_2"):
                                _questList[0].SetActive(false);
                                break;
                            case ("symbol_1_3"):
                                _questList[1].SetActive(false);
                                break;
                            case ("symbol_1_5"):
                                _questList[2].SetActive(false);
                                break;
                            case ("symbol_1_1"):
                                _questList[3].SetActive(false);
                                break;
                            case ("symbol_1_4"):
                                _questList[4].SetActive(false);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Only waits one frame.
        /// </summary>
        private IEnumerator CreateAreaLabel()
        {
            yield return 0;
        }
    }
}
