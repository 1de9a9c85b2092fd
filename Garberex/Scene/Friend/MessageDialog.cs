/*
 * Single-button message dialog. Open sets the text and plays the open tween. The submit button
 * raises OnSelect and, when _AutoClose is set, closes through the destroy tween; otherwise the
 * dialog stays until Close is called.
 */
using System;
using UnityEngine;
using Garberex.Utility;
using Garberex.Tween;

namespace Garberex.Scene.Friend
{
	[RequireComponent(typeof(DialogAction))]
	public class MessageDialog : MonoBehaviour 
	{
		/// <summary>
		/// Initialized to an empty delegate so the button can invoke it with no subscribers, as
		/// with the panels here, which only call Open.
		/// </summary>
		public Action OnSelect = delegate {};
		/// <summary>メッセージ</summary>
		[SerializeField]
		private UILabel _MessageLabel;
		/// <summary>完了ボタン</summary>
		[SerializeField]
		private UIButton _SubmitButton;
		/// <summary>自動で閉じる</summary>
		[SerializeField]
		private bool _AutoClose;
		
		private DialogAction _cache_dialog_action;
		/// <summary>DialogActionキャッシュ</summary>
		public DialogAction CacheDialogAction
		{
			get{ return _cache_dialog_action ?? (_cache_dialog_action = GetComponent<DialogAction>()); }
		}
		
		private void Start () 
		{
			if(_SubmitButton)
			{
				EventDelegate.Add(_SubmitButton.onClick, delegate { 
					OnSelect();
					if(_AutoClose)
					{
						Close();
					}
				});
			}
		}
		
		/// <summary>
		/// Can be called right after the dialog is created, before Start wires the button, because
		/// setting the label and playing the tween do not depend on Start.
		/// </summary>
		public void Open(string message)
		{
			if(_MessageLabel)
			{
				_MessageLabel.text = message;
			}	

			if(CacheDialogAction)
			{
				CacheDialogAction.OpenTween();
			}
		}
		
		public void Close()
		{
			if(CacheDialogAction)
			{
				CacheDialogAction.CloseTweenWithDestroy();
			}
		}
	}
}
