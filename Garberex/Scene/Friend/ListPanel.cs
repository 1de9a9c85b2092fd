/*
 * Panel listing current friends from the parent scene's friend list, with a count label and one
 * FriendUserView row per friend. The remove button opens a confirm dialog naming the friend, and a
 * yes starts breakFriend. breakFriend asks the server to end the friendship and shows the result
 * in a message dialog. On success it drops the friend from the cached list and deletes the row.
 * The icon button or a long press opens the mitama detail popup, and a running flag allows one
 * removal request at a time.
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
using Garberex.Helper;

namespace Garberex.Scene.Friend
{
	public sealed class ListPanel : BasePanel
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
		/// <summary>フレンド人数</summary>
		[SerializeField]
		private UILabel _friendCountLabel;

        [SerializeField]
        private GameObject mitamaDetailPopPrefab;
		/// <summary>
		/// True while breakFriend waits on the server. Calls made meanwhile return at once without
		/// sending anything.
		/// </summary>
		private bool _is_running_friend_break;

		protected override IEnumerator OnInitialize()
		{
			if(_UserViewGrid)
			{
				if(ParentScene && ParentScene.FriendListData != null)
				{
					// {0:00} pads to two digits, and the bracketed codes are NGUI color tags. So 7
					// friends of 30 renders as 07/30人, with the slash and the unit colored.
					_friendCountLabel.text = string.Format("{0:00}[eddaad]/[-]{1:00}[eddaad]人[-]", 
					                                       ParentScene.FriendListData.friends.Count,
					                                       ParentScene.FriendListData.max_friend);
					
					foreach(Garberex.Connection.Model.Common.Friend data in ParentScene.FriendListData.friends)
					{
						GameObject go = NGUITools.AddChild(_UserViewGrid.gameObject, _UserViewPrefab);
						if(go)
						{
							FriendUserView user_view = go.GetComponent<FriendUserView>();
							if(user_view)
							{
								// last_logged_in is parsed with DateTime.Parse, which throws on an
								// unreadable string and would stop this setup before Reposition.
								user_view.Setup(ParentScene, data, DateTime.Parse(data.last_logged_in));
								user_view.OnRemove +=  delegate(FriendUserView view) 
								{
									GameObject prefab = NGUITools.AddChild(gameObject, _ConfirmDialogPrefab);
									ConfirmDialog dialog = prefab.GetComponent<ConfirmDialog>();
									// The friend's name is read from the row at click time and
									// inserted into the prompt.
									dialog.Open(string.Format("「{0}」をフレンド解除します。\nよろしいですか？", view.FriendData.name));
									dialog.OnSelect += delegate(bool result) 
									{
										if(result)
										{
											StartCoroutine(breakFriend(view));
										}
									};
								};
                                user_view.OnShowDetail += delegate (FriendUserView view)
                                {
                                    StartCoroutine(this.CoShowMitamaDetail(view.FriendData.leader.mitama));
                                };
							}
                        }
					}
				}
				
				_UserViewGrid.Reposition();
			}
			
			yield return null;
		}
        private IEnumerator CoShowMitamaDetail(Garberex.Connection.Model.Common.UserMitama target)
        {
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
		
		private IEnumerator breakFriend(FriendUserView requestView)
		{
			if(null == requestView || requestView.FriendData == null)
			{
				yield break;
			}
			
			if(_is_running_friend_break)
			{
				yield break;
			}
			
			_is_running_friend_break = true;
			
			if(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance)
			{
				bool success = false;

				// An empty token skips the request entirely, so success stays false and only the
				// busy flag is cleared.
				if (string.IsNullOrEmpty(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_token)) 
				{
					// error
				} 
				else
				{
					FriendBreakService service = new FriendBreakService();
					service.request.friend_id = requestView.FriendData.id;
					// Result 0 sets the captured success flag, 2 means the user is already not a
					// friend, and any other nonzero code shows the generic error.
					service.ServiceCallBack += delegate(object _sender, ServiceCallBackEvent e) 
					{
						FriendBreakService subject = _sender as FriendBreakService;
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
									case 2:
										dialog.Open("既にフレンドではありません。");
										break;
									default:
										dialog.Open("不明なエラーが発生しました。");
										break;
								}	
							}
						}
					};
					
					yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<int>(service);
				}
				
				if(success)
				{
					GameObject prefab = NGUITools.AddChild(gameObject, _MessageDialogPrefab);
					if(prefab)
					{
						MessageDialog dialog = prefab.GetComponent<MessageDialog>();
						dialog.Open("フレンドを解除しました。");
					}
					
					// フレンドリスト更新
					ParentScene.FriendListData.friends.RemoveAll(delegate(Garberex.Connection.Model.Common.Friend a) {
						// Removes every cached friend with this id, duplicates included.
						return (a.id == requestView.FriendData.id);
					});
					
					// Destroyed immediately, so the Reposition that follows no longer lays out
					// this row.
					DestroyImmediate(requestView.gameObject);
					
					_UserViewGrid.Reposition();
				}
			}
			
			// Reached on every path after the flag was set, including the no-token and
			// failed-request cases.
			_is_running_friend_break = false;
		}
	}
}
