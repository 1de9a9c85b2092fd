/*
 * Asks the user to accept the regulation. Submit starts enabled only if
 * userData.isReadedRegulation is set. Pressing the regulation button calls OnOpenRegulation and
 * then enables submit. Submit and cancel report true or false through OnSelect, and DialogAction
 * supplies the open tween and the CloseTweenWithDestroy close.
 */
using System;
using UnityEngine;
using Garberex.Data.User;
using Garberex.Tween;

namespace Garberex.Scene.Title
{
	[RequireComponent(typeof(DialogAction))]
	public class RegulationDialog : MonoBehaviour
	{

		// ============================================================================
		// inspector fields
		// ============================================================================

		[SerializeField] private UIButton
			_RegulationButton;

		[SerializeField] private UIButton
			_SubmitButton;

		[SerializeField] private UIButton
			_CancelButton;

		// ============================================================================
		// property
		// ============================================================================

		public System.Action
			OnOpenRegulation = () => {
		};

		public System.Action<bool>
			OnSelect = b => {
		};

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

		public void Open (UserData userData)
		{
			if (this._RegulationButton) {
				EventDelegate.Add (this._RegulationButton.onClick, () => {
					// Opening the regulation counts as reading it: submit is enabled right after
					// this callback returns, whatever the callback did.
					this.OnOpenRegulation ();	
					if (this._SubmitButton) {
						this._SubmitButton.isEnabled = true;
					}
				});
			}

			if (this._SubmitButton) {
				// userData is dereferenced only when a submit button is assigned. isEnabled
				// controls whether the button accepts clicks.
				this._SubmitButton.isEnabled = userData.isReadedRegulation;
				EventDelegate.Add (this._SubmitButton.onClick, () => {
					this.OnSelect (true);
				});
			}

			if (this._CancelButton) {
				EventDelegate.Add (this._CancelButton.onClick, () => {
					this.OnSelect (false);
				});
			}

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
