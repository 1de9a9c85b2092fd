/*
 * Shows a two-button confirmation dialog. Open hooks the submit and cancel buttons so that each
 * click reports true or false through OnSelect, then plays the open tween of the required
 * DialogAction. Close calls CloseTweenWithDestroy on that DialogAction. Buttons left unassigned
 * are skipped.
 */
using System;
using UnityEngine;
using Garberex.Tween;

namespace Garberex.Scene
{
	[RequireComponent(typeof(DialogAction))]
	public class SimpleYesNoDialog : MonoBehaviour
	{

		// ============================================================================
		// inspector fields
		// ============================================================================

		[SerializeField] private UIButton
			_SubmitButton;

		[SerializeField] private UIButton
			_CancelButton;

		// ============================================================================
		// property
		// ============================================================================

		public System.Action<bool>
			OnSelect = b => {
		};

		/// <summary>
		/// Looks up the DialogAction once with GetComponent and reuses the stored reference on
		/// later reads.
		/// </summary>
		public DialogAction
			CacheDialogAction {
			get {
				return this._cache_dialog_action ?? (this._cache_dialog_action = GetComponent<DialogAction> ());
			}

		}

		private DialogAction
			_cache_dialog_action;

		// ============================================================================
		// public
		// ============================================================================

		public void Open ()
		{
			// Unity's bool conversion skips a button that is unassigned in the inspector.
			if (this._SubmitButton) {
				EventDelegate.Add (this._SubmitButton.onClick, () => {
					this.OnSelect (true);
				});
			}

			if (this._CancelButton) {
				EventDelegate.Add (this._CancelButton.onClick, () => {
					this.OnSelect (false);
				});
			}

			// The tween starts only after the handlers are attached, so a click during the open
			// animation is already handled.
			if (this.CacheDialogAction) {
				this.CacheDialogAction.OpenTween ();
			}

		}

		public void Close ()
		{
			if (this.CacheDialogAction) {
				this.CacheDialogAction.CloseTweenWithDestroy ();
			}
		}

	}
}
