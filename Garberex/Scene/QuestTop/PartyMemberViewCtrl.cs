/*
 * Shows one mitama slot inside a party card: its icon from the shared cache, its level, up to
 * three skill names and a helper marker. OnInitialize returns false and changes nothing visible
 * when it is given no mitama.
 */
using UnityEngine;
using Garberex.Assets;
using Garberex.Connection.Model.Common;
using Garberex.Const;
using Garberex.Helper;

namespace Garberex.Scene.QuestTop
{
	public class PartyMemberViewCtrl : MonoBehaviour
	{
		[SerializeField]
		private UITexture _IconTexture;
		[SerializeField]
		private UILabel _LevelLabel;
		[SerializeField]
		private UILabel _Skill1Label;
		[SerializeField]
		private UILabel _Skill2Label;
		[SerializeField]
		private UILabel _Skill3Label;
		[SerializeField]
		private UISprite _HelperIcon;
		private UnityEngine.Transform _cache_transform;
		private UserMitama _mitama_data;
		public UnityEngine.Transform CacheTransform{get{return _cache_transform ?? (_cache_transform = base.transform);}}
		public UserMitama MitamaData{get { return _mitama_data; }}
		/// <summary>
		/// helper defaults to false; the party view passes true only for the helper's leader.
		/// </summary>
		public bool OnInitialize(UserMitama mitamaData, MitamaIconCache loader, bool helper = false){
			_mitama_data = mitamaData;
			if (MitamaData == null) {
				return false;
			}
			if(_IconTexture){
				_IconTexture.mainTexture = loader.Get(mitamaData);
			}
			if(_LevelLabel){
				_LevelLabel.text = TextHelper.toMitamaLevelString(mitamaData.level);
			}
			if(_Skill1Label){
				if(mitamaData.skill1 == null){
					// A missing skill hides the label object, unlike the confirm dialog, which
					// only blanks the text.
					NGUITools.SetActive(_Skill1Label.gameObject, false);
				}else{
					_Skill1Label.text = mitamaData.skill1.name;
				}
			}
			if(_Skill2Label){
				if(mitamaData.skill2 == null){
					NGUITools.SetActive(_Skill2Label.gameObject, false);
				}else{
					_Skill2Label.text = mitamaData.skill2.name;
				}
			}
			if(_Skill3Label){
				// The third skill is the master mitama's side skill. A missing master record, a
				// missing side skill or an empty name each hide the label.
				if(mitamaData.mitama == null || mitamaData.mitama.side_skill == null || string.IsNullOrEmpty(mitamaData.mitama.side_skill.name)){
					NGUITools.SetActive(_Skill3Label.gameObject, false);
				}else{
					_Skill3Label.text = mitamaData.mitama.side_skill.name;
				}
			}
			if(_HelperIcon){
				NGUITools.SetActive(_HelperIcon.gameObject, helper);
			}
			return true;
		}
	}
}
