using UnityEngine;
using UnityEngine.SceneManagement;

using System;
using System.Collections;
using System.Collections.Generic;

using Garberex.Audio;
using Garberex.Utility;


using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Scene
{
    public class SceneLoader : SingletonMonoBehaviour<SceneLoader>
    {
        public enum TransitType
        {
            None,
            BlackSlide,     //!< black panel for separator.
            WhileFade,      //!< while panel for separator.
            BlackFade,      //!< black panel for separator.
        }
        [System.Serializable]
        class TransiteSetting
        {
            public TransitType transiteType;
            public GameObject Prefab;
        }

		[SerializeField]
		GameObject	mask32;

		[SerializeField]
		GameObject	mask43;


        public string currentSceneName
        {
            get
            {
                return (currentSceneObject == null) ? string.Empty : currentSceneObject.name;
            }
        }
        public string prevSceneName
        {
            get;
            private set;
        }
        public virtual object sceneParam
        {
            get;
            private set;
        }
        public bool isLoadSceneUsed
        {
            get;
            private set;
        }
        public bool isLoading
        {
            get;
            private set;
        }

        [SerializeField]
        private List<TransiteSetting> _TransiteSettings = new List<TransiteSetting>();

        private GameObject currentSceneObject;
        private SceneRootBase currentSceneRoot;

        private object prevSceneParam;

        private TransitType transiteType;
        private TransitType prevTransitType;

        public override void Awake() 
		{
            // キャッシュの準備
            base.Awake();
        }
        void Start()
		{
            DontDestroyOnLoad(this.gameObject);

            // DOTween の初期化
            DG.Tweening.DOTween.Init();

            // ターゲットフレームレート設定
            QualitySettings.vSyncCount     = 1;
            Application.targetFrameRate    = 60;

            // デバッグ時の設定を送る設定になっていたら赤字で何か表示するように 
            #if BUILD_FOR_RELEASE
                NotEditor.Debug.LogWarning("BUILD_FOR_RELEASE が定義されているので本番環境設定です");
            #endif
            
            // マスクの配置スタート
            placeMask();
        }
        
        private void placeMask()
		{
			float rate = (float)Screen.width / Screen.height;
			Garberex.Utility.NotEditor.Debug.Log( string.Format("width: {0}, height: {1}, rate: {2}", Screen.width, Screen.height, rate));
			
			if( null == mask43 || null == mask32 ) return;
			
			if( rate > 0.667f )
			{
				mask43.SetActive(true);
			}
			else
			{
				mask32.SetActive(true);
			}
		}

        public void loadScene(string sceneName, object sceneParam, TransitType transitType = TransitType.BlackSlide)
        {
            StartCoroutine(transitScene(sceneName, sceneParam, transitType));
        }
        public void loadScene(string sceneName, TransitType transitType = TransitType.BlackSlide)
        {
            StartCoroutine(transitScene(sceneName, null, transitType));
        }
        private IEnumerator transitScene(string sceneName, object sceneParam, TransitType transitType)
        {
            NotEditor.Debug.Log(string.Format("シーンを読み込みます sceneName: {0}, transitType: {1}", sceneName, transitType));

            // 計測用
            DateTime startDt = DateTime.Now;

            #region 先に現在のシーンを閉じるエフェクトを出す
            if (transitType != TransitType.BlackSlide)
            {
                NotEditor.Debug.LogWarning(transitType + " が指定されていますが、使用しないことになったので変わりに BlackSlide を利用します");
                transitType = TransitType.BlackSlide;
            }
            isLoading = true;
            isLoadSceneUsed = true;
            transiteType = transitType;
            ALoadingMask loadingMask = null;
            TransiteSetting setting = _TransiteSettings.Find(a => a.transiteType == transitType);
            if (setting != null)
            {
                GameObject loadingMaskObject = Instantiate(setting.Prefab) as GameObject;
                if (loadingMaskObject)
                {
                    loadingMask = loadingMaskObject.GetComponent<ALoadingMask>();
                }
            }
            if (null != loadingMask)
            {
                yield return loadingMask.FadeIn();
                yield return null;
            }
            #endregion
            // DOTweenの削除
            DG.Tweening.DOTween.KillAll();
            DG.Tweening.DOTween.ClearCachedTweens();

            #region 次のシーンの情報を設定
            if (currentSceneObject != null)
            {
                prevSceneName = currentSceneName;
                prevSceneParam = this.sceneParam;
                prevTransitType = transiteType;

                currentSceneObject = null;
            }
            this.sceneParam = sceneParam;
            transiteType = transitType;
            #endregion

            #region 次のシーンを読み込む
            yield return SceneManager.LoadSceneAsync("BlankScene");
            if (SingletonMonoBehaviour<AudioManager>.Instance != null)
            {
                SingletonMonoBehaviour<AudioManager>.Instance.clearVoiceCache();
            }
            
            // 現在のシーン中で未使用となったリソースを削除する
            yield return null;
            System.GC.Collect();
            yield return null;
            yield return Resources.UnloadUnusedAssets();

            // シーンを読み込む
            yield return SceneManager.LoadSceneAsync(sceneName);

            currentSceneObject = GameObject.Find(sceneName);
            if (currentSceneObject == null)
            {
                NotEditor.Debug.LogError(sceneName + "が見つかりませんでした");
                yield break;
            }
            currentSceneRoot = currentSceneObject.GetComponent<SceneRootBase>();
            if (currentSceneRoot == null)
            {
                NotEditor.Debug.LogError(sceneName + "の SceneRoot コンポーネントを取得できませんでした");
                yield break;
            }
            currentSceneRoot.sceneParam = sceneParam;

            while (currentSceneRoot.isReady == false)
            {
                // シーンの準備が完了するまで待機
                yield return null;
            }

            #endregion
            yield return null;
            System.GC.Collect();

            #region 次のシーンを開く演出を行う
            currentSceneRoot.willAppear();
            if (null != loadingMask)
            {
                yield return loadingMask.FadeOut();
                // 終わったらエフェクト削除
                UnityEngine.Object.Destroy(loadingMask.gameObject);
                yield return null;
            }
            #endregion
            isLoading = false;

            currentSceneRoot.didAppear();

            // 計測用
            DateTime endDt = DateTime.Now;
            TimeSpan ts = endDt - startDt;
            Debug.Log(string.Format("ロード時間: {0} 秒", ts.TotalSeconds));
        }
        public void reloadPrevScene()
        {
            if (string.IsNullOrEmpty(prevSceneName))
            {
                NotEditor.Debug.LogError("遷移前のシーンが存在しません");
                return;
            }
            StartCoroutine(transitScene(prevSceneName, prevSceneParam, prevTransitType));
        }
    }

}
