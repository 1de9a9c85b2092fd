/*
 * Reads and writes a version text. updateVersion stamps the current local time into
 * Assets/Resources/Version.txt under the working directory. loadVersion reads the same file back
 * as the Resources asset named Version, and uses a fixed message when that asset is absent.
 */
using UnityEngine;
using System.IO;
using System;

namespace Garberex.Utility
{
	public class VersionManager
	{
		public string versionString{
			get;
			private set;
		}

		const string FILENAME_WITHOUT_EXT = "Version";
		string versionFilePath;  //VERSION ファイルの設置場所
		
		public VersionManager(){
			//エディタ実行でなく release build の場合を考慮し、相対パスではなくこんな計算式
			versionFilePath = Path.Combine(
				Path.Combine (
					Path.Combine(Environment.CurrentDirectory
						,"Assets")
					,"Resources")
				, FILENAME_WITHOUT_EXT)+".txt";
		}

		public string loadVersion()
		{
			//Unity API で読み込む
				TextAsset ta = Resources.Load (FILENAME_WITHOUT_EXT) as TextAsset;
			
				if (ta == null) {
					versionString = "couldn't get the version string";
				} else {
					versionString = ta.text;
				}				

			return versionString;
		}

		//エディタ実行中専用。
		public string updateVersion()
		{
			//現在時刻を版として保存する
			DateTime now = DateTime.Now;
			versionString  = now.ToString("yyyy年MM月dd日 HH時mm分ss秒");
			Debug.Log (versionString);

			FileInfo fi  = new FileInfo(versionFilePath);
			// CreateText overwrites any existing file, so only the latest stamp is kept.
			using(StreamWriter sw = fi.CreateText ()){
				sw.Write(versionString);
			}

			return versionString;
		}
	}
}
