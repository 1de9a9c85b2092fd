/*
 * Lets the player pick which owned mitama to send to the destination the scene has selected.
 * OnInitialize loads mitama icons, builds one MitamaViewCtrl per mitama and lays them out through
 * the UserMitamaGrid on this object, which also handles the sort type and order direction set by
 * the buttons. A first tap on a mitama highlights it, a second tap on the same one opens a ready
 * dialog, and confirming that dialog sends the expedition start request. After a response with
 * data, a completion dialog appears, and closing it raises OnComplate with the returned status and
 * the mitama.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;
using ExpenditionStatus = Garberex.Connection.Model.Common.ExpenditionStatus;
using Garberex.Scene.Expendition.DestinationSelectMitama;
using Garberex.Utility;
using Garberex.UI;
using Garberex.Scene.Expendition.Dialog;

namespace Garberex.Scene.Expendition
{
	[RequireComponent(typeof(UserMitamaGrid))]
	[RequireComponent(typeof(UIPanel))]
	public class DestinationSelectMitamaPanel : BasePanel
	{
		[SerializeField] private GameObject _ReadyDialogPrefab = null;
		[SerializeField] private GameObject _ComplateDialogPrefab = null;
		[SerializeField] private UIButton _SortButton = null;
		[SerializeField] private UIButton _OrderUpButton = null;
		[SerializeField] private UIButton _OrderDownButton = null;
		[SerializeField] private UIGrid _MitamaViewContainer = null;
		[SerializeField] private GameObject _MitamaViewPrefab = null;
		[SerializeField] private GameObject _SortSelectDialogPrefab = null;

		
		private UserMitamaGrid _cache_user_mitama_grid = null;
		public UserMitamaGrid CacheUserMitamaGrid
		{
			get
			{
				return _cache_user_mitama_grid ?? ( _cache_user_mitama_grid = GetComponent<UserMitamaGrid>() );
			}
		}

		/// <summary>
		/// The highlighted view. Only one view is highlighted at a time, and tapping it again opens
		/// the ready dialog.
		/// </summary>
		private MitamaViewCtrl _current_select_mitama_view = null;
		/// <summary>
		/// Set while the start request coroutine runs. It blocks a second ready dialog and a second
		/// request until the coroutine finishes.
		/// </summary>
		private bool _is_running_connect_expendition_done = false;

		public System.Action<ExpenditionStatus,UserMitama> OnComplate = (a,b) => {};

		private void Start()
		{
			if( _SortButton )
			{
				if( CacheUserMitamaGrid )
				{
					// The sort button uses the same sprite for all four states, so it shows the
					// current sort type's sprite whether pressed, hovered or disabled.
					string sprite_name = CacheUserMitamaGrid.CurrentSortTypeSpriteName;
					_SortButton.normalSprite = sprite_name;
					_SortButton.pressedSprite = sprite_name;
					_SortButton.hoverSprite = sprite_name;
					_SortButton.disabledSprite = sprite_name;
				}
				EventDelegate.Add( _SortButton.onClick, () =>
				{
					if( _SortSelectDialogPrefab )
					{
						GameObject dialog_go = NGUITools.AddChild( gameObject, _SortSelectDialogPrefab );
						if( null == dialog_go )
						{
							return;
						}

						var dialog = dialog_go.GetComponent<UserMitamaSortSelectDialog>();
						if( null == dialog )
						{
							return;
						}

						// Picking a sort type closes the dialog, re-sorts the grid and swaps all
						// button sprites to the chosen type's sprite.
						dialog.OnSelect += (UserMitamaGrid.SortType sortType, string spriteName) =>
						{
							dialog.Close();

							if( CacheUserMitamaGrid )
							{
								CacheUserMitamaGrid.setSortType( sortType, true, false );
							}
							if( _SortButton )
							{
								_SortButton.normalSprite = spriteName;
								_SortButton.pressedSprite = spriteName;
								_SortButton.hoverSprite = spriteName;
								_SortButton.disabledSprite = spriteName;
							}
						};

						//ダイアログを開く
						dialog.Open();
					}
				});
			}

			if( _OrderUpButton )
			{
				EventDelegate.Add( _OrderUpButton.onClick, () =>
				{
					setOrderBy( UserMitamaGrid.OrderBy.Upper );
				});
			}

			if( _OrderDownButton )
			{
				EventDelegate.Add( _OrderDownButton.onClick, () =>
				{
					setOrderBy( UserMitamaGrid.OrderBy.Lower );
				});
			}
		}

		protected override IEnumerator OnInitialize ()
		{
			if( MitamaIconCache
				 && MitamaListData != null
				 && MitamaListData.user_mitamas != null )
			{
				// Null entries are left out of the icon load, but the view loop below still
				// creates a view for them.
				List<UserMitama> mitama_ids = new List<UserMitama>();
				foreach( var mitama_data in MitamaListData.user_mitamas )
				{
					if( mitama_data == null )
					{
						continue;
					}
					
					mitama_ids.Add( mitama_data );
				}
				
				yield return MitamaIconCache.Load( mitama_ids.ToArray() );
			}

			if( MitamaListData != null
				 && MitamaListData.user_mitamas != null
				 && _MitamaViewContainer
				 && _MitamaViewPrefab
				)
			{
				foreach( var mitama_data in MitamaListData.user_mitamas )
				{
					GameObject target = NGUITools.AddChild( _MitamaViewContainer.gameObject, _MitamaViewPrefab );
					if( null == target )
					{
						continue;
					}
					
					MitamaViewCtrl target_view = target.GetComponent<MitamaViewCtrl>();
					if( null == target_view )
					{
						continue;
					}
					
					// Views are filled synchronously, after the icon load above has finished, so
					// each icon texture can be taken straight from the cache.
					target_view.OnInitialize( this, mitama_data );
					target_view.OnSelect += (MitamaViewCtrl self) =>
					{
						selectMitamaView( self );
					};
				}
			}

			// Syncs the order button states to the grid's current direction before the first
			// layout.
			updateOrderByView();
			if( CacheUserMitamaGrid )
			{
				CacheUserMitamaGrid.Reposition(false);
			}

			yield return null;
		}

		private void selectMitamaView( MitamaViewCtrl target )
		{
			if( null == target )
			{
				return;
			}

			// Second tap on the highlighted view: open the ready dialog for this mitama and the
			// scene's selected destination.
			if( _current_select_mitama_view == target )
			{
				if( _is_running_connect_expendition_done )
				{
					return;
				}

				if( _ReadyDialogPrefab )
				{
					GameObject dialog_go = NGUITools.AddChild( gameObject, _ReadyDialogPrefab );
					if( null == dialog_go )
					{
						return;
					}
					
					ExpenditionReadyDialog dialog = dialog_go.GetComponent<ExpenditionReadyDialog>();
					if( null == dialog )
					{
						return;
					}
					
					dialog.OnSelect += (bool submit) =>
					{
						if( submit )
						{
							// The request runs as its own coroutine, and the dialog closes right
							// away without waiting for the response.
							StartCoroutine( connectionExpenditionDone( ParentScene.SelectExpendition, target.MitamaData ) );
						}
						
						dialog.Close();
					};
					
					dialog.Open( this, ParentScene.SelectExpendition, target.MitamaData );
				}
			}
			else
			{
				// A different view was tapped, so the highlight moves from the previous view to
				// this one.
				if( _current_select_mitama_view != null )
				{
					_current_select_mitama_view.UnSelect();
				}
				
				_current_select_mitama_view = target;
				
				if( _current_select_mitama_view != null )
				{
					_current_select_mitama_view.Select();
				}
			}
		}

		private IEnumerator connectionExpenditionDone( global::Garberex.Connection.Model.Common.Expendition expenditionData, UserMitama mitamaData )
		{
			// Returns early when a request is already running or either argument is null. The flag
			// is set only after these checks pass.
			if( _is_running_connect_expendition_done )
			{
				yield break;
			}
			if( expenditionData == null || mitamaData == null )
			{
				yield break;
			}
			_is_running_connect_expendition_done = true;
			if( SingletonMonoBehaviourAuto<global::Garberex.Connection.ServerConnectionManager>.Instance )
			{
				ExpenditionStart response_data = null;
				// With no user token, no request is sent, response_data stays null and no
				// completion dialog appears.
				if( string.IsNullOrEmpty( SingletonMonoBehaviourAuto<global::Garberex.Connection.ServerConnectionManager>.Instance.user_token ) )
				{
				}
				else
				{
					global::Garberex.Connection.Service.ExpenditionStartService service = new global::Garberex.Connection.Service.ExpenditionStartService();
					service.request.expendition_id = expenditionData.id;
					service.request.user_mitama_id = mitamaData.id;
					// The callback stores the start result, which is read only after the Request
					// coroutine has completed.
					service.ServiceCallBack += (_sender, e) =>
					{
						ExpenditionStartService sender = _sender as ExpenditionStartService;
						response_data = sender.response.expenditionStart.data;
					};
					if( SingletonMonoBehaviourAuto<global::Garberex.Connection.ServerConnectionManager>.Instance )
					{
						yield return SingletonMonoBehaviourAuto<global::Garberex.Connection.ServerConnectionManager>.Instance.Request<global::Garberex.Connection.Model.ExpenditionStart>( service );
					}
				}

				// The completion dialog appears only when the callback delivered data, and
				// OnComplate waits until the player closes that dialog.
				if(  response_data != null
					 && _ComplateDialogPrefab )
				{
					GameObject dialog_go = NGUITools.AddChild( gameObject, _ComplateDialogPrefab );
					if( null != dialog_go )
					{
						ExpenditionStartDialog dialog = dialog_go.GetComponent<ExpenditionStartDialog>();
						if( null != dialog )
						{
							dialog.OnClose += () =>
							{
								dialog.Close();
								OnComplate( response_data.status, mitamaData );
							};
							dialog.Open( this, response_data.status );
						}
					}
				}
			}
			// Cleared once the whole attempt is over, whether or not a request went out, so the
			// ready dialog can be opened again.
			_is_running_connect_expendition_done = false;
		}

		private void setOrderBy( UserMitamaGrid.OrderBy orderBy )
		{
			if( null == CacheUserMitamaGrid )
			{
				return;
			}

			CacheUserMitamaGrid.setOrderBy( orderBy, true, false );

			updateOrderByView();
		}

		private void updateOrderByView()
		{
			if( null == CacheUserMitamaGrid )
			{
				return;
			}

			if( _OrderUpButton )
			{
				// The button for the active direction is disabled. With Upper active, only the
				// down button can be pressed.
				_OrderUpButton.isEnabled = !( CacheUserMitamaGrid.CurrentOrderby == UserMitamaGrid.OrderBy.Upper );
			}
			if( _OrderDownButton )
			{
				_OrderDownButton.isEnabled = !( CacheUserMitamaGrid.CurrentOrderby == UserMitamaGrid.OrderBy.Lower );
			}
		}
	}
}
