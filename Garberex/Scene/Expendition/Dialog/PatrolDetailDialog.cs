/*
 * Shows a running patrol. Open fills the place, mitama, enemy, attribute, strength and drop icons
 * from an ExpenditionStatus, writes the time left until EndedAt at once and calls OpenTween. After
 * that, Update counts _elapsed_time down each frame and calls updateTime about once a second to
 * rewrite the remaining time. The close button, wired in Start, reports true through OnSelect and
 * leaves Close to the listener.
 */
using UnityEngine;
using Garberex.Connection.Model.Common;
using ExpenditionStatus = Garberex.Connection.Model.Common.ExpenditionStatus;
using Garberex.Scene.Expendition.Common;
using Garberex.Utility;
using Garberex.Tween;
using Garberex.Connection.Model;
using Garberex.Const;

namespace Garberex.Scene.Expendition.Dialog
{
	[RequireComponent( typeof( DialogAction ) )]
	/// <summary>
	/// パトロール詳細ダイアログ.
	/// </summary>
	public class PatrolDetailDialog : MonoBehaviour
	{
		[SerializeField]
		UIButton _CloseButton;
		[SerializeField]
		UILabel _PatrolPlaceLabel;
		[SerializeField]
		UILabel _RemainTimeLabel;
		[SerializeField]
		UILabel _EnemyNameLabel;
		[SerializeField]
		UILabel _EnemyStrengthNameLabel;
		[SerializeField]
		UITexture _EnemyIconTexture;
		[SerializeField]
		UISprite _EnemyAttrIconSprite;
		[SerializeField]
		UITexture _MitamaIconTexture;
		[SerializeField]
		UILabel _MitamaNameLabel;
		[SerializeField]
		UILabel _MitamaLevelLabel;
		[SerializeField]
		UIGrid _ItemIconContainer;
		[SerializeField]
		GameObject _ItemIconPrefab;

		private DialogAction _cache_dialog_action;
		public DialogAction CacheDialogAction
		{
			get
			{
				return this._cache_dialog_action
					?? ( this._cache_dialog_action = GetComponent<DialogAction>() );
			}
		}
		Connection.Model.Common.Expendition _expendition_data;
		public Connection.Model.Common.Expendition ExpenditionData{ get{ return this._expendition_data; } }
		/// <summary>
		/// Seconds left until the next refresh of the time label; updateTime sets it back to 1.
		/// </summary>
		private float _elapsed_time = 0.0f;
		private ExpenditionStatus _expendition_status_data;
		public ExpenditionStatus ExpenditionStatusData{ get{ return this._expendition_status_data; } }
		public System.Action<bool> OnSelect = ( bool a ) => {};

		// Use this for initialization
		void Start()
		{
			if ( this._CloseButton )
			{
				EventDelegate.Add( this._CloseButton.onClick, () => {
					this.OnSelect.Invoke( true );
				} );
			}
		}

