/*
 * Wraps asset bundle loads as objects a coroutine can yield on, waiting a frame per step until
 * IsDone. AssetBundleManager calls Update on each registered operation every frame. That Update
 * polls GetLoadedAssetBundle until the bundle is ready, starts a single Unity async request, and
 * returns false so the manager drops the operation. IsDone then follows that request, or ends
 * early on a reported download error.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;

#region Operation
/// <summary>
/// AssetBundle 読み込みの非同期オペレーション (yield return / StartCoroutine で待てる)
/// </summary>
public abstract class AssetBundleLoadOperation : IEnumerator
{
	public object Current
	{
		get
		{
			return null;
		}
	}

	public bool MoveNext()
	{
		return !IsDone();
	}

	public void Reset()
	{
	}

	/// <summary>
	/// AssetBundleManager が毎フレーム呼ぶ。false を返すと更新対象から外れる
	/// </summary>
	abstract public bool Update();

	abstract public bool IsDone();
}

/// <summary>
/// AssetBundle に入ったシーンの読み込み
/// </summary>
public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
{
	protected string m_AssetBundleName;
	protected string m_LevelName;
	protected bool m_IsAdditive;
	protected string m_DownloadingError;
	protected AsyncOperation m_Request;

	public AssetBundleLoadLevelOperation(string assetbundleName, string levelName, bool isAdditive)
	{
		m_AssetBundleName = assetbundleName;
		m_LevelName = levelName;
		m_IsAdditive = isAdditive;
	}

	public override bool Update()
	{
		// A started request means the work has passed to Unity. Returning false removes this
		// operation from the manager's list, so the request is started at most once.
		if (m_Request != null)
			return false;

		// The out parameter overwrites the stored error on every poll. It is null while the bundle
		// or a dependency is still pending, and holds the message once one has failed.
		LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
		if (bundle != null)
		{
			m_Request = m_IsAdditive
				? SceneManager.LoadSceneAsync(m_LevelName, LoadSceneMode.Additive)
				: SceneManager.LoadSceneAsync(m_LevelName);
			return false;
		}
		else
			return true;
	}

	public override bool IsDone()
	{
		// Return if meeting downloading error.
		// m_DownloadingError might come from the dependency downloading.
		if (m_Request == null && m_DownloadingError != null)
		{
			Garberex.Utility.NotEditor.Debug.LogError(m_DownloadingError);
			return true;
		}

		return m_Request != null && m_Request.isDone;
	}
}

/// <summary>
/// AssetBundle からアセットを 1 つ読み込む
/// </summary>
public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
{
	protected string m_AssetBundleName;
	protected string m_AssetName;
	protected string m_DownloadingError;
	protected System.Type m_Type;
	protected AssetBundleRequest m_Request = null;

	public AssetBundleLoadAssetOperationFull(string bundleName, string assetName, System.Type type)
	{
		m_AssetBundleName = bundleName;
		m_AssetName = assetName;
		m_Type = type;
	}

	public override T GetAsset<T>()
	{
		// Before the request exists, or while it is still running, this returns null, so callers
		// must wait for IsDone first. A loaded asset of another type also gives null because of
		// the as cast.
		if (m_Request != null && m_Request.isDone)
			return m_Request.asset as T;
		else
			return null;
	}

	// Returns true if more Update calls are required.
	public override bool Update()
	{
		if (m_Request != null)
			return false;

		LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
		if (bundle != null)
		{
			m_Request = bundle.m_AssetBundle.LoadAssetAsync(m_AssetName, m_Type);
			return false;
		}
		else
		{
			return true;
		}
	}

	public override bool IsDone()
	{
		// Return if meeting downloading error.
		// m_DownloadingError might come from the dependency downloading.
		if (m_Request == null && m_DownloadingError != null)
		{
			Garberex.Utility.NotEditor.Debug.LogError(m_DownloadingError);
			return true;
		}

		return m_Request != null && m_Request.isDone;
	}
}
#endregion
