/*
 * Shows a confirmation dialog with a chosen helper's details and reports the player's yes or no
 * answer. Start wires the submit and cancel buttons to OnSelect with true and false. Open fills
 * the achievement badge, the player name and the helper leader's mitama details, starts the icon
 * coroutine and plays the open tween through the required DialogAction. Close plays the closing
 * tween, which also destroys the dialog. Callers subscribe to OnSelect and decide when to call
 * Close.
 */
using UnityEngine;
using System.Collections;
using Garberex.Tween;
using Garberex.Connection.Model.Common;
using Garberex.Helper;

namespace Garberex.Scene.QuestTop
{
	[RequireComponent(typeof(DialogAction))]
	public class FriendConfirmDialog : MonoBehaviour
	{
		[SerializeField]
		private UIButton _SubmitButton;
		[SerializeField]
		private UIButton _CancelButton;
		[SerializeField]
		private UILabel _BonusLabel;
		[SerializeField]
		private UILabel _HelperAchievementLabel;
		[SerializeField]
		private UISprite _HelperBadgeImage;
		[SerializeField]
		private UILabel _HelperNameLabel;
		[SerializeField]
		private UILabel _HelperPlayerNameLabel;
		[SerializeField]
		private UILabel _HelperMitamaName;
		[SerializeField]
		private UILabel _HelperMitamaLevel;
		[SerializeField]
		private UILabel _HelperMitamaLevel2;
		[SerializeField]
		private UILabel _HelperMitamaMaxLevel;
		[SerializeField]
		private UILabel _HelperMitamaSkill1;
		[SerializeField]
		private UILabel _HelperMitamaSkill2;
		[SerializeField]
		private UILabel _HelperMitamaSkill3;
		[SerializeField]
		private UILabel _HelperMitamaHp;
		[SerializeField]
		private UILabel _HelperMitamaDef;
		[SerializeField]
		private UILabel _HelperMitamaAtk;
		[SerializeField]
		private UILabel _HelperMitamaAgi;
		[SerializeField]
		private UITexture _HelperPlayerIcon;
		[SerializeField]
		private UITexture _HelperMitamaIcon;
		private DialogAction _cache_dialog_action;
		/// <summary>
		/// Starts as an empty lambda so a button press can raise the event even when nobody has
		/// subscribed; callers add handlers with +=.
		/// </summary>
		public System.Action<bool> OnSelect = (a) => {};
		/// <summary>
		/// Looks up the DialogAction on first use and keeps it; the RequireComponent attribute puts
		/// one on the same object.
		/// </summary>
		public DialogAction CacheDialogAction{get{return _cache_dialog_action ?? (_cache_dialog_action = GetComponent<DialogAction>());}}
		private void Start()
		{
			// The lambdas read OnSelect only when a button is pressed, so handlers added after
			// Start still receive the result.
			if(_SubmitButton){
				EventDelegate.Add(_SubmitButton.onClick, () => {
					OnSelect(true);
				});
			}
			if(_CancelButton){
				EventDelegate.Add(_CancelButton.onClick, () => {
					OnSelect(false);
				});
			}
		}
		public void Open(Garberex.Connection.Model.Common.Friend helperData)
		{
			setAchievement(helperData.achievement);
			if(_HelperNameLabel)
			{
				// The separate name label is hidden, and the player name goes into
				// _HelperPlayerNameLabel instead.
				NGUITools.SetActive(_HelperNameLabel.gameObject, false);
			}
			if(_HelperPlayerNameLabel)
			{
				_HelperPlayerNameLabel.text = helperData.name;
			}
			if(_HelperMitamaName){
				_HelperMitamaName.text = helperData.leader.mitama.mitama.name;
			}
			if(_HelperMitamaLevel){
				_HelperMitamaLevel.text = TextHelper.toMitamaLevelString(helperData.leader.mitama.level);
			}
			// Both level labels show the same value, formatted by TextHelper.
			if(_HelperMitamaLevel2){
				_HelperMitamaLevel2.text = TextHelper.toMitamaLevelString(helperData.leader.mitama.level);
			}
			if(_HelperMitamaMaxLevel){
				// A slash prefix makes this read as the denominator after the current level label.
				_HelperMitamaMaxLevel.text = "/" + TextHelper.toMitamaLevelString(helperData.leader.mitama.mitama.max_level);
			}
			if(_HelperMitamaSkill1){
				// A missing skill leaves the label active with empty text rather than hiding it.
				if(helperData.leader.mitama.skill1 == null){
					_HelperMitamaSkill1.text = string.Empty;
				}else{
					_HelperMitamaSkill1.text = helperData.leader.mitama.skill1.name;
				}
			}
			if(_HelperMitamaSkill2){
				if(helperData.leader.mitama.skill2 == null){
					_HelperMitamaSkill2.text = string.Empty;
				}else{
					_HelperMitamaSkill2.text = helperData.leader.mitama.skill2.name;
				}
			}
			if(_HelperMitamaSkill3){
				// The third skill comes from the master mitama's side skill, not from the user
				// mitama. It is blank when the side skill is absent or has no name.
				if(helperData.leader.mitama.mitama.side_skill == null || string.IsNullOrEmpty(helperData.leader.mitama.mitama.side_skill.name)){
					_HelperMitamaSkill3.text = string.Empty;
				}else{
					_HelperMitamaSkill3.text = helperData.leader.mitama.mitama.side_skill.name;
				}
			}
			if(_HelperMitamaHp){
				_HelperMitamaHp.text = helperData.leader.mitama.status.hp.ToString();
			}
			if(_HelperMitamaDef){
				_HelperMitamaDef.text = helperData.leader.mitama.status.defense.ToString();
			}
			if(_HelperMitamaAtk){
				_HelperMitamaAtk.text = helperData.leader.mitama.status.attack.ToString();
			}
			if(_HelperMitamaAgi){
				_HelperMitamaAgi.text = helperData.leader.mitama.status.speed.ToString();
			}
			// Icons load asynchronously, so the dialog opens with its text already set and the
			// textures arrive later.
			StartCoroutine(SetIcon(helperData));
			if(CacheDialogAction){
				CacheDialogAction.OpenTween();
			}
		}
		public IEnumerator SetIcon(Garberex.Connection.Model.Common.Friend helperData)
		{
			if (_HelperPlayerIcon) {
				// Builds the asset name by putting "10" before the id padded to two digits, e.g.
				// id 7 gives "1007" and id 12 gives "1012".
				string charaID = string.Format ("10{0:D2}", helperData.leader.character.character_id);
				AssetBundleLoadAssetOperation charaIconRequest = AssetBundleManager.LoadAssetAsync("charactor/icon.unity3d", charaID, typeof(Texture2D));
				// A null request leaves this icon's texture unchanged.
				if (charaIconRequest != null) {
					// Waiting here means the mitama icon below starts loading only after the
					// character icon has finished.
					yield return StartCoroutine(charaIconRequest);
					Texture2D texture = charaIconRequest.GetAsset<Texture2D> ();
					_HelperPlayerIcon.mainTexture = texture;
					// The widget size is set to 144 by 144 after the texture is assigned, whatever
					// the texture's own size.
					_HelperPlayerIcon.width = 144;
					_HelperPlayerIcon.height = 144;
				}
			}
			if(_HelperMitamaIcon){
				string mitamaID = helperData.leader.mitama.mitama.asset_id;
				AssetBundleLoadAssetOperation mitamaIconRequest = AssetBundleManager.LoadAssetAsync("item/icon.unity3d", mitamaID, typeof(Texture2D));
				if (mitamaIconRequest != null) {
					yield return StartCoroutine(mitamaIconRequest);
					Texture2D texture = mitamaIconRequest.GetAsset<Texture2D> ();
					_HelperMitamaIcon.mainTexture = texture;
					_HelperMitamaIcon.width = 144;
					_HelperMitamaIcon.height = 144;
				}
			}
		}
		private void setAchievement(Garberex.Connection.Model.Common.Achievement achievement)
		{
			string spritename = string.Empty;
			string message = string.Empty;
			string name = string.Empty;
			int rarity = 0;
			// A player with no achievement is shown as rarity 1 with a fixed default title.
			if(achievement == null){
				rarity = 1;
				name = "見習いつめつめ師";
			}else{
				rarity = achievement.rarity;
				name = achievement.name;
			}
			// Each rarity from 1 to 5 picks a badge sprite and wraps the name in an NGUI colour
			// tag. Rarities 4 and 5 share a text colour but use different sprites.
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
				// Any other rarity returns before the label or badge is touched, so both keep what
				// they showed before.
				return;
			}
			if(_HelperAchievementLabel){
				_HelperAchievementLabel.text = message;
			}
			if(_HelperBadgeImage){
				_HelperBadgeImage.spriteName = spritename;
				// The sprite is first sized to its native pixels and then drawn at half that
				// scale.
				_HelperBadgeImage.MakePixelPerfect();
				_HelperBadgeImage.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			}
		}
		public void Close()
		{
			if(CacheDialogAction){
				// Closing destroys the dialog object, so an instance is not reused after Close.
				CacheDialogAction.CloseTweenWithDestroy();
			}
		}
	}
}