		/// <summary>
		/// Open the specified parent and expenditionData.
		/// </summary>
		public void Open( BasePanel parent, ExpenditionStatus expenditionStatusData )
		{
			this._expendition_status_data = expenditionStatusData;

			if ( this._PatrolPlaceLabel )
			{
				this._PatrolPlaceLabel.text = ExpenditionStatusData.expendition.name;
			}
			if ( this._MitamaNameLabel )
			{
				this._MitamaNameLabel.text = ExpenditionStatusData.mitama.mitama.name;
			}
			if ( this._MitamaLevelLabel )
			{
				this._MitamaLevelLabel.text = "Lv." + ExpenditionStatusData.mitama.level.ToString();
			}
			// parent is dereferenced without a null check here and in the lines below, so Open
			// needs a non-null parent.
			if ( null != this._MitamaIconTexture
				&& parent.MitamaIconCache )
			{
				this._MitamaIconTexture.mainTexture = parent.MitamaIconCache.Get( expenditionStatusData.mitama );
			}
			if ( this._EnemyNameLabel )
			{
				this._EnemyNameLabel.text = ExpenditionStatusData.expendition.enemy_name;
			}
			if ( this._EnemyIconTexture )
			{
				this._EnemyIconTexture.mainTexture = parent.DemoniconCache.Get( ExpenditionStatusData.expendition.icon_id );
			}
			if ( this._EnemyAttrIconSprite )
			{
				string attrIcon = string.Empty;
				// None and any unlisted attribute value map to icon_mu.
				switch ( ( Garberex.Const.ConstCommon.AttrType )ExpenditionStatusData.expendition.attr )
				{
				case Garberex.Const.ConstCommon.AttrType.Sin:
					attrIcon = "icon_sin";
					break;
				case Garberex.Const.ConstCommon.AttrType.Gi:
					attrIcon = "icon_gi";
					break;
				case Garberex.Const.ConstCommon.AttrType.Tai:
					attrIcon = "icon_tai";
					break;
				case Garberex.Const.ConstCommon.AttrType.All:
					attrIcon = "icon_zen";
					break;
				case Garberex.Const.ConstCommon.AttrType.None:
				default:
					attrIcon = "icon_mu";
					break;
				}
				this._EnemyAttrIconSprite.spriteName = attrIcon;
			}
			if ( this._EnemyStrengthNameLabel )
			{
				this._EnemyStrengthNameLabel.text = Garberex.Const.ConstExpendition.GetStrengthText( ExpenditionStatusData.expendition.strength );
			}
			if ( this._ItemIconContainer && this._ItemIconPrefab )
			{
				// Creates one icon per main drop, scaled to 0.7, and skips drops whose icon could
				// not be created; Reposition then lays out the grid.
				foreach( Connection.Model.Common.Expendition.Drop drop_item in ExpenditionStatusData.expendition.main_drops )
				{
					ItemIconViewCtrl view = ItemIconViewCtrl.Create( this._ItemIconContainer.gameObject, this._ItemIconPrefab );
					if ( null == view )
					{
						continue;
					}

					view.Initialize( drop_item.item, parent.ItemIconCache );
					view.CacheTransform.localScale = Vector3.one * 0.7f;
				}
				this._ItemIconContainer.Reposition();
			}

			// Fills the time label at once and sets the countdown to one second, so Update's first
			// refresh comes about a second after opening.
			this.updateTime( 0.0f );

			if ( this.CacheDialogAction )
			{
				this.CacheDialogAction.OpenTween();
			}
		}

		/// <summary>
		/// Close this instance.
		/// </summary>
		public void Close()
		{
			if ( this.CacheDialogAction )
			{
				this.CacheDialogAction.CloseTweenWithDestroy();
			}
		}

		void Update()
		{
			// At a frame time of 0.016 s, about 63 frames pass before the counter reaches 0 and
			// the label is redrawn.
			this._elapsed_time -= Time.deltaTime;
			if ( this._elapsed_time <= 0.0f )
			{
				this.updateTime( Time.deltaTime );
			}
		}

		private void updateTime( float dt )
		{
			// Until Open sets the status, this returns without resetting _elapsed_time, so Update
			// keeps calling it every frame until data arrives.
			if ( this.ExpenditionStatusData == null )
			{
				return;
			}
			// The label is rebuilt from the clock on each call rather than from dt, so slow or
			// skipped frames do not make it drift.
			System.TimeSpan time_span = ( this.ExpenditionStatusData.EndedAt - System.DateTime.Now );
			if ( this._RemainTimeLabel )
			{
				// Once isComplate is set, the label is cleared, while the one-second refresh keeps
				// running.
				if( ExpenditionStatusData.isComplate)
				{
					this._RemainTimeLabel.text = string.Empty;
				}
				else{
					this._RemainTimeLabel.text = string.Format(
						"{0:D2}:{1:D2}:{2:D2}",
						( int )time_span.TotalHours,
						( int )time_span.TotalMinutes % 60,
						( int )time_span.TotalSeconds % 60
					);
				}
			}

			// The counter is set back to a fixed 1.0 rather than having time added to it, so any
			// overshoot from the last frame is dropped.
			this._elapsed_time = 1.0f;
		}
	}
}
