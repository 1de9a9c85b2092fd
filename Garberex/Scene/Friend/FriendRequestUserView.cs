/*
 * Request row that adds approve, reject and detail controls to the shared user row. Each control
 * raises an Action carrying this view, and the panel that created the row decides what happens.
 */
using System;
using UnityEngine;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Utility;

namespace Garberex.Scene.Friend 
{
	public class FriendRequestUserView : AUserView
	{
		/// <summary>承認ボタン</summary>
		[SerializeField]
		private UIButton _ApplyButton;
		/// <summary>拒否ボタン</summary>
		[SerializeField]
		private UIButton _Rejectbutton;
		public UIButton _iconButton;
		public Action<FriendRequestUserView> OnApply = delegate {};
		public Action<FriendRequestUserView> OnReject = delegate {};
        public Action<FriendRequestUserView> OnShowDetail = delegate { };
		/// <summary>
		/// Listeners are added on each call and never removed here; the panels call Setup once for
		/// each row they create.
		/// </summary>
		public override void Setup (FriendScene rootScene, Garberex.Connection.Model.Common.Friend friendData, DateTime timestamp)
		{
			base.Setup (rootScene, friendData, timestamp);

			if(_ApplyButton)
			{
				EventDelegate.Add(_ApplyButton.onClick, delegate { OnApply(this); });
			}

			if(_Rejectbutton)
			{
				EventDelegate.Add(_Rejectbutton.onClick, delegate { OnReject(this); });
			}
			if(_iconButton)
			{
				EventDelegate.Add(_iconButton.onClick, delegate { OnShowDetail(this); });
			}
			// A long press on the child trigger raises the same OnShowDetail as the icon button.
			LongPressEventTrigger LPET = GetComponentInChildren<LongPressEventTrigger>();
			if (LPET)
			{
				LPET.onLongPress.AddListener(delegate { OnShowDetail(this); });
			}
		}
	}
}
