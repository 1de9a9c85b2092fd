/*
 * Drives one mitama icon slot in the organization screen. NewPartyInfo creates party slots, fills
 * memberInfo and calls SetMemberInfo; list slots are filled through mitamaInfo and
 * SetMitamaListData. SetEnableNewMemberInfo, SetSelectedMitama and ReleaseMaskNewMemberInfo lock
 * and unlock the slot through the isNotDrag flag. The drag handlers read that flag and then act by
 * slot kind. A party slot that is dragged downward releases its member. A list icon spawns a
 * translucent copy that follows the touch and, when dropped near one of three slot points, asks
 * MitamaOrganizationScene to swap it into that slot.
 */
using UnityEngine;
using Garberex;
using Garberex.Connection.Model.Common;
using Garberex.Const;
using Garberex.Helper;
using Garberex.Tween;


using Garberex.Utility;
using NotEditor = Garberex.Utility.NotEditor;

using MasterSerialize = Master.Serialize;
using Garberex.Textures;


namespace Garberex.Scene.MitamaLab
{
	public class NewMemberInfo : MonoBehaviour
	{
		[SerializeField] private UITexture itemIconTex;
		[SerializeField] private GameObject selectMask;
		[SerializeField] private GameObject mask;
		[SerializeField] private UILabel maskLabel;
		[SerializeField] private UISprite stateSprite;
		[SerializeField] private UILabel levelText;

		/// <summary>
		/// Copied from Party.num by NewPartyInfo.CreateMember.
		/// </summary>
		public int partyNum = 0;

		// メンバー情報
		public Party.Member memberInfo{ get; set; }

		public Party AffiliationParty{ get; set; }

		// 素材情報
		public UserMitama mitamaInfo{ get; set;	}

		/// <summary>
		/// A party slot with a mitama sets this false in SetMemberInfo. OnDrag sets it true again
		/// on release, so one drag gesture releases the member only once.
		/// </summary>
		public bool isMemberEmpty = true;

		/// <summary>
		/// Chooses the drag behaviour: true means drag down to release, false means drag a copy
		/// onto a party slot.
		/// </summary>
		public bool isParty = false;

		/// <summary>
		/// Set by SetEnableNewMemberInfo and SetSelectedMitama and cleared by
		/// ReleaseMaskNewMemberInfo; OnDragStart, OnDrag and OnDragEnd all return at once while it
		/// is true.
		/// </summary>
		public bool isNotDrag = false;

		private UIButton mitamaIconButton;
		/// <summary>
		/// Set only for the expedition state; while true, ReleaseMaskNewMemberInfo does nothing,
		/// and no code in this class sets it back to false.
		/// </summary>
		private bool isExpedition = false;

		public ConstMitamaLab.MaterialType matType = ConstMitamaLab.MaterialType.MITAMA;
		public ConstMitamaLab.LabFunctionType labType = ConstMitamaLab.LabFunctionType.PARTY;

		private int _selectedNum = -1;

		//ドラッグ用に透明テクスチャ
		private UITexture dragTexture;
		/// <summary>
		/// Found by name in OnDragStart, so the drag copy is laid out in that panel's local space,
		/// which is the space the slot points below use.
		/// </summary>
		private UIPanel displayPanel;

		//	摘メンバースロット座標
		private Vector2 pointMarker_1 = new Vector2(-113.0f, 176.0f);
		private Vector2 pointMarker_2 = new Vector2(108.0f, 176.0f);
		private Vector2 pointMarker_3 = new Vector2(327.0f, 176.0f);

		// イベント登録用
		private NewMemberInfoDelegate CallOnLongTapNewMemberInfo;

		/// イベント
		public delegate void NewMemberInfoDelegate(NewMemberInfo value);

		/// <summary>
		/// Holds a single callback; a later call replaces the earlier one instead of adding to it.
		/// </summary>
		public void SetNewMemberInfoCallbackEvent(NewMemberInfoDelegate callback)
		{
			CallOnLongTapNewMemberInfo = callback;
		}

