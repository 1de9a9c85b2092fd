/*
 * Builds a grid of selectable character icons from the organization scene's character list, shows
 * the selected character's stand image, name, ability and attribute icon, and hands the choice
 * back to the scene on commit. CreateCharacterItme fills the grid and characterDataList, then
 * selects either currentUserCharacter or the first entry. Icon clicks and the left/right buttons
 * set mChangeCharaID and then call ChangeCharacter, which redraws the detail view and records
 * mCurrentCharaID and currentUserCharacter. CreateCharacterItme appends without clearing, so
 * DeleteCharacterItem must run before rebuilding or the list and grid get duplicates.
 */
using UnityEngine;
using System.Collections.Generic;
using Garberex.Utility;
using Garberex.Textures;
using Garberex.Connection.Model.Common;
using Garberex.Const;
using Master;
using Master.Serialize;
using Garberex.Scene.MitamaLab;
using Garberex.Scene;

public class MitamaCharacterChangePanel : MonoBehaviour
{
	[SerializeField]
	private UIGrid _characterGrid;
	[SerializeField]
	private GameObject _characterPrefab;
	[SerializeField]
	private UITexture _charaImage;
	[SerializeField]
	private UILabel _charaName;
	[SerializeField]
	private UILabel _skillName;
	[SerializeField]
	private UILabel _description;
	[SerializeField]
	private UISprite _attributeIcon;
	[SerializeField]
	private UIButton _commitButton;
	
	/// <summary>
	/// mChangeCharaID is the requested character and mCurrentCharaID the one last shown; with the
	/// starting values 1 and 0, the first ChangeCharacter call always redraws.
	/// </summary>
	private int mChangeCharaID = 1;
	private int mCurrentCharaID;
	/// <summary>
	/// Upper index bound that the right-arrow handler checks against.
	/// </summary>
	private int mDisplayMaxCharacter = 6;
	
	private CharactersTable.CharacterAbility _master_chara_ability;
	
	public UserCharacter currentUserCharacter{ get; set; }
	
	private List<MainCharacterInfo> characterDataList = new List<MainCharacterInfo>();
	
	public void CreateCharacterItme()
	{	
		foreach (UserCharacter user_chara in SceneRoot<MitamaOrganizationScene>.Instance.listCharacters) {
			GameObject item = NGUITools.AddChild(_characterGrid.gameObject, _characterPrefab);
			item.name = string.Format("character{0}", user_chara.character_id);
			MainCharacterInfo info = item.GetComponent<MainCharacterInfo>();
			UIButton button = item.GetComponent<UIButton>();
			info.isUnLock = true;
			info.SetMainCharacterInfo(user_chara);
			// The delegate is bound to OnClickCharacterIcon by name, and its first parameter is
			// set to this icon's info, so a click passes that info in.
			EventDelegate eventDelegate = new EventDelegate(this, "OnClickCharacterIcon");
			EventDelegate.Parameter param = eventDelegate.parameters[0];
			param.value = info;
			button.onClick.Add(eventDelegate);
			characterDataList.Add(info);
		}
		
		_characterGrid.Reposition();
			
		
		if( null != currentUserCharacter ){
			// Set before ChangeCharacter so its early-return check compares against the character
			// being restored.
			mChangeCharaID = currentUserCharacter.character_id;
			ChangeCharacter( characterDataList.Find(a => a.userCharaInfo.character_id == currentUserCharacter.character_id) );
		}else{
			ChangeCharacter(characterDataList[0]);	
		}
		
	}
	
	public void DeleteCharacterItem()
	{
		// A fresh list is assigned rather than clearing the old one; the grid's child objects are
		// then destroyed.
		characterDataList = new List<MainCharacterInfo>();
		foreach(Transform child in _characterGrid.GetChildList()){
			NGUITools.Destroy(child.gameObject);
		}	
	}
	
	public void OnClickCharacterIcon(MainCharacterInfo target)
	{
		if (target != null) {
			mChangeCharaID = target.userCharaInfo.character_id;
			ChangeCharacter(target);
		}
	}
	
