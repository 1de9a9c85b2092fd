/*
 * A yes/no dialog about an expedition in progress. It shows the place, the enemy, the mitama's
 * name, level and icon, and a countdown to the expedition's end. The submit and cancel buttons
 * raise OnSelect with true or false. The caller decides what follows and calls Close, which plays
 * the closing tween and destroys the dialog through the DialogAction on the same object.
 */
using UnityEngine;
using System;

using Garberex.Connection.Model.Common;
using Garberex.Tween;

namespace Garberex.Scene.Expendition.Dialog
{
	[RequireComponent(typeof(DialogAction))]
	public class ExpenditionCancelDialog : MonoBehaviour
	{
		[SerializeField] private UILabel _ExpenditionPlaceLabel = null;
		[SerializeField] private UILabel _EnemyNameLabel = null;
		[SerializeField] private UILabel _RemainTimeLabel = null;
		[SerializeField] private UILabel _MitamaNameLabel = null;
		[SerializeField] private UILabel _MitamaLevelLabel = null;
		[SerializeField] private UIButton _SubmitButton = null;
		[SerializeField] private UIButton _CancelButton = null;
		[SerializeField] private UITexture _MitamaIconTexture = null;


		private DialogAction _cache_dialog_action = null;
		public DialogAction CacheDialogAction
		{
			get
			{
				return _cache_dialog_action ?? ( _cache_dialog_action = GetComponent<DialogAction>() );
			}
		}

		private ExpenditionStatus _expendition_status_data = null;
		public ExpenditionStatus ExpenditionStatusData { get { return _expendition_status_data; } }

		/// <summary>
		/// Seconds left until the next refresh of the time label. updateTime resets it to one
		/// second.
		/// </summary>
		private float _elapsed_time = 0.0f;
		public System.Action<bool> OnSelect = (a) => { };

		private void Start()
		{
			if( _SubmitButton )
			{
				EventDelegate.Add( _SubmitButton.onClick, () =>
				{
					OnSelect( true );
				});
			}

			if( _CancelButton )
			{
				EventDelegate.Add( _CancelButton.onClick, () =>
				{
					OnSelect( false );
				});
			}
		}

		private void Update()
		{
			_elapsed_time -= Time.deltaTime;
			// Refreshes the remaining time roughly once per second rather than on every frame.
			if( _elapsed_time <= 0.0f )
			{
				updateTime( Time.deltaTime );
			}
		}

		/// <summary>
		/// expenditionStatus, its expendition and its mitama must all be non-null, because they are
		/// read directly.
		/// </summary>
		public void Open( BasePanel parent, ExpenditionStatus expenditionStatus )
		{
			_expendition_status_data = expenditionStatus;

			if( _ExpenditionPlaceLabel )
			{
				_ExpenditionPlaceLabel.text = _expendition_status_data.expendition.place_name;
			}
			if( _EnemyNameLabel )
			{
				_EnemyNameLabel.text = _expendition_status_data.expendition.enemy_name;
			}
			if( _MitamaNameLabel )
			{
				_MitamaNameLabel.text = _expendition_status_data.mitama.mitama.name;
			}
			if( _MitamaLevelLabel )
			{
				_MitamaLevelLabel.text = "Lv." + _expendition_status_data.mitama.level.ToString();
			}

			if( null != _MitamaIconTexture && parent && parent.MitamaIconCache )
			{
				_MitamaIconTexture.mainTexture = parent.MitamaIconCache.Get( _expendition_status_data.mitama );
			}
			
			// Fills the time label at once and starts the one-second refresh cycle.
			updateTime( 0.0f );

			if( CacheDialogAction )
			{
				CacheDialogAction.OpenTween();
			}
		}

		public void Close()
		{
			if( CacheDialogAction )
			{
				CacheDialogAction.CloseTweenWithDestroy();
			}
		}

		private void updateTime( float dt )
		{
			if( ExpenditionStatusData == null )
			{
				return;
			}

			// The time left is measured against the local DateTime.Now.
			System.TimeSpan diff_time = ExpenditionStatusData.EndedAt - System.DateTime.Now;
			
			if( _RemainTimeLabel )
			{
				// A finished expedition shows an empty time label instead of a countdown.
				if( ExpenditionStatusData.isComplate )
				{
					_RemainTimeLabel.text = string.Empty;
				}
				else
				{
					// Hours are total hours and do not wrap at 24. With 90,125 seconds left, this
					// gives 25 hours, 1502 % 60 = 2 minutes and 90125 % 60 = 5 seconds, so the
					// label shows 25:02:05.
					_RemainTimeLabel.text = string.Format( "{0:D2}:{1:D2}:{2:D2}", (int)diff_time.TotalHours, (int)diff_time.TotalMinutes % 60, (int)diff_time.TotalSeconds % 60 );
				}
			}
			
			_elapsed_time = 1.0f;
		}
	}
}
