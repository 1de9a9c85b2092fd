/*
 * Drives the on-screen aids of a battle tutorial: it shows and hides masks, arrows, a hand marker
 * and the next/skip buttons, spawns highlight circles, plays white flash and fade effects, and
 * opens a retry dialog. Button clicks are passed on to the public callbacks, so the owning
 * tutorial logic decides what each click does. The flash and the white-out share one alpha
 * tweener, so starting either one reconfigures and restarts it, overriding whichever was running.
 */
using UnityEngine;
using System.Reflection;
using Garberex.Utility;
using Garberex.UI;
using Garberex.Scene;
using Debug = Garberex.Utility.NotEditor.Debug;
using Delegate = Garberex.Utility.Delegate;

namespace Garberex.Battle
{
	public class BattleTutorialPanel : MonoBehaviour
	{
		[SerializeField]
		public BattleTokinmaruDialog tokinmaruDialog;

		[SerializeField]
		private GameObject circleTemplate;

		[SerializeField]
		private GameObject arrows;

		[SerializeField]
		private GameObject skillMask;

		[SerializeField]
		private GameObject boardMask;

		[SerializeField]
		private GameObject nextButton;

		[SerializeField]
		private GameObject skipButton;

		[SerializeField]
		private GameObject retryDialogTemplate;

		[SerializeField]
		public GameObject learningBg;

		[SerializeField]
		private GameObject handIndicator;

		public Delegate.VoidDelegate onNextClickCallback;
		public Delegate.VoidDelegate onSkipClickCallback;

		/// <summary>
		/// Everything starts hidden until the tutorial asks for it; the circle template stays
		/// inactive because createCircle clones it and activates only the clone.
		/// </summary>
		void Awake ()
		{
			circleTemplate.gameObject.SetActive (false);
			arrows.SetActive (false);
			hideHandIndicator ();
		}

		void Start()
		{
			// The skill mask is reparented under the battle scene's UI root only when that scene
			// root exists; otherwise it stays under this panel.
			if (Scene.SceneRoot<BattleScene>.Instance != null)
			{
				skillMask.transform.parent = Scene.SceneRoot<BattleScene>.Instance.uiRoot.transform;
			}
		}

		public void enableNextButton(bool enable = true)
		{
			nextButton.SetActive (enable);
		}

		/// <summary>
		/// Logs the call, then invokes the callback if one is set; with no callback the click does
		/// nothing more.
		/// </summary>
		public void onNextClick ()
		{
			Debug.Log (GetType ().FullName + "." + MethodBase.GetCurrentMethod ().Name);
			if (onNextClickCallback != null)
			{
				onNextClickCallback ();
			}
		}

		[SerializeField]
		private TweenAlpha whiteMaskAlphaTweener;

		public void enableSkipButton(bool enable = true)
		{
			skipButton.SetActive (enable);
		}

		public void onSkipClick ()
		{
			Debug.Log (GetType ().FullName + "." + MethodBase.GetCurrentMethod ().Name);
			if (onSkipClickCallback != null)
			{
				onSkipClickCallback ();
			}
		}

		/// <summary>
		/// Each call returns a new active clone parented to this panel at unit scale; the panel
		/// keeps no reference to it, so removing it is up to the caller.
		/// </summary>
		public GameObject createCircle()
		{
			var circle = Instantiate(circleTemplate) as GameObject;
			circle.transform.parent = transform;
			circle.transform.localScale = Vector3.one;
			circle.SetActive (true);
			return circle;
		}

		public void showArrows(Vector3 worldPos)
		{
			arrows.transform.position = worldPos;
			arrows.SetActive (true);
		}

		public void hideArrows()
		{
			arrows.SetActive (false);
		}

		public void showHandIndicator(Vector3 worldPos)
		{
			handIndicator.transform.position = worldPos;
			handIndicator.SetActive (true);
		}

		public void hideHandIndicator()
		{
			handIndicator.SetActive (false);
		}

		public void enableSkillUiMask(bool enable)
		{
			skillMask.SetActive (enable);
		}

		public void enableBoardUiMask(bool enable)
		{
			boardMask.SetActive (enable);
		}

		/// <summary>
		/// Fades the white mask from opaque to clear with ease-in-out, then onFlashEffectComplete
		/// hides the mask object; for example, a duration of 0.5 gives a half-second flash.
		/// </summary>
		public void showFlashEffect(float duration)
		{
			whiteMaskAlphaTweener.method = UITweener.Method.EaseInOut;
			whiteMaskAlphaTweener.duration = duration;
			whiteMaskAlphaTweener.style = UITweener.Style.Once;
			whiteMaskAlphaTweener.from = 1.0f;
			whiteMaskAlphaTweener.to = 0f;
			whiteMaskAlphaTweener.SetOnFinished(onFlashEffectComplete);
			whiteMaskAlphaTweener.ResetToBeginning();
			whiteMaskAlphaTweener.enabled = true;
			whiteMaskAlphaTweener.gameObject.SetActive (true);
		}

		public void onFlashEffectComplete()
		{
			whiteMaskAlphaTweener.gameObject.SetActive (false);
		}

		/// <summary>
		/// Fades from clear to opaque linearly and clears the finish handlers, so the hide handler
		/// left by a flash is dropped and the mask stays at full white.
		/// </summary>
		public void doWhiteOut(float duration)
		{
			whiteMaskAlphaTweener.method = UITweener.Method.Linear;
			whiteMaskAlphaTweener.duration = duration;
			whiteMaskAlphaTweener.style = UITweener.Style.Once;
			whiteMaskAlphaTweener.from = 0f;
			whiteMaskAlphaTweener.to = 1f;
			whiteMaskAlphaTweener.onFinished.Clear ();
			whiteMaskAlphaTweener.ResetToBeginning();
			whiteMaskAlphaTweener.enabled = true;
			whiteMaskAlphaTweener.gameObject.SetActive (true);
		}

		/// <summary>
		/// Clones the template under this panel at the template's local position, forwards the
		/// user's choice to callback, then closes the dialog whichever button was pressed.
		/// </summary>
		public void showRetryDialog(string stateName, Garberex.Utility.Delegate.BoolDelegate callback)
		{
			var dialogObj = NGUITools.AddChild(gameObject, retryDialogTemplate);
			if (null == dialogObj)
			{
				Debug.LogError ("ダイアログを作れませんでした");
			}
			var dialog = dialogObj.GetComponent<BattleTutorialRetryDialog>();
			if (null == dialog)
			{
				Debug.LogError ("BattleTutorialRetryDialog コンポーネントを取得できませんでした");
			}
			dialogObj.transform.localPosition = retryDialogTemplate.transform.localPosition;
			dialogObj.SetActive (true);
			dialog.OnSelect += (submit) =>
			{
				if (callback != null)
				{
					callback(submit);
				}
				dialog.Close();
			};
			dialog.Open (stateName);
		}
	}
}
