/*
 * Lets the player switch the hero between the two sexes and change the nickname, sending each
 * change to the server and mirroring the result into GameDataManager and the on-screen labels. Two
 * fields gate input: isClicked marks a flow in progress, and action_dialog holds whichever
 * sub-dialog is open; the entry points return early while either is set. The nickname path runs in
 * order: the input dialog, an NG-word check of the text, then the name update only if the check
 * passes, with a caution dialog otherwise. onShow must be called first, since it loads the current
 * name and sex.
 */
using UnityEngine;
using System.Collections;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Panel;
using Garberex.Connection.Service;
using System;
using Garberex.Utility;using Debug = Garberex.Utility.NotEditor.Debug;
using Garberex.Tween;

namespace Garberex.UI
{
	public class HeroSettingPopWindow : CommonPopWindowBase {
		
		[SerializeField]
		private UIButton _kotarou;		
		[SerializeField]
		private UIButton _kohaku;

		[SerializeField]
		private UILabel _nickName;		
		[SerializeField]
		private GameObject _heroCompletDialog;		
		[SerializeField]
		private UILabel _heroName;

		[SerializeField]
		private GameObject _nickNameDialog;		
		[SerializeField]
		private UIInput _inputNickName;		
		[SerializeField]
		private UILabel _inputLabel;
		
		[SerializeField]
		private GameObject _cautionNickNameDialog;

		private int user_sex;
		private string user_name = string.Empty; //本番変数
		private string check_name = string.Empty;		//NGワードチェック用変数
		/// <summary>
		/// The currently open sub-dialog; while it is non-null, the hero and nickname buttons are
		/// blocked until it is closed.
		/// </summary>
		private DialogAction action_dialog;

		/// <summary>
		/// Set while a change is in progress; cleared when the server callbacks finish or by
		/// CloseActionDialog.
		/// </summary>
		private bool isClicked;
		
		//Window表示
		public void onShow()
		{
			action_dialog = null;
			
			// Without a user, the fields keep their current values (initially sex 0, which the
			// branch below styles like sex 2).
			if(GameDataManager.Instance.User!=null)
			{
				user_name = GameDataManager.Instance.User.name;
				user_sex = GameDataManager.Instance.User.sex;
			}
			else
				Debug.LogError("GameDataManager.Instance.User not found!!");

			this._nickName.text = user_name;
			
			//主人公選択
			if(user_sex==1) //男性
			{
				// All four sprite states use the same image so the button looks fixed, and the
				// current hero's button is disabled so it cannot be picked again.
				this._kotarou.normalSprite = "button_kotarou_active"; 
				this._kotarou.hoverSprite = "button_kotarou_active";
				this._kotarou.pressedSprite = "button_kotarou_active";
				this._kotarou.disabledSprite = "button_kotarou_active";
				this._kotarou.isEnabled = false;
				
				this._kohaku.normalSprite = "button_kohaku_off"; 
				this._kohaku.hoverSprite = "button_kohaku_off";
				this._kohaku.pressedSprite = "button_kohaku_off";
				this._kohaku.disabledSprite = "button_kohaku_off";
				this._kohaku.isEnabled = true;
			}
			else //女性
			{
				this._kotarou.normalSprite = "button_kotarou_off"; 
				this._kotarou.hoverSprite = "button_kotarou_off";
				this._kotarou.pressedSprite = "button_kotarou_off";
				this._kotarou.disabledSprite = "button_kotarou_off";
				this._kotarou.isEnabled = true;
				
				this._kohaku.normalSprite = "button_kohaku_active"; 
				this._kohaku.hoverSprite = "button_kohaku_active";
				this._kohaku.pressedSprite = "button_kohaku_active";
				this._kohaku.disabledSprite = "button_kohaku_active";
				this._kohaku.isEnabled = false;
			}
			
			base.onShow();
		}
		
		
		//主人公設定
		public void OnChangeHeroButton()
		{
			if(this.isClicked || this.action_dialog!=null)return;
			this.isClicked=true;
			
			UIButton btn = UIButton.current;
			// The button is told apart by its GameObject name; any other button counts as the
			// second hero, and a request is sent only when it differs from the current sex.
			if(btn.name == "Kotarou") //Uiの初期名を使用
			{
				if(user_sex==2)
				{
					StartCoroutine(CoChangeHero(1));
				}
			}
			else
			{
				if(user_sex==1)
				{
					StartCoroutine(CoChangeHero(2));
				}
			}
		}
		
