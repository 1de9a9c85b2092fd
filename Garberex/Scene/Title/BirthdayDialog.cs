/*
 * Collects a birthday as three numbers read from input labels and reports confirm or cancel. Open
 * attaches click handlers that disable the pressed button and then call OnSelect with true or
 * false. It also starts the DialogAction open tween, and Close runs CloseTweenWithDestroy. Callers
 * read year, month and day, which parse the labels again on every access.
 */
using System;
using UnityEngine;
using Garberex.Tween;

namespace Garberex.Scene.Title
{
	[RequireComponent(typeof(DialogAction))]
	public class BirthdayDialog : MonoBehaviour
	{

		// ============================================================================
		// inspector fields
		// ============================================================================

		[SerializeField] private UILabel
			inputYear;

		[SerializeField] private UILabel
			inputMonth;

		[SerializeField] private UILabel
			inputDay;

		[SerializeField] private UIButton
			_SubmitButton;

		[SerializeField] private UIButton
			_CancelButton;

		// ============================================================================
		// property
		// ============================================================================

		public System.Action<bool>
			OnSelect = b => { };

		/// <summary>
		/// Parses the label text on each read. TryParse leaves 0 on failure, so empty or
		/// non-numeric text such as "19a0" yields 0, while "1990" yields 1990. A missing label logs
		/// a warning and also yields 0.
		/// </summary>
		public int year {
			get {
				int result = 0;
				if (inputYear != null) {
					int.TryParse (inputYear.text, out result);
				} else {
					Debug.LogWarning ("inputYear is null");
				}
				return result;
			}
		}

		/// <summary>
		/// Uses the same parsing rules as year, with no range check: the text "13" is returned as
		/// 13.
		/// </summary>
		public int month {
			get {
				int result = 0;
				if (inputMonth != null) {
					int.TryParse (inputMonth.text, out result);
				} else {
					Debug.LogWarning ("inputMonth is null");
				}
				return result;
			}
		}

		public int day {
			get {
				int result = 0;
				if (inputDay != null) {
					int.TryParse (inputDay.text, out result);
				} else {
					Debug.LogWarning ("inputDay is null");
				}
				return result;
			}
		}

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
			if (_SubmitButton) {
				EventDelegate.Add (_SubmitButton.onClick, () => {
					// The button is disabled before OnSelect runs, so it is already off when the
					// callback executes.
					_SubmitButton.enabled = false;
					this.OnSelect (true);
				});
			}

			if (_CancelButton) {
				EventDelegate.Add (_CancelButton.onClick, () => {
					_CancelButton.enabled = false;
					this.OnSelect (false);
				});
			}

			if (CacheDialogAction) {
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
