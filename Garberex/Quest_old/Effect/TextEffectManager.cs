/*
 * Spawns tweened text effects under one shared root transform, each from its own prefab assigned
 * in the inspector. Every show method instantiates the prefab, reparents it, then resets its local
 * scale and position. Only showStart returns the instance's EffectTweenCtrl, so a caller can poll
 * isMoving until the tween-complete handler clears it.
 */
using UnityEngine;

using Garberex.Utility;
using Garberex.Connection.Model;
using Garberex.Connection.Service;

using Garberex.Effect;

namespace Garberex.Quest_old.Effect
{
	public class TextEffectManager : SingletonMonoBehaviour<TextEffectManager>
	{
		
		/// <summary>
		/// EffectTweenCtrlがアタッチされたテキストエフェクトを貼り付けるrootTransform
		/// </summary>
		[SerializeField]
		private Transform textEffectRootTransform;
		
		/// <summary>
		/// "START"と書かれたTweenエフェクト付きテキストプレハブ
		/// </summary>
		[SerializeField]
		private GameObject textEffectStartPrefab;
		
		/// <summary>
		/// "RIGHT"と書かれたTweenエフェクト付きテキストプレハブ
		/// </summary>
		[SerializeField]
		private GameObject textEffectRightPrefab;
		
		/// <summary>
		/// "WRONG"と書かれたTweenエフェクト付きテキストプレハブ
		/// </summary>
		[SerializeField]
		private GameObject textEffectWrongPrefab;

		/// <summary>
		/// "CLEAR"と書かれたTweenエフェクト付きテキストプレハブ
		/// </summary>
		[SerializeField]
		private GameObject textEffectClearPrefab;

		/// <summary>
		/// エンカウントエフェクト
		/// </summary>
		[SerializeField]
		private GameObject textEffectEncounterPrefab;

		/// <summary>
		/// 開始時エフェクトを表示する
		/// </summary>
		/// <returns>
		/// 表示したエフェクトのEffectTweenCtrl
		/// </returns>
		public  EffectTweenCtrl showStart ()
		{
			//プレハブインスタンス化
			GameObject gobj = GameObject.Instantiate (textEffectStartPrefab) as GameObject;
			// Assigning transform.parent keeps the world transform, so local scale and position
			// are set afterwards to place the effect relative to the root.
			gobj.transform.parent = textEffectRootTransform;
			
			//Hierarchyに出現したてのScale値が良くわからないので
			gobj.transform.localScale = Vector3.one;

			gobj.transform.localPosition = new Vector3(0, -222f, 0);


			// Returns null if the prefab carries no EffectTweenCtrl.
			return gobj.GetComponent <EffectTweenCtrl> ();

		}


		/// <summary>
		/// No reference to the spawned object is kept or returned, here or in showWrong and
		/// showEncounter.
		/// </summary>
		public void showRight ()
		{
			
			GameObject gobj = GameObject.Instantiate (textEffectRightPrefab) as GameObject;
			gobj.transform.parent = textEffectRootTransform;
			gobj.transform.localScale = Vector3.one;
			gobj.transform.localPosition = new Vector3(0, -222f, 0);


		}


		public void showWrong ()
		{
			GameObject gobj = GameObject.Instantiate (textEffectWrongPrefab) as GameObject;
			gobj.transform.parent = textEffectRootTransform;
			gobj.transform.localScale = Vector3.one;
			gobj.transform.localPosition = new Vector3(0, -222f, 0);
		}


		public void showEncounter ()
		{
			
			GameObject gobj = GameObject.Instantiate (textEffectEncounterPrefab) as GameObject;
			gobj.transform.parent = textEffectRootTransform;
			gobj.transform.localScale = Vector3.one;
			// Unlike the other effects, the encounter effect sits at the root's origin rather than
			// at the shared -222 vertical offset.
			gobj.transform.localPosition = Vector3.zero;
			
			
		}

		// Use this for initialization
		void Start ()
		{
			


		}
	
		// Update is called once per frame
		void Update ()
		{
	
		}

	}
	
}
