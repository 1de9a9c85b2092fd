/*
 * Shows the outcome of one expedition status. Open copies the place, enemy name, mitama name,
 * level and icon, and the time left from the given ExpenditionStatus into whichever labels and
 * textures are assigned. It then calls OpenTween on the DialogAction of the same object. The
 * submit button, wired in Start, calls Close, which calls CloseTweenWithDestroy. Open keeps the
 * status so ExpenditionStatusData can be read afterwards.
 */
using UnityEngine;
using Garberex.Connection.Model.Common;
using Garberex.Utility;
using Garberex.Const;
using Garberex.Tween;

namespace Garberex.Scene.Expendition.Dialog
{
	[RequireComponent( typeof( DialogAction ) )]
	/// <summary>
	/// 遠征詳細ダイアログ.
	/// </summary>
	public class ExpenditionComplateDialog : MonoBehaviour
	{
		[SerializeField]
		UILabel _ExpenditionPlaceLabel;
		[SerializeField]
		UILabel _EnemyNameLabel;
		[SerializeField]
		UILabel _RemainTimeLabel;
		[SerializeField]
		UILabel _MitamaNameLabel;
		[SerializeField]
		UILabel _MitamaLevelLabel;
		[SerializeField]
		UIButton _SubmitButton;
		[SerializeField]
		UITexture _MitamaIconTexture;

		/// <summary>
		/// Filled on the first read of CacheDialogAction; RequireComponent makes sure the component
		/// exists on this object.
		/// </summary>
		private DialogAction _cache_dialog_action;
		public DialogAction CacheDialogAction
		{
			get
			{
				return this._cache_dialog_action
					?? ( this._cache_dialog_action = GetComponent<DialogAction>() );
			}
		}
		ExpenditionStatus _expendition_status_data;
		public ExpenditionStatus ExpenditionStatusData{ get{ return this._expendition_status_data; } }

		// Use this for initialization
		void Start()
		{
			if ( this._SubmitButton )
			{
				// Submit runs Close directly; this dialog reports no choice to a caller.
				EventDelegate.Add( this._SubmitButton.onClick, () => {
					this.Close();
				} );
			}
		}

		/// <summary>
		/// Open the specified parent and expenditionData.
		/// </summary>
		public void Open( BasePanel parent, ExpenditionStatus expenditionStatus )
		{
			this._expendition_status_data = expenditionStatus;

			if ( this._ExpenditionPlaceLabel )
			{
				this._ExpenditionPlaceLabel.text = this._expendition_status_data.expendition.place_name;
			}
			if ( this._EnemyNameLabel )
			{
				this._EnemyNameLabel.text = this._expendition_status_data.expendition.enemy_name;
			}
			if ( this._MitamaNameLabel )
			{
				this._MitamaNameLabel.text = this._expendition_status_data.mitama.mitama.name;
			}
			if ( this._MitamaLevelLabel )
			{
				this._MitamaLevelLabel.text = "Lv." + this._expendition_status_data.mitama.level.ToString();
			}
			// The icon is set only when the parent panel and its icon cache exist; otherwise the
			// texture keeps what it had.
			if ( null != this._MitamaIconTexture 
				&& parent
				&& parent.MitamaIconCache )
			{
				this._MitamaIconTexture.mainTexture = parent.MitamaIconCache.Get( this._expendition_status_data.mitama );
			}

			// With 1 h 5 min 30 s left, TotalHours 1.09 gives 1, TotalMinutes 65.5 gives 65 % 60 =
			// 5 and TotalSeconds 3930 % 60 = 30, so the text is 01:05:30. Hours above 99 print
			// more digits.
			System.TimeSpan time_span = ( ExpenditionStatusData.EndedAt - System.DateTime.Now );
			if ( this._RemainTimeLabel )
			{
				// A finished expedition shows no time at all.
				if( ExpenditionStatusData.isComplate )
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
	}
}
