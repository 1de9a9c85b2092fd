/*
 * Stores any object under a file name in the persistent data folder. Save turns the object into
 * JSON, adds an MD5 of that JSON plus the file name, and writes both as a binary-serialized
 * StoreData. Load reverses this and rejects files whose hash no longer matches. Save, Load and
 * Delete all build their path through makeBasePath, so the stage switch in ConstConfig decides
 * which folder all three use. Any problem in Load yields default(T) with a warning instead of an
 * exception.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using Garberex.Const;

namespace Garberex.Utility
{
    /// <summary>
    /// オブジェクトの永続性を提供するユーティリティクラス
    /// </summary>
    public class PersistentData
    {
        /// <summary>
        /// 保存用のクラス
        /// </summary>
        [Serializable]
        public class StoreData
        {
            /// <summary>
            /// ファイル名を付加してmd5ハッシュにしたもとのjson文字列
            /// </summary>
            public string jsonString;

            /// <summary>
            /// md5のハッシュ文字列
            /// </summary>
            public string crc;

            /// <summary>
            /// constrructor
            /// </summary>
            public StoreData() {}
        }

        /// <summary>
        /// 読み込み時に StoreData 以外の型を拒否する
        /// </summary>
        private sealed class StoreDataBinder : SerializationBinder
        {
            /// <summary>
            /// BinaryFormatter calls this for each type name in the stream. Only StoreData's full
            /// name is mapped; any other name throws, and Load's catch turns that into default(T).
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if(typeName == typeof(StoreData).FullName)
                {
                    return typeof(StoreData);
                }
                throw new SerializationException("unexpected type: " + typeName);
            }
        }

        /// <summary>
        /// path: Application.persistentDataPath が指しているディレクトリにディレクトリを作成する。
        /// </summary>
        public static String makeBasePath()
        {
            string retval=null;
            // When the stage switch is on, files go in a _stage subfolder, apart from the normal
            // files. The folder is created on first use.
            if(ConstConfig.isForceToStageEnabled == true)
            {
                retval = Path.Combine(Application.persistentDataPath, "_stage");
            }
            else
            {
                retval = Application.persistentDataPath;
            }

            if(Directory.Exists(retval) == false)
            {
                Directory.CreateDirectory(retval);
            }

            return retval;
        }

        /// <summary>
        /// データの保存
        /// </summary>
        /// <param name="dataObject">json化するオブジェクト</param>
        /// <param name="filename">ファイル名</param>
        public static void Save<T>(T dataObject, string filename) 
        {
            string path = Path.Combine(makeBasePath(),filename);
            
            Garberex.Utility.NotEditor.Debug.Log("Save: "+path);
            // FileMode.Create truncates an existing file, so each Save replaces the earlier
            // contents entirely.
            using (var fileStream = File.Open(path, FileMode.Create))
            {
                var df = new BinaryFormatter();
                var storeData = new StoreData();
                storeData.jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(dataObject);
                // The file name is part of the hashed text, so a file copied or renamed to another
                // name fails the check in Load even if its JSON is intact.
                storeData.crc = calcMd5(storeData.jsonString + filename);
                df.Serialize(fileStream, storeData);
            }
        }

        /// <summary>
        /// データの読み込み
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns>データがないなどの場合は default() したものが返ってきます</returns>
        public static T Load<T>(string filename) 
        {
            string path = Path.Combine(makeBasePath(),filename);
            
            Garberex.Utility.NotEditor.Debug.Log("Load: "+path);

            T retData;

            // A missing file is the normal first-run case and returns default(T): null for
            // reference types, zero or false for value types.
            if( File.Exists(path) == false)
            {
                Garberex.Utility.NotEditor.Debug.LogWarning(filename+" not found");
                return default(T);
            }

            using (var fileStream = File.Open(path, FileMode.Open))
            {
                try
                {
                    var df = new BinaryFormatter();
                    // With this binder, any type in the stream other than StoreData throws before
                    // a value is returned.
                    df.Binder = new StoreDataBinder();

                    var storeData = (StoreData)df.Deserialize(fileStream);
                    
                    string crc = calcMd5(storeData.jsonString + filename);
                    // Recomputes the hash the same way Save did. Any change to the JSON text, or a
                    // different file name, gives a different hash, and the data is discarded.
                    if(crc.Equals(storeData.crc) == false)
                    {
                        Garberex.Utility.NotEditor.Debug.LogWarning( filename + " is broken!" );
                        return default(T);
                    }

                    retData = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(storeData.jsonString);
                }
                catch(Exception e)
                {
                    // Covers a binder rejection, a truncated stream and JSON that cannot become T.
                    // All of them end as default(T), so callers cannot tell them apart from a
                    // missing file.
                    Garberex.Utility.NotEditor.Debug.LogWarning(e);
                    return default(T);
                }
            }

            return retData;
        }

        /// <summary>
        /// データの削除
        /// </summary>
        /// <param name="filename">ファイル名</param>
        public static void Delete(string filename)
        {
            string path = Path.Combine(makeBasePath(),filename);
            
            Garberex.Utility.NotEditor.Debug.Log("Delete: "+path);

            if( File.Exists(path) == false)
            {
                Garberex.Utility.NotEditor.Debug.Log(filename+" not found");
                return;
            }
            
            File.Delete(path);
        }

        /// <summary>
        /// md5の文字列を計算
        /// </summary>
        /// <param name="srcStr">比較元となる文字列</param>
        /// <returns>32文字の16進の文字列</returns>
        private static string calcMd5(string srcStr)
        {
            // Returns the 16-byte MD5 as 32 lower-case hex characters, two per byte via x2. The
            // text is hashed as UTF-8, so the same string always gives the same hash.
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            
            byte[] srcBytes = Encoding.UTF8.GetBytes(srcStr);
            byte[] hashBytes = md5.ComputeHash(srcBytes);
            
            StringBuilder hash = new StringBuilder();

            foreach (byte b in hashBytes)
            {
                hash.Append(b.ToString("x2"));
            }

            return hash.ToString();
        }
    }
}
