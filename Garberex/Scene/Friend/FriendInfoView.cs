/*
 * Shows the friend count as current over maximum and the user's friend code, skipping any label
 * left unassigned.
 */
using UnityEngine;
using Garberex.Utility;

namespace Garberex.Scene.Friend
{
	public class FriendInfoView : MonoBehaviour
	{
		/// <summary>フレンド数</summary>
		[SerializeField]
		private UILabel _FriendNumberLabel;
		/// <summary>つめつめID</summary>
		[SerializeField]
		private UILabel _FriendCodeLabel;
		
		private Transform _cache_transform;
		/// <summary>キャッシュインスタンス</summary>
		public Transform CacheTransform
		{
			get{ return _cache_transform ?? (_cache_transform = transform); }
		}

		public void Setup(int friendNum, int friendMaxNum, string friendCode)
		{
			if(_FriendNumberLabel)
			{
				// For example, 12 friends with a limit of 30 shows "12 / 30".
				_FriendNumberLabel.text = string.Format("{0} / {1}", friendNum, friendMaxNum);
			}

			if(_FriendCodeLabel)
			{
				_FriendCodeLabel.text = friendCode;
			}
		}
	}
}
