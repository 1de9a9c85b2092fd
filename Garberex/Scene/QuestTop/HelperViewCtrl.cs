/*
 * Fills one entry of the helper list: the friend's achievement badge, name, leader mitama icon and
 * level, time since last login, and a friend marker. Select raises OnSelect with the friend that
 * OnInitialize stored, so OnInitialize has to run first. The mitama icon is read from a
 * MitamaIconCache that must already hold it.
 */
using UnityEngine;
using Garberex.Assets;
using Garberex.Connection.Model.Common;
using Garberex.Const;
using Garberex.Helper;
using DG.Tweening;
using System;

namespace Garberex.Scene.QuestTop
{
	[RequireComponent(typeof(UIWidget))]
	public class HelperViewCtrl : MonoBehaviour
	{
		[SerializeField]
		private UILabel _AchievementLabel;
		[SerializeField]
		private UISprite _BadgeImage;
		[SerializeField]
		private UILabel _NameLabel;
		[SerializeField]
		private UITexture _MitamaIcon;
		[SerializeField]
		private UILabel _LastLoginLabel;
		[SerializeField]
		private UISprite _FriendIcon;
		[SerializeField]
		private UILabel _LevelLabel;
		private Transform _cache_transform;
		private UIWidget _cache_widget;
		/// <summary>
		/// An empty default lambda, so Select can fire without any subscribers.
		/// </summary>
		public Action<Garberex.Connection.Model.Common.Friend> OnSelect = (a) => {};
		public Transform CacheTransform{get{return _cache_transform ?? (_cache_transform = base.transform);}}
		public UIWidget CacheWidget{get{return _cache_widget ?? (_cache_widget = GetComponent<UIWidget>());}}
		public Garberex.Connection.Model.Common.Friend FriendData {
			private set;
			get;
		}
		public bool OnInitialize(Garberex.Connection.Model.Common.Friend friendData, Assets.MitamaIconCache iconLoader)
		{
			FriendData = friendData;
			// Uses the same rarity-to-badge and colour mapping as the confirm dialog, so a helper
			// shows the same title in both places.
			setAchievement(FriendData.achievement);
			if (_NameLabel) {
				_NameLabel.text = FriendData.name;
			}
			if(_MitamaIcon){
				// Get is called synchronously, so the cache must already have loaded this mitama's
				// icon.
				_MitamaIcon.mainTexture = iconLoader.Get(friendData.leader.mitama);
			}
			if(_LastLoginLabel){
				DateTime last_logged_in;
				// A timestamp that cannot be parsed blanks the label instead of leaving stale
				// text.
				if(DateTime.TryParse(FriendData.last_logged_in, out last_logged_in)){
					_LastLoginLabel.text = TextHelper.toTimeSpan(DateTime.Now, last_logged_in);
				}else{
					_LastLoginLabel.text = string.Empty;
				}
			}
			if(_FriendIcon){
				// The marker is shown only for helpers who are already friends.
				NGUITools.SetActive(_FriendIcon.gameObject, FriendData.is_friend);
			}
			if(_LevelLabel){
				_LevelLabel.text = TextHelper.createMitamaLevelString(friendData.leader.mitama.level);
			}
			// Always reports success; no path here returns false.
			return true;
		}
		private void setAchievement(Garberex.Connection.Model.Common.Achievement achievement)
		{
			string spritename = string.Empty;
			string message = string.Empty;
			string name = string.Empty;
			int rarity = 0;
			if(achievement == null){
				rarity = 1;
				name = "見習いつめつめ師";
			}else{
				rarity = achievement.rarity;
				name = achievement.name;
			}
			// Rarities outside 1 to 5 return early and leave the label and badge as they were.
			switch (rarity) {
			case 1:
				spritename = "badge_blue";
				message = string.Format ("[49B3FFFF]{0}[-]", name);
				break;
			case 2:
				spritename = "badge_bronze";
				message = string.Format ("[F1E6B4FF]{0}[-]", name);
				break;
			case 3:
				spritename = "badge_silver";
				message = string.Format ("[8770FFFF]{0}[-]", name);
				break;
			case 4:
				spritename = "badge_gold";
				message = string.Format ("[FFE410FF]{0}[-]", name);
				break;
			case 5:
				spritename = "badge_rainbow";
				message = string.Format ("[FFE410FF]{0}[-]", name);
				break;
			default:
				return;
			}
			if(_AchievementLabel){
				_AchievementLabel.text = message;
			}
			if(_BadgeImage){
				_BadgeImage.spriteName = spritename;
				_BadgeImage.MakePixelPerfect();
				_BadgeImage.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			}
		}
		public void Select()
		{
			// Passes the data stored by OnInitialize, or null if OnInitialize never ran.
			OnSelect(FriendData);
		}
	}
}
