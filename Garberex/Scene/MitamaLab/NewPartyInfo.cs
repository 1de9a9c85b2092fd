/*
 * Shows one party for editing: its character thumbnail and name, up to three NewMemberInfo slots,
 * and stat totals. SetPartyInfo builds the slots through CreateMember, which also adds each
 * member's HP, attack and defense into the before totals. UpdatePartyStatus then recomputes the
 * after totals from the slots' current members, so any change made afterwards shows as a
 * before/after difference. The summed speed of the members picks a row of
 * ConstMitamaLab.MitamaSpeedTable, which sets three stacked progress bars.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garberex;
using Garberex.Connection.Model.Common;
using Garberex.Helper;

using Garberex.Const;
using Garberex.UI;
using Garberex.Utility;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Scene.MitamaLab
{
	public class NewPartyInfo : MonoBehaviour
	{
		// メンバー情報
		public Party partyInfo{ get; set; }
		/// <summary>
		/// Only the before totals are filled while the slots are built; the after totals and
		/// sumSpeed are reset and recomputed on each UpdatePartyStatus call.
		/// </summary>
		public bool isPartyEmpty = false;

		public List<NewMemberInfo> myMembers;

		// パーティ全体情報
		private int beforeHP = 0;
		private int beforeATK = 0;
		private int beforeDF = 0;
		private int afterHP = 0;
		private int afterATK = 0;
		private int afterDF = 0;
		private int sumSpeed = 0;

		private ConstMitamaLab.MitamaSpeedType currentSpeed = new ConstMitamaLab.MitamaSpeedType();

		[SerializeField] private GameObject _NewMemberInfoPrefab;

		[SerializeField] private UITexture _charaIcon;
		[SerializeField] private UIButton _charaChangeButton;
		[SerializeField] private UILabel _charaName;

		[SerializeField] private GameObject _partyPos_1;
		[SerializeField] private GameObject _partyPos_2;
		[SerializeField] private GameObject _partyPos_3;

		[SerializeField] private UILabel _bfTotalHP;
		[SerializeField] private UILabel _bfTotalATK;
		[SerializeField] private UILabel _bfTotalDF;
		[SerializeField] private UILabel _afTotalHP;
		[SerializeField] private UILabel _afTotalATK;
		[SerializeField] private UILabel _afTotalDF;
		[SerializeField] private UIProgressBar _speedGuage_master;
		[SerializeField] private UIProgressBar _speedGuage_good;
		[SerializeField] private UIProgressBar _speedGuage_normal;

		/// <summary>
		/// Call once per instance. It creates slot objects and adds a click listener, and the
		/// before totals keep adding onto their current values. With a null party, three blank
		/// slots are created but myMembers stays empty, so the after totals show zero.
		/// </summary>
		public void SetPartyInfo(Party partyData)
		{
			partyInfo = partyData;

			if(partyInfo != null)
			{
				if(partyData.character != null)
				{
					// The asset name is "10" followed by the id padded to two digits, for example
					// id 5 gives "1005" and id 12 gives "1012".
					StartCoroutine(loadCharacterImage(string.Format("10{0:D2}", partyInfo.character.character_id)));
					_charaName.text = partyData.character.character.name;
				}
				else
				{
					_charaIcon.mainTexture = null;
					_charaName.text = string.Empty;
					NotEditor.Debug.Log("キャラクターデータなし");
				}

				CreateMember(partyData.members);
			}
			else
			{
				NotEditor.Debug.Log("データなし");
				CreateMember(null);
			}

			UpdatePartyStatus();

			if(_charaChangeButton != null)
			{
				EventDelegate.Add(
					_charaChangeButton.onClick,
					() => {
						SceneRoot<MitamaOrganizationScene>.Instance.OnCharacterChange(this);
					});
			}
		}

		/// <summary>
		/// Members map in array order to positions 1 to 3. From the fourth member on, cnt stays at
		/// 3, memberinfo stays null and the member is skipped.
		/// </summary>
		private void CreateMember(Party.Member[] membersData)
		{
			myMembers = new List<NewMemberInfo>();

			if(membersData != null)
			{
				int cnt = 0;
				GameObject memberinfo = null;

				foreach (var member in membersData)
				{
					
					switch (cnt)
					{
						case 0:
							memberinfo = NGUITools.AddChild(_partyPos_1.gameObject, _NewMemberInfoPrefab);
							cnt++;
							break;
						case 1:
							memberinfo = NGUITools.AddChild(_partyPos_2.gameObject, _NewMemberInfoPrefab);
							cnt++;
							break;
						case 2:
							memberinfo = NGUITools.AddChild(_partyPos_3.gameObject, _NewMemberInfoPrefab);
							cnt++;
							break;
						default:
							break;
					}

					if (memberinfo != null) {
						NewMemberInfo info = memberinfo.GetComponent<NewMemberInfo>();
						info.matType = ConstMitamaLab.MaterialType.MITAMA;
						info.labType = ConstMitamaLab.LabFunctionType.PARTY;
						info.isParty = true;
						// The slot holds the same Member object as the party array, so a release
						// in the slot changes the party data itself.
						info.partyNum = partyInfo.num;
						info.AffiliationParty = partyInfo;
						info.memberInfo = member;
						info.SetMemberInfo();

						myMembers.Add(info);

						if(member.mitama != null)
						{
							beforeHP  += member.mitama.status.hp;
							beforeATK += member.mitama.status.attack;
							beforeDF  += member.mitama.status.defense;

							sumSpeed  += member.mitama.status.speed;
						}
					
						// Reset so that a fourth or later member, which gets no new object, cannot
						// reuse the previous slot.
						memberinfo = null;
					}
				}
			}
			else
			{
				GameObject memberinfo = null;

				// These placeholder slots are not configured or added to myMembers.
				for (int i = 0; i < 3; i++)
				{
					switch (i)
					{
						case 0:
							memberinfo = NGUITools.AddChild(_partyPos_1.gameObject, _NewMemberInfoPrefab);
							break;
						case 1:
							memberinfo = NGUITools.AddChild(_partyPos_2.gameObject, _NewMemberInfoPrefab);
							break;
						case 2:
							memberinfo = NGUITools.AddChild(_partyPos_3.gameObject, _NewMemberInfoPrefab);
							break;
						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// Refreshes only the character display and never rebuilds the slots or totals; with a null
		/// party it just logs.
		/// </summary>
		public void UpdatePartyInfo(Party partyData)
		{
			partyInfo = partyData;

			if(partyInfo != null)
			{
				NGUITools.SetActive(_charaIcon.gameObject, true);

				if(partyData.character != null)
				{
					StartCoroutine(loadCharacterImage(string.Format("10{0:D2}", partyInfo.character.character_id)));
					_charaName.text = partyData.character.character.name;
				}
				else
				{
					_charaIcon.mainTexture = null;
					_charaName.text = string.Empty;
					NotEditor.Debug.Log("キャラクターデータなし");
				}
			}
			else
			{
				NotEditor.Debug.Log("データなし");
			}
		}

		/// <summary>
		/// When the request is null the icon keeps its current texture.
		/// </summary>
		private IEnumerator loadCharacterImage (string chara_id)
		{
			AssetBundleLoadAssetOperation charaIconRequest = AssetBundleManager.LoadAssetAsync("charactor/party_thumb.unity3d", chara_id, typeof(Texture2D));
			if (charaIconRequest != null)
			{
				yield return StartCoroutine(charaIconRequest);
				Texture2D tex = charaIconRequest.GetAsset<Texture2D> ();
				_charaIcon.mainTexture = tex;
			}
		}

		/// <summary>
		/// Call after a member changes; before totals are shown as stored, after totals come from
		/// each slot's current mitama.
		/// </summary>
		public void UpdatePartyStatus()
		{
			_bfTotalHP.text  = beforeHP.ToString();
			_bfTotalATK.text = beforeATK.ToString();
			_bfTotalDF.text  = beforeDF.ToString();

			// パーティ情報
			afterHP  = 0;
			afterATK = 0;
			afterDF  = 0;
			sumSpeed = 0;

			foreach(NewMemberInfo memberInfo in myMembers)
			{
				if(memberInfo.memberInfo.mitama != null)
				{
					afterHP  += memberInfo.memberInfo.mitama.status.hp;
					afterATK += memberInfo.memberInfo.mitama.status.attack;
					afterDF  += memberInfo.memberInfo.mitama.status.defense;

					sumSpeed += memberInfo.memberInfo.mitama.status.speed;
				}
			}

			_afTotalHP.text  = afterHP.ToString();
			_afTotalATK.text = afterATK.ToString();
			_afTotalDF.text  = afterDF.ToString();

			SetSpeedGuage();
		}

		/// <summary>
		/// Uses the first rank whose threshold is at least sumSpeed. If sumSpeed is above every
		/// threshold, the row chosen by the previous call stays.
		/// </summary>
		private void SetSpeedGuage()
		{
			for(int num = 0; num < ConstMitamaLab.SpeedRank.Length; num++)
			{
				if(sumSpeed <= ConstMitamaLab.SpeedRank[num])
				{
					currentSpeed = ConstMitamaLab.MitamaSpeedTable[num];
					break;
				}
			}

			// Each bar ends where the previous one ends plus its own share of 30. For normal 10,
			// good 5 and master 3, the bars fill to 0.33, 0.5 and 0.6.
			_speedGuage_normal.value  = currentSpeed.normal / 30.0f;
			_speedGuage_good.value    = currentSpeed.good / 30.0f + currentSpeed.normal / 30.0f;
			_speedGuage_master.value  = currentSpeed.master / 30.0f + currentSpeed.good / 30.0f + currentSpeed.normal / 30.0f;
		}
	}
}