		/// <summary>
		/// Only the MITAMA material under the PARTY, UNION, EVOL or LIST functions fills the icon
		/// and level; every other combination leaves the prefab unchanged and isMemberEmpty as it
		/// was.
		/// </summary>
		public void SetMemberInfo()
		{
			LongPressEventTrigger eventTriggerScript = GetComponent<LongPressEventTrigger>();

			switch (labType)
			{
				case ConstMitamaLab.LabFunctionType.PARTY:
				case ConstMitamaLab.LabFunctionType.UNION:
				case ConstMitamaLab.LabFunctionType.EVOL:
				case ConstMitamaLab.LabFunctionType.LIST:
					switch (matType)
					{
						case ConstMitamaLab.MaterialType.MITAMA:
							if (memberInfo != null && memberInfo.mitama != null)
							{
								// Without a TextureManager instance the icon is left as it was,
								// but the level label is still shown.
								if (SingletonMonoBehaviour<TextureManager>.Instance)
								{
									itemIconTex.mainTexture = SingletonMonoBehaviour<TextureManager>.Instance.getItmeIconTexture(memberInfo.mitama.mitama.item_id.ToString());
									itemIconTex.width = 153;
									itemIconTex.height = 153;
								}

								NGUITools.SetActive(levelText.gameObject,true);
								levelText.text = TextHelper.createMitamaLevelString(memberInfo.mitama.level);
								isMemberEmpty = false;
							}
							break;
						case ConstMitamaLab.MaterialType.UNION:
						case ConstMitamaLab.MaterialType.EVOL:
							break;
					}
					break;
				case ConstMitamaLab.LabFunctionType.BOOK:
					switch (matType)
					{
						case ConstMitamaLab.MaterialType.MITAMA:
							break;
						case ConstMitamaLab.MaterialType.UNION:
						case ConstMitamaLab.MaterialType.EVOL:
							break;
					}
					break;
				default:
					break;
			}

			// Tapping the icon opens the detail view for the member's current mitama, which
			// ReleaseMemberData may have cleared since this handler was added.
			mitamaIconButton = GetComponent<UIButton>();
			if (mitamaIconButton != null)
			{
				EventDelegate.Add(
					mitamaIconButton.onClick,
					() =>
					{
						if (this.memberInfo.mitama != null)
						{
							SceneRoot<MitamaOrganizationScene>.Instance.ShowMitamaDetail2(this.memberInfo.mitama);
						}
					});
			}
		}


		/// <summary>
		/// Fills the icon and level from mitamaInfo rather than memberInfo; it does nothing when
		/// mitamaInfo is null.
		/// </summary>
		public void SetMitamaListData()
		{
			LongPressEventTrigger eventTriggerScript = GetComponent<LongPressEventTrigger>();

			if (mitamaInfo != null)
			{
				if (SingletonMonoBehaviour<TextureManager>.Instance)
				{
					itemIconTex.mainTexture = SingletonMonoBehaviour<TextureManager>.Instance.getItmeIconTexture(mitamaInfo.mitama.item_id.ToString());
					itemIconTex.width = 153;
					itemIconTex.height = 153;
				}

				NGUITools.SetActive(levelText.gameObject,true);
				levelText.text = TextHelper.createMitamaLevelString(mitamaInfo.level);
				isMemberEmpty = true;
			}
		}

		/// <summary>
		/// Does nothing until SetNewMemberInfoCallbackEvent has supplied a callback.
		/// </summary>
		public void OnLongTapMitamaItem()
		{
			if (CallOnLongTapNewMemberInfo != null)
			{
				CallOnLongTapNewMemberInfo(this);
			}
		}

		/// <summary>
		/// A non-empty message shows the text mask and skips the state icon. An empty message shows
		/// the sprite for stateType; a state with no case keeps the sprite's current name.
		/// </summary>
		public void SetEnableNewMemberInfo(ConstMitamaLab.MitamaItemState stateType, string msgtext = "")
		{
			if(!string.IsNullOrEmpty(msgtext))
			{
				mask.SetActive(true);
				maskLabel.text = msgtext;
			}
			else
			{
				NGUITools.SetActive(stateSprite.gameObject, true);
				switch(stateType)
				{
				case ConstMitamaLab.MitamaItemState.Organization:
					stateSprite.spriteName = "icon_party";
					break;
				case ConstMitamaLab.MitamaItemState.expedition:
					stateSprite.spriteName = "icon_ensei";
					isExpedition = true;
					break;
				case ConstMitamaLab.MitamaItemState.notEvolution:
					stateSprite.spriteName = "not_skinka";
					break;
				case ConstMitamaLab.MitamaItemState.notLevle:
					stateSprite.spriteName = "not_jukuren";
					break;
				default:
					break;
				}
			}

			// Whichever branch ran, the slot can no longer be tapped or dragged until
			// ReleaseMaskNewMemberInfo runs.
			UIButton button = GetComponent<UIButton>();
			button.enabled = false;
			isNotDrag = true;
		}

		public void SetSelectedMitama()
		{
			selectMask.SetActive(true);
			UIButton button = GetComponent<UIButton>();
			button.enabled = false;
			isNotDrag = true;
		}

		/// <summary>
		/// Hides both masks and re-enables tap and drag; the state sprite shown by
		/// SetEnableNewMemberInfo stays visible.
		/// </summary>
		public void ReleaseMaskNewMemberInfo()
		{
			if(isExpedition == false)
			{
				selectMask.SetActive(false); 
				mask.SetActive(false); 
				UIButton button = GetComponent<UIButton>();
				button.enabled = true;
				isNotDrag = false;
			}
		}

