/*
 * Shows one achievement entry in a list. SetAchievementData binds an Achievement, picks the rarity
 * badge sprite, writes the name label and hooks the long-press trigger to OnLongTapAchievement,
 * which passes this item to the callback stored by SetAchievementCallbackEvent. AchievementSelect
 * shows or hides the highlight sprite and records the state in iscurrentSelect.
 */
using UnityEngine;
using Garberex.Connection.Model.Common;
using UnityEngine.SceneManagement;
using Garberex.Connection;

namespace Garberex.Scene
{
	public class AchievementItem : MonoBehaviour
	{
		public Achievement achievementData {get;set;}
		private string achievementText = string.Empty;

		[SerializeField]
		private UISprite _board;
		[SerializeField]
		private UILabel _achievementName;
		[SerializeField]
		private UILabel _lockLabel;
		[SerializeField]
		private UISprite _rarity;
		[SerializeField]
		private UISprite _select;


		/// <summary>
		/// Holds one callback. SetAchievementCallbackEvent replaces it rather than adding to it,
		/// and while it is null long presses do nothing.
		/// </summary>
		private AchievementDelegate CallOnLongTapAchievement;
		public delegate void AchievementDelegate(AchievementItem value);

		public bool iscurrentSelect = false;

		public void SetAchievementCallbackEvent(AchievementDelegate callback)
		{
			CallOnLongTapAchievement = callback;
		}


		public void SetAchievementData(Achievement data)
		{
			// A LongPressEventTrigger must be on the same GameObject. Each call adds one more
			// listener, so binding data twice makes a single long press invoke the callback twice.
			LongPressEventTrigger longpress = this.gameObject.GetComponent<LongPressEventTrigger>();
			longpress.onLongPress.AddListener(OnLongTapAchievement);

			this.achievementData = data;
			if (this.achievementData != null)
			{
				// Rarity 1 to 5 maps to blue, bronze, silver, gold and rainbow. Any other value
				// leaves the previous sprite in place.
				switch(this.achievementData.rarity)
				{
				case 1:
					_rarity.spriteName = "badge_blue";
					break;
				case 2:
					_rarity.spriteName = "badge_bronze";
					break;
				case 3:
					_rarity.spriteName = "badge_silver";
					break;
				case 4:
					_rarity.spriteName = "badge_gold";
					break;
				case 5:
					_rarity.spriteName = "badge_rainbow";
					break;
				default:
					break;
				}
				// In NGUI markup, [RRGGBBAA] starts a colour and [-] ends it, so this is the name
				// in opaque white.
				achievementText = string.Format("[FFFFFFFF]{0}[-]", this.achievementData.name);

				// Resizes the badge to its sprite's native size before halving it, so every rarity
				// badge ends up at half its source size.
				_rarity.MakePixelPerfect();
				_rarity.gameObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

				// Status 0 writes the name in grey markup. Any other status uses the white text
				// built above.
				if (this.achievementData.status == 0)
				{
					NGUITools.SetActive(_lockLabel.gameObject, false);
					NGUITools.SetActive(_achievementName.gameObject, true);

					_achievementName.text = string.Format("[A19A9AFF]{0}[-]", this.achievementData.name);
				}
				else
				{
					NGUITools.SetActive(_lockLabel.gameObject, false);
					NGUITools.SetActive(_achievementName.gameObject, true);
					_achievementName.text = achievementText;
				}
					
			}
		}

		public void AchievementSelect(bool isSelect)
		{
			NGUITools.SetActive(_select.gameObject, isSelect);
			iscurrentSelect = isSelect;
		}

		public void OnLongTapAchievement()
		{
			if (CallOnLongTapAchievement != null)
			{
				CallOnLongTapAchievement.Invoke(this);
			}
		}
	}
}
