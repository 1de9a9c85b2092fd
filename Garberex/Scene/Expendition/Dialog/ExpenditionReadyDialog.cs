/*
 * Shows a confirmation before a mitama is sent on an expedition. Open fills the expedition part
 * (name, enemy, attribute sprite, strength, base duration, proficiency, enemy icon) and the mitama
 * part (name, level, icon) independently. It skips either block when its argument is null, then
 * calls OpenTween. Submit and Cancel, wired in Start, report true or false through OnSelect;
 * closing is left to the listener, through Close.
 */
using UnityEngine;
using Garberex.Connection.Model.Common;
using Garberex.Scene.Expendition.Common;
using Garberex.Utility;
using Garberex.Tween;
using Garberex.Connection.Model;
using Garberex.Const;

namespace Garberex.Scene.Expendition.Dialog
{
	[RequireComponent( typeof( DialogAction ) )]
	/// <summary>
	/// 遠征Ready詳細ダイアログ.
	/// </summary>
	public class ExpenditionReadyDialog : MonoBehaviour
	{
		[SerializeField]
		UIButton _SubmitButton;
		[SerializeField]
		UIButton _CancelButton;
		[SerializeField]
		UILabel _ExpenditionName;
		[SerializeField]
		UILabel _ExpenditionEnemyName;
		[SerializeField]
		UILabel _ExpenditionStrengthName;
		[SerializeField]
		UISprite _EnemyAttrIconSprite;
		[SerializeField]
		UILabel _MitamaNameLabel;
		[SerializeField]
		UILabel _MitamaLevelLabel;
		[SerializeField]
		UILabel _RemainTimeLabel;
		[SerializeField]
		UILabel _ProficiencyLabel;
		[SerializeField]
		UITexture _MitamaIconTexture;
		[SerializeField]
		UITexture _EnemyIconTexture;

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
		/// The default no-op handler lets the buttons call Invoke before any listener is assigned.
		/// </summary>
		public System.Action<bool> OnSelect = ( bool a ) => {};

		// Use this for initialization
		void Start()
		{
			if ( this._SubmitButton )
			{
				EventDelegate.Add( this._SubmitButton.onClick, () => {
					this.OnSelect.Invoke( true );
				} );
			}
			if ( this._CancelButton )
			{
				EventDelegate.Add( this._CancelButton.onClick, () => {
					this.OnSelect.Invoke( false );
				} );
			}
		}

		/// <summary>
		/// Open the specified parent and expenditionData.
		/// </summary>
		public void Open( BasePanel parent, Connection.Model.Common.Expendition expenditionData, UserMitama mitamaData )
		{
			// A null expedition leaves every expedition label and icon as it was, but the mitama
			// block and OpenTween still run.
			if ( expenditionData != null )
			{
				if ( this._ExpenditionName )
				{
					this._ExpenditionName.text = expenditionData.name;
				}
				if ( this._ExpenditionEnemyName )
				{
					this._ExpenditionEnemyName.text = expenditionData.enemy_name;
				}
				if ( this._EnemyAttrIconSprite )
				{
					string attrIcon = string.Empty;
					// Values other than Sin, Gi, Tai and All, including None, use the icon_mu
					// sprite.
					switch ( ( Garberex.Const.ConstCommon.AttrType )expenditionData.attr )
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
				if ( this._ExpenditionStrengthName )
				{
					this._ExpenditionStrengthName.text = Garberex.Const.ConstExpendition.GetStrengthText( expenditionData.strength );
				}
				if ( this._RemainTimeLabel)
				{
					// base_required_time is split by integer division into hours, minutes and
					// seconds. For 3725, 3725/60/60 = 1, 3725/60 % 60 = 62 % 60 = 2 and 3725 % 60
					// = 5, shown as 01:02:05. It is a fixed duration, not a countdown, so it is
					// never refreshed.
					this._RemainTimeLabel.text = string.Format(
						"{0:D2}:{1:D2}:{2:D2}"
						,expenditionData.base_required_time / 60 / 60
						,expenditionData.base_required_time / 60 % 60
						,expenditionData.base_required_time % 60
					);
				}
				if ( this._ProficiencyLabel )
				{
					this._ProficiencyLabel.text = expenditionData.proficiency.ToString();
				}
				if ( null != this._EnemyIconTexture
					&& parent
					&& parent.MitamaIconCache )
				{
					this._EnemyIconTexture.mainTexture = parent.DemoniconCache.Get( expenditionData.icon_id );
				}
			}

			// A null mitama leaves the mitama labels and icon untouched.
			if ( mitamaData != null )
			{
				if ( this._MitamaNameLabel )
				{
					this._MitamaNameLabel.text = mitamaData.mitama.name;
				}
				if ( this._MitamaLevelLabel )
				{
					this._MitamaLevelLabel.text = "Lv." + mitamaData.level.ToString();
				}
				if ( null != this._MitamaIconTexture
					&& parent
					&& parent.MitamaIconCache )
				{
					// The icon is looked up with the whole UserMitama record rather than a bare
					// id.
					this._MitamaIconTexture.mainTexture = parent.MitamaIconCache.Get( mitamaData );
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