		IEnumerator CoChangeHero(int change_sex)
		{
			var service = new UserUpdateSexService();
			service.request.sex = change_sex;	//1:男 2:女
			service.ServiceCallBack += (object sender, ServiceCallBackEvent e) => {
				
				var user_info_data = e.result as UserUpdateSexService;
				
				// A result of 0 means success; only then are the local and shared sex values
				// updated.
				if (user_info_data.response.response.result == 0)
				{
					user_sex = change_sex;
					GameDataManager.Instance.User.sex = user_sex;
					
					
					if(user_sex==1) //男性
					{
						this._kotarou.normalSprite = "button_kotarou_active"; 
						this._kotarou.hoverSprite = "button_kotarou_active";
						this._kotarou.pressedSprite = "button_kotarou_active";
						this._kotarou.disabledSprite = "button_kotarou_active";
						this._kotarou.isEnabled = false;
						
						this._kohaku.normalSprite = "button_kohaku_off"; 
						this._kohaku.hoverSprite = "button_kohaku_off";
						this._kohaku.pressedSprite = "button_kohaku_off";
						this._kohaku.disabledSprite = "button_kohaku_off";
						this._kohaku.isEnabled = true;
					}
					else //女性
					{
						this._kotarou.normalSprite = "button_kotarou_off"; 
						this._kotarou.hoverSprite = "button_kotarou_off";
						this._kotarou.pressedSprite = "button_kotarou_off";
						this._kotarou.disabledSprite = "button_kotarou_off";
						this._kotarou.isEnabled = true;
						
						this._kohaku.normalSprite = "button_kohaku_active"; 
						this._kohaku.hoverSprite = "button_kohaku_active";
						this._kohaku.pressedSprite = "button_kohaku_active";
						this._kohaku.disabledSprite = "button_kohaku_active";
						this._kohaku.isEnabled = false;
					}

					this._heroCompletDialog.SetActive(true);
					this._heroName.text = string.Format("{0}に変更しました",user_sex==1 ? "男性" : "女性");
					// Keeping the completion dialog as action_dialog blocks further changes until
					// OnCompleteButton or CloseActionDialog.
					this.action_dialog = this._heroCompletDialog.GetComponent<DialogAction>();
					this.action_dialog.OpenTween();

				}
				else
				{
					Debug.LogWarning("性別設定API 失敗");
				}
				this.isClicked=false;
			};
			yield return ServerConnectionManager.Instance.Request<UserUpdateSex>(service);
		}


		public void OnClickChangeNickNameButton()
		{
			if(this.isClicked || this.action_dialog!=null)return;
			this.isClicked=true;
			
			this._nickNameDialog.SetActive(true);
			this._inputNickName.defaultText = user_name;
			this._inputNickName.value = user_name;
			
			this.action_dialog = this._nickNameDialog.GetComponent<DialogAction>();
			this.action_dialog.OpenTween();
		}
		
		public void OnSubmitNickName()
		{
			// An empty input is ignored and leaves the dialog open.
			if(this._inputNickName.value!=string.Empty)
			{
				check_name=this._inputNickName.value;
				StartCoroutine(CoChangeNickName());
			}
		}
		
		IEnumerator CoChangeNickName()
		{
			//ダイアログを閉じる
			this.action_dialog.CloseTween(true);
			this.action_dialog = null;
			
			//NGワードチェック
			var service = new SystemNGWordService();
			// The text is percent-encoded before sending, e.g. "a b" becomes "a%20b".
			service.request.text = System.Uri.EscapeDataString(check_name);
			service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
				
				var sys_ng_data = e.result as SystemNGWordService;
				if (sys_ng_data.response.ngword_response.result == 0)
				{
					// The outer result reports the API call itself, and the inner data.result
					// reports whether the name passed the check. On the pass path, isClicked stays
					// set until UpdateUserNickName's callback clears it.
					if(sys_ng_data.response.ngword_response.data.result == true)
					{
						StartCoroutine(UpdateUserNickName());
					}
					else
					{
						// A rejected name opens the caution dialog, which CloseActionDialog
						// dismisses.
						this._cautionNickNameDialog.SetActive(true);
						
						this.action_dialog = this._cautionNickNameDialog.GetComponent<DialogAction>();
						this.action_dialog.OpenTween();
						
						this.isClicked =false;
					}
				}
				else
				{
					Debug.LogWarning("NG Word API 失敗");
					this.isClicked =false;
				}
			};
			yield return ServerConnectionManager.Instance.Request<SystemNGWord>(service);
		}
		
		
		IEnumerator UpdateUserNickName()
		{
			//名前更新
			var service = new UserUpdateNameService();
			service.request.name = System.Uri.EscapeDataString(check_name);
			service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
				
				var new_user_data = e.result as UserUpdateNameService;
				
				if (new_user_data.response.response.result == 0)
				{
					// check_name, not the escaped text, becomes the stored name.
					user_name = check_name;
					this._nickName.text = user_name;
					GameDataManager.Instance.User.name = user_name;

					var root = transform.FindRootObject();
					// The header panel under the same root object is refreshed so it shows the new
					// name.
					root.GetComponentInChildren<HeaderPanelControl>().SetUserParameters();
				}
				else
				{
					Debug.LogWarning("名前設定API 失敗");
				}
				this.isClicked=false;
			};
			yield return ServerConnectionManager.Instance.Request<UserUpdateName>(service);
		}
		
		//ダイアログを閉じる
		public void CloseActionDialog()
		{
			// Expects a dialog to be open; this is the close handler for the sub-dialogs opened
			// above.
			this.action_dialog.CloseTween(true);
			this.action_dialog = null;
			this.isClicked = false;
		}
		
		public void OnCompleteButton()
		{
			if(this.action_dialog!=null)
			{
				// Closes any open sub-dialog before closing the window itself.
				this.action_dialog.CloseTween(true);
			}
			
			this.onClose();
		}
	}
}
