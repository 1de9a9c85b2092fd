/*
 * Loads every battle effect prefab from one asset bundle into a name-keyed dictionary once
 * AssetBundleManager reports ready, then sets isReady. Callers spawn effects by name through
 * createWithFilename. The show methods parent each new instance under this manager and place it
 * either at a fixed local point or at a given world position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Garberex.Utility;
using Garberex.Utility.NotEditor;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Difficult.Effect {
	public class DifficultEffectManager : SingletonMonoBehaviour<DifficultEffectManager> {

        /// <summary>
        /// Becomes true only after Start's load coroutine finishes; lookups made before that search
        /// an empty dictionary.
        /// </summary>
        public bool isReady { get; private set; }
        
        private Vector3 DISPLAY_POSITION = new Vector3(0f, 0.8f, 0f);
        
        private Dictionary<string, GameObject>
            effectDic = new Dictionary<string, GameObject>();

        private IEnumerator Start() {
            yield return StartCoroutine(load());
            
            // 準備完了
            isReady = true;
        }

		private IEnumerator load () {
            
			if (isReady) {
				Debug.Log("既にエフェクトの準備は完了しています");
			}
            
            while (!AssetBundleManager.Instance.isReady) {
                yield return null;
            }
            // エフェクトを全読み込みして参照可能にしておく
            yield return StartCoroutine(AssetBundleManager.Instance.loadAllAssetsCR<GameObject>("battleeffect.unity3d", effectDic, null));
            
            Debug.Log("バトルのエフェクトの読み込み完了");
        }
        
        // 名前から
        public GameObject createWithFilename(string filename) {
            
            GameObject go;
            // A missing name logs an error and returns an empty placeholder GameObject named
            // "EffectNotFound <name>", so callers always get a non-null object to position.
            if (!effectDic.TryGetValue(filename, out go)) {
                Debug.LogError("エフェクトがありません: " + filename);
                go = new GameObject();
                go.name = "EffectNotFound " + filename;
                return go;
            }
            return Instantiate(go) as GameObject;
        }
        
        // 正解
        public void showCorrect() {
            
            var effect = createWithFilename("txt_correct");
            effect.transform.parent = transform;
            // Local position (0, 0.8, 0) relative to this manager, shared by the correct and both
            // fail effects.
            effect.transform.localPosition = DISPLAY_POSITION;
        }
        
        // 不正解
        public void showFail() {
            
            var effect = createWithFilename("txt_fail");
            effect.transform.parent = transform;
            effect.transform.localPosition = DISPLAY_POSITION;
        }
        
        // コマを置いて不正解
        public void showFail2() {
            
            var effect = createWithFilename("ef_check_fail");
            effect.transform.parent = transform;
            effect.transform.localPosition = DISPLAY_POSITION;
        }
        
        // コマを置いた
        public void showKomaPut(Vector3 globalPos) {
            
            var effect = createWithFilename("ef_put");
            effect.transform.parent = transform;
            // Unlike the other effects, the put effect uses a world position, so it appears where
            // the piece was placed regardless of this manager's transform.
            effect.transform.position = globalPos;
        }
        
    }
}
