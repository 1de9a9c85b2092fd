/*
 * Shows a party's character icon, name and ability text from the master character table, then
 * fills a grid with one PartyMemberInfo per member, or three empty ones for a null party. Its
 * character-change button and the member widgets both report to MitamaOrganizationScene.
 */
using UnityEngine;
using System.Collections;
using Garberex.Connection.Model.Common;
using Garberex.Helper;

using Garberex.Utility;

using MasterSerialize = Master.Serialize;
using MasterManager = Master.MasterManager;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Scene.MitamaLab
{
	public class PartyInfo : MonoBehaviour
	{
		// メンバー情報
		public Party partyInfo{ get; set; }
		public bool isPartyEmpty = false;

		[SerializeField] private UITexture charaIcon;
		[SerializeField] private UILabel charaName;
		[SerializeField] private UILabel abilityName;
		[SerializeField] private UILabel abilityDesc;
		[SerializeField] private UIGrid memberGrid;

		[SerializeField] private UIButton charaChangeButton;
		[SerializeField] private GameObject memberInfoPrefab;

		/// <summary>
		/// Kept between calls: if the MasterManager check fails, the ability from an earlier lookup
		/// is shown again.
		/// </summary>
		private MasterSerialize.CharactersTable.CharacterAbility _master_chara_ability;

		public void SetPartyInfo(Party partyData)
		{
			partyInfo = partyData;

			if(partyInfo != null)
			{
				if(partyData.character != null)
				{
					StartCoroutine(loadCharacterImage(string.Format("10{0:D2}", partyInfo.character.character_id)));
					charaName.text = partyData.character.character.name;

					if(SingletonMonoBehaviour<MasterManager>.Instance && SingletonMonoBehaviour<MasterManager>.Instance.CharacterTable)
					{
						_master_chara_ability = MasterManager.Instance.CharacterTable.FindAbility((int)partyInfo.character.character.ability_id);
					}

					abilityName.text = _master_chara_ability != null ? _master_chara_ability.name : string.Empty;
					abilityDesc.text = _master_chara_ability != null ? _master_chara_ability.description : string.Empty;
					
				}
				else
				{
					NGUITools.SetActive(charaIcon.gameObject, false);
					charaName.text = string.Empty;
					abilityName.text = string.Empty;
					abilityDesc.text = string.Empty;
					NotEditor.Debug.Log("キャラクターデータなし");
				}

				CreateMember(partyData.members);
			}
			else
			{
				NotEditor.Debug.Log("データなし");
				CreateMember(null);
			}

			if(charaChangeButton != null)
			{
				EventDelegate.Add(
					charaChangeButton.onClick,
					() => {
						SceneRoot<MitamaOrganizationScene>.Instance.OnCharacterChange(this);
					});
			}
		}

		/// <summary>
		/// Each member gets a new grid child; Reposition runs after all are added so the grid lays
		/// them out once.
		/// </summary>
		private void CreateMember(Party.Member[] membersData)
		{
			if(membersData != null)
			{
				foreach (var member in membersData)
				{
					GameObject memberinfo = NGUITools.AddChild(memberGrid.gameObject, memberInfoPrefab);
					PartyMemberInfo info = memberinfo.GetComponent<PartyMemberInfo>();
					info.partyNum = partyInfo.num;

					// A member with no mitama is marked empty; when a mitama is present, the flag
					// keeps the prefab's default.
					if(member.mitama == null)
					{
						info.isMemberEmpty = true;
					}

					info.AffiliationParty = partyInfo;
					info.SetMemberInfo(member);
				}
			}
			else
			{
				// With no members, three empty widgets are still created so the grid always shows
				// the three slots.
				for (int i = 0; i < 3; i++)
				{
					GameObject memberinfo = NGUITools.AddChild(memberGrid.gameObject, memberInfoPrefab);
					PartyMemberInfo info = memberinfo.GetComponent<PartyMemberInfo>();
					info.isMemberEmpty = true;
					info.AffiliationParty = partyInfo;
					info.SetMemberInfo(null);
				}
			}

			memberGrid.Reposition();
		}

		/// <summary>
		/// Updates only the character part, re-enabling the icon that a character-less SetPartyInfo
		/// may have hidden; members are not rebuilt.
		/// </summary>
		public void UpdatePartyInfo(Party partyData)
		{
			partyInfo = partyData;

			if(partyInfo != null)
			{
				NGUITools.SetActive(charaIcon.gameObject, true);

				if(partyData.character != null)
				{
					StartCoroutine(loadCharacterImage(string.Format("10{0:D2}", partyInfo.character.character_id)));
					charaName.text = partyData.character.character.name;

					if(SingletonMonoBehaviour<MasterManager>.Instance && SingletonMonoBehaviour<MasterManager>.Instance.CharacterTable)
					{
						_master_chara_ability = MasterManager.Instance.CharacterTable.FindAbility((int)partyInfo.character.character.ability_id);
					}

					abilityName.text = _master_chara_ability.name;
					abilityDesc.text = _master_chara_ability.description;
				}
				else
				{
					NGUITools.SetActive(charaIcon.gameObject, false);
					charaName.text = string.Empty;
					abilityName.text = string.Empty;
					abilityDesc.text = string.Empty;
					NotEditor.Debug.Log("キャラクターデータなし");
				}
			}
			else
			{
				NotEditor.Debug.Log("データなし");
			}
		}

		private IEnumerator loadCharacterImage (string chara_id)
		{
			// Uses the icon bundle and fixes the size at 180, where NewPartyInfo uses the party
			// thumbnail bundle.
			AssetBundleLoadAssetOperation charaIconRequest = AssetBundleManager.LoadAssetAsync("charactor/icon.unity3d", chara_id, typeof(Texture2D));
			if (charaIconRequest != null)
			{
				yield return StartCoroutine(charaIconRequest);
				Texture2D tex = charaIconRequest.GetAsset<Texture2D> ();
				charaIcon.mainTexture = tex;
				charaIcon.width       = 180;
				charaIcon.height      = 180;
			}
		}
	}
}
