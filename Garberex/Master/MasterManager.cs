/*
 * Loads the character and mitama master tables from JSON assets in one asset bundle, and keeps the
 * manager alive across scene loads. Load runs the two table loads one after the other as a
 * coroutine. A table whose asset is absent or has empty text stays null, and only a warning is
 * logged.
 */
using System;
using System.Collections;

using Newtonsoft.Json;
using UnityEngine;

using Garberex.Utility;
using Master.Serialize;

namespace Master
{
	/// <summary>
	/// マスターデータの管理
	/// AssetBundle "master.unity3d" の JSON (characters, mitamas) をテーブルに読み込みます。
	/// </summary>
	public class MasterManager : SingletonMonoBehaviour<MasterManager>
	{
		const string MASTER_BUNDLE_NAME = "master.unity3d";

		/// <summary>
		/// キャラクター (特技) のテーブル。Load 前は null
		/// </summary>
		public CharactersTable CharacterTable { get; private set; }

		/// <summary>
		/// みたま (成長) のテーブル。Load 前は null
		/// </summary>
		public MitamasTable MitamaTable { get; private set; }

		public override void Awake()
		{
			base.Awake();
			// Only the registered singleton instance is kept across scenes.
			if (this == SingletonMonoBehaviour<MasterManager>.Instance)
			{
				DontDestroyOnLoad(gameObject);
			}
		}

		/// <summary>
		/// マスターデータを読み込みます (AssetBundleManager の準備完了後に呼ぶ)
		/// </summary>
		public IEnumerator Load()
		{
			yield return loadTable<CharactersTable>("characters", table => CharacterTable = table);
			yield return loadTable<MitamasTable>("mitamas", table => MitamaTable = table);
		}

		IEnumerator loadTable<T>(string assetName, Action<T> onLoaded) where T : class
		{
			AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(MASTER_BUNDLE_NAME, assetName, typeof(TextAsset));
			yield return request;

			TextAsset textAsset = request.GetAsset<TextAsset>();
			if (textAsset == null || string.IsNullOrEmpty(textAsset.text))
			{
				Garberex.Utility.NotEditor.Debug.LogWarning("マスターデータを読み込めませんでした: " + assetName);
				yield break;
			}

			// Deserializes the whole text into T and passes it to the callback, which assigns the
			// matching property.
			onLoaded(JsonConvert.DeserializeObject<T>(textAsset.text));
		}
	}
}
