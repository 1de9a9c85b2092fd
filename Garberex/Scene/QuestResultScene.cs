/*
 * Runs the quest result screen. SceneParam wraps the server's quest end data, pushes the returned
 * user into GameDataManager, and pairs each party member's state before and after the quest. Start
 * waits for audio, plays the BGM, preloads drop icons, then forces the Initial step. From there a
 * step machine (setDirection for entry work, updateDirection every frame) shows the prefabs of
 * _ViewPrefabList one after another. Each new view crossfades in over the previous one, runs until
 * its OnProcess returns true, then waits for the submit button. After the last view an optional
 * friend request is sent before QuestTopScene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Master;
using Master.Serialize;
using Garberex.Audio;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Assets;
using Garberex.Utility;
using Garberex.Connection.Service;
using data = Garberex.Connection.Model;

namespace Garberex.Scene
{
	[RequireComponent( typeof( ItemIconCache ) )]
	public sealed class QuestResultScene : SceneRoot<QuestResultScene>
	{
		#region scene param definitions

		/// <summary>
		/// Built only through Create, which returns null when the quest end data is null.
		/// </summary>
		public sealed class SceneParam
		{
			private data.QuestEnd quest_end_param;
			public List<Mitama> mitama_list = new List<Mitama>();

			private SceneParam() { }

			public static SceneParam Create( data.QuestEnd questEndParam )
			{
				SceneParam p = new SceneParam();
				if( p != null && p.init( questEndParam ) ) return p;
				return null;
			}

			private bool init( data.QuestEnd questEndParam )
			{
				this.quest_end_param = questEndParam;
				if( this.quest_end_param == null ) return false;
				if( this.quest_end_param.user != null ) {
					Garberex.Utility.SingletonMonoBehaviourAuto<Garberex.Utility.GameDataManager>.Instance.UpdateUser( this.quest_end_param.user );
				}
				// Each member from before the quest is paired with the after-quest member that has
				// the same mitama id; pairs that Mitama.Create rejects are left out of
				// mitama_list.
				foreach( var memberData in questEndParam.before_party.members ) {
					data.Common.Party.Member member_after_data = null;
					foreach( var memberAafterData in questEndParam.after_party.members ) {
						if( memberData.mitama.id == memberAafterData.mitama.id ) {
							member_after_data = memberAafterData;
							break;
						}
					}
					var mitama = SceneParam.Mitama.Create( memberData.mitama, member_after_data.mitama );
					if( mitama == null ) continue;
					mitama_list.Add( mitama );
				}
				return true;
			}

			public data.QuestEnd QuestEndParam { get { return this.quest_end_param; } }
			public string QuestTitle { get { return this.quest_end_param.quest.name; } }
			public int QuestDifficalty { get { return this.quest_end_param.quest.difficulty; } }

			public int Exp { get { return this.quest_end_param.exp; } }	// 経験値
			public int ExpOrigin { get { return 0; } }	// 経験値

			public int Coin { get { return this.quest_end_param.user.coin; } }	// 賞金
			/// <summary>
			/// Coin before the reward: with user.coin 1500 and 300 coin earned this gives 1200.
			/// </summary>
			public int CoinOrigin { get { return this.quest_end_param.user.coin - quest_end_param.coin; } }	// 賞金

			public data.Common.Item RewardItem { get { return this.quest_end_param.reward; } }

			public sealed class Mitama
			{
				private data.Common.UserMitama _mitama_origin_data;
				private data.Common.UserMitama _mitama_data;
				private Master.Serialize.MitamasTable.Mitama _master_mitama_data;

				private Mitama()
				{
				}

				public static Mitama Create( data.Common.UserMitama memberData, data.Common.UserMitama memberAfterData )
				{
					Mitama p = new Mitama();
					if( p != null && p.init( memberData, memberAfterData ) ) return p;
					return null;
				}

				/// <summary>
				/// Rejects a pair when either side is null, the ids differ, or the master table has
				/// no entry for the after data's item_id; the last case also logs a warning.
				/// </summary>
				private bool init( data.Common.UserMitama memberData, data.Common.UserMitama memberAfterData )
				{
					this._mitama_origin_data = memberData;
					this._mitama_data = memberAfterData;
					if( this._mitama_origin_data == null || this._mitama_data == null ) return false;
					if( this._mitama_origin_data.id != this._mitama_data.id ) return false;
					this._master_mitama_data = null;
					if( SingletonMonoBehaviour<MasterManager>.Instance && SingletonMonoBehaviour<MasterManager>.Instance.MitamaTable ) {
						this._master_mitama_data = SingletonMonoBehaviour<MasterManager>.Instance.MitamaTable.FindMitamaWith( _mitama_data.mitama.item_id );
					}
					if( _master_mitama_data == null ) {
						UnityEngine.Debug.LogWarningFormat( "not found mitamaData. id={0}", _mitama_data.id );
						return false;
					}
					return true;
				}

				public string Name { get { return _mitama_data.mitama.name; } }
				public int ExpTo { get { return _mitama_data.exp; } }
				public int ExpFrom { get { return _mitama_origin_data.exp; } }
				public float ProficiencyRateTo { get { return _mitama_data.proficiency_percent; } }
				public float ProficiencyRateFrom { get { return _mitama_origin_data.proficiency_percent; } }

				public Master.Serialize.MitamasTable.Mitama MasterMitamaData { get { return this._master_mitama_data; } }
			}
		}

		#endregion

		/// <summary>
		/// Steps of the view sequence; setDirection does each step's entry work and updateDirection
		/// its per-frame work.
		/// </summary>
		private enum DirectionStep
		{
			Initial,
			ViewIn,
			ViewProcess,
			ViewEndWait,
			ViewEnd,
			FriendRequest,
			Finish,
		}
		private SceneParam _scene_param = null;
		private const string TopPanel = "TopPanel";
		private const string FriendRequestPanel = "FriendRequestPanel";
		private const string MitamaDetailPanel = "MitamaDetailPanel";
		private const string UnlockItemPanel = "UnlockItemPanel";

		/// <summary>
		/// When true, coFinishProcess sends a friend request to the helper before the scene is
		/// left.
		/// </summary>
		public bool _ApplyfriendRequest = false;

		/// <summary>
		/// Cached on first read; null when the base scene parameter is not a SceneParam.
		/// </summary>
		public new SceneParam sceneParam { get { return _scene_param ?? (_scene_param = base.sceneParam as SceneParam); } }

		private Garberex.Assets.ItemIconCache _cache_item_icon;
		public Garberex.Assets.ItemIconCache CacheItemIcon { get { return this._cache_item_icon ?? ( this._cache_item_icon = GetComponent<Garberex.Assets.ItemIconCache>() ); } }

		#region Field(Unity Editor)

		[SerializeField] private UILabel _QuestTitleLabel;
		[SerializeField] private UILabel _QuestNumberLabel;
		[SerializeField] private UIButton _SubmitButton;
		[SerializeField] private GameObject _ViewContainer;

		/// <summary>
		/// Views are shown in list order, except that index 1 is replaced by _GachaPayViewPrefab
		/// when the quest has a quest_gacha.
		/// </summary>
		[SerializeField] private List<GameObject> _ViewPrefabList = new List<GameObject>();
		private DirectionStep _current_direction_step = DirectionStep.Initial;
		private float _update_elapsed_time = 0.0f;
		private int _current_view_index = 0;
		/// <summary>
		/// _current_view is the view on screen; _target_view is set only while ViewIn fades it in
		/// over _current_view.
		/// </summary>
		private Garberex.Scene.QuestResult.AView _current_view = null;
		private Garberex.Scene.QuestResult.AView _target_view = null;

		[SerializeField] private GameObject _GachaPayViewPrefab = null;

		[SerializeField] private float _ViewTransiteDurationTime = 0.0f;
		[SerializeField] private Vector3 _ViewPosition = Vector3.zero;
		[SerializeField] private Vector3 _ViewTransitePosition = Vector3.zero;
		[SerializeField] private Vector3 _ViewScale = Vector3.one;
		[SerializeField] private Vector3 _ViewTransiteScale = Vector3.zero;

		#endregion

		#region Function(UnityEvent)

		public override void willAppear()
		{
			base.willAppear();
		}

		public override void didAppear()
		{
			base.didAppear();
		}

		/// <summary>
		/// Audio and icons must be ready before the sequence starts, so each wait yields one frame
		/// at a time. Initial is forced because the step field already holds Initial, and
		/// setDirection would otherwise return at once.
		/// </summary>
		IEnumerator Start()
		{
			while( !Garberex.Audio.AudioManager.Instance.isInitted ) {
				yield return 0;
			}
			Garberex.Audio.AudioManager.Instance.getReadyForBGM( new [] { "bgm10scenario_main_arrange" } );
			while( !Garberex.Audio.AudioManager.Instance.isReady ) {
				yield return 0;
			}
			Garberex.Audio.AudioManager.Instance.playBGM( "bgm10scenario_main_arrange" );
			if( this.CacheItemIcon ) {
				var item_ids = new List<data.Common.Item>();
				// Icons are collected from the normal drops and from every additional drop group,
				// skipping null entries, and are loaded in a single call.
				foreach( var item_data in this.sceneParam.QuestEndParam.drops ) {
					if( item_data == null ) continue;
					item_ids.Add( item_data );
				}
				foreach( var additional_drop_data in this.sceneParam.QuestEndParam.additional_drop ) {
					if( additional_drop_data == null ) continue;
					foreach( var item_data in additional_drop_data.items ) {
						if( item_data == null ) continue;
						item_ids.Add( item_data );
					}
				}
				yield return this.CacheItemIcon.Load( item_ids.ToArray() );
			}
			this.setDirection( DirectionStep.Initial, true );
		}

		private void Update()
		{
			// Per-frame driver of the step machine.
			this.updateDirection( Time.deltaTime );
		}
		public void OnOKButton()
		{
			togglePanels( FriendRequestPanel, false );
		}
		public void OnMitamaDetailButton ()
		{
			togglePanels( MitamaDetailPanel, false );
		}
		public void OnCloseButton()
		{
			historyBack();
		}
		/// <summary>
		/// Picks one of three messages at random; every branch closes through OnDialogOkButton,
		/// which leaves for QuestTopScene.
		/// </summary>
		public void OnRequestOKButton()
		{
			int rnd_text = UnityEngine.Random.Range( 0, 3 );
			if( rnd_text == 0 ) {
				DialogManager.Show( "「ユーザー名」にフレンド申請を送信しました", OnDialogOkButton );
			} else if( rnd_text == 1 ) {
				DialogManager.Show( "相手のフレンド数が上限の為、申請できませんでした", OnDialogOkButton );
			} else if( rnd_text == 2 ) {
				DialogManager.Show( "自分のフレンド数が上限の為、申請できませんでした", OnDialogOkButton );
			}
		}
		public void OnRequestNGButton()
		{
		}
		public void OnDialogOkButton()
		{
			clearHistory();
			if( SingletonMonoBehaviour<SceneLoader>.Instance ) {
				SingletonMonoBehaviour<SceneLoader>.Instance.loadScene( "QuestTopScene", SceneLoader.TransitType.BlackSlide );
			}
		}
		/// <summary>
		/// Submit only advances the sequence when the current view has finished and the scene is in
		/// ViewEndWait; presses at other times are ignored.
		/// </summary>
		public void OnNotifySelectedButton( GameObject target )
		{
			if( null == target ) return;
			if( target == this._SubmitButton.gameObject && this._current_direction_step == DirectionStep.ViewEndWait ) {
				this.setDirection( DirectionStep.ViewEnd );
			}
		}
		#endregion

		/// <summary>
		/// New views start at _ViewPosition and fully transparent so that ViewIn can fade them in.
		/// The result of OnInitialize is not checked, and null is returned when the prefab has no
		/// AView.
		/// </summary>
		private QuestResult.AView createView( GameObject createPrefab )
		{
			QuestResult.AView view = null;
			var view_obj = NGUITools.AddChild( _ViewContainer, createPrefab );
			if( view_obj ) {
				view = view_obj.GetComponent<QuestResult.AView>();
				if( view ) {
					view.OnInitialize( this );
					if( view.CacheTransform ) {
						view.CacheTransform.localPosition = _ViewPosition;
					}
					if( view.CacheWidget ) {
						view.CacheWidget.alpha = 0.0f;
					}
				}
			}
			return view;
		}

		/// <summary>
		/// Elapsed time counts from the last setDirection call, which resets it to zero.
		/// </summary>
		private void updateDirection( float ep )
		{
			_update_elapsed_time += ep;
			switch( _current_direction_step ) {
			case DirectionStep.ViewIn:
				// time_rate runs from 0 to 1 over _ViewTransiteDurationTime; with a zero duration
				// it comes out as 1 on the first evaluation.
				float time_rate = Mathf.Min( _update_elapsed_time / _ViewTransiteDurationTime, 1.0f );
				// Quadratic Bezier weights: at rate 0.5 they are 0.25, 0.5 and 0.25, and at any
				// rate they sum to 1.
				float t0 = ( 1.0f - time_rate ) * ( 1.0f - time_rate );
				float t1 = 2.0f * ( 1.0f - time_rate ) * time_rate;
				float t2 = ( time_rate * time_rate );
				if( _current_view && _current_view.CacheTransform ) {
					var pos = _current_view.CacheTransform.localPosition;
					// The outgoing view's offset runs from zero through the control point +0.1P to
					// -P. At rate 0.5 it is 0.05P - 0.25P = -0.2P, so it nudges forward slightly
					// before sliding away.
					pos = _ViewPosition + ( t0 * Vector3.zero + t1 * _ViewTransitePosition * 0.1f + t2 * -_ViewTransitePosition );
					_current_view.CacheTransform.localPosition = pos;
				}
				if( _target_view && _target_view.CacheTransform ) {
					var pos = _target_view.CacheTransform.localPosition;
					// The incoming view mirrors this, running from +P to zero; at rate 0.5 its
					// offset is 0.25P - 0.05P = +0.2P.
					pos = _ViewPosition + ( t0 * _ViewTransitePosition + t1 * _ViewTransitePosition * -0.1f + t2 * Vector3.zero );
					_target_view.CacheTransform.localPosition = pos;
				}
				if( _current_view && _current_view.CacheTransform ) {
					var sc = _current_view.CacheTransform.localScale;
					sc = _ViewScale + ( t0 * Vector3.zero + t1 * _ViewTransiteScale + t2 * -_ViewTransiteScale );
					_current_view.CacheTransform.localScale = sc;
				}
				if( _target_view && _target_view.CacheTransform ) {
					var sc = _target_view.CacheTransform.localScale;
					// The incoming scale starts at _ViewScale + S, because t0 and t1 both weight
					// S, and ends at _ViewScale; the outgoing scale ends at _ViewScale - S.
					sc = _ViewScale + ( t0 * _ViewTransiteScale + t1 * _ViewTransiteScale + t2 * Vector3.zero );
					_target_view.CacheTransform.localScale = sc;
				}
				if( _current_view && _current_view.CacheWidget ) {
					_current_view.CacheWidget.alpha = Mathf.Lerp( 1.0f, 0.0f, time_rate );
				}
				if( _target_view && _target_view.CacheWidget ) {
					_target_view.CacheWidget.alpha = Mathf.Lerp( 0.0f, 1.0f, time_rate );
				}
				if( _current_view ) {
					_current_view.OnTransitionOut( time_rate );
				}
				if( _target_view ) {
					_target_view.OnTransitionIn( time_rate );
				}
				// At the end, setDirection(ViewProcess) destroys the old view and promotes the new
				// one.
				if( 1.0f <= time_rate ) {
					setDirection( DirectionStep.ViewProcess );
				}
				break;
			case DirectionStep.ViewProcess:
				bool view_process_end = false;
				if( _current_view ) {
					// Receives the time spent in ViewProcess so far, not the frame delta.
					view_process_end = _current_view.OnProcess( _update_elapsed_time );
				}
				if( view_process_end ) {
					setDirection( DirectionStep.ViewEndWait );
				}
				break;
			case DirectionStep.ViewEndWait:
				break;
			case DirectionStep.ViewEnd:
				break;
			}
		}
		/// <summary>
		/// A change to the current step is ignored unless forced. Entry actions can chain into
		/// further steps by recursion, and the trailing updateDirection(0) then evaluates whichever
		/// step is current, on the same frame.
		/// </summary>
		private void setDirection( DirectionStep newDirection, bool force = false )
		{
			if( force != true && _current_direction_step == newDirection ) return;
			_current_direction_step = newDirection;
			_update_elapsed_time = 0.0f;
			switch( _current_direction_step ) {
			case DirectionStep.Initial:
				if( _QuestTitleLabel )  _QuestTitleLabel.text = sceneParam.QuestTitle;
				if( _QuestNumberLabel ) _QuestNumberLabel.text = "クエスト" + string.Format( "{0:D3}", sceneParam.QuestEndParam.quest.id );
				// Initial ends with return, so the trailing updateDirection is skipped; the nested
				// ViewIn call has already run its own.
				isReady = true;
				togglePanels( TopPanel, false );
				setDirection( DirectionStep.ViewIn );
				return;
			case DirectionStep.ViewIn:
				if( _current_view_index < _ViewPrefabList.Count ) {
					// Example: with a quest_gacha, the second view (index 1) is the gacha pay view
					// instead of the list's second prefab.
					if( _current_view_index == 1 && sceneParam.QuestEndParam.quest_gacha != null )
					{
						_target_view = createView( _GachaPayViewPrefab );
					}
					else
					{
						_target_view = createView( _ViewPrefabList[_current_view_index] );
					}
				}
				if( _SubmitButton ) {
					_SubmitButton.isEnabled = false;
				}
				// For the first view there is nothing on screen to crossfade from, so the new view
				// is promoted at once.
				if( null == _current_view ) {
					setDirection( DirectionStep.ViewProcess );
					return;
				}
				break;
			case DirectionStep.ViewProcess:
				if( _current_view ) {
					UnityEngine.GameObject.Destroy( _current_view.gameObject );
				}
				// The old view is gone; the target becomes current with its end-of-transition pose
				// and full alpha, and the trailing updateDirection(0) calls its OnProcess on the
				// same frame.
				_current_view = null;
				_current_view = _target_view;
				_target_view = null;
				if( _current_view && _current_view.CacheTransform ) {
					_current_view.CacheTransform.localPosition = _ViewPosition + Vector3.zero;
					_current_view.CacheTransform.localScale = _ViewScale + Vector3.zero;
				}
				if( _current_view && _current_view.CacheWidget ) {
					_current_view.CacheWidget.alpha = 1.0f;
				}
				break;
			case DirectionStep.ViewEndWait:
				if( _SubmitButton ) {
					// Submit is enabled only here; ViewIn disables it again for the next view.
					_SubmitButton.isEnabled = true;
				}
				break;
			case DirectionStep.ViewEnd:
				// Example with four prefabs: after the view at index 2 ends, the index becomes 3.
				// If the helper is a friend, the last view is skipped and the scene leaves through
				// nextScene without coFinishProcess; otherwise the last view is shown. When index
				// 3 ends, index 4 leads to Finish.
				++_current_view_index;
				if( _current_view_index < _ViewPrefabList.Count ) {
					if( sceneParam.QuestEndParam.helper.is_friend == true && _current_view_index == _ViewPrefabList.Count - 1 ) {
						nextScene();
					} else {
						setDirection( DirectionStep.ViewIn );
					}
				} else {
					setDirection( DirectionStep.Finish );
				}
				break;
			case DirectionStep.Finish:
				StartCoroutine( coFinishProcess() );
				break;
			}
			updateDirection( 0.0f );
		}
		/// <summary>
		/// The request result arrives in the callback. A result above zero shows a message, and
		/// completion waits until that dialog is dismissed; zero or less completes at once. The
		/// WaitUntil holds the coroutine until then, and nextScene follows.
		/// </summary>
		private IEnumerator coFinishProcess()
		{
			//フレンド申請チェック中
			if( _ApplyfriendRequest == true )
			{
				bool _requestCompleted = false;
				var service = new FriendRequestService();
				service.request.friend_id = sceneParam.QuestEndParam.helper.id;
				service.ServiceCallBack += ( sender, e ) =>
				{
					var serv = sender as FriendRequestService;
					int ret = serv.response.temp.result;
					if(ret > 0)
					{
						string msg = string.Empty;
						switch(ret)
						{
							case 1 :	msg = "このユーザーは存在しません"; 					break;
							case 2 :	msg = "すでに申請済みのユーザーです"; 				break;
							case 3 :	msg = "相手から申請されています"; 				break;
							case 4 :	msg = "このユーザーは\nすでにフレンドになっています"; break;
							case 5 :	msg = "相手のフレンド数が上限の為\nフレンド申請を送れません。"; 	break;
							case 6 :	msg = "自分のフレンド数が上限の為\nフレンド申請を送れません。"; 	break;
							default : 	msg = "フレンド申請できませんでした";						break;
						}
						DialogManager.Show( msg, delegate () { _requestCompleted = true; } );
					}
					else
					{
						_requestCompleted = true;
					}
				};
				if( SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance ) {
					// The request is sent only when a ServerConnectionManager instance exists.
					yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<int>( service );
				}
				yield return new WaitUntil( () => _requestCompleted );
			}
			nextScene();
		}
		/// <summary>
		/// Shared exit, reached from coFinishProcess and directly from ViewEnd when the helper is a
		/// friend; it does the same as OnDialogOkButton.
		/// </summary>
		private void nextScene()
		{
			clearHistory();
			if( SingletonMonoBehaviour<SceneLoader>.Instance ) {
				SingletonMonoBehaviour<SceneLoader>.Instance.loadScene( "QuestTopScene", SceneLoader.TransitType.BlackSlide );
			}
		}
	}
}
