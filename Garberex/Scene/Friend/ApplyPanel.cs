/*
 * Panel listing incoming friend requests, with one FriendRequestUserView row for each entry in the
 * parent scene's request list. The approve and reject buttons each open a confirm dialog, and only
 * a yes starts requestResponse. requestResponse sends the answer to the server and reports the
 * outcome in a message dialog. On success it also updates the scene's cached friend and request
 * lists and removes the row. Tapping or long-pressing a row's icon opens the mitama detail popup,
 * and a running flag lets only one response request run at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Utility;
using Garberex.Scene.MitamaLab;

namespace Garberex.Scene.Friend
{
	public sealed class ApplyPanel : BasePanel
	{
		/// <summary>親グリッド</summary>
		[SerializeField]
		private UIGrid _UserViewGrid;
		/// <summary>ユーザ情報ビュー</summary>
		[SerializeField]
		private GameObject _UserViewPrefab;
		/// <summary>メッセージダイアログ</summary>
		[SerializeField]
		private GameObject _MessageDialogPrefab;
		/// <summary>確認ダイアログ</summary>
		[SerializeField]
		private GameObject _ConfirmDialogPrefab;
        [SerializeField]
        private GameObject mitamaDetailPopPrefab;
		/// <summary>
		/// The numeric values are sent to the server as the response code, so OK is 1 and NG is 2.
		/// </summary>
		private enum RequestResponse
		{
			OK = 1,
			NG = 2,
		}

		/// <summary>
		/// Set while requestResponse waits on the server. A second call that arrives meanwhile
		/// exits at once and is not queued.
		/// </summary>
		private bool _is_running_request_response;

		protected override IEnumerator OnInitialize()
		{
			if(_UserViewGrid)
			{
				if(ParentScene && ParentScene.FriendRequestListData != null)
				{
					foreach(FriendRequestList.FriendRequest data in ParentScene.FriendRequestListData.requests)
					{
						GameObject go = NGUITools.AddChild(_UserViewGrid.gameObject, _UserViewPrefab);
						if(go)
						{
							FriendRequestUserView user_view = go.GetComponent<FriendRequestUserView>();
							if(user_view)
							{ 
								// DateTime.Parse throws on a requested_at string it cannot read,
								// which would end this coroutine before Reposition runs.
								user_view.Setup(ParentScene, data.friend, DateTime.Parse(data.requested_at));
								// The row is passed back to the handler, so one closure shape
								// serves every row. The confirm dialog is added under this panel,
								// not under the row.
								user_view.OnApply += delegate(FriendRequestUserView view) 
								{
									GameObject prefab = NGUITools.AddChild(gameObject, _ConfirmDialogPrefab);
									ConfirmDialog dialog = prefab.GetComponent<ConfirmDialog>();
									dialog.Open("フレンド申請を承認しますか？");
									dialog.OnSelect += delegate(bool result) 
									{ 
										if(result)
										{
											StartCoroutine(requestResponse(view, RequestResponse.OK));
										}
									};
								};
								user_view.OnReject += delegate(FriendRequestUserView view) 
								{
									GameObject prefab = NGUITools.AddChild(gameObject, _ConfirmDialogPrefab);
									ConfirmDialog dialog = prefab.GetComponent<ConfirmDialog>();
									dialog.Open("フレンド申請を拒否しますか？");
									dialog.OnSelect += delegate(bool result) 
									{ 
										if(result)
										{
											StartCoroutine(requestResponse(view, RequestResponse.NG));
										}
									};
								};
                                user_view.OnShowDetail += delegate(FriendRequestUserView view)
                                {
                                    StartCoroutine(this.CoShowMitamaDetail(view.FriendData.leader.mitama));
                                };
							}
                        }
					}
				}
				
				// Lays out all rows once after they are created, and runs even when there is no
				// request data.
				_UserViewGrid.Reposition();
			}
			yield return null;
		}
        private IEnumerator CoShowMitamaDetail(Garberex.Connection.Model.Common.UserMitama target)
        {
            // The popup is parented to this panel, and the coroutine then polls isClosed each
            // frame until it closes. No caller waits on this coroutine.
            var go = (GameObject)GameObject.Instantiate(mitamaDetailPopPrefab);
            go.transform.parent = this.gameObject.transform;
            var detailPop = go.GetComponent<MitamaDetailWindow>();
            detailPop.SetMitamaDetailInfo(target);
            detailPop.onShow();
            while (!detailPop.isClosed)
                yield return null;
        }

        public class PanelParam : BasePanel.PanelParam
		{}

		public override void OnBack()
		{
			base.OnBack();	

			if(ParentScene)
			{
				ParentScene.TransiteView(FriendScene.ViewType.Top);
			}
		}
		
		private IEnumerator requestResponse(FriendRequestUserView requestView, RequestResponse responseId)
		{
			// Returns early for a destroyed row or one without friend data, before the busy flag
			// is touched.
			if(null == requestView || requestView.FriendData == null)
			{
				yield break;
			}
			
			if(_is_running_request_response)
			{
				yield break;
			}
			
			_is_running_request_response = true;
			
			if(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance)
			{
				bool success = false;

				// With no user token, no request is sent and success stays false, so the coroutine
				// goes straight to clearing the busy flag.
				if (string.IsNullOrEmpty(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_token)) 
				{
					// error
				} 
				else
				{
					FriendResponseService service = new FriendResponseService();
					service.request.friend_id = requestView.FriendData.id;
					service.request.response = (int)responseId;
					// The callback writes the captured local success. Result 0 means success, 3
					// and 4 are the two friend-limit cases, and any other code shows the generic
					// error dialog.
					service.ServiceCallBack += delegate(object _sender, ServiceCallBackEvent e) 
					{
						FriendResponseService subject = _sender as FriendResponseService;
						if(subject.response.temp.result == 0)
						{
							success = true;
						}
						else
						{
							GameObject prefab = NGUITools.AddChild(gameObject, _MessageDialogPrefab);
							if(prefab)
							{
								MessageDialog dialog = prefab.GetComponent<MessageDialog>();
								switch(subject.response.temp.result) 
								{
								case 3:
										dialog.Open("相手のフレンド枠が上限の為\n承認できませんでした。");
									break;
								case 4:
										dialog.Open("自分のフレンド枠が上限の為\n承認できませんでした。");
									break;
								default:
									dialog.Open("不明なエラーが発生しました。");
									break;
								}	
							}
						}
					};
					
					// success is read only after this yield returns, so it reflects the callback's
					// result for this request.
					yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<int>(service);
				}

				if(success)
				{
					GameObject prefab = NGUITools.AddChild(gameObject, _MessageDialogPrefab);
					if(prefab)
					{
						MessageDialog dialog = prefab.GetComponent<MessageDialog>();
						switch(responseId)
						{
						case RequestResponse.OK:
							dialog.Open("フレンド申請を承認しました！");
							break;
						case RequestResponse.NG:
							dialog.Open("フレンド申請を拒否しました！");
							break;
						}
					}
					
					// Only an approval adds the friend to the cached friend list, while both
					// outcomes remove the request.
					if(responseId == RequestResponse.OK)
					{
						// フレンドリスト更新
						ParentScene.FriendListData.friends.Add(requestView.FriendData);
					}
					
					// 申請リスト更新
					ParentScene.FriendRequestListData.requests.RemoveAll(delegate(FriendRequestList.FriendRequest a) {
						// Removes every request whose friend id matches, so duplicate entries for
						// the same user are removed too.
						return (a.friend.id == requestView.FriendData.id);
					});
					
					// DestroyImmediate removes the row right away, so the Reposition that follows
					// lays out only the remaining rows. A deferred Destroy would leave the row in
					// place until the end of the frame.
					DestroyImmediate(requestView.gameObject);
					
					_UserViewGrid.Reposition();
				}
			}
			
			_is_running_request_response = false;
		}
	}
}
