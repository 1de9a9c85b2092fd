using System;
using System.IO;

using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

#region Operation
public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation{
	public abstract T GetAsset<T>() where T : UnityEngine.Object;
}

public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
{
	public AssetBundleLoadManifestOperation (string bundleName, string assetName, System.Type type) : base(bundleName, assetName, type)
	{
		Garberex.Utility.NotEditor.Debug.Log ("bundleName: " + bundleName + "\nassetName: " + assetName);
	}

	public override bool Update ()
	{
		base.Update();

		if (m_DownloadingError != null)
			return false;
		
		if (m_Request != null && m_Request.isDone)
		{
			AssetBundleManager.AssetBundleManifestObject = GetAsset<AssetBundleManifest>();
			return false;
		}
		else
			return true;
	}
}

/// <summary>
/// ファイル一覧取得用オペレーション
/// </summary>
public class AssetBundleGetAllAssetNamesOperation : AssetBundleLoadAssetOperation
{
	protected string m_AssetBundleName;
	protected string m_DownloadingError;

	/// <summary>
	/// アセットファイル名一覧
	/// </summary>
	protected string[] m_assetNameArray = null;
	
	protected AssetBundleGetAllAssetNamesOperation(){}
	
	public AssetBundleGetAllAssetNamesOperation (string bundleName)
	{
		m_AssetBundleName = bundleName;
	}
	
	public string DownloadingError {
		get {
			return m_DownloadingError;
		}
	}
	
	public override T GetAsset<T>(){
		Garberex.Utility.NotEditor.Debug.LogWarning("ファイル一覧取得処理のためこのメソッドは使いません。");
		return null;
	}

	public string[] GetAllAssetNames(bool isFullPath = false)
	{
		//デフォルトではファイル名だけ取得できない。ので、ファイル名抜いておく
		if(isFullPath)
			return m_assetNameArray;
		
		string[] retStrArray = new string[m_assetNameArray.Length];
		for(int i=0,max=m_assetNameArray.Length; i<max; i++){
			retStrArray[i] = System.IO.Path.GetFileNameWithoutExtension(m_assetNameArray[i]);
		}

		return retStrArray;
	}
	
	public override bool Update ()
	{
		//既に取得済みなら何もしない
		if(m_assetNameArray != null)
			return false;


		LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle (m_AssetBundleName, out m_DownloadingError);
		if (bundle != null) {
			//ファイル一覧取得
			m_assetNameArray = bundle.m_AssetBundle.GetAllAssetNames();

			return false;
		}
		else
			return true;
	}
	
	public override bool IsDone ()
	{
		// Return if meeting downloading error.

		// m_DownloadingError might come from the dependency downloading.
		if (m_assetNameArray == null && m_DownloadingError != null) {
			Garberex.Utility.NotEditor.Debug.LogError (m_DownloadingError);
			return true;
		}

		return m_assetNameArray != null;
	}
}

/// <summary>
/// ファイル一覧取得用オペレーションのシミュレーション版
/// </summary>
public class AssetBundleGetAllAssetNamesOperationSimulation : AssetBundleGetAllAssetNamesOperation
{
	public AssetBundleGetAllAssetNamesOperationSimulation (string[] assetNameArray) {
		m_assetNameArray = assetNameArray;
	}
	
	public override T GetAsset<T>()
	{
		Garberex.Utility.NotEditor.Debug.LogWarning("ファイル一覧取得処理のためこのメソッドは使いません。");
		return null;
	}

	public override bool Update ()
	{
		return false;
	}
	
	public override bool IsDone ()
	{
		return true;
	}
}
#endregion

public class LoadedAssetBundle
{
	public AssetBundle m_AssetBundle;
	public int m_ReferencedCount;

	//コンストラクタ
	public LoadedAssetBundle(AssetBundle assetBundle)
	{
		m_AssetBundle = assetBundle;
		m_ReferencedCount = 1;
	}
}

/// <summary>
/// AssetBundle のファイル名やサイズそのた情報を持つクラスです
/// </summary>
public class AssetBundleFileInfo{
	public string bundleName;
	public UInt32 crc;
	public Int64 fileSize;
	public string hash;

	// constructor
	public AssetBundleFileInfo(){}

	//static utility method
	public static AssetBundleFileInfo CreateFromTSV(string tsvLine){
		
		string[] items = tsvLine.Split('\t'); // split method return string array for split string.
		
		if( items.Length < 4 ){
			Garberex.Utility.NotEditor.Debug.LogWarning("invalid tsv line: " + tsvLine );
			return null;
		}
		
		return new AssetBundleFileInfo(){
			bundleName = items[0],
			crc = UInt32.Parse( items[1] ),
			fileSize = Int64.Parse( items[2] ),
			hash = items[3]
		};
	}
	
	public string toTSV(){
		return string.Format("{0}\t{1}\t{2}\t{3}", bundleName, crc.ToString(), fileSize.ToString(), hash );
	}
}
