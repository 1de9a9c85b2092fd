/*
 * Fills one member row inside PartyInfo's grid: icon, level, skill names, side-skill id and a
 * leader mark for position 1. A tap on the icon or the change button asks MitamaOrganizationScene
 * to change this member. A long press opens the mitama's detail view.
 */
using UnityEngine;
using Garberex.Connection.Model.Common;
using Garberex.Helper;
using Garberex.Utility;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Scene.MitamaLab
{
	public class PartyMemberInfo : MonoBehaviour
	{
		public int partyNum = 0;

		// メンバー情報
		public Party.Member memberInfo{ get; set; }

		public Party AffiliationParty{ get; set; }
		public bool isMemberEmpty = false;

		[SerializeField] private UITexture mitamaIcon;
		[SerializeField] private UILabel levelLabel;
		[SerializeField] private UILabel skill1Label;
		[SerializeField] private UILabel skill2Label;
		[SerializeField] private UILabel sideSkillLabel;

		[SerializeField] private UISprite leaderIcon;
		[SerializeField] private UIButton memberChangeButton;

		private UIButton mitamaIconButton;

		/// <summary>
		/// Empty rows still get both tap listeners, so an empty slot can be tapped to pick a
		/// mitama.
		/// </summary>
		public void SetMemberInfo(Party.Member memberData)
		{
			// Hidden first, so only a member at position 1 that has a mitama shows the leader
			// mark.
			NGUITools.SetActive(leaderIcon.gameObject,false);

			LongPressEventTrigger eventTriggerScript = mitamaIcon.gameObject.GetComponent<LongPressEventTrigger>();

			if (memberData != null)
			{
				memberInfo      = memberData;

				if(memberData.mitama != null)
				{
					// The long press is hooked up only when a mitama is present.
					eventTriggerScript.onLongPress.AddListener(OnLongTapMitamaItem);

					if (memberData.pos == 1)
					{
						NGUITools.SetActive(leaderIcon.gameObject,true);
					}
					else
					{
						NGUITools.SetActive(leaderIcon.gameObject,false);
					}

					if(SingletonMonoBehaviour<Textures.TextureManager>.Instance)
					{
						mitamaIcon.mainTexture = Textures.TextureManager.Instance.getItmeIconTexture(memberInfo.mitama.mitama.item_id.ToString());
						mitamaIcon.width       = 144;
						mitamaIcon.height      = 144;
					}
					levelLabel.text        = TextHelper.toMitamaLevelString(memberData.mitama.level);

					// A missing skill leaves the label's current text in place instead of clearing
					// it.
					if(memberData.mitama.skill1 != null)
					{
						skill1Label.text = memberData.mitama.skill1.name;
					}

					if(memberData.mitama.skill2 != null)
					{
						skill2Label.text = memberData.mitama.skill2.name;
					}

					// Shows the raw side-skill id number, not a name.
					sideSkillLabel.text    = memberData.mitama.mitama.side_skill_id.ToString();
				}
			}
			else
			{
				NotEditor.Debug.Log("メンバーデータなし");
			}

			if(memberChangeButton != null)
			{
				EventDelegate.Add(
					memberChangeButton.onClick,
					() => {
						SceneRoot<MitamaOrganizationScene>.Instance.OnMitamaChange(this);
					});
			}

			mitamaIconButton = mitamaIcon.GetComponent<UIButton>();
			if (mitamaIconButton != null)
			{
				EventDelegate.Add(
					mitamaIconButton.onClick,
					() =>
					{
						SceneRoot<MitamaOrganizationScene>.Instance.OnMitamaChange(this);
					});
			}
		}

		public void OnLongTapMitamaItem()
		{
			NotEditor.Debug.Log("OnLongTapMitamaItem");

			if (memberInfo.mitama != null)
			{
				SceneRoot<MitamaOrganizationScene>.Instance.ShowMitamaDetail2(memberInfo.mitama);
			}
		}
	}
}
