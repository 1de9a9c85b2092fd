/*
 * Wraps an Animator and adds completion and sound-effect events to its clips. GetAnimator must run
 * first, because the other animator methods and the event arguments use the cached animator and
 * myName. SetClipEvent and SetSESettings add AnimationEvents, and Unity then calls the named
 * method on this object when a clip reaches each event's time. SetIntParameter serves as an
 * int-event target and raises AnimationComplete only for the value in currentParam.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Director;
using Garberex.Utility;
using Garberex.Audio;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Scene
{
	public class AnimationControl : MonoBehaviour {

		public Animator animator { get; set; }
		public string myName { get; set; }

		public AnimationClip[] clips;

		[SerializeField]
		string _seName;

		public class AnimationControlEventArgs : EventArgs{
			public bool result;
			public int param = 0;
			public string objName = string.Empty;

			public AnimationControlEventArgs(bool obj,string oName,int i){
				this.result = obj;
				this.objName = oName;
				this.param = i;
			}
		}


		public event EventHandler<AnimationControlEventArgs> AnimationComplete;



		int _currentParam;
		public int currentParam{
			get { return _currentParam;}
			set {
				_currentParam = value;
			}
		}

		public void GetAnimator()
		{
			_currentParam = 0;
			this.animator = this.GetComponent<Animator> ();
			this.myName = this.animator.gameObject.name;
		}

		/// <summary>
		/// setParam picks clips[setParam - 1], so it must be in the range 1 to clips.Length. For
		/// example, setParam 2 calls funcName(2) at the end of clips[1]. Each call adds another
		/// event.
		/// </summary>
		public void SetClipEvent(string funcName = "",int setParam = 0)
		{
			AnimationEvent animEvent = new AnimationEvent ();
			animEvent.functionName = funcName;
			animEvent.intParameter = setParam;
			animEvent.time = clips[setParam-1].length;
			clips [setParam - 1].AddEvent (animEvent);

		}

		public void SetIntParameter(int intParam)
		{
			Debug.Log ("param => " + intParam + " currentParam => " + _currentParam + " myname => " + myName);
			// Filters completions. For example, with currentParam 2, an event carrying 2 raises
			// AnimationComplete and any other value is ignored.
			if (intParam == _currentParam) {
				if (AnimationComplete != null) {
					AnimationComplete (this, new AnimationControlEventArgs (true, myName, intParam));
				}
			} 
		}

		public void PlayAnimator(string paramName,bool flg = true)
		{
			animator.SetBool (paramName, flg);
		}

		public void PlayStart(string paramName)
		{
			animator.Play (paramName);
		}



		public void StopAnimator(bool isRebind = false)
		{
			// Rebind resets the animator's bindings to their defaults before stopping it.
			if (isRebind) {
				animator.Rebind ();
			}
			((DirectorPlayer)animator).Stop ();
		}


		public void AnimatorPlaySE()
		{
			// Plays the sound named in the inspector field _seName, for use as an animation event
			// target.
			SingletonMonoBehaviour<AudioManager>.Instance.playSE (_seName, 0.0f);
		}


		public class SESetList
		{
			public string clipName;
			public string seName;
			public float playTime;
		}

		List<SESetList> seSetList;

		/// <summary>
		/// For each clip in the controller, adds one event per list entry whose clipName matches.
		/// At playTime seconds the event calls PlaySEAnimation with seName. Entries naming no clip
		/// add nothing, and calling this again adds duplicate events.
		/// </summary>
		public void SetSESettings(List<SESetList> selist)
		{
			seSetList = selist;
			var c = animator.runtimeAnimatorController;
			foreach (AnimationClip clip in c.animationClips)
			{
				Debug.Log(clip.name);
				var r = seSetList.FindAll (a=> a.clipName == clip.name);
				if (r != null) {
					foreach (var f in r) {
						AnimationEvent eve = new AnimationEvent ();
						eve.functionName = "PlaySEAnimation";
						eve.stringParameter = f.seName;
						eve.time = f.playTime;
						clip.AddEvent (eve);
					}

				} else {
					Debug.LogWarning ("clip not found !!");
				}
			}
		}

		public void PlaySEAnimation(string callSeName)
		{
			Debug.Log("SEを再生 >> " + callSeName);
			SingletonMonoBehaviour<AudioManager>.Instance.playSE (callSeName, 0.0f);
		}

		public void ChangeMaterial(Material mat)
		{
			Renderer rend = this.GetComponent<Renderer> ();
			rend.material = mat;
		}

		public void ChangeTexture(Texture2D tex)
		{
			// Renderer.material gives this renderer its own material instance, so the texture
			// change does not reach other objects that share the material.
			Renderer rend = this.GetComponent<Renderer> ();
			Material mat = rend.material;
			mat.mainTexture = tex;
		}




	}
}
