/*
 * Builds the friend menu: the list and request buttons are enabled and given click handlers only
 * when the parent scene holds at least one friend or one pending request, and the request badge is
 * shown in the same case. The search button opens the search view with no parameter, a view
 * showing friend count, limit and own code is added, and going back loads the home scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garberex.Utility;

namespace Garberex.Scene.Friend
{
	/// <summary>
	/// Top panel.
	/// </summary>
	public sealed class TopPanel : BasePanel {
		[SerializeField]
		private UIButton _ListButton;

		[SerializeField]
		private UIButton _ApplyButton;

		[SerializeField]
		private UISprite _ApplyBadge;

		[SerializeField]
		private UILabel _ApplyBadgeLabel;

		[SerializeField]
		private UIButton _SearchButton;

		[SerializeField]
		private GameObject _FriendInfoViewPrefab;			// フレンドコード表示用のview

		[SerializeField]
		private Vector3 _FriendInfoViewPosition;			// フレンドコード表示用のview配置位置

		//===============================================
		#region // class define
		
		public new class PanelParam : BasePanel.PanelParam {
		}
		
		#endregion
		
		public PanelParam Param{ get{ return base.Param as PanelParam; } }

		//=========================================
		#region // BasePanel

		/// <summary>
		/// Raises the initialize event.
		/// </summary>
		protected override IEnumerator OnInitialize() {

			// フレンド一覧
			if(this._ListButton) {

				// フレンドがいなければ無効
				if(this.ParentScene && 0 < this.ParentScene.FriendListData.friends.Count) {

					// The click handler is added only in this branch; with zero friends the button
					// is disabled and has no action at all.
					this._ListButton.isEnabled = true;
					EventDelegate.Add(this._ListButton.onClick, delegate() {
						
						if(this.ParentScene) {
							
							this.ParentScene.TransiteView(FriendScene.ViewType.List, null);
						}
					});
				}
				else {

					this._ListButton.isEnabled = false;
				}
			}

			// フレンド申請
			if(this._ApplyButton) {
				
				// 申請がなければ無効
				if(this.ParentScene && 0 < this.ParentScene.FriendRequestListData.requests.Count) {
					
					// Same rule for requests: a count of 0 disables the button, adds no handler
					// and hides the badge.
					this._ApplyButton.isEnabled = true;
					EventDelegate.Add(this._ApplyButton.onClick, delegate() {
						
						if(this.ParentScene) {
							
							this.ParentScene.TransiteView(FriendScene.ViewType.Apply, null);
						}
					});

					// 表示
					if(this._ApplyBadge) {
						
						NGUITools.SetActive(this._ApplyBadge.gameObject, true);
					}
				}
				else {
					
					this._ApplyButton.isEnabled = false;

					// 非表示
					if(this._ApplyBadge) {
						
						NGUITools.SetActive(this._ApplyBadge.gameObject, false);
					}
				}
			}

			// フレンド検索
			if(this._SearchButton) {
				
				EventDelegate.Add(this._SearchButton.onClick, delegate() {
					
					if(this.ParentScene) {
						
						// A null parameter leaves SearchPanel's input empty, unlike the return
						// from a search result, which passes the code back.
						this.ParentScene.TransiteView(FriendScene.ViewType.Search, null);
					}
				});
			}

			// フレンド表示
			if(this._FriendInfoViewPrefab) {
				
				var prefab = NGUITools.AddChild(this.gameObject, this._FriendInfoViewPrefab);
				if(prefab) {
					
					var view = prefab.GetComponent<FriendInfoView>();
					if(view) {
						
						view.CacheTransform.localPosition = this._FriendInfoViewPosition;
						// Shows the current friend count against max_friend and the player's own
						// code, read from the scene's friend list data and GameDataManager.
						view.Setup(this.ParentScene.FriendListData.friends.Count, this.ParentScene.FriendListData.max_friend, SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.code);
					}
				}
			}
			
			yield return null;
		}

		/// <summary>
		/// Raises the back event.
		/// </summary>
		public override void OnBack() {
			base.OnBack();

			// ----
			// ホームに戻る
			if(SingletonMonoBehaviour<SceneLoader>.Instance) {

				// Back leaves the friend scene entirely, loading HomeScene with a black slide
				// transition.
				SingletonMonoBehaviour<SceneLoader>.Instance.loadScene(
					"HomeScene", SceneLoader.TransitType.BlackSlide);
			}
		}

		#endregion
	}
}
