/*
 * Yes/no dialog that asks whether to review a tutorial section again: Open puts the given name
 * into the body text, wires the two buttons to OnSelect with true or false, and plays the
 * DialogAction open tween, while Close plays the close tween that destroys the object.
 */
using System;
using UnityEngine;
using Garberex.Tween;

namespace Garberex.Battle
{
	[RequireComponent(typeof(DialogAction))]
	public class BattleTutorialRetryDialog : MonoBehaviour
	{
		[SerializeField]
		private UIButton _SubmitButton;
		[SerializeField]
		private UIButton _CancelButton;

		[SerializeField]
		private UILabel labelBody;

		/// <summary>
		/// Starts as an empty handler, so it can be invoked without a null check.
		/// </summary>
		public Action<bool> OnSelect = (a) => {};

		private DialogAction   _cache_dialog_action;

		public DialogAction CacheDialogAction {
			get
			{
				return _cache_dialog_action ?? (_cache_dialog_action = GetComponent<DialogAction>());
			}
		}

		public void Open(string stateName)
		{
			labelBody.text = string.Format ("もう一度\n{0}を確認しますか?\n（後から将棋入門より\n再度ご確認いただけます。）", stateName);
			if(_SubmitButton)
			{
				EventDelegate.Add(_SubmitButton.onClick, () => {
					OnSelect(true);
				});
			}
			if(_CancelButton)
			{
				EventDelegate.Add(_CancelButton.onClick, () => {
					OnSelect(false);
				});
			}
			
			if (CacheDialogAction) {
				CacheDialogAction.OpenTween();
			}
		}
		
		public void Close()
		{
			if (CacheDialogAction) {
				CacheDialogAction.CloseTweenWithDestroy();
			}
		}
	}
}
