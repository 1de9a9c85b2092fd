/*
 * Shows a dialog with a yen limit and turns a click on the submit or cancel button into
 * OnSelect(true) or OnSelect(false). The opening and closing tweens go through the DialogAction on
 * the same object.
 */
using UnityEngine;
using System;
using Garberex.Tween;

namespace Garberex.Scene
{
	[RequireComponent(typeof(DialogAction))]
	public class PaymentLimitDialog : MonoBehaviour
	{
		#region Inspector variable
		[SerializeField]
		private UIButton _SubmitButton;

		[SerializeField]
		private UIButton _CancelButton;

		[SerializeField]
		private UILabel _LabelLimitYen;
		#endregion

		#region field
		private DialogAction _cache_dialog_action;
		#endregion

		#region property
		public DialogAction CacheDialogAction
		{
			// Looks up the DialogAction once and caches it. RequireComponent makes sure one is
			// attached.
			get{ return this._cache_dialog_action ?? (this._cache_dialog_action = this.GetComponent<DialogAction>());}
		}
		#endregion

		#region method
		public void Open(int limitedYen)
		{
			if (this._LabelLimitYen != null)
			{
				// The format groups thousands, so 10000 shows as 10,000 円 with a comma separator.
				this._LabelLimitYen.text = string.Format ("{0:#,0} 円", limitedYen);
			}

			if (_SubmitButton)
			{
				EventDelegate.Add (_SubmitButton.onClick, () =>
				{
					this.OnSelect (true);
				});
			}
			if (_CancelButton)
			{
				EventDelegate.Add (_CancelButton.onClick, () =>
				{
					this.OnSelect (false);
				});
			}
			if (CacheDialogAction)
			{
				this.CacheDialogAction.OpenTween ();
			}
	    }
	    public void Close()
	    {
			if (CacheDialogAction)
			{
				this.CacheDialogAction.CloseTweenWithDestroy ();
			}
	    }
		#endregion

		#region event handler
		/// <summary>
		/// Starts as a no-op so a click does nothing until a handler is added. Callers add handlers
		/// with +=.
		/// </summary>
		public Action<bool> OnSelect=(a)=>{};
		#endregion
	}
}
