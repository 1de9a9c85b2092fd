/*
 * Shows the user found by a friend-code search and lets the player send that user a friend
 * request. OnInitialize takes the found user from the panel parameter and wires the request and
 * back buttons. It then loads the leader's animation prefab from an asset bundle and fills the
 * sprites and labels for attribute, stats, rank, proficiency, skills and the owner's title, name
 * and last login. The request button opens a confirm dialog whose yes answer starts
 * requestFriendUser, which sends one FriendRequestService call, turns server errors into messages
 * and on success returns to the search view with the same code. Update keeps the animation
 * container scaled with the panel's fade.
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
using Garberex.Connection.Model.Common;
using Garberex.UI;
using Garberex.Helper;

namespace Garberex.Scene.Friend
{
	public sealed class SearchResultPanel : BasePanel {
		[SerializeField]
		private UIButton _SubmitButton;

		[SerializeField]
		private UIButton _CancelButton;

		[SerializeField]
		private GameObject _MessageDialogPrefab;

		[SerializeField]
		private GameObject _ConfirmDialogPrefab;

		[SerializeField]
		private GameObject _SSContainer;					// 民魂のSS再生用コンテナ

		[SerializeField]
		private UISprite _AttributeIcon;					// 属性アイコン

		[SerializeField]
		private UILabel _MitamaNameLabel;					// 民魂名

		[SerializeField]
		private UILabel _MitamaLevelLabel;					// 民魂Lv
		
		[SerializeField]
		private UILabel _MitamaHpLabel;						// 民魂HP

		[SerializeField]
		private UILabel _MitamaAtkLabel;					// 民魂攻撃

		[SerializeField]
		private UILabel _MitamaDefLabel;					// 民魂防御
		
		[SerializeField]
		private UILabel _MitamaSpdLabel;					// 民魂素早さ

		[SerializeField]
		private UILabel _SkillName1;						// 固有スキル名

		[SerializeField]
		private UILabel _SkillDescript1;					// 固有スキル説明

		[SerializeField]
		private UILabel _SkillNum1;							// 固有スキル待ちターン数

		
		[SerializeField]
		private UILabel _SkillName2;						// 魂スキル名

		[SerializeField]
		private UILabel _SkillDescript2;					// 魂スキル説明

		[SerializeField]
		private UILabel _SkillNum2;							// 魂スキル待ちターン数

		
		[SerializeField]
		private UILabel _SkillName3;						// サイドスキル名

		[SerializeField]
		private UILabel _SkillDescript3;					// サイドスキル説明

		[SerializeField]
		private UILabel _SkillNum3;							// サイドスキル発動条件等

		[SerializeField]
		private UISprite _BadgeSprite;						// 称号レアリティ

		[SerializeField]
		private UILabel _AchievementLabel;					// 称号名

		[SerializeField]
		private UILabel _UserNameLabel;						// プレイヤー名

		[SerializeField]
		private UILabel _LastLoginAtLabel;					// ログイン日時

		[SerializeField]
		private UISprite _rank_sprite;						// 剛魂ランク

		[SerializeField]
		private UIProgressBar _bar_proficiency;				// 剛魂熟度ゲージ

		// リクエスト処理中か
		private bool _is_running_request_friend_user;

		//===============================================
		#region // class define

		public new class PanelParam : BasePanel.PanelParam {
			/// <summary>
			/// Carried back to the search view by the back button and after a successful request,
			/// so the input shows the same code again.
			/// </summary>
			public string friend_code = null;
			/// <summary>
			/// Null means there is nothing to show: the request button is disabled and OnInitialize
			/// stops before filling any field.
			/// </summary>
			public Garberex.Connection.Model.Common.Friend searchUser = null;
		}

		#endregion

		public PanelParam Param{ get{ return base.Param as PanelParam; } }

		//=========================================

		/// <summary>
		/// Update this instance.
		/// </summary>
		void Update() {

			if(this.CachePanel && this._SSContainer) {

				// Multiplies the panel's scale by its alpha every frame, e.g. scale 1 and alpha
				// 0.5 give 0.5, so the model shrinks along with the panel's fade.
				this._SSContainer.transform.localScale = this.CachePanel.cachedTransform.localScale * this.CachePanel.alpha;
			}
		}

		//=========================================
		#region // BasePanel member

		/// <summary>
		/// Raises the initialize event.
		/// </summary>
		protected override IEnumerator OnInitialize() {

			// 申請ボタン
			if(this._SubmitButton) {

				// ユーザー情報がなければ無効にする
				if(this.Param.searchUser == null || this.Param.searchUser.is_friend) {

					// An existing friend cannot be asked again, so the button is disabled for a
					// missing user and also when is_friend is true.
					this._SubmitButton.isEnabled = false;
				}

				// The handler is added even when the button starts disabled; each click builds a
				// fresh confirm dialog.
				EventDelegate.Add(this._SubmitButton.onClick, delegate() {

					// ----
					// 確認ダイアログ
					var prefab = NGUITools.AddChild(this.gameObject, this._ConfirmDialogPrefab);
					if(prefab) {

						var dialog = prefab.GetComponent<ConfirmDialog>();
						dialog.Open(string.Format("「{0}」に\nフレンド申請を送りますか", this.Param.searchUser.name));
						dialog.OnSelect += (bool result) => {

							// 「はい」が選択されたら
							if(result) {

								// Only the yes answer sends a request; a second yes while one is
								// running is dropped by the running flag in requestFriendUser.
								StartCoroutine(this.requestFriendUser(this.Param.friend_code, this.Param.searchUser));
							}
						};
					}
					// ----
				});
			}

			// 戻る
			if(this._CancelButton) {

				EventDelegate.Add(this._CancelButton.onClick, delegate() {

					// SearchPanelに戻る
					if(this.ParentScene) {

						// Passes the code back so SearchPanel pre-fills its input with it.
						this.ParentScene.TransiteView(FriendScene.ViewType.Search, new SearchPanel.PanelParam {

							friend_code = Param.friend_code,
						});
					}
				});
			}

			// ----
			var user_data = this.Param.searchUser;
			if(user_data == null) {

				yield break;
			}
			// Assumes the leader and mitama of searchUser are non-null.
			var mitama_data = user_data.leader.mitama;

			// ---
			// 民魂SS
			{
				// The asset name and bundle path both come from item_id, e.g. item_id 12 gives
				// asset "unit12" inside "assets/bundle/sspj/unit/unit12/prefab/unit12.unity3d".
				string assetName = "unit" + mitama_data.mitama.item_id;
				string bundleName = string.Format("assets/bundle/sspj/unit/{0}/prefab/{0}.unity3d", assetName);
				var operation = AssetBundleManager.LoadAssetAsync(bundleName, assetName, typeof(GameObject));
				// Waits for the bundle load before filling anything else, so every label stays as
				// in the prefab until the asset arrives.
				yield return StartCoroutine(operation);
				var prefab = operation.GetAsset<GameObject>();
				// If the load gives no prefab the container stays empty and the rest of the panel
				// is still filled in.
				if(prefab) {

					var target = GameObject.Instantiate(prefab) as GameObject;
					// Parenting under the container and resetting position and scale puts the
					// model at the container's origin, so the scaling done in Update applies to
					// it.
					target.transform.parent = this._SSContainer.transform;
					target.transform.localPosition = Vector3.zero;
					target.transform.localScale = new Vector3(1f, 1f, 1f);
					target.layer = LayerMask.NameToLayer("Animation");
				}
			}

			// 属性
			if(this._AttributeIcon) {
				// Cleared first so an attribute outside the three cases shows no icon.
				this._AttributeIcon.spriteName = string.Empty;
				switch(mitama_data.mitama.attr) {
				case ConstCommon.AttrType.Sin:
					this._AttributeIcon.spriteName = "icon_attribute_kokoro";
					break;
				case ConstCommon.AttrType.Gi:
					this._AttributeIcon.spriteName = "icon_attribute_waza";
					break;
				case ConstCommon.AttrType.Tai:
					this._AttributeIcon.spriteName = "icon_attribute_tai";
					break;
				default:
					break;
				}
			}

			// -----
			// 名前
			if(this._MitamaNameLabel) {

				this._MitamaNameLabel.text = mitama_data.mitama.name;
			}

			// レベル
			if(this._MitamaLevelLabel) {

				// The label's own text is used as the format string, so the prefab text must hold
				// the placeholders; a text of "Lv{0}/{1}" with level 10 and max 50 becomes
				// "Lv10/50".
				this._MitamaLevelLabel.text = string.Format(this._MitamaLevelLabel.text, mitama_data.level, mitama_data.mitama.max_level);
			}

			// HP
			if(this._MitamaHpLabel) {

				this._MitamaHpLabel.text = mitama_data.status.hp.ToString();
			}

			// 攻撃
			if(this._MitamaAtkLabel) {

				this._MitamaAtkLabel.text = mitama_data.status.attack.ToString();
			}

			// 防御
			if(this._MitamaDefLabel) {

				this._MitamaDefLabel.text = mitama_data.status.defense.ToString();
			}

			// 素早さ
			if(this._MitamaSpdLabel) {

				this._MitamaSpdLabel.text = mitama_data.status.speed.ToString();
			}

			// 剛魂ランク
			if(this._rank_sprite) {
				// Matching is exact and case-sensitive; any rank other than C, B, A, S and SS
				// leaves the sprite name empty.
				string rank_spriteName = string.Empty;
				switch(mitama_data.mitama.rank) {
				case "C":
					rank_spriteName = "rank_c";
					break;
				case "B":
					rank_spriteName = "rank_b";
					break;
				case "A":
					rank_spriteName = "rank_a";
					break;
				case "S":
					rank_spriteName = "rank_s";
					break;
				case "SS":
					rank_spriteName = "rank_ss";
					break;
				default:
					break;
				}
				this._rank_sprite.spriteName = rank_spriteName;
			}

			// 剛魂熟度ゲージ
			if(this._bar_proficiency) {

				// Divides the percent by 100 for the bar's value, e.g. 75 becomes 0.75.
				this._bar_proficiency.value = mitama_data.proficiency_percent / 100f;
			}

			// ----
			// 称号レアリティ
			{
				if(this._BadgeSprite) {

					string badgeName = string.Empty;
					// A missing achievement counts as rarity 0, which, like any value outside 1 to
					// 5, clears the badge sprite.
					switch(user_data.achievement != null ? user_data.achievement.rarity : 0) {

					case 1:
						badgeName = "badge_blue";
						break;
					case 2:
						badgeName = "badge_blonze";
						break;
					case 3:
						badgeName = "badge_silver";
						break;
					case 4:
						badgeName = "badge_gold";
						break;
					case 5:
						badgeName = "badge_rainbow";
						break;
					default:
						break;
					}

					this._BadgeSprite.spriteName = badgeName;
				}
			}

			// 称号名
			if(this._AchievementLabel && user_data.achievement != null) {

				// Without an achievement this label keeps whatever text the prefab gave it.
				this._AchievementLabel.text = user_data.achievement.name;
			}
			
			// プレイヤー名
			if(this._UserNameLabel) {

				this._UserNameLabel.text = user_data.name;
			}

			// ログイン日時
			if(this._LastLoginAtLabel) {
				// TryParse overwrites dt in both outcomes, so this initial value never reaches the
				// label.
				var dt = DateTime.Now;

				// 日付の変換が失敗した場合は非表示
				if(DateTime.TryParse(user_data.last_logged_in, out dt)) {

					// A parseable timestamp is shown as the span from now, formatted by
					// TextHelper.toTimeSpan; missing or unparseable text blanks the label.
					this._LastLoginAtLabel.text = TextHelper.toTimeSpan(DateTime.Now, dt);
				}
				else {

					this._LastLoginAtLabel.text = string.Empty;
				}
			}

			// ----
			// スキル
			{
				// 固有スキル名
				if(this._SkillName1) {

					// Each skill slot falls back to empty strings when its skill is null, so an
					// absent skill shows blank fields rather than the prefab's text.
					this._SkillName1.text = mitama_data.skill1 != null ? mitama_data.skill1.name : string.Empty;
				}
				
				// 固有スキル説明
				if(this._SkillDescript1) {
					
					this._SkillDescript1.text = mitama_data.skill1 != null ? mitama_data.skill1.description : string.Empty;
				}
				
				// スキル待ちターン数
				if(this._SkillNum1) {
					
					this._SkillNum1.text = mitama_data.skill1 != null ? mitama_data.skill1.cool_turn.ToString() : string.Empty;
				}

				// ----
				// 魂スキル名
				if(this._SkillName2) {
					
					this._SkillName2.text = mitama_data.skill2 != null ? mitama_data.skill2.name : string.Empty;
				}
				
				// 魂スキル説明
				if(this._SkillDescript2) {
					
					this._SkillDescript2.text = mitama_data.skill2 != null ? mitama_data.skill2.description : string.Empty;
				}
				
				// スキル待ちターン数
				if(this._SkillNum2) {
					
					this._SkillNum2.text = mitama_data.skill2 != null ? mitama_data.skill2.cool_turn.ToString() : string.Empty;
				}
				
				// ----
				// サイドスキル名
				if(this._SkillName3) {
					
					this._SkillName3.text = mitama_data.mitama.side_skill != null ? mitama_data.mitama.side_skill.name : string.Empty;
				}
				
				// サイドスキル説明
				if(this._SkillDescript3) {
					
					this._SkillDescript3.text = mitama_data.mitama.side_skill != null ? mitama_data.mitama.side_skill.description : string.Empty;
				}
				
				// サイドスキル条件
				if(this._SkillNum3) {
					
					// The condition text is looked up by side_skill_id rather than read from
					// side_skill, but it is shown only when side_skill exists.
					this._SkillNum3.text = mitama_data.mitama.side_skill != null ? TextHelper.GetSideSkillAvailableString(mitama_data.mitama.side_skill_id) : string.Empty;
				}
			}

			yield return null;
		}

		#endregion
		
		/// <summary>
		/// Requests the friend user.
		/// </summary>
		/// <returns>The friend user.</returns>
		/// <param name="friendCode">Friend code.</param>
		/// <param name="friendData">Friend data.</param>
		private IEnumerator requestFriendUser(string friendCode, Garberex.Connection.Model.Common.Friend friendData) {

			// 検索結果がなければ抜ける
			if(friendData == null) {
				
				// No user means no request; the running flag is not touched, so later calls are
				// unaffected.
				yield break;
			}
			
			// 通信中の場合は追加で受け付けない
			if(this._is_running_request_friend_user) {
				
				// Drops a second confirmation while a request is still in flight.
				yield break;
			}
			
			// ----
			this._is_running_request_friend_user = true;

			if(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance) {

				// Stays false when the token is missing or the server reports an error, so the
				// completion dialog below appears only after an OK result.
				bool success = false;

				// 通信用トークンが存在しない場合は何もしない
				if(string.IsNullOrEmpty(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_token)) {
				
				}
				else {

					// 通信
					var service = new FriendRequestService();
					// The request names the user by id; the friend code is kept only to refill the
					// search input afterwards.
					service.request.friend_id = friendData.id;
					service.ServiceCallBack += (_sender, e) => {

						var sv = _sender as FriendRequestService;
						if(sv.response.temp.result == ErrorType.OK) {
							
							success = true;
						}
						else {

							// メッセージ表示
							string message = string.Empty;
							// Known error results get a specific message; any other result falls
							// to the default and the dialog opens with empty text.
							switch(sv.response.temp.result) {
							case ErrorType.NotFound:
								message = "このユーザーは存在しません";
								break;
							case ErrorType.AlreadPending:
								message = "すでに申請済みのユーザーです";
								break;
							case ErrorType.AlreadyExists:
								message = "相手から申請されています。\nフレンド承認から確認してください。";
								break;
							case ErrorType.Known:
								message = "このユーザーはすでにフレンドになっています";
								break;
							case ErrorType.ThereIsNoVacancyOnFriendlist_Target:
								message = "相手のフレンド数が上限の為\nフレンド申請を送れません。";
								break;
							case ErrorType.ThereIsNoVacancyOnFriendlist_Self:
								message = "自分のフレンド数が上限の為\nフレンド申請を送れません。";
								break;
							default:
								message = string.Empty;
								break;
							}

							// ダイアログ表示
							var prefab = NGUITools.AddChild(this.gameObject, this._MessageDialogPrefab);
							if(prefab) {
								
								var dialog = prefab.GetComponent<MessageDialog>();
								dialog.Open(message);
							}

							success = false;
						}
					};
					
					// The success check below runs after this yield, reading the flag the callback
					// set.
					yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<int>(service);
				}

				// 処理完了
				if(success) {

					// 完了ダイアログ
					var prefab = NGUITools.AddChild(this.gameObject, this._MessageDialogPrefab);
					if(prefab) {
						
						var dialog = prefab.GetComponent<MessageDialog>();
						dialog.Open(string.Format("「{0}」に\nフレンド申請を送りました。", friendData.name));
						// The return to the search view waits until the player dismisses the
						// completion dialog; until then the result panel stays up.
						dialog.OnSelect += () => {

							// SearchPanelに戻る
							this.ParentScene.TransiteView(FriendScene.ViewType.Search, new SearchPanel.PanelParam {
								
								friend_code = friendCode,
							});
						};
					}
				}
			}

			// ----
			this._is_running_request_friend_user = false;
		}
	}
}
