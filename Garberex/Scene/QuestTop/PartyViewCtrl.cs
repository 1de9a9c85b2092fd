/*
 * Builds one party card: the helper's name, character thumbnail and attribute icon, one member
 * view per party mitama plus the helper's leader, and a three-part speed gauge. OnInitialize
 * stores the party and fills the helper parts only when a helper is given. It then adds
 * PartyMemberViewCtrl children under the grid and repositions the grid once all of them exist. The
 * gauge uses the summed speed of the party's own members; the helper's view is added after that
 * sum, so its speed is not counted.
 */
using System.Collections;
using UnityEngine;
using Garberex.Assets;
using Garberex.Connection.Model.Common;
using Garberex.Const;
using Garberex.Helper;

namespace Garberex.Scene.QuestTop
{
	public class PartyViewCtrl : MonoBehaviour
	{
		[SerializeField]
		private UILabel _CharaName;
		[SerializeField]
		private UITexture _CharaIcon;
		[SerializeField]
		private UISprite _TypeIcon;
		[SerializeField]
		private UIGrid _PartyMemberContainer;
		[SerializeField]
		private GameObject _PartyMemberPrefab;
		[SerializeField]
		private UIProgressBar _speedGuage_master;
		[SerializeField]
		private UIProgressBar _speedGuage_good;
		[SerializeField]
		private UIProgressBar _speedGuage_normal;
		private UnityEngine.Transform _cache_transform;
		private Party _party_data;
		/// <summary>
		/// An empty default so the event can be invoked without subscribers.
		/// </summary>
		public System.Action<Quest> OnSelect = (a) => {};
		public UnityEngine.Transform CacheTransform{get{return _cache_transform ?? (_cache_transform = base.transform);}}
		public Party PartyData{get { return _party_data; }}
		
		/// <summary>
		/// Holds the last speed row that was chosen; SetSpeedGuage keeps it when no rank matches.
		/// </summary>
		private ConstMitamaLab.MitamaSpeedType currentSpeed = new ConstMitamaLab.MitamaSpeedType();
		public bool OnInitialize(Party partyData, MitamaIconCache loader, Connection.Model.Common.Friend helperData){
			_party_data = partyData;
			if (PartyData == null) {
				return false;
			}
			if(_CharaName && helperData != null){
				_CharaName.text = helperData.name;
			}
			if(_CharaIcon && helperData != null){
				StartCoroutine(SetIcon(helperData.leader.character.character_id));
			}
			if(_TypeIcon && helperData != null){
				string spriteName = string.Empty;
				// Default and None share one case, so any unlisted attribute gets the same icon as
				// None.
				switch(helperData.leader.character.character.attr){
				case ConstCommon.AttrType.Sin:
					spriteName = "icon_sin";
					break;
				case ConstCommon.AttrType.Gi:
					spriteName = "icon_gi";
					break;
				case ConstCommon.AttrType.Tai:
					spriteName = "icon_tai";
					break;
				case ConstCommon.AttrType.All:
					spriteName = "icon_zen";
					break;
				default:
				case ConstCommon.AttrType.None:
					spriteName = "icon_mu";
					break;
				}
				_TypeIcon.spriteName = spriteName;
			}
			int sumSpeed = 0;
			for(int i = 0; i < PartyData.members.Length; i++){
				var member = PartyData.members[i];
				// Empty slots and members without a mitama are skipped for both the speed sum and
				// the member views.
				if(member == null || member.mitama == null){continue;}
				sumSpeed += member.mitama.status.speed;
				createMitamaView(member.mitama, loader);
			}
			SetSpeedGuage (sumSpeed);
			// The helper's leader is added last when a helper is given.
			if(helperData != null){
				createMitamaView(helperData.leader.mitama, loader, true);
			}
			// Repositioning after all children exist lets the grid lay out the full set at once.
			_PartyMemberContainer.Reposition();
			return true;
		}
		public IEnumerator SetIcon(int _charaID)
		{
			// Same naming as the dialog icon, e.g. id 3 gives "1003", but the texture comes from
			// the quest thumbnail bundle and is sized 210 by 86.
			string charaID = string.Format ("10{0:D2}", _charaID);
			AssetBundleLoadAssetOperation charaIconRequest = AssetBundleManager.LoadAssetAsync("charactor/quest_thumb.unity3d", charaID, typeof(Texture2D));
			if (charaIconRequest != null) {
				yield return StartCoroutine(charaIconRequest);
				Texture2D texture = charaIconRequest.GetAsset<Texture2D> ();
				_CharaIcon.mainTexture = texture;
				_CharaIcon.width = 210;
				_CharaIcon.height = 86;
			}
		}
		
		private bool createMitamaView(UserMitama mitamaData, MitamaIconCache loader, bool helper = false)
		{
			var target = NGUITools.AddChild(_PartyMemberContainer.gameObject, _PartyMemberPrefab);
			if(null == target){return false;}
			var party_member_view = target.GetComponent<PartyMemberViewCtrl>();
			if(null == party_member_view){return false;}
			// Returns false when the prefab has no PartyMemberViewCtrl or the mitama is null;
			// OnInitialize ignores this result.
			return party_member_view.OnInitialize(mitamaData, loader, helper);
		}
		private void SetSpeedGuage(int _sumSpeed)
		{
            int i = 0;
            // Picks the first rank that is at least the sum, e.g. a sum equal to SpeedRank[0] uses
            // the first table row. If the sum is above every rank, currentSpeed keeps its previous
            // value.
            for (i = 0; i < ConstMitamaLab.SpeedRank.Length; i++) {

                if (_sumSpeed <= ConstMitamaLab.SpeedRank[i]) {
                    currentSpeed = ConstMitamaLab.MitamaSpeedTable[i];
                    break;
                }
            }

			// The bars stack: normal alone, good on top of normal, and master on top of both. For
			// normal 10, good 5 and master 3 the values are 0.333, 0.5 and 0.6.
			_speedGuage_normal.value = (float)currentSpeed.normal/30;
			_speedGuage_good.value = (float)currentSpeed.good/30 + (float)currentSpeed.normal/30;
			_speedGuage_master.value = (float)currentSpeed.master/30 + (float)currentSpeed.good/30 + (float)currentSpeed.normal/30;
		}
	}
}