		void OnDrag(Vector2 delta)
		{
			if(isNotDrag) return;

			if(isParty == true)
			{
				if(isMemberEmpty == false)
				{
					// delta is the movement for one drag event, so only a quick downward flick of
					// more than 20 units releases the member.
					if(delta.y < -20.0f)
					{
						isMemberEmpty = true;
						SceneRoot<MitamaOrganizationScene>.Instance.CallReleaseMember(this);
						NotEditor.Debug.Log(string.Format("OnDrag:{0}", delta));
					}
				}
			}
			else
			{
				if(dragTexture != null)
				{
					// Moves the copy to the touch at depth 1 in world space; localPosition is then
					// read relative to the display panel it was parented to.
					dragTexture.transform.position = UICamera.currentCamera.ScreenToWorldPoint(new Vector3(UICamera.currentTouch.pos.x, UICamera.currentTouch.pos.y, 1.0f));
					
					//	コピーオブジェクトのアンカー取得
					Vector2 dragPoint = new Vector2(dragTexture.transform.localPosition.x, dragTexture.transform.localPosition.y);
					
					//	アンカー - 摘メンバースロット間の距離を計算
					float point_1 = Vector2.Distance(dragPoint, pointMarker_1);
					float point_2 = Vector2.Distance(dragPoint, pointMarker_2);
					float point_3 = Vector2.Distance(dragPoint, pointMarker_3);

					// The slot points are 221 and 219 units apart, so at most one can be within
					// 100 units. For example, local point (-100, 150) is about 29 units from slot
					// 1, which triggers a swap into slot 1. Destroying the copy nulls dragTexture,
					// so later drag events in the same gesture do nothing.
					if(point_1 < 100)
					{
						NotEditor.Debug.Log("スロット１ 入れ替え処理");
						SceneRoot<MitamaOrganizationScene>.Instance.OnPartyMitamaChange(this, 1);
						DestroyCopyObject();
					}
					else if(point_2 < 100)
					{
						NotEditor.Debug.Log("スロット２ 入れ替え処理");
						SceneRoot<MitamaOrganizationScene>.Instance.OnPartyMitamaChange(this, 2);
						DestroyCopyObject();
					}
					else if(point_3 < 100)
					{
						NotEditor.Debug.Log("スロット３ 入れ替え処理");
						SceneRoot<MitamaOrganizationScene>.Instance.OnPartyMitamaChange(this, 3);
						DestroyCopyObject();
					}
				}
			}
		}

		/// <summary>
		/// Party slots never create a copy. One copy exists per drag, because a new one is made
		/// only while dragTexture is null.
		/// </summary>
		void OnDragStart ()
		{
			if(isNotDrag) return;
			if(isParty == true) return;

			if (dragTexture == null)
			{
				UIPanel[] panels = GameObject.FindObjectsOfType<UIPanel>();
				
				foreach (var panel in panels) {
					if (panel.transform.name == "MitamaIconDisplayView") {
						displayPanel = panel;
						break;
					}
				}
								
				// ドラッグ用の透明テクスチャ
				dragTexture = UITexture.Instantiate(itemIconTex) as UITexture;
				// If no panel with that name is loaded, the copy keeps the parent Instantiate gave
				// it and its scale is not reset.
				dragTexture.alpha = 0.7f;
				if (displayPanel != null) {
					dragTexture.transform.parent = displayPanel.transform;
					dragTexture.transform.localScale = new Vector3(1,1,1);
				}
				dragTexture.transform.position = UICamera.currentCamera.ScreenToWorldPoint(new Vector3( UICamera.currentTouch.pos.x, UICamera.currentTouch.pos.y, 1.0f));
			}
		}

		/// <summary>
		/// Clears a copy left when the finger lifts away from every slot point.
		/// </summary>
		void OnDragEnd()
		{
			if(isNotDrag) return;
			if(isParty == true) return;

			DestroyCopyObject();
		}

		void DestroyCopyObject()
		{
			if (dragTexture != null) 
			{
				// Destroyed at once rather than at frame end, and the reference is nulled so the
				// null checks in OnDrag and OnDragStart see it is gone.
				DestroyImmediate(dragTexture.gameObject);
				dragTexture = null;
			}
		}

		/// <summary>
		/// Clears mitama on the shared Party.Member object itself, so
		/// NewPartyInfo.UpdatePartyStatus no longer counts it in the after totals.
		/// </summary>
		public void ReleaseMemberData()
		{
			memberInfo.mitama = null;
			isMemberEmpty = true;
			itemIconTex.mainTexture = null;
			levelText.text = string.Empty;
		}
	}
}
