/*
 * Runs the expendition screen as a state machine over three panels. Start waits for audio and
 * plays BGM, then wires the back button. It takes status, mitama-list and increase-max data from
 * the scene parameter, or requests each missing one from the server when a user token exists, and
 * then enters the Initialize state. updateViewState serializes transitions through
 * isTransitionState: it disposes the current panel, creates and initializes the next one, and
 * subscribes to that panel's events, which start further transitions. Panels read the shared data
 * through this scene. Adding or removing an expendition status also sets the matching mitama's
 * is_during_expendition flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Garberex.Utility;
using Garberex.Connection;
using Garberex.Connection.Service;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using Garberex.Scene.Expendition;
using Garberex.Assets;
using Garberex.Panel;
using Garberex.Audio;

namespace Garberex.Scene
{
	//======================================================================
	//	定義
	//======================================================================
	[RequireComponent(typeof(MitamaIconCache))]
	[RequireComponent(typeof(ItemIconCache))]
	[RequireComponent(typeof(DemoniconCache))]
	public class ExpenditionScene : SceneRoot<ExpenditionScene>
	{
		[SerializeField]
		private UIButton						_BackButton = null;
		[SerializeField]
		private GameObject						_ViewContainer = null;
		[SerializeField]
		private GameObject						_TopViewPrefab = null;
		[SerializeField]
		private GameObject						_DestinationListPrefab = null;
		[SerializeField]
		private GameObject						_DestinationSelectMitamaPrefab = null;

		#region SceneParameter

		/// <summary>
		/// Any field left null here is fetched from the server in Start instead.
		/// </summary>
		public class SceneParam
		{
			public Connection.Model.ExpenditionStatus	expenditionStatusData;
			public Connection.Model.MitamaList			mitamaListData;
			public Connection.Model.ExpenditionIncreaseMaxInfo	expenditionIncreaseMaxInfo;
		}
		/// <summary>
		/// The cast gives null when the base parameter is not a SceneParam, and Start treats that
		/// the same as having no parameter.
		/// </summary>
		public new SceneParam sceneParam { get { return base.sceneParam as SceneParam; } }

		#endregion

		#region Child

		private ItemIconCache		_cache_item_icon = null;
		/// <summary>
		/// The RequireComponent attributes on the class ensure that these GetComponent lookups find
		/// a component.
		/// </summary>
		public ItemIconCache CacheItemIcon { get { return (_cache_item_icon == null ? _cache_item_icon = GetComponent<ItemIconCache>() : _cache_item_icon); } }

		private MitamaIconCache		_cache_mitama_icon = null;
		public MitamaIconCache CacheMitamaIcon { get { return (_cache_mitama_icon == null ? _cache_mitama_icon = GetComponent<MitamaIconCache>() : _cache_mitama_icon); } }

		private DemoniconCache _cache_demon_icon = null;
		public DemoniconCache CacheDemonIcon { get { return (_cache_demon_icon == null ? _cache_demon_icon = GetComponent<DemoniconCache>() : _cache_demon_icon); } }

		private TopPanel				_top_view = null;
		private DestinationListPanel	_destination_list_view = null;
		private DestinationSelectMitamaPanel	_destination_select_mitama_view = null;

		#endregion
		
		#region Datas

		public Connection.Model.ExpenditionStatus ExpenditionStatusData { get; private set; }
		public ExpenditionDestination ExpenditionDestinationData { get; private set; }
		public MitamaList MitamaListData { get; private set; }
		public ExpenditionIncreaseMaxInfo ExpenditionIncreaseMaxInfo { get; private set; }

		#endregion

		#region SelectData

		/// <summary>
		/// SelectExpendition is set when a destination is picked in the list. Both selections are
		/// cleared when Top is entered.
		/// </summary>
		public Connection.Model.Common.Expendition SelectExpendition { get; private set; }
		public UserMitama SelectUserMitama { get; private set; }

		#endregion

		#region State
		public enum State
		{
			Initialize,
			Top,
			DestinationList,
			DestinationSelectMitama,
		}
		/// <summary>
		/// The state starts at Initialize, so the first forced update runs the Initialize branch:
		/// it refreshes the header, then chains to Top.
		/// </summary>
		private State				_current_view_state = State.Initialize;
		/// <summary>
		/// This is true while updateViewState runs. The back button is ignored during that time,
		/// and later updateViewState calls wait for it to clear.
		/// </summary>
		protected bool isTransitionState { get; private set; }
		#endregion

		//======================================================================
		//	関数
		//======================================================================	
		//----------------------------------------------------------
		//	概要：初期化
		//----------------------------------------------------------
		private IEnumerator Start ()
		{
			// BGMの再生
			while(!AudioManager.Instance.isInitted){
				// The coroutine polls every frame until audio is initialized, then polls again
				// until the prepared BGM is ready to play.
				yield return 0;
			}
			AudioManager.Instance.getReadyForBGM("bgm01_main_theme");
			while(!AudioManager.Instance.isReady){
				yield return 0;
			}
			AudioManager.Instance.playBGM("bgm01_main_theme");
			
			
			//-----------------
			// 戻るボタン
			if(_BackButton) {
				// Top leaves for HomeScene, and the other states step back one level. The
				// Initialize state has no case, so a press there does nothing.
				EventDelegate.Add(_BackButton.onClick, ()=> {
					if(isTransitionState) {
						return;
					}
					switch(_current_view_state) {
					case State.Top:
						SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("HomeScene", SceneLoader.TransitType.BlackSlide);
						break;
					case State.DestinationList:
						StartCoroutine(updateViewState(State.Top));
						break;
					case State.DestinationSelectMitama:
						StartCoroutine(updateViewState(State.DestinationList));
						break;
					}
				});
			}
			

			//-----------------
			// データの取得
			if(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance) {
				// Data passed in the scene parameter is used as is, with no server request.
				if(this.sceneParam != null && this.sceneParam.expenditionStatusData != null) {
					this.ExpenditionStatusData = this.sceneParam.expenditionStatusData;
				}
				else {
					Connection.Model.ExpenditionStatus response_data = null;
					// Without a user token no request is sent, and the data stays null.
					if(!string.IsNullOrEmpty(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_token)) {
						ExpenditionStatusService service = new ExpenditionStatusService();
						service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
							ExpenditionStatusService s = _sender as ExpenditionStatusService;
							// The callback runs inside the Request coroutine, so the captured
							// local already holds the response when it is read after the yield.
							response_data = s.response.expenditionStatus.data;
						};
						yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<Connection.Model.ExpenditionStatus>(service);
					}
					this.ExpenditionStatusData = response_data;
					// Icon loading starts only when the status came from the server, not from the
					// scene parameter. It runs alongside Start and is not awaited.
					StartCoroutine(loadIconCache());
				}

				if(this.sceneParam != null && this.sceneParam.mitamaListData != null) {
					this.MitamaListData = this.sceneParam.mitamaListData;
				}
				else {
					MitamaList response_data = null;
					if(!string.IsNullOrEmpty(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_token)) {
						MitamaListService service = new MitamaListService();
						service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
							MitamaListService s = _sender as MitamaListService;
							response_data = s.response.mitamaList.data;
						};
						yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<MitamaList>(service);
					}
					this.MitamaListData = response_data;
				}

				if(this.sceneParam != null && this.sceneParam.expenditionIncreaseMaxInfo != null) {
					this.ExpenditionIncreaseMaxInfo = this.sceneParam.expenditionIncreaseMaxInfo;
				}
				else {
					ExpenditionIncreaseMaxInfo response_data = null;
					if(!string.IsNullOrEmpty(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_token)) {
						ExpenditionIncreaseMaxInfoService service = new ExpenditionIncreaseMaxInfoService();
						service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
							ExpenditionIncreaseMaxInfoService s = _sender as ExpenditionIncreaseMaxInfoService;
							response_data = s.response.expenditionIncreaseMaxInfo.data;
						};
						yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<ExpenditionIncreaseMaxInfo>(service);
					}
					this.ExpenditionIncreaseMaxInfo = response_data;
				}
			}
			
			//-----------------
			// 初期表示
			StartCoroutine(updateViewState(State.Initialize, true));
			
			// 初期化完了
			this.isReady = true;
		}
		
		//----------------------------------------------------------
		//	概要：状態更新
		//	変化があれば登場、破棄、変化時の仕掛けをする
		//----------------------------------------------------------
		private IEnumerator updateViewState(State newState, bool force = false)
		{
			// Each overlapping call waits frame by frame until the running transition clears the
			// flag.
			while(isTransitionState) {
				yield return new WaitForEndOfFrame();
			}
			isTransitionState = true;

			// 状態の変更チェック
			if(force || _current_view_state != newState) {
				//-----------------
				// 廃棄
				switch(_current_view_state) {
				case State.Initialize:
					// Leaving Initialize has no panel to dispose, so this branch only refreshes
					// the header's user values.
					this.gameObject.GetComponentInChildren<HeaderPanelControl>().SetUserParameters();
					break;
				case State.Top:
					if(_top_view) {
						_top_view.Dispose();
						_top_view = null;
					}
					break;
				case State.DestinationList:
					if(_destination_list_view) {
						_destination_list_view.Dispose();
						_destination_list_view = null;
					}
					break;
				case State.DestinationSelectMitama:
					this.SelectUserMitama = null;
					if(_destination_select_mitama_view) {
						_destination_select_mitama_view.Dispose();
						_destination_select_mitama_view = null;
					}
					break;
				}

				//-----------------
				// 新しく登場
				_current_view_state = newState;
				switch(newState) {
				case State.Initialize:
					// The chained Top transition waits in its own coroutine until this one clears
					// isTransitionState. For example, Start calls (Initialize, true), the header
					// is refreshed, (Top) is started and waits, this call ends, and then the
					// TopPanel is built.
					StartCoroutine(updateViewState(State.Top));
					break;
				case State.Top:
					this.SelectUserMitama = null;
					this.SelectExpendition = null;
					_top_view = createViewPanel<TopPanel>(_TopViewPrefab);
					if(_top_view) {
						// Event handlers are attached only after the panel's Initialize has
						// finished.
						yield return StartCoroutine(_top_view.Initialize(this));
						_top_view.OnGoExpendition += () => {
							StartCoroutine(updateViewState(State.DestinationList));
						};

						// Cancelling only updates local data, while completing also requests the
						// result and may load the result scene.
						_top_view.OnCancelExpendition += (Connection.Model.Common.ExpenditionStatus expenditionData) => {
							if(expenditionData == null) {
								return;
							}
							removeExpenditionStatus(expenditionData);
						};
						_top_view.OnComplateExpendition += (Connection.Model.Common.ExpenditionStatus expenditionData) => {
							if(expenditionData == null) {
								return;
							}
							removeExpenditionStatus(expenditionData);
							StartCoroutine(transiteExpenditionResult(expenditionData));
						};
						_top_view.OnCompleteImmed += (Connection.Model.Common.ExpenditionStatus expenditionData) => {
							if(expenditionData == null) {
								return;
							}
						};

						// The bool argument is not used.
						_top_view.OnIncreaseMax += (bool arg0) => {
							StartCoroutine(this.increaseExpenditionMax());
						};

					}
					break;

				case State.DestinationList:
					// Destination data is fetched once and reused on later visits to the list.
					if(this.ExpenditionDestinationData == null) {
						ExpenditionDestination response_data = null;
						if(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance) {
							if(!string.IsNullOrEmpty(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_token)) {
								ExpenditionDestinationService service = new ExpenditionDestinationService();
								service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
									ExpenditionDestinationService s = _sender as ExpenditionDestinationService;
									response_data = s.response.expenditionDestination.data;
								};
								if(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance) {
									yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<ExpenditionDestination>(service);
								}
							}
						}
						this.ExpenditionDestinationData = response_data;
					}

					_destination_list_view = createViewPanel<DestinationListPanel>(_DestinationListPrefab);
					if(_destination_list_view) {
						yield return StartCoroutine(_destination_list_view.Initialize(this));
						_destination_list_view.OnSelect += (Connection.Model.Common.Expendition expenditionData) => {
							if(expenditionData == null) {
								return;
							}
							// The selection is stored before the transition, so it is already set
							// when DestinationSelectMitama is entered.
							this.SelectExpendition = expenditionData;
							StartCoroutine(updateViewState(State.DestinationSelectMitama));
						};
					}
					break;

				case State.DestinationSelectMitama:
					_destination_select_mitama_view = createViewPanel<DestinationSelectMitamaPanel>(_DestinationSelectMitamaPrefab);
					if(_destination_select_mitama_view) {
						yield return StartCoroutine(_destination_select_mitama_view.Initialize(this));
						// On completion, the new status and its mitama are recorded, and the scene
						// returns to Top. That transition clears SelectUserMitama and
						// SelectExpendition again.
						_destination_select_mitama_view.OnComplate += (Connection.Model.Common.ExpenditionStatus expenditionStatusData, UserMitama mitamaData) => {
							this.SelectUserMitama = mitamaData;
							addExpenditionStatus(expenditionStatusData);
							StartCoroutine(updateViewState(State.Top));
						};
					}
					break;
				}
			}
			isTransitionState = false;
		}

		/// <summary>
		/// The type parameter is named Type. The method returns null if AddChild fails or the
		/// prefab lacks the component. The caller must still run the panel's Initialize.
		/// </summary>
		private Type createViewPanel<Type>(GameObject viewPrefab) where Type : BasePanel
		{
			Type result = null;
			GameObject obj = NGUITools.AddChild(_ViewContainer, viewPrefab);
			if(obj) {
				result = obj.GetComponent<Type>();
			}
			return result;
		}

		//----------------------------------------------------------
		//	概要：素材一覧ロード
		//----------------------------------------------------------
		private IEnumerator loadIconCache() {
			//-------------
			// アイテムアイコン一覧取得
			if(CacheItemIcon) {
				List<int> item_ids = new List<int>();
				// Gathers the item ids of every status's main drops and skips null drop lists and
				// null drops. The HashSet removes duplicates, so drop ids 5, 5 and 9 load as two
				// ids, in the HashSet's order.
				foreach(Connection.Model.Common.ExpenditionStatus status in ExpenditionStatusData.status) {
					if(status.expendition.main_drops == null) {
						continue;
					}
					foreach(Connection.Model.Common.Expendition.Drop drop in status.expendition.main_drops) {
						if(drop == null) {
							continue;
						}
						item_ids.Add(drop.item.id);
					}
				}
				HashSet<int> hash_set = new HashSet<int>(item_ids);
				int[] resultArray = new int[hash_set.Count];
				hash_set.CopyTo(resultArray, 0);
				// The item-icon load is awaited, so demon icons load only after it finishes.
				yield return CacheItemIcon.Load(resultArray);
			}

			//-------------
			// 幻魔アイコン一覧取得
			if(CacheDemonIcon) {
				List<int> demon_ids = new List<int>();
				foreach (Connection.Model.Common.ExpenditionStatus status in ExpenditionStatusData.status) {
					if(status == null || status.expendition == null) {
						continue;
					}

					// Each status contributes its expendition's icon id once, skipping null
					// statuses and expenditions.
					if(demon_ids.Contains(status.expendition.icon_id)) {
						continue;
					}

					demon_ids.Add(status.expendition.icon_id);
				}

				HashSet<int> demon_hash_set = new HashSet<int>(demon_ids);
				int[] demon_resultArray = new int[demon_hash_set.Count];
				demon_hash_set.CopyTo(demon_resultArray, 0);
				yield return CacheDemonIcon.Load(demon_resultArray);
			}
		}

		//----------------------------------------------------------
		//	概要：派遣ステータスを追加
		//----------------------------------------------------------
		private void addExpenditionStatus(Connection.Model.Common.ExpenditionStatus expenditionStatusData)
		{
			// A status without a mitama is ignored entirely and is not added.
			if(expenditionStatusData == null || expenditionStatusData.mitama == null) {
				return;
			}
			ExpenditionStatusData.AddStatus(expenditionStatusData);
			// MitamaListData の派遣中マーク更新
			UserMitama mitama = MitamaListData.user_mitamas.FirstOrDefault(a => {
				return (a.id == expenditionStatusData.mitama.id);
			});
			if(mitama != null) {
				mitama.is_during_expendition = true;
			}
		}

		//----------------------------------------------------------
		//	概要：派遣ステータスを削除
		//----------------------------------------------------------
		private void removeExpenditionStatus(Connection.Model.Common.ExpenditionStatus expenditionStatusData)
		{
			if(expenditionStatusData == null || expenditionStatusData.mitama == null) {
				return;
			}
			// Mirrors addExpenditionStatus: the status is removed and the matching mitama's flag
			// is cleared.
			ExpenditionStatusData.RemoveStatus(expenditionStatusData);
			// MitamaListData の派遣中マーク更新
			UserMitama mitama = MitamaListData.user_mitamas.FirstOrDefault(a => {
				return (a.id == expenditionStatusData.mitama.id);
			});
			if(mitama != null) {
				mitama.is_during_expendition = false;
			}
		}

		/// <summary>
		/// Requests a higher maximum expendition count. The result is handled inside the service
		/// callback, which runs during the Request yield.
		/// </summary>
		private IEnumerator increaseExpenditionMax() {

			ExpenditionIncreaseMax expenditionData = null;
			//-------------
			// 最大派遣数上限UP
			if(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance) {
				if(!string.IsNullOrEmpty(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_token)) {
					ExpenditionIncreaseMaxService service = new ExpenditionIncreaseMaxService();
					service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
						ExpenditionIncreaseMaxService s = _sender as ExpenditionIncreaseMaxService;
						expenditionData = s.response.expenditionIncreaseMax.data;

						// 結果判定
						int result = s.response.expenditionIncreaseMax.result;

						// A result of 0 is treated as success, and any other value only logs.
						if(result == 0) {

							User user = s.response.expenditionIncreaseMax.data.user;

							Debug.Log("ExpenditionIncreaseMaxService : magatama = " + user.Magatama.ToString() + " exp max = " + user.max_during_expendition.ToString());

							// On success, the new maximum goes into the scene's status data and
							// into GameDataManager, along with the free and paid magatama counts.
							ExpenditionStatusData.max_count = user.max_during_expendition;
							if(_top_view) {
								_top_view.updateExpenditionStatus();
							}

							GameDataManager.Instance.setMagatama(user.free_magatama, user.paid_magatama);
							GameDataManager.Instance.User.max_during_expendition 
								= ExpenditionStatusData.max_count;

							// The increase option is removed once the maximum reaches the limit.
							// For example, if the new max_count is 5 and limited_max is 5,
							// removeIncreaseMaxView runs; if limited_max is 6, the option stays.
							if(ExpenditionStatusData.max_count >= ExpenditionIncreaseMaxInfo.limited_max) {
								if(_top_view != null) {
									_top_view.removeIncreaseMaxView();
								}
							}
							gameObject.GetComponentInChildren<HeaderPanelControl>().SetUserParameters();
							StartCoroutine(_top_view.showIncreaseMaxDoneDialog());
						}
						else {
							Debug.Log("ExpenditionIncreaseMaxService : error");
						}

					};
					if(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance) {
						yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<ExpenditionIncreaseMax>(service);
					}
				}
			}
			_is_running_transite_expendition_result = false;
		}

		/// <summary>
		/// Keeps transiteExpenditionResult from running twice at once; a completion event that
		/// arrives while one is running is dropped.
		/// </summary>
		private bool _is_running_transite_expendition_result = false;

		private IEnumerator transiteExpenditionResult(Connection.Model.Common.ExpenditionStatus expenditionData)
		{
			if (_is_running_transite_expendition_result) {
				yield break;
			}
			_is_running_transite_expendition_result = true;

			if(expenditionData != null) {
				ExpenditionComplate expenditionComplateData = null;
				//-------------
				// 派遣完了要求
				if(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance) {
					if(!string.IsNullOrEmpty(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.user_token)) {
						ExpenditionComplateService service = new ExpenditionComplateService();
						// The request identifies the finished expendition by its status id.
						service.request.expendition_status_id = expenditionData.id;
						service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
							ExpenditionComplateService s = _sender as ExpenditionComplateService;
							expenditionComplateData = s.response.expenditionComplate.data;
						};
						if(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance) {
							yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<ExpenditionComplate>(service);
						}
					}
				}
				// The result scene loads only when completion data came back. Otherwise the scene
				// stays put, with the status already removed locally by the completion handler.
				if(expenditionComplateData != null) {
					//-------------
					// 結果画面へ
					SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("ExpenditionResultScene",
						new ExpenditionResultScene.SceneParam() { 
							expenditionCompleteData = expenditionComplateData, 
							expenditionStatusData = this.ExpenditionStatusData,
							mitamaListData = this.MitamaListData,
						},
						SceneLoader.TransitType.BlackFade );
				}
			}
			// The flag is cleared right after loadScene is called, or at once when there was no
			// data.
			_is_running_transite_expendition_result = false;
		}
	}
}
