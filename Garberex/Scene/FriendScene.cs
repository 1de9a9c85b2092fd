/*
 * Drives the friend screens. Start waits for the audio manager and starts the BGM, then fills the
 * header. When a connection manager and a user token exist, it fetches the friend list and then
 * the friend request list, one after the other. It preloads the leader icons from both lists,
 * hooks the back button to the current view, and shows the Top view before setting isReady.
 * TransiteView swaps views: it disposes of the current panel, instantiates the prefab configured
 * for the requested type, slides the header and footer in or out, and waits for the panel's
 * Initialize. The isTransitionState flag keeps transitions from overlapping.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garberex.Scene.Friend;
using Garberex.Utility;
using Garberex.Connection;
using Garberex.Connection.Service;
using Garberex.Connection.Model;
using System;
using Garberex.Panel;
using DG.Tweening;

namespace Garberex.Scene
{
	/// <summary>
	/// Guarantees that the cache sits on this GameObject, where the MitamaIconCache property
	/// fetches it with GetComponent and keeps it after first use.
	/// </summary>
	[RequireComponent(typeof(Garberex.Assets.MitamaIconCache))]
    public class FriendScene : SceneRoot<FriendScene>
	{
        public enum ViewType
        {
            Top,
            List,
            Apply,
            Search,
            SearchResult,
        }

        [System.Serializable]
        class ViewSetting
        {
            public ViewType type;
            public GameObject prefab;
        }

        [SerializeField]
        List<ViewSetting> _ViewSettings = new List<ViewSetting>();
		[SerializeField]
		FooterPanelControl _FooterPanel = null;
		[SerializeField]
		HeaderPanelControl _HeaderPanel = null;
	  	[SerializeField]
	    GameObject _ViewContainer = null;
		[SerializeField]
        UIButton _BackButton = null;

		//-------------------------------------------------

		private Assets.MitamaIconCache _mitama_icon_cache;
		public Assets.MitamaIconCache MitamaIconCache{
			get{
				return _mitama_icon_cache ?? (_mitama_icon_cache = GetComponent<Assets.MitamaIconCache>());
			}
		}
		//-------------------------------------------------

        Friend.BasePanel _current_view;
        ViewType _current_view_type;

		FriendList _friend_list_data;
		public FriendList FriendListData{
			get{
				return _friend_list_data;
			}
		}

		FriendRequestList _friend_request_list_data;
		public FriendRequestList FriendRequestListData{
			get{
				return _friend_request_list_data;
			}
		}

		//-------------------------------------------------

        IEnumerator Start()
        {
            // Each audio call waits for the manager state it needs: the BGM is prepared only after
            // isInitted and played only after isReady.
            yield return new WaitUntil(() => SingletonMonoBehaviour<Audio.AudioManager>.Instance.isInitted);
            SingletonMonoBehaviour<Audio.AudioManager>.Instance.getReadyForBGM("bgm03_lab");
            yield return new WaitUntil(() => SingletonMonoBehaviour<Audio.AudioManager>.Instance.isReady);
            SingletonMonoBehaviour<Audio.AudioManager>.Instance.playBGM("bgm03_lab");

			gameObject.GetComponentInChildren<HeaderPanelControl>().SetUserParameters();

			// Without a connection manager, neither request runs and both list fields keep their
			// default value.
			if(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance){
			    {
			        FriendList response_data = default(FriendList);
			        if (string.IsNullOrEmpty (SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_token)) {
			        } else {
			            var service = new FriendListService ();
			            // The callback writes into the captured local. Yielding on Request lets
			            // the callback run before the local is copied into the field; if it never
			            // runs, the default is kept.
			            service.ServiceCallBack += (object _sender,ServiceCallBackEvent e) => {
			                var sevice_caller = _sender as FriendListService;
			                response_data = sevice_caller.response.temp.data;
			            };
			            yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<FriendList> (service);
			        }
			        _friend_list_data = response_data;
			    }
			    {
			        FriendRequestList response_data = default(FriendRequestList);
			        if (string.IsNullOrEmpty (SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_token)) {
			        } else {
			            var service = new FriendRequestListService ();
			            service.ServiceCallBack += (object _sender,ServiceCallBackEvent e) => {
			                var sevice_caller = _sender as FriendRequestListService;
			                response_data = sevice_caller.response.temp.data;
			            };
			            yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<FriendRequestList> (service);
			        }
			        _friend_request_list_data = response_data;
			    }
            }

			if((bool)MitamaIconCache){
				List<Connection.Model.Common.UserMitama> mitama_ids = new List<Connection.Model.Common.UserMitama> ();
				
				// Gathers the leader entry of each friend and of each requesting friend, skipping
				// any null link in the chain, so Load is awaited before the first view is built.
				if(null != FriendListData)
				foreach( var friend_data in FriendListData.friends){
					if(null == friend_data || null == friend_data.leader || null == friend_data.leader.mitama){
						continue;
					}
					mitama_ids.Add(friend_data.leader.mitama);
				}

				if(null != FriendRequestListData)
				foreach( var request_data in FriendRequestListData.requests){
					if(null == request_data || null == request_data.friend || null == request_data.friend.leader || null == request_data.friend.leader.mitama){
						continue;
					}
					mitama_ids.Add(request_data.friend.leader.mitama);
				}
				yield return MitamaIconCache.Load(mitama_ids.ToArray());
			}
            if ((bool)_BackButton) {				
                EventDelegate.Add (_BackButton.onClick, () => {
					// Back presses during a transition are ignored; otherwise the current view
					// decides what back means.
					if(isTransitionState){
						return;
					}					
                    if (null != _current_view)
                    {
                        _current_view.OnBack();
                    }
				});
			}

            // force is needed because _current_view_type starts at Top, the enum's first value, so
            // an unforced Top request would build nothing.
            yield return StartCoroutine(transiteView(FriendScene.ViewType.Top, null, true));

			isReady = true;
        }

        public UnityEngine.Coroutine TransiteView(FriendScene.ViewType newViewType , Friend.BasePanel.PanelParam param = null)
        {
            // A request made while another transition is running is dropped, and null is returned
            // rather than the request being queued.
            if (isTransitionState)
                return null;
            return StartCoroutine(transiteView(newViewType, param));
        }

        IEnumerator transiteView(FriendScene.ViewType newViewType, Friend.BasePanel.PanelParam param = null, bool force = false)
        {
            // Waits out a running transition, checking again at the end of each frame.
            while (isTransitionState)
            {
                yield return new WaitForEndOfFrame();
            }

            isTransitionState = true;
            // Asking for the view that is already shown, without force, changes nothing.
            if (force || _current_view_type != newViewType)
            {
                if (null != _current_view)
                {
                    _current_view.Dispose();
                    _current_view = null;
                }

                // The type is recorded before the prefab lookup, so a missing setting, or a prefab
                // without BasePanel, leaves _current_view null under the new type.
                _current_view_type = newViewType;
                var setting = _ViewSettings.Find(a => a.type == newViewType);
                if (null != setting)
                {
                    var result = NGUITools.AddChild(_ViewContainer, setting.prefab);
                    if (null != result)
                    {
                        _current_view = result.GetComponent<Friend.BasePanel>();
                        if (null != _current_view)
                        {
                            if (_current_view.isShowCommonView)
                            {
                                if ((bool)_HeaderPanel) {
                                    // The tweens are started but not awaited, so they run
                                    // alongside panel initialization. Views that show the common
                                    // view bring the header and footer to world Y 0; other views
                                    // push them to 500 and -500.
                                    _HeaderPanel.transform.DOMoveY (0.0f, 0.1f).SetEase(Ease.InBack);
                                }

                                if ((bool)_FooterPanel) {
                                    _FooterPanel.transform.DOMoveY (0.0f, 0.1f).SetEase(Ease.InBack);
                                }
                            }
                            else
                            {
                                if ((bool)_HeaderPanel) {
                                    _HeaderPanel.transform.DOMoveY (500f, 0.1f).SetEase(Ease.InBack);
                                }

                                if ((bool)_FooterPanel) {
                                    _FooterPanel.transform.DOMoveY (-500f, 0.1f).SetEase(Ease.InBack);
                                }
                            }
                            // The flag stays set until the new panel's Initialize finishes, so no
                            // other transition or back press can interleave with its setup.
                            yield return StartCoroutine(_current_view.Initialize(this , param));
                        }
                    }
                }
            }
            isTransitionState = false;
        }

        bool isTransitionState { get; set; }
    }
}
