/*
 * Lets the player look up another user by friend code and opens the search result view when the
 * server finds one. OnInitialize wires the submit button to the searchUser coroutine, pre-fills
 * the input from the panel parameter, keeps the button enabled only while the input passes
 * validateInputCode, and adds a view showing the friend count, limit and the player's own code.
 * searchUser turns away empty input, taps made while a search is running and the player's own
 * code. It then sends one FriendSearchService request when a token exists, and either shows a
 * not-found dialog or passes the code and the found user to the SearchResult view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garberex.Const;
using Garberex.Utility;
using Garberex.Connection;
using Garberex.Connection.Service;
using Garberex.Connection.Model;
using Garberex.UI;
using Garberex.Helper;

namespace Garberex.Scene.Friend
{
	/// <summary>
	/// Search panel.
	/// </summary>
	public sealed class SearchPanel : BasePanel {
		[SerializeField]
		private UIButton _SubmitButton;

		[SerializeField]
		private UIInput _CodeInput;

		[SerializeField]
		private GameObject _FriendInfoViewPrefab;

		[SerializeField]
		private Vector3 _FriendInfoViewPosition;

		[SerializeField]
		private GameObject _MessageDialogPrefab;

		// リクエスト処理中か
		private bool _is_running_search_user;

		//===============================================
		#region // class define

		public new class PanelParam : BasePanel.PanelParam {
			public string friend_code = null;
		}

		#endregion

		/// <summary>
		/// Null when the panel was opened with no parameter or with a parameter of another type,
		/// since the as cast yields null; OnInitialize checks for that before reading friend_code.
		/// </summary>
		public PanelParam Param{ get{ return base.Param as PanelParam; } }

		//=========================================
		#region // BasePanel member

		/// <summary>
		/// Raises the initialize event.
		/// </summary>
		protected override IEnumerator OnInitialize() {

			// ボタンイベント
			if(this._SubmitButton) {

				// 送信
				EventDelegate.Add(this._SubmitButton.onClick, delegate() {

					// The input's value is read at click time, not when the handler is added, so
					// edits made after initialization are what gets searched.
					StartCoroutine(this.searchUser((this._CodeInput ? this._CodeInput.value : string.Empty)));
				});
			}

			// フレンドコード入力イベント
			if(this._CodeInput) {

				// フレンドコードが指定されたら
				if(this.Param != null && !string.IsNullOrEmpty(this.Param.friend_code)) {

					// SearchResultPanel's back button and its success dialog pass the code here,
					// so the previous code reappears in the input.
					this._CodeInput.value = this.Param.friend_code;
				}

				// 送信ボタンが押された時
				EventDelegate.Add(this._CodeInput.onSubmit, delegate() {

					// Both confirming and editing re-run validation, so the button's enabled state
					// follows the text as it changes.
					this.updateStatus();
				});

				// テキスト編集終了時
				EventDelegate.Add(this._CodeInput.onChange, delegate() {

					this.updateStatus();
				});
			}

			// フレンド表示
			if(this._FriendInfoViewPrefab) {

				var prefab = NGUITools.AddChild(this.gameObject, this._FriendInfoViewPrefab);
				if(prefab) {

					var view = prefab.GetComponent<FriendInfoView>();
					if(view) {
						
						view.CacheTransform.localPosition = this._FriendInfoViewPosition;
						view.Setup(this.ParentScene.FriendListData.friends.Count, this.ParentScene.FriendListData.max_friend, SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.code);
					}
				}
			}

			// 状態更新
			this.updateStatus();

			yield return null;
		}

		/// <summary>
		/// Raises the back event.
		/// </summary>
		public override void OnBack() {
			base.OnBack();

			// TopPanelに戻る
			if(this.ParentScene) {

				this.ParentScene.TransiteView(FriendScene.ViewType.Top, null);
			}
		}

		#endregion

		// 更新
		private void updateStatus() {

			// Starts false so a missing input field leaves the submit button disabled.
			bool f = false;

			// フレンドコード
			if(this._CodeInput) {

				f = this.validateInputCode(this._CodeInput.value);
			}

			// 送信ボタン
			if(this._SubmitButton) {

				this._SubmitButton.isEnabled = f;
			}
		}

		// コードの検証
		private bool validateInputCode(string targetCode) {

			// 未入力はエラー
			if(string.IsNullOrEmpty(targetCode)) {

				// Only null or empty text is rejected; a code made of spaces, such as " ", passes
				// here and is sent to the server.
				return false;
			}

			return true;
		}

		/// <summary>
		/// Searchs the user.
		/// </summary>
		/// <returns>The user.</returns>
		private IEnumerator searchUser(string friendCode) {

			// 入力がなかった場合も通信しない
			if(string.IsNullOrEmpty(friendCode)) {

				yield break;
			}

			// 通信中の場合は追加で受け付けない
			if(this._is_running_search_user) {

				yield break;
			}
			
			// ----
			this._is_running_search_user = true;

			// Without a connection manager nothing is sent and no dialog appears; control falls
			// through to clearing the running flag.
			if(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance) {

				// 自分のコードと一致した場合は通信せずに抜ける
				if(SingletonMonoBehaviourAuto<GameDataManager>.Instance &&
				   SingletonMonoBehaviourAuto<GameDataManager>.Instance.User != null &&
				   friendCode.Equals(SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.code, StringComparison.OrdinalIgnoreCase)) {

					// ダイアログ表示
					var prefab = NGUITools.AddChild(this.gameObject, this._MessageDialogPrefab);
					// The own-code comparison ignores case, so entering "ab12" when the own code
					// is "AB12" also lands here, without any server call.
					if(prefab) {

						var dialog = prefab.GetComponent<MessageDialog>();
						dialog.Open("このフレンドコードは使用できません。");
					}
				}
				// フレンドコードでユーザーを検索する
				else {
					// Stays null unless the callback runs with an OK result, so a missing token, a
					// server error and an empty search all end in the same not-found dialog below.
					FriendSearch response_data = null;

					// 通信用トークンが存在しない場合は何もしない
					if(string.IsNullOrEmpty(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_token)) {

					}
					else {
						var service = new FriendSearchService();
						service.request.code = friendCode;
						service.ServiceCallBack += (_sender, e) => {

							var sv = _sender as FriendSearchService;
							if(sv.response.temp.result == ErrorType.OK) {

								response_data = sv.response.temp.data;
							}
						};
						
						// The null check below runs after this yield, so it sees whatever the
						// callback stored in response_data.
						yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<FriendSearch>(service);
					}

					// 通信完了
					if(response_data == null) {

						// ダイアログ表示
						var prefab = NGUITools.AddChild(this.gameObject, this._MessageDialogPrefab);
						if(prefab) {

							var dialog = prefab.GetComponent<MessageDialog>();
							dialog.Open("入力されたコードではユーザーが\n見つかりませんでした。");
						}
					}
					else {

						// 結果表示画面へ
						this.ParentScene.TransiteView(FriendScene.ViewType.SearchResult, new SearchResultPanel.PanelParam {

							friend_code = friendCode,
							searchUser = response_data.user,
						});
					}
				}
			}

			// ----
			this._is_running_search_user = false;
		}
	}
}
