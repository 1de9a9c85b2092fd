/*
 * The in-battle settings dialog. Start cancels any piece drag and shows the current BGM, SE and
 * swipe states. BGM and SE toggles change AudioManager at once. The swipe toggle sends the new
 * battle_operation to the server and applies it locally only after a success result. Retire opens
 * a yes/no dialog on top of this one through BattleUIManager and either starts the scene's retire
 * coroutine or pops back.
 */
using UnityEngine;
using System.Collections;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Service;
using Garberex.Audio;
using Garberex.Battle.Onboard;
using Garberex.Scene;
using Garberex.Battle;
using Garberex.Utility;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Battle.UI {
	
	public class BattleSettingDialog : BattleDialogBase {
			
		[SerializeField] private GameObject bgmOn;
		[SerializeField] private GameObject bgmOff;
		[SerializeField] private GameObject seOn;
		[SerializeField] private GameObject seOff;
		[SerializeField] private GameObject swipeOn;
		[SerializeField] private GameObject swipeOff;

		private void Start() { 
			Koma.CancelIfDragging();

			updateBgmSetting();
			updateSeSetting();
			updateSwipeSetting();
		}
		
		private void updateBgmSetting() {
			if (AudioManager.Instance.isBgmMute) { 
				bgmOn.SetActive(false);
				bgmOff.SetActive(true);
			} else { 
				bgmOn.SetActive(true);
				bgmOff.SetActive(false);
			}
		}

		/// <summary>
		/// A confirmation sound plays only when SE is unmuted, so turning SE on gives audible
		/// feedback and turning it off is silent. This also runs at Start.
		/// </summary>
		private void updateSeSetting() {
			if (AudioManager.Instance.isSeMute) { 
				seOn.SetActive(false);
				seOff.SetActive(true);
			} else { 
				AudioManager.Instance.playSE("se01_ok", 0f);
				seOn.SetActive(true);
				seOff.SetActive(false);
			}
		}

		/// <summary>
		/// A value of 0 is changed to 1 locally only and is not sent to the server. A value of 2
		/// means tap mode, with swipe shown as off. Any other value means swipe mode.
		/// </summary>
		private void updateSwipeSetting() {
			if (GameDataManager.Instance == null || GameDataManager.Instance.UserSetting == null) {
				return;
			}
			if (GameDataManager.Instance.UserSetting.battle_operation == 0) {
				GameDataManager.Instance.UserSetting.battle_operation = 1;
			}
			if (GameDataManager.Instance.UserSetting.battle_operation == 2) {
				swipeOn.SetActive(false);
				swipeOff.SetActive(true);
				Koma.SetTapMode(true);
			} else {
				swipeOn.SetActive(true);
				swipeOff.SetActive(false);
				Koma.SetTapMode(false);
			}
		}

		public void onClickBGM() { 
			AudioManager.Instance.playSE("se01_ok", 0f);
			AudioManager.Instance.isBgmMute = !AudioManager.Instance.isBgmMute;
			updateBgmSetting();
		}

		public void onClickSE() { 
			AudioManager.Instance.isSeMute = !AudioManager.Instance.isSeMute;
			updateSeSetting();
		}

		/// <summary>
		/// Flips between 2 and 1: a value of 2 becomes 1, and any other value becomes 2.
		/// </summary>
		public void onClickSwipe() {
			if (GameDataManager.Instance == null || GameDataManager.Instance.UserSetting == null) {
				NotEditor.Debug.LogError("GameDataManager.Instance.UserSetting is null");
				return;
			}
			AudioManager.Instance.playSE("se01_ok", 0f);
			int battleOperation;
			if (GameDataManager.Instance.UserSetting.battle_operation == 2) {
				battleOperation = 1;
			} else {
				battleOperation = 2;
			}
			StartCoroutine(sendBattleOperationSettingCR(battleOperation));
		}
		
		/// <summary>
		/// The callback only stores the response. The result is checked after the request's yield,
		/// and a missing response or a nonzero result leaves the local setting unchanged.
		/// </summary>
		private IEnumerator sendBattleOperationSettingCR(int battleOperation) {
			ResponseCommon<UserUpdateBattleOperation> responseCommon = null;
			UserUpdateBattleOperationService uuboService = new UserUpdateBattleOperationService();
			uuboService.request.battle_operation = battleOperation;
			uuboService.ServiceCallBack += delegate (object _sender, ServiceCallBackEvent e) {
				UserUpdateBattleOperationService _service = _sender as UserUpdateBattleOperationService;
				responseCommon = _service.response.userUpdateBattleOperation;
			};
			yield return ServerConnectionManager.Instance.Request<UserUpdateBattleOperation>(uuboService);
			
			if (responseCommon == null || responseCommon.result != 0) {
				NotEditor.Debug.LogError("設定更新失敗");
				yield break;
			} else { 
				GameDataManager.Instance.UserSetting.battle_operation = battleOperation;
				updateSwipeSetting();
			}
		}
		
		/// <summary>
		/// Only sets the flag; whoever polls isClosed does the actual closing.
		/// </summary>
		public void onCloseClick() { 
			NotEditor.Debug.Log("onCloseClick");
			isClosed = true;
		}

		public void onClickRetire() { 
			NotEditor.Debug.Log("onClickRetire");
			StartCoroutine(openRetireDialogCR());
		}

		/// <summary>
		/// pushDialog hides this dialog without destroying it. Choosing No pops the retire dialog,
		/// which is destroyed, and shows this dialog again.
		/// </summary>
		private IEnumerator openRetireDialogCR() { 
			GameObject go = Instantiate(BattleUIManager.Instance.prefabRetireDialog) as GameObject;
			BattleYesNoDialog retireDialog = go.GetComponent<BattleYesNoDialog>();
			BattleUIManager.Instance.pushDialog(retireDialog);
			while (!retireDialog.isResponded) {
				yield return null;
			}
			
			if (retireDialog.isYes) { 
				NotEditor.Debug.Log("リタイア選択");
				StartCoroutine(SceneRoot<BattleScene>.Instance.proceedRetireCR());
			} else { 
				NotEditor.Debug.Log("閉じる選択");
				BattleUIManager.Instance.popDialog();
			}
		}
	}

}
