/*
 * A yes/no dialog that reports the player's answer through OnSelect, true for yes and false for
 * no. It opens and closes through the DialogAction that RequireComponent guarantees on the same
 * GameObject.
 */
using System;
using Garberex.Tween;
using UnityEngine;

namespace Garberex.UI
{
	[
		RequireComponent(
			typeof(
				DialogAction))]
	public class MagatamaShortageDialog : MonoBehaviour
	{
		/// <summary>
		/// Starts as an empty handler so the buttons can fire before anyone subscribes.
		/// </summary>
		public Action<bool> OnSelect=(bool a)=>{};

		[SerializeField]
		private UIButton _NoButton;
		[SerializeField]
		private UIButton _YesButton;


		private DialogAction _cache_dialog_action;
		public DialogAction CacheDialogAction
		{
			get
			{
				return this._cache_dialog_action ?? (this._cache_dialog_action = base.GetComponent<DialogAction>());
			}
		}

		// Use this for initialization
		void Start () {
			if(this._NoButton){
				EventDelegate.Add(
					this._NoButton.onClick,
					()=>
					{
						this.OnSelect(false);
					});
			}

			if(this._YesButton){
				EventDelegate.Add(
					this._YesButton.onClick,
					()=>
					{
						this.OnSelect(true);
					});
			}
		}

		public void Open()
		{
			if(this.CacheDialogAction)
				this.CacheDialogAction.OpenTween();
		}
		public void Close()
		{
			if(this.CacheDialogAction)
				this.CacheDialogAction.CloseTweenWithDestroy();

		}
	}
}
