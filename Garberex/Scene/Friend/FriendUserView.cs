/*
 * Friend-list row built on the shared user row. It raises OnRemove from the remove button and
 * OnShowDetail from the icon button or a long press, passing itself so the list panel can act on
 * that friend.
 */
using System;
using UnityEngine;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Utility;

namespace Garberex.Scene.Friend 
{
	public class FriendUserView : AUserView
	{
		/// <summary>解除ボタン</summary>
		[SerializeField]
		private UIButton _RemoveButton;
		public UIButton _iconButton;
		public Action<FriendUserView> OnRemove = delegate {};
        public Action<FriendUserView> OnShowDetail = delegate { };
		/// <summary>
		/// Base Setup runs first, so FriendData is set before any handler can read it.
		/// </summary>
		public override void Setup (FriendScene rootScene, Garberex.Connection.Model.Common.Friend friendData, DateTime timestamp)
		{
			base.Setup (rootScene, friendData, timestamp);

			if(_RemoveButton)
			{
				EventDelegate.Add(_RemoveButton.onClick, delegate { OnRemove(this); });
			}
			if (_iconButton)
			{
				EventDelegate.Add(_iconButton.onClick, delegate { OnShowDetail(this); });
			}
			LongPressEventTrigger LPET = GetComponentInChildren<LongPressEventTrigger>();
			if(LPET)
			{
				LPET.onLongPress.AddListener(delegate { OnShowDetail(this); });
			}
		}
	}
}
