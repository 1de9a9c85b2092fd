/*
 * Caches loaded Unity assets in a dictionary keyed by asset name. A subclass supplies
 * convertKeyToAssetName, which turns a key into that name. Load collects the distinct names of
 * keys not yet cached and passes them, with one bundle name, to the AssetBundleManager singleton's
 * loadAssetsCR. Its completion callback registers whatever ended up in the output dictionary. The
 * Key-typed Get, Add and Remove convert the key and then call their string overloads, so every
 * entry is stored under its converted name. Add never overwrites an entry; to replace an asset,
 * Remove it first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using Garberex.Utility;
using Garberex.Utility.Delegate;
using System.Linq;

namespace Garberex.Assets {

    /// <summary>
    /// アセットのキャッシュ
    /// </summary>
    /// <typeparam name="Type">アセットのタイプ</typeparam>
    public abstract class AssetCache<Key, Type> : MonoBehaviour where Type : Object {

        /// <summary>
        /// Values are never null, because both Add overloads reject null assets; missing keys are
        /// reported as null by Get instead of throwing.
        /// </summary>
        Dictionary<string, Type> _asset_dict = new Dictionary<string, Type>();

        /// <summary>
        /// キーからアセット名に変換
        /// </summary>
        /// <param name="key">キー</param>
        /// <returns>アセット名</returns>
        abstract protected string convertKeyToAssetName(Key key);

        /// <summary>
        /// 指定されたアセットを読み込みます
        /// </summary>
        /// <param name="assetBundleName">アセットバンドル名</param>
        /// <param name="assetKeys">読み込むアセットのキー、読み込んだアセットが登録されます</param>
        /// <returns>完了を通知するIEnumerator</returns>
        protected IEnumerator Load(string assetBundleName, params Key[] assetKeys)
        {
            // Only names that are not cached yet are requested, so a Load on keys that are all
            // cached passes an empty name array.
            var asset_names = new List<string>();
            foreach (var key in assetKeys)
            {
                //未読み込みのアセットのみ対象
                if (Contain(key))
                { continue; }
                // Two different keys can format to the same name, so the list is deduplicated by
                // converted name, not by key.
                var key_name = convertKeyToAssetName(key);

                //重複チェック
                if (asset_names.Contains(key_name))
                { continue; }
                asset_names.Add(key_name);
            }

            // This is a temporary target handed to the manager's coroutine; nothing reaches the
            // cache until the callback copies it through Add.
            var output_asset = new Dictionary<string, Type>();
            yield return StartCoroutine(SingletonMonoBehaviour<AssetBundleManager>.Instance.loadAssetsCR<Type>(assetBundleName, asset_names.ToArray(), output_asset, () => 
            {
                // Add skips names that are already present, so if another Load registered the same
                // name first, that earlier asset is kept.
                foreach(var kv in output_asset)
                { 
                    Add(kv.Key, kv.Value);
                }
            }));
        }
        //----------------------------------------
        // 管理
        //----------------------------------------


        /// <summary>
        /// 指定されたアセット名のアセットが管理されているか調べます
        /// </summary>
        public bool Contain(Key key)
        {
            // Type is constrained to UnityEngine.Object, so this comparison uses Unity's
            // overloaded equality, and a destroyed asset still held in the dictionary also counts
            // as not contained.
            return null != Get(key);
        }


        /// <summary>
        /// 指定されたアセット名のアセットを取得します
        /// なければnullが返ります
        /// </summary>
        public Type Get(Key key)
        {
            var id = convertKeyToAssetName(key);
            return Get(id);
        }

        /// <summary>
        /// 指定されたアセット名のアセットを取得します
        /// なければnullが返ります
        /// </summary>
        public Type Get(string key)
        {
            // A null or empty name returns null rather than reaching the dictionary lookup.
            if (string.IsNullOrEmpty(key)) { return null; }
            if (!_asset_dict.ContainsKey(key)) { return null; }
            return _asset_dict[key];
        }

        /// <summary>
        /// 指定されたアセットを登録します
        /// すでに登録されている場合は何もしません
        /// </summary>
        public void Add(Key key, Type asset)
        {
            // The null check comes before the key conversion, so a null asset never triggers
            // convertKeyToAssetName.
            if (null == asset) { return; }
            var id = convertKeyToAssetName(key);
            Add(id, asset);
        }

        /// <summary>
        /// 指定されたアセットを登録します
        /// すでに登録されている場合は何もしません
        /// </summary>
        public void Add(string key, Type asset)
        {
            if (null == asset) { return; }
            if (string.IsNullOrEmpty(key)) { return; }
            // The first registration wins; a second Add with the same name is silently ignored.
            if (_asset_dict.ContainsKey(key)) { return; }
            _asset_dict[key] = asset;
        }

        /// <summary>
        /// 指定されたアセット名でアセットを削除します
        /// 管理されていない場合は何もしません
        /// </summary>
        public void Remove(Key key)
        {
            var id = convertKeyToAssetName(key);
            Remove(id);
        }

        /// <summary>
        /// 指定されたアセット名でアセットを削除します
        /// 管理されていない場合は何もしません
        /// </summary>
        public void Remove(string key)
        {
            if (string.IsNullOrEmpty(key)) { return; }
            if (!_asset_dict.ContainsKey(key)) { return; }
            _asset_dict.Remove(key);
        }

        //----------------------------------------
        // その他
        //----------------------------------------
        /// <summary>
        /// 全て削除します
        /// </summary>
        public void RemoveAll()
        {
            // Only the references held here are dropped; the assets themselves are not unloaded or
            // destroyed by this call.
            _asset_dict.Clear();
        }       
    }
}
