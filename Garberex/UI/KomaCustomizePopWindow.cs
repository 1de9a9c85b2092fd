/*
 * Lets the player choose a piece style, marking the choice with a selection sprite and saving it
 * to the user settings straight away. Start shows the stored style, and OK opens a completion
 * dialog whose button then closes the window.
 */
using UnityEngine;
using Garberex.Connection;
using Garberex.Utility;
using Garberex.Connection.Model;
using Garberex.Panel;
using Garberex.Connection.Model.Common;
using Garberex.Tween;
using Garberex.Utility.NotEditor;

namespace Garberex.UI
{
public class KomaCustomizePopWindow : CommonPopWindowBase {
	[SerializeField]
	private UISprite koma_1_select;
	[SerializeField]
	private UISprite koma_2_select;
	[SerializeField]
	private UISprite koma_3_select;
	[SerializeField]
	private UISprite koma_4_select;
	
	[SerializeField]
	private UIButton okButton;
	[SerializeField]
	private GameObject completeDialog;
	
	private DialogAction a_dialog;

	// Use this for initialization
	void Start () {
		//アプリ設定から使用中のコマを表示
		updateKomaType(GameDataManager.Instance.UserSetting.koma_style, false);
	}
	
	void updateKomaType(int komaStyle, bool isSavingEnabled = true){
		NGUITools.SetActive(this.koma_1_select.gameObject,false);
		NGUITools.SetActive(this.koma_2_select.gameObject,false);
		NGUITools.SetActive(this.koma_3_select.gameObject,false);
		// Styles 1 and 3 are kept; any other value, such as 0 or 4, falls back to style 2.
		if(komaStyle==1){
			NGUITools.SetActive(this.koma_1_select.gameObject,true);
			GameDataManager.Instance.UserSetting.koma_style = 1;
		}else if(komaStyle==3){
			NGUITools.SetActive(this.koma_3_select.gameObject,true);
			GameDataManager.Instance.UserSetting.koma_style = 3;
		}else{
			NGUITools.SetActive(this.koma_2_select.gameObject,true);
			GameDataManager.Instance.UserSetting.koma_style = 2;
		}
		
		// Saved on every call, including the one from Start.
		GameDataManager.Instance.saveKomaStyle();
	}
	
	public void OnClickKoma_1()
	{
		updateKomaType(1);
	}
	
	public void OnClickKoma_2()
	{
		updateKomaType(2);
	}
	public void OnClickKoma_3()
	{
		updateKomaType(3);
	}
	public void OnClickKoma_4()
	{
	}
	
	public void OnClickOKButton()
	{
		// Disabled so the completion dialog cannot be opened twice.
		this.okButton.isEnabled = false;
		
		this.completeDialog.SetActive(true);
		this.a_dialog = this.completeDialog.GetComponent<DialogAction>();
		this.a_dialog.OpenTween();
	}
	
	public void OnCompleteButton()
	{
		// a_dialog is set only by OnClickOKButton, so this expects the OK button to have been
		// pressed first.
		this.a_dialog.CloseTween(true);
		this.onClose();
	}
}
}
