/*
 * Keeps one component of type T as the shared instance. The first one to Awake becomes the
 * instance, and later ones on other objects destroy their own GameObject. Instance searches the
 * scene when none has registered yet.
 */
using Garberex.Utility;
using UnityEngine;

namespace Garberex.Utility
{
	/// <summary>
	/// シングルトンの MonoBehaviour 拡張クラス
	/// </summary>
	public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
	{
		//instance変数をprivateにします。
		//理由：instanceに直接代入をすると嬉しくないことが発生しそうだから。
		static T _instance;
		
		
		/// <summary>
		/// onDestroy にて null する場合は true を指定してください。
		/// </summary>
		public bool isNullOnDestroyEnabled = false;
		
		static SingletonMonoBehaviour()
		{
		}
		
		public virtual void Awake()
		{
			if(null != _instance){
				if(_instance.gameObject != this.gameObject){	//別のゲームオブジェクトに既にインスタンスがある
					// Cleared so that this copy's OnDestroy leaves the surviving instance in
					// place.
					isNullOnDestroyEnabled = false;

					//重複したゲームオブジェクトを破棄する。
					Destroy(gameObject);
					return;
				}
			}else{
				_instance = (T)(object)this;
			}
			isNullOnDestroyEnabled = true;
		}

		public static  T Instance
		{
			get
			{
				if(null == _instance){
					_instance = (T) FindObjectOfType(typeof(T));
					if ( null == _instance) {
						Garberex.Utility.NotEditor.Debug.LogWarning(typeof(T) + " is nothing.");
					}
				}
				return _instance;
			}
		}	
		
		/// <summary>
		/// Only a component that took or matched the instance in Awake clears the shared reference
		/// here.
		/// </summary>
		public virtual void OnDestroy()
		{
			if(isNullOnDestroyEnabled)
				_instance = null;
		}	
		
		
		
	}
}
