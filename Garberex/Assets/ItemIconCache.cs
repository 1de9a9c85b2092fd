/*
 * Caches item icons as Texture2D, keyed by int item id, from the "item/icon.unity3d" bundle. Each
 * id becomes its plain decimal string as the asset name. Load takes either raw ids or Item
 * records, using each record's id, and Get(Item) looks up the same name.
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
    public sealed class ItemIconCache : AssetCache<int, Texture2D> {

        public const string ASSET_BUNDLE_NAME = "item/icon.unity3d";
        /// <summary>
        /// No padding is applied, so id 7 becomes "7" and 1234 becomes "1234".
        /// </summary>
        public const string ASSET_NAME_FORMAT = "{0}";

        protected override string convertKeyToAssetName(int itemId)
        {
            return string.Format(ASSET_NAME_FORMAT, itemId);
        }

        /// <summary>
        /// 指定されたアセットを読み込みます
        /// </summary>
        /// <param name="assetKeys">読み込むアセットのキー</param>
        /// <returns>完了を通知するIEnumerator</returns>
        public IEnumerator Load(params int[] assetKeys)
        {
            yield return StartCoroutine(Load(ASSET_BUNDLE_NAME, assetKeys));
        }

        /// <summary>
        /// 指定されたマスターデータを参照するアセットを読み込みます
        /// </summary>
        /// <param name="itemDatas">アイテムデータ</param>
        /// <returns>完了を通知するIEnumerator</returns>
        public IEnumerator Load(params Item[] itemDatas)
        {
            var asset_keys = new List<int>();
            foreach (var item_data in itemDatas)
            {
                // Only null items are skipped. Repeated ids are passed on, and the base Load drops
                // them when it deduplicates names.
                if (item_data == null)
                { continue; }
                asset_keys.Add(item_data.id);
            }
            yield return StartCoroutine(Load(ASSET_BUNDLE_NAME, asset_keys.ToArray()));
        }

        
        /// <summary>
        /// アイテムIDからアイコンを取得する
        /// </summary>
        public Texture2D Get(Item itemData)
        {
            // itemData must be non-null; there is no null check here.
            string key = convertKeyToAssetName(itemData.id);
            return Get(key);
        }
    }
}