	private void ChangeCharacter(MainCharacterInfo target)
	{
		/* 現在のキャラかどうかも考慮 */
		if (mChangeCharaID == mCurrentCharaID) {
			return;
		}
		
		// Enlarges only the icon whose character id matches the target and shrinks all others.
		foreach (MainCharacterInfo info in characterDataList) {
			if (target.userCharaInfo.character_id == info.userCharaInfo.character_id)
				info.ScaleChange(true);
			else
				info.ScaleChange(false);
		}
		
		if (target.isUnLock) {
			// The texture key is "10" plus the id padded to two digits, e.g. id 7 gives "1007" and
			// id 12 gives "1012".
			_charaImage.mainTexture = TextureManager.Instance.getCharactarStand(string.Format("10{0:D2}", target.userCharaInfo.character_id));
			_charaImage.color = Color.white;
			
			_charaName.text = target.userCharaInfo.character.name;
			
			// Ability labels are filled only when the master table is available; otherwise they
			// keep their previous text.
			if (MasterManager.Instance && MasterManager.Instance.CharacterTable)
			{
				_master_chara_ability = MasterManager.Instance.CharacterTable.FindAbility((int)target.userCharaInfo.character.ability_id);
				_skillName.text = _master_chara_ability.name;
				_description.text = _master_chara_ability.description;
			}
			
			string iconSprite = string.Empty;
			switch (target.userCharaInfo.character.attr) {
			case ConstCommon.AttrType.Sin:
				iconSprite = "icon_attribute_kokoro";
				break;
			case ConstCommon.AttrType.Gi:
				iconSprite = "icon_attribute_waza";
				break;
			case ConstCommon.AttrType.Tai:
				iconSprite = "icon_attribute_tai";
				break;
			case ConstCommon.AttrType.All:
			// All and any unlisted attribute leave the icon without a sprite.
			default:
				iconSprite = string.Empty;
				break;
			}
			_attributeIcon.spriteName = iconSprite;
			_commitButton.enabled = true;
		} else {
			// A locked character is drawn as a black silhouette, with its labels cleared and
			// commit disabled.
			_charaImage.mainTexture = TextureManager.Instance.getCharactarStand(string.Format("10{0:D2}", target.userCharaInfo.character_id));
			_charaImage.color = Color.black;
			_charaName.text = string.Empty;
			_skillName.text = string.Empty;
			_description.text = string.Empty;
			_attributeIcon.spriteName = string.Empty;
			_commitButton.enabled = false;
		}
		
		mCurrentCharaID = mChangeCharaID;

		// Stored so onClickCommitCharacter and a later CreateCharacterItme can use it.
		currentUserCharacter = target.userCharaInfo;
	}
	
	public void OnClick()
	{
		GameObject go = UIButton.current.gameObject;
		// The arrow direction is chosen by the name of the button that raised the click.
		switch (go.name) {
		case "LButton":
			// Example: the current id 5 maps to index 2, so LButton selects the character at list
			// index 1.
			if (GetCharacterIndex(mCurrentCharaID) > 0)
			{
				mChangeCharaID = characterDataList[this.GetCharacterIndex(mCurrentCharaID) - 1].userCharaInfo.character_id;			}
			break;
		case "RButton":
			if (GetCharacterIndex(mCurrentCharaID) < mDisplayMaxCharacter)
			{
				mChangeCharaID = characterDataList[this.GetCharacterIndex(mCurrentCharaID) + 1].userCharaInfo.character_id;			}
			break;
		default:
			break;
		}
		
		// When no arrow moved, mChangeCharaID still equals the current id and ChangeCharacter
		// returns at once.
		MainCharacterInfo ChangeCharaInfo = characterDataList.Find(a => a.userCharaInfo.character_id == mChangeCharaID);
		
		ChangeCharacter(ChangeCharaInfo);
	}
	
	public void onClickCommitCharacter()
	{
		SceneRoot<MitamaOrganizationScene>.Instance.ChangeCommitCharacter(currentUserCharacter);	
	}
	
	private int GetCharacterIndex(int characterId)
	{
		int id = 0;
		// Maps a character id to its list position, e.g. 4 gives 1 and 9 gives 6; any id not
		// listed gives 1.
		switch (characterId) {
		case 1:
			id = 0;
			break;
		case 2:
			id = 0;
			break;
		case 4:
			id = 1;
			break;
		case 5:
			id = 2;
			break;
		case 6:
			id = 3;
			break;
		case 7:
			id = 4;
			break;
		case 8:
			id = 5;
			break;
		case 9:
			id = 6;
			break;
		default:
			id = 1;
			break;
		}
		return id;
	}

}
