/*
 * Downloads, caches and loads asset bundles from the API server, and drives the operations that
 * wait on them. Awake, on the one surviving instance, clears the shared static tables and runs
 * initialize. That fetches the manifest bundle and the bundle list TSV, compares the list with the
 * copy saved in persistentDataPath and with Unity's cache to build DownloadInfo, then sets
 * isReady. Callers may then cache the listed bundles with downloadAssetBundlesForCache and save
 * the new TSV with DownloadManifestAndTSV. Load requests start a WWW for a bundle and its
 * dependencies and register an operation; Update moves finished WWWs into the loaded or error
 * tables each frame, then pumps the operations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

using Garberex.Const;
using Garberex.Utility;

/// <summary>
/// AssetBundle の管理
/// 起動時にマニフェストと AssetBundleInfo.tsv をサーバーから取得し、ダウンロードが必要な AssetBundle を調べます。
/// AssetBundle は名前で要求された時にキャッシュ (無ければサーバー) から読み込みます。
/// </summary>
public class AssetBundleManager : SingletonMonoBehaviour<AssetBundleManager>
{
	/// <summary>
	/// マニフェストの AssetBundle 名 (プラットフォーム名)
	/// </summary>
	const string MANIFEST_BUNDLE_NAME = "Android";

	/// <summary>
	/// AssetBundle 一覧の TSV。ダウンロード済みのものは persistentDataPath に保存します
	/// </summary>
	const string TSV_FILENAME = "AssetBundleInfo.tsv";

	/// <summary>
	/// ダウンロードの情報
	/// </summary>
	public class AssetBundleDownloadInfo
	{
		/// <summary>
		/// updateDownloadInfo sets this to whether downloadList has any entry;
		/// downloadAssetBundlesForCache resets and fills the two fields after it.
		/// </summary>
		public bool isRequiredToDownload = false;
		public bool isDownloadCompleted = false;
		public int totalBytesDownloaded = 0;
		public List<AssetBundleFileInfo> downloadList = new List<AssetBundleFileInfo>();

		public long calcDownloadingBytes()
		{
			long bytes = 0;
			foreach (var info in downloadList)
			{
				bytes += info.fileSize;
			}
			return bytes;
		}
	}

	/// <summary>
	/// loadManifestAndTSV sets this to API_SERVER_BASE_URL plus "/assetbundles/Android/". Every
	/// bundle URL, and every cache lookup, is this prefix plus the bundle name, so it stays empty
	/// until the first init reaches that point.
	/// </summary>
	static string m_BaseDownloadingURL = "";
	/// <summary>
	/// Null until the manifest arrives, and null again at the start of each initialize. While it is
	/// null, a load of any bundle other than the manifest that is not already loaded or in flight
	/// is recorded as an error instead of being started.
	/// </summary>
	static AssetBundleManifest m_AssetBundleManifest = null;
	/// <summary>
	/// Bundles ready for use, by name; loading one again only raises its m_ReferencedCount.
	/// </summary>
	static Dictionary<string, LoadedAssetBundle> m_LoadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
	/// <summary>
	/// In-flight downloads by bundle name; a name is added when its WWW starts and removed by
	/// Update once it fails or finishes.
	/// </summary>
	static Dictionary<string, WWW> m_DownloadingWWWs = new Dictionary<string, WWW>();
	/// <summary>
	/// Failure message per bundle name. A name found here is never requested again until initialize
	/// clears the whole table, or until loadManifestAndTSV removes the manifest entry.
	/// </summary>
	static Dictionary<string, string> m_DownloadingErrors = new Dictionary<string, string>();
	static List<AssetBundleLoadOperation> m_InProgressOperations = new List<AssetBundleLoadOperation>();
	/// <summary>
	/// Holds the manifest's full dependency list for each bundle that has any; a bundle without an
	/// entry is usable as soon as it is loaded itself.
	/// </summary>
	static Dictionary<string, string[]> m_Dependencies = new Dictionary<string, string[]>();

	/// <summary>
	/// updateDownloadInfo replaces this with a new object each time, so a holder of the old
	/// reference keeps the old list.
	/// </summary>
	public static AssetBundleDownloadInfo DownloadInfo = new AssetBundleDownloadInfo();

	/// <summary>
	/// マニフェストと TSV の取得が終わると true
	/// </summary>
	public bool isReady = false;

	/// <summary>
	/// Handle of the running initialize, kept so forceToInit can stop it before starting another;
	/// two inits at once would both rewrite the static tables.
	/// </summary>
	Coroutine _init_coroutine = null;
	/// <summary>
	/// Raw TSV text from the server's last fetch; null when that fetch failed.
	/// </summary>
	string _server_tsv = null;

	public static AssetBundleManifest AssetBundleManifestObject
	{
		set { m_AssetBundleManifest = value; }
	}

	static string LocalTSVPath
	{
		get { return Path.Combine(Application.persistentDataPath, TSV_FILENAME); }
	}

	public override void Awake()
	{
		base.Awake();
		// 重複したものは破棄されるので初期化しない
		if (this != SingletonMonoBehaviour<AssetBundleManager>.Instance) return;

		// Kept across scene loads so this single instance keeps pumping downloads and operations
		// in Update.
		DontDestroyOnLoad(gameObject);

		// 前のインスタンスの状態は持ち越さない
		m_LoadedAssetBundles.Clear();
		m_DownloadingWWWs.Clear();
		m_InProgressOperations.Clear();
		m_Dependencies.Clear();
		forceToInit();
	}

	/// <summary>
	/// マニフェストと TSV を取得し直して準備完了にします
	/// </summary>
	public void forceToInit()
	{
		// isReady drops to false first, so code waiting on it does not act while the manifest and
		// list are rebuilt.
		isReady = false;
		if (_init_coroutine != null) StopCoroutine(_init_coroutine);
		_init_coroutine = StartCoroutine(initialize());
	}

	IEnumerator initialize()
	{
		// Clearing errors lets bundles that failed earlier be tried again. Nulling the manifest
		// means a new bundle load requested before the fresh manifest arrives is recorded as an
		// error.
		m_DownloadingErrors.Clear();
		m_AssetBundleManifest = null;

		// updateDownloadInfo needs m_BaseDownloadingURL and _server_tsv, which loadManifestAndTSV
		// sets, so it runs only after that coroutine ends.
		yield return loadManifestAndTSV();
		updateDownloadInfo();

		_init_coroutine = null;
		isReady = true;
	}

	IEnumerator loadManifestAndTSV()
	{
		m_BaseDownloadingURL = ConstConfig.API_SERVER_BASE_URL + "/assetbundles/" + MANIFEST_BUNDLE_NAME + "/";

		// マニフェストは毎回取得し直す
		LoadedAssetBundle manifestBundle;
		// LoadAssetBundleInternal starts nothing for a name that is loaded or has an error, so
		// both are removed here to force a fresh download of the manifest.
		if (m_LoadedAssetBundles.TryGetValue(MANIFEST_BUNDLE_NAME, out manifestBundle))
		{
			manifestBundle.m_AssetBundle.Unload(false);
			m_LoadedAssetBundles.Remove(MANIFEST_BUNDLE_NAME);
		}
		m_DownloadingErrors.Remove(MANIFEST_BUNDLE_NAME);

		// The manifest flag makes LoadAssetBundleInternal use a plain WWW, since no hash exists
		// for it yet, and skips the dependency lookup.
		LoadAssetBundle(MANIFEST_BUNDLE_NAME, true);
		var operation = new AssetBundleLoadManifestOperation(MANIFEST_BUNDLE_NAME, "AssetBundleManifest", typeof(AssetBundleManifest));
		// Registering it lets Update pump the operation each frame; the yield ends when it reports
		// IsDone.
		m_InProgressOperations.Add(operation);
		yield return operation;
		// 読み込みが終わった直後のフレームでもマニフェストが設定されているようにする
		operation.Update();

		WWW www = new WWW(m_BaseDownloadingURL + TSV_FILENAME);
		yield return www;
		// On failure _server_tsv becomes null, which parses to an empty list. updateDownloadInfo
		// then reports nothing to download, and DownloadManifestAndTSV writes no file.
		if (www.error != null)
		{
			Garberex.Utility.NotEditor.Debug.LogError("Failed downloading " + TSV_FILENAME + ": " + www.error);
			_server_tsv = null;
		}
		else
		{
			_server_tsv = www.text;
		}
	}

	/// <summary>
	/// Splits on line feeds and trims a trailing carriage return so CRLF and LF text parse alike.
	/// Blank lines and lines for which CreateFromTSV returns null are skipped, and null or empty
	/// text gives an empty list.
	/// </summary>
	static List<AssetBundleFileInfo> parseTSV(string tsv)
	{
		var list = new List<AssetBundleFileInfo>();
		if (string.IsNullOrEmpty(tsv)) return list;

		foreach (var line in tsv.Split('\n'))
		{
			string tsvLine = line.TrimEnd('\r');
			if (tsvLine.Length == 0) continue;
			var info = AssetBundleFileInfo.CreateFromTSV(tsvLine);
			if (info != null) list.Add(info);
		}
		return list;
	}

	/// <summary>
	/// サーバーの TSV と保存済みの TSV、キャッシュを比べてダウンロードが必要なものを調べます
	/// </summary>
	void updateDownloadInfo()
	{
		// When a bundle name repeats in the saved TSV, its later line wins.
		var localHashes = new Dictionary<string, string>();
		if (File.Exists(LocalTSVPath))
		{
			foreach (var info in parseTSV(File.ReadAllText(LocalTSVPath)))
			{
				localHashes[info.bundleName] = info.hash;
			}
		}

		var downloadInfo = new AssetBundleDownloadInfo();
		foreach (var info in parseTSV(_server_tsv))
		{
			string localHash;
			// A bundle is listed when the saved TSV lacks it, when its saved hash differs from the
			// server's, or when Unity's cache has no copy for that URL and hash. For example,
			// saved hash A and server hash B lists it even if version A is cached.
			if (!localHashes.TryGetValue(info.bundleName, out localHash) || localHash != info.hash ||
				!Caching.IsVersionCached(m_BaseDownloadingURL + info.bundleName, Hash128.Parse(info.hash)))
			{
				downloadInfo.downloadList.Add(info);
			}
		}
		downloadInfo.isRequiredToDownload = downloadInfo.downloadList.Count > 0;
		DownloadInfo = downloadInfo;

		Garberex.Utility.NotEditor.Debug.Log("AssetBundle download required: " + downloadInfo.downloadList.Count + " (" + downloadInfo.calcDownloadingBytes() + " bytes)");
	}

	/// <summary>
	/// ダウンロードが必要な AssetBundle をキャッシュに落とします
	/// </summary>
	public IEnumerator downloadAssetBundlesForCache()
	{
		// The object captured here is the one updated, even if updateDownloadInfo replaces the
		// static field meanwhile.
		var downloadInfo = DownloadInfo;
		downloadInfo.isDownloadCompleted = false;
		downloadInfo.totalBytesDownloaded = 0;

		foreach (var info in downloadInfo.downloadList)
		{
			// The TSV hash and CRC pick the cache version, so a bundle already cached at that
			// version is read from the cache instead of fetched.
			WWW www = WWW.LoadFromCacheOrDownload(m_BaseDownloadingURL + info.bundleName, Hash128.Parse(info.hash), info.crc);
			yield return www;

			// A failed bundle is only logged and the loop goes on. Its size is still added, so
			// totalBytesDownloaded reaches the list total and isDownloadCompleted is set even when
			// some bundles failed.
			if (www.error != null)
			{
				Garberex.Utility.NotEditor.Debug.LogError("Failed downloading bundle " + info.bundleName + ": " + www.error);
			}
			else if (www.assetBundle != null)
			{
				// キャッシュに置くだけなので読み込んだものは解放する
				www.assetBundle.Unload(false);
			}
			downloadInfo.totalBytesDownloaded += (int)info.fileSize;
		}

		downloadInfo.isDownloadCompleted = true;
	}

	/// <summary>
	/// マニフェストと TSV を取得し直し、TSV を保存します (ダウンロード完了後に呼ぶ)
	/// </summary>
	public IEnumerator DownloadManifestAndTSV()
	{
		yield return loadManifestAndTSV();

		// The TSV is saved only after a successful fetch. The following updateDownloadInfo
		// compares the server list against this same text, so only bundles missing from the cache
		// stay listed.
		if (_server_tsv != null)
		{
			File.WriteAllText(LocalTSVPath, _server_tsv);
		}
		updateDownloadInfo();
	}

	/// <summary>
	/// キャッシュを消して保存済みの TSV を削除します
	/// </summary>
	public static void cleanCacheAndDeleteTSV()
	{
		// With the cache and the saved TSV gone, the next updateDownloadInfo lists every bundle in
		// the server TSV; DownloadInfo itself is left as it is.
		Caching.CleanCache();
		if (File.Exists(LocalTSVPath))
		{
			File.Delete(LocalTSVPath);
		}
	}

	/// <summary>
	/// 読み込み済みの AssetBundle をすべて解放します
	/// </summary>
	public void ForceUnload()
	{
		// Unload(false) releases each bundle but leaves objects already loaded from it alive.
		// In-flight downloads, recorded errors and registered operations are kept.
		foreach (var kv in m_LoadedAssetBundles)
		{
			kv.Value.m_AssetBundle.Unload(false);
		}
		m_LoadedAssetBundles.Clear();
		m_Dependencies.Clear();
	}

	// Get loaded AssetBundle, only return vaild object when all the dependencies are downloaded successfully.
	static public LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
	{
		// A null return with error still null means the bundle or a dependency is pending; a null
		// return with error set means the bundle itself failed.
		if (m_DownloadingErrors.TryGetValue(assetBundleName, out error))
			return null;

		LoadedAssetBundle bundle = null;
		m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle);
		if (bundle == null)
			return null;

		// No dependencies are recorded, only the bundle itself is required.
		string[] dependencies = null;
		if (!m_Dependencies.TryGetValue(assetBundleName, out dependencies))
			return bundle;

		// Make sure all dependencies are loaded
		foreach (var dependency in dependencies)
		{
			// A failed dependency returns the bundle together with that dependency's message, so
			// the caller receives both at once.
			if (m_DownloadingErrors.TryGetValue(dependency, out error))
				return bundle;

			// Wait all the dependent assetBundles being loaded.
			LoadedAssetBundle dependentBundle;
			m_LoadedAssetBundles.TryGetValue(dependency, out dependentBundle);
			if (dependentBundle == null)
				return null;
		}

		return bundle;
	}

	// Load AssetBundle and its dependencies.
	static protected void LoadAssetBundle(string assetBundleName, bool isLoadingAssetBundleManifest = false)
	{
		// Check if the assetBundle has already been processed.
		bool isAlreadyProcessed = LoadAssetBundleInternal(assetBundleName, isLoadingAssetBundleManifest);

		// Load dependencies.
		if (!isAlreadyProcessed && !isLoadingAssetBundleManifest)
			LoadDependencies(assetBundleName);
	}

	// Where we actuall call WWW to download the assetBundle.
	static protected bool LoadAssetBundleInternal(string assetBundleName, bool isLoadingAssetBundleManifest)
	{
		// Already loaded.
		LoadedAssetBundle bundle = null;
		// Returns false only when a new WWW is started here. It returns true when the bundle is
		// already loaded (its reference count is raised), in flight, failed before, or blocked by
		// a missing manifest. LoadAssetBundle fetches dependencies only on false, and starting a
		// non-manifest bundle needs the manifest, so LoadDependencies always finds it set.
		m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle);
		if (bundle != null)
		{
			bundle.m_ReferencedCount++;
			return true;
		}

		// Pending or failed names are not requested twice and get no reference count increase.
		if (m_DownloadingWWWs.ContainsKey(assetBundleName) || m_DownloadingErrors.ContainsKey(assetBundleName))
			return true;

		WWW download = null;
		string url = m_BaseDownloadingURL + assetBundleName;

		// For manifest assetbundle, always download it as we don't have hash for it.
		if (isLoadingAssetBundleManifest)
		{
			download = new WWW(url);
		}
		else if (m_AssetBundleManifest == null)
		{
			// マニフェストが無い (サーバーに繋がらなかった) 場合は読み込み失敗として扱う
			m_DownloadingErrors.Add(assetBundleName, "AssetBundleManifest is not loaded: " + assetBundleName);
			// The recorded error lets GetLoadedAssetBundle report the failure, and the name stays
			// blocked until initialize clears the errors.
			return true;
		}
		else
		{
			// Caching by the manifest's hash reuses a cached copy of the same version; CRC 0 turns
			// off the CRC check.
			download = WWW.LoadFromCacheOrDownload(url, m_AssetBundleManifest.GetAssetBundleHash(assetBundleName), 0);
		}

		m_DownloadingWWWs.Add(assetBundleName, download);

		return false;
	}

	// Where we get all the dependencies and load them all.
	static protected void LoadDependencies(string assetBundleName)
	{
		// Get dependecies from the AssetBundleManifest object..
		string[] dependencies = m_AssetBundleManifest.GetAllDependencies(assetBundleName);
		// A bundle with no dependencies gets no m_Dependencies entry.
		if (dependencies.Length == 0)
			return;

		// Record and load all dependencies.
		m_Dependencies[assetBundleName] = dependencies;
		// GetAllDependencies already includes indirect dependencies, so each is started directly
		// without recursion, and no dependency gets an m_Dependencies entry of its own.
		for (int i = 0; i < dependencies.Length; i++)
			LoadAssetBundleInternal(dependencies[i], false);
	}

	void Update()
	{
		// Collect all the finished WWWs.
		var keysToRemove = new List<string>();
		// Finished keys are collected and removed after the loop because a Dictionary cannot be
		// changed while it is being enumerated.
		foreach (var keyValue in m_DownloadingWWWs)
		{
			WWW download = keyValue.Value;

			// If downloading fails.
			if (download.error != null)
			{
				// The error is checked before isDone, so a failed download never reaches the
				// bundle branch.
				m_DownloadingErrors[keyValue.Key] = string.Format("Failed downloading bundle {0} from {1}: {2}", keyValue.Key, m_BaseDownloadingURL + keyValue.Key, download.error);
				keysToRemove.Add(keyValue.Key);
				continue;
			}

			// If downloading succeeds.
			if (download.isDone)
			{
				// A download that finished without a usable bundle is recorded as an error rather
				// than left pending.
				AssetBundle bundle = download.assetBundle;
				if (bundle == null)
				{
					m_DownloadingErrors[keyValue.Key] = string.Format("{0} is not a valid asset bundle.", keyValue.Key);
					keysToRemove.Add(keyValue.Key);
					continue;
				}

				m_LoadedAssetBundles[keyValue.Key] = new LoadedAssetBundle(bundle);
				keysToRemove.Add(keyValue.Key);
			}
		}

		// Remove the finished WWWs.
		foreach (var key in keysToRemove)
		{
			m_DownloadingWWWs.Remove(key);
		}

		// Update all in progress operations
		for (int i = 0; i < m_InProgressOperations.Count;)
		{
			// WWWs are handled first, so an operation can see a bundle that finished this same
			// frame. The index moves on only when the operation stays, because RemoveAt shifts the
			// next one into slot i.
			if (!m_InProgressOperations[i].Update())
			{
				m_InProgressOperations.RemoveAt(i);
			}
			else
				i++;
		}
	}

	// Load asset from the given assetBundle.
	static public AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, System.Type type)
	{
		// The bundle load starts before the operation is registered; the operation then waits in
		// Update until GetLoadedAssetBundle hands back the bundle.
		LoadAssetBundle(assetBundleName);
		AssetBundleLoadAssetOperation operation = new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, type);

		m_InProgressOperations.Add(operation);

		return operation;
	}

	// Load level from the given assetBundle.
	static public AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
	{
		LoadAssetBundle(assetBundleName);
		AssetBundleLoadOperation operation = new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive);

		m_InProgressOperations.Add(operation);

		return operation;
	}

	/// <summary>
	/// AssetBundle に入っているアセット名の一覧を取得します
	/// </summary>
	static public AssetBundleGetAllAssetNamesOperation GetAllAssetNamesAsync(string assetBundleName)
	{
		LoadAssetBundle(assetBundleName);
		var operation = new AssetBundleGetAllAssetNamesOperation(assetBundleName);

		m_InProgressOperations.Add(operation);

		return operation;
	}

	/// <summary>
	/// アセットを 1 つ読み込み、終わったら callback を呼びます
	/// </summary>
	public void loadOneAsset(string assetBundleName, string assetName, Type type, Action<string, AssetBundleLoadAssetOperation> callback)
	{
		// The callback runs once the operation is done, whether it loaded the asset or stopped on
		// a download error, so check GetAsset for null.
		StartCoroutine(loadOneAssetCR(assetBundleName, assetName, type, callback));
	}

	IEnumerator loadOneAssetCR(string assetBundleName, string assetName, Type type, Action<string, AssetBundleLoadAssetOperation> callback)
	{
		var operation = LoadAssetAsync(assetBundleName, assetName, type);
		yield return operation;

		if (callback != null) callback(assetName, operation);
	}

	/// <summary>
	/// AssetBundle のアセットをすべて読み込み、拡張子を除いたファイル名をキーにして output に入れます
	/// </summary>
	public IEnumerator loadAllAssetsCR<T>(string assetBundleName, Dictionary<string, T> output, Action onComplete = null) where T : UnityEngine.Object
	{
		var namesOperation = GetAllAssetNamesAsync(assetBundleName);
		yield return namesOperation;

		// When the name list cannot be loaded, onComplete still runs and output is left unchanged.
		if (namesOperation.DownloadingError != null)
		{
			if (onComplete != null) onComplete();
			yield break;
		}

		yield return loadAssetsCR<T>(assetBundleName, namesOperation.GetAllAssetNames(), output, onComplete);
	}

	/// <summary>
	/// 指定した名前のアセットを読み込み、名前をキーにして output に入れます (読めなかったものは入りません)
	/// </summary>
	public IEnumerator loadAssetsCR<T>(string assetBundleName, string[] assetNames, Dictionary<string, T> output, Action onComplete = null) where T : UnityEngine.Object
	{
		// Assets load one at a time, each waiting for its own operation. A null result is skipped
		// and an existing key is overwritten. An empty array goes straight to onComplete.
		foreach (var assetName in assetNames)
		{
			var operation = LoadAssetAsync(assetBundleName, assetName, typeof(T));
			yield return operation;

			T asset = operation.GetAsset<T>();
			if (asset != null)
			{
				output[assetName] = asset;
			}
		}

		if (onComplete != null) onComplete();
	}
}
