/*
 * Plays a fixed composition sequence once an image load has finished. Start launches a coroutine
 * that waits on isAnimationReady, which loadMitamaImage or any caller of the setter must set. The
 * white_out control plays first and reports back through OnAnimationComplete, which then brings up
 * _root_2 and the success control. When success reports param 1, the scene's rank-up step runs,
 * and afterwards this object is hidden and the scene's combination event is called. One handler
 * serves both controls and tells them apart by the event's objName and param.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Scene
{ 
public class CompositionAnimation : MonoBehaviour
	{

		[SerializeField]
		private AnimationControl _root_1 ;
		[SerializeField]
		private AnimationControl _book ;
		[SerializeField]
		private AnimationControl _magicSquare;
		[SerializeField]
		private AnimationControl _unit_1;
		[SerializeField]
		private AnimationControl _white_out;

		[SerializeField]
		private AnimationControl _root_2 ;

		[SerializeField]
		private AnimationControl _success ;

		[SerializeField]
		private AnimationControl _unit_2;

		[SerializeField]
		private AnimationControl _white_in ;

		[SerializeField]
		private AnimationControl _item_6 ;

		[SerializeField]
		private AnimationControl _item6_6_1 ;

		[SerializeField]
		private AnimationControl _rank_up;

		private bool _isAnimationReady = false;

		public bool isAnimationReady {
			get { return this._isAnimationReady; }
			set { this._isAnimationReady = value; }
		}
		/// <summary>
		/// Runs on every enable, so the roots, white-out, item and rank-up objects start hidden
		/// each time until the sequence turns on the ones it uses.
		/// </summary>
		void OnEnable()
		{
			_root_1.gameObject.SetActive(false);
			_white_out.gameObject.SetActive(false);

			_root_2.gameObject.SetActive(false);
			_item_6.gameObject.SetActive(false);
			_rank_up.gameObject.SetActive(false);
		}

		private Texture2D mitamaImage;
		void Start()
	   	{
		StartCoroutine(SettingAnimation());
		}

		/// <summary>
		/// Loads the texture named mitama_id from the mitama/main.unity3d bundle and puts it on
		/// _unit_2. isAnimationReady is set true whether the load succeeds, returns a null texture
		/// or cannot start, so a failed load still lets SettingAnimation continue.
		/// </summary>
		public IEnumerator loadMitamaImage(string mitama_id)
		{
		    // mitama/main.unity3dアセットバンドルからファイルをロードする。
		    AssetBundleLoadAssetOperation mitamaMainRequest = AssetBundleManager.LoadAssetAsync("mitama/main.unity3d", mitama_id, typeof(Texture2D));
		    if (mitamaMainRequest != null)
		    {
		        // ロード待ち
		        yield return StartCoroutine(mitamaMainRequest);

		        mitamaImage = mitamaMainRequest.GetAsset<Texture2D>();

		        if(mitamaImage != null)
		       	{
				// 画像読み込み成功
					_unit_2.GetAnimator();
					_unit_2.ChangeTexture (mitamaImage);
				}
		    	isAnimationReady = true;

		   	}else {
	   			Debug.LogWarning("アセットロード失敗");
				isAnimationReady = true;
		   	}
		}

	   /// <summary>
	   /// Polls once per frame until isAnimationReady is true, then shows white_out, attaches the
	   /// shared handler and arms it with parameter 1, the value OnAnimationComplete checks for.
	   /// </summary>
	   private IEnumerator SettingAnimation()		 
		{
			while(!isAnimationReady)
			{
				yield return 0;
			}
			_white_out.gameObject.SetActive(true);
			_white_out.GetAnimator();
			_white_out.AnimationComplete += OnAnimationComplete;
			_white_out.SetClipEvent("SetIntParameter", 1);
			_white_out.currentParam = 1;
	   }

		public void OnAnimationComplete(object sender, AnimationControl.AnimationControlEventArgs e)
		{
			Debug.Log("OnAnimationComplete");
			if(e.objName == "white_out")
			{
				// Parameter 1 from white_out starts the second stage: success is prepared the same
				// way white_out was, and white_out is hidden only after that.
				if(e.param == 1)
				{
					_root_2.gameObject.SetActive(true);

				_success.GetAnimator();
				_success.AnimationComplete += OnAnimationComplete;

				_success.SetClipEvent("SetIntParameter", 1);
				_success.currentParam = 1;

					//初期化
					_white_out.gameObject.SetActive (false);
					
				}
			}

			if(e.objName == "success")
			{
				if(e.param == 1)
				{
					//数値を変える
					_success.currentParam = 2;

					// The finish runs in its own coroutine so this handler returns at once; the
					// rank-up step starts 0.5 s later.
					this.StartCoroutine(FinishAnimationPlay());
				}
			}
		}

		private IEnumerator WaitPlayNextAnima(AnimationControl targetCtr, string clipName, int nextParam, float waitTime = 0.0f)
		{
			yield return new WaitForSeconds (waitTime);
			targetCtr.currentParam = nextParam;
			targetCtr.PlayAnimator (clipName, true);
		}
		private IEnumerator FinishAnimationPlay()
		{
			yield return new WaitForSeconds (0.5f);
			StartCoroutine(RankUpExpUpdate(1.0f));
		}

		/// <summary>
		/// Asks the scene to run its rank-up with _rank_up, polls each frame until
		/// isRankupComplete, then waits waitTime (1 s from FinishAnimationPlay) before hiding this
		/// object and calling OnClickCombinationEvent, so about 1.5 s plus the rank-up time pass
		/// after success.
		/// </summary>
		private IEnumerator RankUpExpUpdate(float waitTime = 0.0f)
		{
			SceneRoot<MitamaCombinationScene>.Instance.CombinationRankUp(_rank_up);

			while(!SceneRoot<MitamaCombinationScene>.Instance.isRankupComplete)
            {
                yield return null;
            }

			yield return new WaitForSeconds (waitTime);

			gameObject.SetActive(false);
			
			//初期化
			SceneRoot<MitamaCombinationScene>.Instance.OnClickCombinationEvent();
		}
	}
}
