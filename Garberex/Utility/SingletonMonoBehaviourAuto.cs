/*
 * Works like the scene singleton, but when none is found, Instance creates a new GameObject
 * carrying T and marks it to survive scene loads. It is kept until DestroySingleton removes both
 * the object and the cached reference.
 */
using UnityEngine;

namespace Garberex.Utility
{
	/// <summary>
	/// シングルトンの MonoBehaviour 拡張クラス
	/// インスタンスが無い場合は自動で作成します。
	/// </summary>
	public class SingletonMonoBehaviourAuto<T> : MonoBehaviour where T : MonoBehaviour
	{
		//instance変数をprivateにします。
		//理由：instanceに直接代入をすると嬉しくないことが発生しそうだから。
		static T _instance;
		

		static SingletonMonoBehaviourAuto()
		{
		}
		
		public virtual void Awake()
		{
			if(null != _instance){
				if(_instance.gameObject != this.gameObject){	//別のゲームオブジェクトに既にインスタンスがある
					// There is no flag here: this class has no OnDestroy, so destroying the
					// duplicate does not touch _instance.
					Destroy(gameObject);
				}
			}else{
				_instance = (T)(object)this;
			}
		}

		public static  T Instance
		{
			get
			{
				if(null == _instance){
					_instance = (T) FindObjectOfType(typeof(T));
					if ( null == _instance) {
						Garberex.Utility.NotEditor.Debug.Log(typeof(T) + " is nothing. Now create.");

						//auto create
						GameObject comp_instant = new GameObject(typeof(T).FullName, typeof(T));
						_instance = comp_instant.GetComponent<T>() as T;
						DontDestroyOnLoad(comp_instant);
					}
				}
				return _instance;
			}
		}	
		

		/// <summary>
		/// シングルトンを破棄する。
		/// C# null ではなく Unity 側のゲームオブジェクトを削除します。
		/// </summary>
		public static void DestroySingleton(){
			if(null == SingletonMonoBehaviourAuto<T>._instance)
				return;	//すでに消されています。

			Destroy(SingletonMonoBehaviourAuto<T>._instance.gameObject); 
			
			// Cleared at once, so the next Instance call searches the scene or creates a new
			// object again.
			SingletonMonoBehaviourAuto<T>._instance = null;
		}
	}
}
