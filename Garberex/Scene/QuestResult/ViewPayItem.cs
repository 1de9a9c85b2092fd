/*
 * Shows the quest reward drops and up to two optional extra drop sets that the player can pay to
 * unlock. OnInitialize fills each panel from the scene's quest end parameters and hooks each extra
 * set's OnSelect to startAdditionalItem, which opens a confirm dialog showing that set's cost. On
 * confirmation the additionalItem coroutine sends the server request, copies the returned paid and
 * free magatama counts into the user data, and reveals the received drops in the chosen panel.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Garberex.Scene.QuestResult.Dialog;
using Garberex.UI.DropItem;
using Garberex.Connection;
using Garberex.Connection.Service;
using Garberex.Connection.Model;
using Garberex.Assets;
using Garberex.Utility;

namespace Garberex.Scene.QuestResult
{
	//
	// ViewPayItem : View for reward items.
	//
	public sealed class ViewPayItem : AView, IDropViewController
	{
		[SerializeField] private DropViewCtrl	_ItemSet;
		[SerializeField] private AdditionalDropViewCtrl _ItemIncreaseSet1;
		[SerializeField] private AdditionalDropViewCtrl _ItemIncreaseSet2;
		[SerializeField] private GameObject _SubmitComfirmDialogPrefab;
		/// <summary>
		/// Set while an unlock request is running, so a second confirmation cannot start another
		/// request before the first coroutine finishes.
		/// </summary>
		private bool _is_running_additional_item = false;

		public ItemIconCache CacheItemIcon {
			get { return ParentView.CacheItemIcon; }
		}

		public override bool OnInitialize (QuestResultScene parent) 
		{
			if (!base.OnInitialize (parent)) {
				return false;
			}
			if (_ItemSet) {
				_ItemSet.Initialize (this, ParentView.sceneParam.QuestEndParam.drops, false);
			}

			//  是非解放1（ゴールデンドロップ解放有無）
			bool is_released_feature_1 = GameDataManager.Instance.User.released_feature < 1;

			// is_released_feature_1 is true when the user's released_feature is below 1, and both
			// extra sets receive it. The first set needs a non-null additional_drop list with at
			// least one entry, and it reads index 0.
			if (_ItemIncreaseSet1 && ParentView.sceneParam.QuestEndParam.additional_drop != null && 0 < ParentView.sceneParam.QuestEndParam.additional_drop.Count) {
				_ItemIncreaseSet1.Initialize(this, ParentView.sceneParam.QuestEndParam.additional_drop[0].items, ParentView.sceneParam.QuestEndParam.additional_drop[0].cost, is_released_feature_1, null);
				_ItemIncreaseSet1.OnSelect += (AdditionalDropViewCtrl itemView) => {
					startAdditionalItem(itemView);
				};
			}

			if (_ItemIncreaseSet2 && ParentView.sceneParam.QuestEndParam.additional_drop != null && ParentView.sceneParam.QuestEndParam.additional_drop.Count > 1) {
				// The second set reads index 1, so it is set up only when there are two or more
				// entries. It also receives the first set's controller.
				_ItemIncreaseSet2.Initialize(this, ParentView.sceneParam.QuestEndParam.additional_drop[1].items, ParentView.sceneParam.QuestEndParam.additional_drop[1].cost, is_released_feature_1, _ItemIncreaseSet1);
				_ItemIncreaseSet2.OnSelect += (AdditionalDropViewCtrl itemView) => {
					startAdditionalItem(itemView);
				};
			}

			return true;
		}

		private void startAdditionalItem (AdditionalDropViewCtrl itemView) {
			GameObject obj = NGUITools.AddChild(gameObject, _SubmitComfirmDialogPrefab);
			AdditionalComfirmDialog dialog = obj.GetComponent<AdditionalComfirmDialog>();
			// The dialog is closed after either answer. Only a true result plays the sound and
			// starts the request.
			dialog.OnSelect += (bool result) => {
				if (result) {
					SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.playSE("se003_kaijyo1", 0f);
					StartCoroutine (additionalItem (itemView));
				}
				dialog.Close ();
			};
			dialog.Open (itemView.NeedCost);
		}

		private IEnumerator additionalItem (AdditionalDropViewCtrl itemView) {
		
			if (_is_running_additional_item) {
				yield break;
			}
			_is_running_additional_item = true;

			QuestAdditionalDrop response_data = null;

			// With no user token no request is sent, response_data stays null and the panel is
			// left locked.
			if (!string.IsNullOrEmpty(ServerConnectionManager.Instance.user_token)) {
				QuestAdditionalDropService service = new QuestAdditionalDropService ();

				service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
					QuestAdditionalDropService res_service = _sender as QuestAdditionalDropService;
					// response_data is non-null only if this callback has fired before the checks
					// below.
					response_data = res_service.response.questAdditionalDrop.data;
				};

				if (ServerConnectionManager.Instance) {
					yield return ServerConnectionManager.Instance.Request<QuestAdditionalDrop> (service);
				}
			}

			// A missing response skips the currency update and the unlock, but the flag is still
			// cleared so the player can try again.
			if (response_data != null) {
				if (response_data.user != null) {
					if (GameDataManager.Instance && GameDataManager.Instance.User != null)  {
						GameDataManager.Instance.User.paid_magatama = response_data.user.paid_magatama;
						GameDataManager.Instance.User.free_magatama = response_data.user.free_magatama;
					}
				}

				// ドロップ演出
				SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.playSE("se06_map_symbol", 0f);
				itemView.Unlock (response_data.drops, response_data.new_acquired_items);
			}

			// 以上
			_is_running_additional_item = false;
			yield break;
		}

	}
}
