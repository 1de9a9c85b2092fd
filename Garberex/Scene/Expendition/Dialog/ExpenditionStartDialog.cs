/*
 * Shows an expedition that has just been started. Open copies the place, enemy, mitama name, level
 * and icon from the ExpenditionStatus and writes the time left until EndedAt, then calls
 * OpenTween. The remaining time is computed once in Open and does not count down afterwards. The
 * submit button, wired in Start, only calls OnClose.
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
	public class ExpenditionStartDialog : MonoBehaviour
	{
		/// <summary>
		/// Has no default value and is invoked directly on submit, so it must be assigned before
		/// the button can be pressed.
		/// </summary>
		public System.Action OnClose;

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
				EventDelegate.Add( this._SubmitButton.onClick, () => {
					this.OnClose.Invoke();
				} );
			}
		}

		/// <summary>
		/// Open the specified parent and expenditionData.
		/// </summary>
		public void Open( BasePanel parent, ExpenditionStatus expenditionStatusData )
		{
			// Stored first because the later lines and the public property read the status back
			// through it.
			this._expendition_status_data = expenditionStatusData;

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
			if ( null != this._MitamaIconTexture 
				&& parent
				&& parent.MitamaIconCache )
			{
				this._MitamaIconTexture.mainTexture = parent.MitamaIconCache.Get( this._expendition_status_data.mitama );
			}

			// With 2 h 0 min 45 s left, TotalHours 2.01 gives 2, TotalMinutes 120.75 gives 120 %
			// 60 = 0 and TotalSeconds 7245 % 60 = 45, so the label reads 02:00:45.
			System.TimeSpan time_span = ( ExpenditionStatusData.EndedAt - System.DateTime.Now );
			if ( this._RemainTimeLabel )
			{
				// A finished status shows an empty time instead of a remaining time.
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
