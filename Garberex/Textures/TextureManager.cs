/*
 * Caches textures from asset bundles in per-category dictionaries, keyed as
 * AssetBundleManager.loadAllAssetsCR fills them. Start waits frame by frame for AssetBundleManager
 * to be ready, loads the item icon and magatama bundles, then sets isReady. Character stand
 * textures and a separate magatama load are on-demand coroutines, each guarded by its own loaded
 * flag. The getters only read the caches, so they return null until the matching load has
 * finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garberex.Textures;
using Garberex.Utility;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Textures
{
    public class TextureManager : SingletonMonoBehaviour<TextureManager>
    {
        #region プロパティ

        // 準備完了しているか
        public bool isReady { get; private set; }

        #endregion

        /// <summary>
        /// Set only after a load completes, so two calls started before that both load the bundle.
        /// </summary>
        private bool charaStand_isLoaded = false;
        /// <summary>
        /// Not set by the load that Start runs, so LoadMagatamaIcon after Start loads item/magatama
        /// again.
        /// </summary>
        private bool magatama_isLoaded = false;

        // キャッシュ
        private Dictionary<string, Texture2D> mitamaMainDic = new Dictionary<string, Texture2D>();
        private Dictionary<string, Texture2D> itemIconDic = new Dictionary<string, Texture2D>();
        private Dictionary<string, Texture2D> charaStandDic = new Dictionary<string, Texture2D>();
        private Dictionary<string, Texture2D> magatamaIconDic = new Dictionary<string, Texture2D>();

        // Use this for initialization
        IEnumerator Start()
        {
            // Start yields on load, so isReady turns true only after both item bundles are in
            // their dictionaries.
            yield return StartCoroutine(load());

            isReady = true;
        }

        private IEnumerator load()
        {
            // Only logs; the loads below still run again.
            if (isReady)
            {
                NotEditor.Debug.Log("既にテクスチャの準備は完了しています");
            }

            // Polls once per frame until the bundle manager is ready; no bundle load is attempted
            // before that.
            while (!SingletonMonoBehaviour<AssetBundleManager>.Instance.isReady)
            {
                yield return null;
            }

            // 共通処理：マテリアルマテリアル
            // ---------------------------------------------------------------

            yield return StartCoroutine(SingletonMonoBehaviour<AssetBundleManager>.Instance
                .loadAllAssetsCR<Texture2D>("item/icon.unity3d", itemIconDic));
            NotEditor.Debug.Log("item/iconの読み込み完了");

            yield return StartCoroutine(SingletonMonoBehaviour<AssetBundleManager>.Instance
                .loadAllAssetsCR<Texture2D>("item/magatama.unity3d", magatamaIconDic));
            NotEditor.Debug.Log("item/magatamaの読み込み完了");

            // ---------------------------------------------------------------
            // 共通処理：マテリアルマテリアル　終了
        }

        //キャラクタースタンディング用にテクスチャを差し替えて取得
        public IEnumerator LoadALLCharactarStand()
        {
            // A repeat call returns at once, so a caller yielding on it resumes without loading.
            if(charaStand_isLoaded == true) 
            {
                NotEditor.Debug.Log("charactor/stand.unity3dはロード済みです");
                yield break;
            }

            while (!SingletonMonoBehaviour<AssetBundleManager>.Instance.isReady)
            {
                yield return null;
            }

            // 共通処理：マテリアルマテリアル
            // ---------------------------------------------------------------

            yield return StartCoroutine(SingletonMonoBehaviour<AssetBundleManager>.Instance
                .loadAllAssetsCR<Texture2D>("charactor/stand.unity3d", charaStandDic));
            
            // ---------------------------------------------------------------
            // 共通処理：マテリアルマテリアル　終了
            charaStand_isLoaded = true;
        }

        //まがたまアイコン用のテクスチャを取得
        public IEnumerator LoadMagatamaIcon()
        {
            if(magatama_isLoaded == true) 
            {
                NotEditor.Debug.Log("item/magatama.unity3dはロード済みです");
                yield break;
            }

            while (!SingletonMonoBehaviour<AssetBundleManager>.Instance.isReady)
            {
                yield return null;
            }

            // 共通処理：マテリアルマテリアル
            // ---------------------------------------------------------------

            yield return StartCoroutine(SingletonMonoBehaviour<AssetBundleManager>.Instance
                .loadAllAssetsCR<Texture2D>("item/magatama.unity3d", magatamaIconDic));
            
            // ---------------------------------------------------------------
            // 共通処理：マテリアルマテリアル　終了
            magatama_isLoaded = true;
        }

        /// <summary>
        /// Returns null with a warning when the id is missing, including before the icon bundle has
        /// loaded; a null id throws from ContainsKey.
        /// </summary>
        public Texture2D getItmeIconTexture(string item_id)
        {
            if(!itemIconDic.ContainsKey(item_id))
            {
                NotEditor.Debug.LogWarning("アイテムiconを読み込めませんでした: " + item_id);
                return null;
            }
            return itemIconDic[item_id];
        }

        public Texture2D getMagatamaIconTexture(string item_id)
        {
            if(!magatamaIconDic.ContainsKey(item_id))
            {
                NotEditor.Debug.LogWarning("まがたまiconを読み込めませんでした: " + item_id);
                return null;
            }
            return magatamaIconDic[item_id];
        }

        /// <summary>
        /// Logs on every call, and returns null until LoadALLCharactarStand has filled the cache.
        /// </summary>
        public Texture2D getCharactarStand(string chara_id)
        {
            NotEditor.Debug.Log("キャラクターStandのロード 取得開始");
            if(!charaStandDic.ContainsKey(chara_id))
            {
                NotEditor.Debug.LogWarning("キャラクターStandを読み込めませんでした: " + chara_id);
                return null;
            }
            return charaStandDic[chara_id];
        }
    }
}
