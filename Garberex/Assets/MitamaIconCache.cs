/*
 * Caches Texture2D icons for UserMitama records from the same bundle and with the same
 * plain-decimal naming as the item icon cache. A mitama's icon is therefore found by its
 * mitama.item_id. Each instance keeps its own dictionary, so icons loaded here are separate from
 * those in another cache instance.
 */
using UnityEngine;
using System.Collections;
using Garberex.Utility;
using Garberex.Connection.Model.Common;
using System.Collections.Generic;

namespace Garberex.Assets {

    /// <summary>
    /// ゲーム中に使用することが高いアセットのキャッシュ
    /// </summary>
    public sealed class MitamaIconCache : AssetCache<int, Texture2D> {

        public const string ASSET_BUNDLE_NAME = "item/icon.unity3d";
        /// <summary>
        /// The asset name is the id as written, with no padding, for example 305 becomes "305".
        /// </summary>
        public const string ASSET_NAME_FORMAT = "{0}";

        protected override string convertKeyToAssetName(int mitamaId)
        {
            return string.Format(ASSET_NAME_FORMAT, mitamaId);
        }

        /// <summary>
        /// 指定されたアセットを読み込みます
        /// </summary>
        /// <param name="assetKeys">読み込むアセットのキー</param>
        /// <returns>完了を通知するIEnumerator</returns>
        public IEnumerator Load(params int[] assetKeys)
        {
            // This waits for the base Load, which skips ids whose name is already cached.
            yield return StartCoroutine(Load(ASSET_BUNDLE_NAME, assetKeys));
        }

        /// <summary>
        /// 指定されたマスターデータを参照するアセットを読み込みます
        /// </summary>
        /// <param name="mitamaData">ユーザ御霊データ</param>
        /// <returns>完了を通知するIEnumerator</returns>
        public IEnumerator Load(params UserMitama[] mitamaDatas)
        {
            var asset_keys = new List<int>();
            foreach (var mitama_data in mitamaDatas)
            {
                // Null records, null mitama and repeated item_ids are skipped before the keys are
                // passed to the base Load.
                if (mitama_data == null || mitama_data.mitama == null || asset_keys.Contains(mitama_data.mitama.item_id))
                { continue; }
                asset_keys.Add(mitama_data.mitama.item_id);
            }
            yield return StartCoroutine(Load(ASSET_BUNDLE_NAME, asset_keys.ToArray()));
        }


        /// <summary>
        /// アイテムIDからアイコンを取得する
        /// </summary>
        public Texture2D Get(UserMitama mitamaData)
        {
            // The lookup uses item_id, the same key Load used; mitamaData and mitamaData.mitama
            // must be non-null.
            string key = convertKeyToAssetName(mitamaData.mitama.item_id);
            return Get(key);
        }
    }
}
