/*
 * Yes/no dialog. Open sets the message and plays the open tween. Each button raises OnSelect with
 * true or false and, if _AutoClose is set, closes through the destroy tween.
 */
using System;
using UnityEngine;
using Garberex.Utility;
using Garberex.Tween;

namespace Garberex.Scene.Friend
{
	[RequireComponent(typeof(DialogAction))]
	public class ConfirmDialog : MonoBehaviour 
	{
		/// <summary>
		/// Starts as an empty delegate so the buttons can invoke it with no subscribers. Callers
		/// add handlers after Open, and these still fire because the click handlers read this field
		/// at click time.
		/// </summary>
		public Action<bool> OnSelect = delegate {};
		/// <summary>メッセージ</summary>
		[SerializeField]
		private UILabel _MessageLabel;
		/// <summary>完了ボタン</summary>
		[SerializeField]
		private UIButton _SubmitButton;
		/// <summary>キャンセルボタン</summary>
		[SerializeField]
		private UIButton _CancelButton;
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
				// OnSelect runs before the close tween starts.
				EventDelegate.Add(_SubmitButton.onClick, delegate { 
					OnSelect(true);
					if(_AutoClose)
					{
						Close();
					}
				});
			}
			
			if(_CancelButton)
			{
				EventDelegate.Add(_CancelButton.onClick, delegate {
					OnSelect(false);
					if(_AutoClose)
					{
						Close();
					}
				    });
			}
		}
		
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
