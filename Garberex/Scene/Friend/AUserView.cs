/*
 * Base for one user row in the friend screens. Setup stores the scene and friend record, then
 * fills whichever serialized labels, badge sprite and icon texture are assigned, skipping any left
 * empty in the prefab. Subclasses call base.Setup first and then wire their own buttons. The icon
 * comes from the root scene's mitama icon cache, and the badge sprite name is chosen from the
 * achievement rarity.
 */
using System;
using UnityEngine;
using Garberex.Helper;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Utility;

namespace Garberex.Scene.Friend
{
	public abstract class AUserView : MonoBehaviour
	{
		/// <summary>バッチ</summary>
		[SerializeField]
		private UISprite _BagdgeSprite;
		/// <summary>称号</summary>
		[SerializeField]
		private UILabel _TitleNameLabel;
		/// <summary>ユーザネーム</summary>
		[SerializeField]
		private UILabel _UserNameLabel;
		/// <summary>魂名</summary>
		[SerializeField]
		private UILabel _MitamaNameLabel;
		/// <summary>ログイン</summary>
		[SerializeField]
		private UILabel _LastLoginLabel;
		/// <summary>アイコン</summary>
		[SerializeField]
		private UITexture _IconTexture;
		[SerializeField]
		private UILabel _MitamaLevel;
		private Transform _cache_transform;
		
		public Transform CacheTransform
		{
			get{ return _cache_transform ?? (_cache_transform = transform); }
		}
		public FriendScene RootScene { get; private set; }
		public Garberex.Connection.Model.Common.Friend FriendData { get; private set; }
		/// <summary>
		/// Reads friendData.leader.mitama for the soul name, icon and level without null checks, so
		/// the friend record must carry a leader with a mitama whenever those widgets are assigned.
		/// </summary>
		public virtual void Setup(FriendScene rootScene, Garberex.Connection.Model.Common.Friend friendData, DateTime timestamp)
		{
			RootScene = rootScene;
			FriendData = friendData;

			if(_TitleNameLabel)
			{
				if (friendData.achievement != null)
				{
					_TitleNameLabel.text = friendData.achievement.name;
				}
				else {
					// Friends with no achievement get a fixed fallback title, and the badge sprite
					// below is left unchanged.
					_TitleNameLabel.text = "見習いつめつめ師";
				}
			}

			if(_BagdgeSprite && friendData.achievement != null)
			{
				_BagdgeSprite.spriteName = AchievementSpriteName(friendData.achievement.rarity);
			}

			if(_UserNameLabel)
			{
				_UserNameLabel.text = friendData.name;
			}
			
			if(_MitamaNameLabel)
			{
				_MitamaNameLabel.text = friendData.leader.mitama.mitama.name;
			}

			if(_IconTexture)
			{
				_IconTexture.mainTexture = rootScene.MitamaIconCache.Get(friendData.leader.mitama);
			}
            
			if(_MitamaLevel)
			{
                _MitamaLevel.text = TextHelper.toMitamaLevelString(friendData.leader.mitama.level);
			}

			if(_LastLoginLabel)
			{
				// The elapsed-time text is built from the device's local clock and the supplied
				// timestamp, which the panels parse from login or request time strings.
				_LastLoginLabel.text = TextHelper.toTimeSpan(DateTime.Now, timestamp);
			}
            
		}
		
		/// <summary>
		/// Maps rarity 1 to 5 onto badge sprite names, so rarity 4 gives badge_gold. Any other
		/// value goes to the default case and returns string.Empty.
		/// </summary>
		private string AchievementSpriteName(int rarity)
		{
			string sprite_name = string.Empty;
			
			switch(rarity) {
				case 1:
					sprite_name = "badge_blue";
					break;
				case 2:
					sprite_name = "badge_blonze";
					break;
				case 3:
					sprite_name = "badge_silver";
					break;
				case 4:
					sprite_name = "badge_gold";
					break;
				case 5:
					sprite_name = "badge_rainbow";
					break;
				default:
					break;
			}
			
			return sprite_name;
		}
	}
}
