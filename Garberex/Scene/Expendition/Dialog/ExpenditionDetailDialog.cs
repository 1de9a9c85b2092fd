/*
 * Shows the details of an expedition before it is chosen. Open fills the name, enemy name,
 * strength text, enemy icon, attribute sprite and one icon per main drop, then calls OpenTween.
 * Open is an iterator, so none of this runs until it is enumerated, for example by StartCoroutine.
 * All the work happens on the first step, and the iterator then waits one frame. Submit and
 * Cancel, wired in Start, only call OnSelect with true or false, leaving Close to the listener.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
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
	/// 遠征詳細ダイアログ.
	/// </summary>
	public class ExpenditionDetailDialog : MonoBehaviour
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
		UITexture _EnemyIconTexture;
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
		/// Starts as an empty handler so the buttons can call Invoke even when nothing is
		/// subscribed; assigning a handler replaces it.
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
		public IEnumerator Open( BasePanel parent, Connection.Model.Common.Expendition expenditionData )
		{
			if ( this._ExpenditionName )
			{
				this._ExpenditionName.text = expenditionData.name;
			}
			if ( this._ExpenditionEnemyName )
			{
				this._ExpenditionEnemyName.text = expenditionData.enemy_name;
			}
			if ( this._ExpenditionStrengthName )
			{
				this._ExpenditionStrengthName.text = Garberex.Const.ConstExpendition.GetStrengthText( expenditionData.strength );
			}
			if ( this._EnemyIconTexture )
			{
				// parent is dereferenced here without a check, so Open needs a non-null parent
				// whenever this texture is assigned.
				this._EnemyIconTexture.mainTexture = parent.DemoniconCache.Get( expenditionData.icon_id );
			}
			if ( this._EnemyAttrIconSprite )
			{
				string attrIcon = string.Empty;
				// The numeric attr is cast to AttrType; None and any value not listed fall through
				// to icon_mu.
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
			if ( this._ItemIconContainer && this._ItemIconPrefab )
			{
				// Each main drop gets its own icon under the grid, and a null from Create skips
				// that drop. An empty drop list adds no icons.
				foreach( Connection.Model.Common.Expendition.Drop drop_item in expenditionData.main_drops )
				{
					ItemIconViewCtrl view = ItemIconViewCtrl.Create( this._ItemIconContainer.gameObject, this._ItemIconPrefab );
					if ( null == view )
					{
						continue;
					}

					view.Initialize( drop_item.item, parent.ItemIconCache );
					view.CacheTransform.localScale = Vector3.one * 0.7f;
				}
				// Reposition runs once, after all icons are added, so the grid lays them out in
				// one pass.
				this._ItemIconContainer.Reposition();
			}

			if ( this.CacheDialogAction )
			{
				this.CacheDialogAction.OpenTween();
			}

			// The single yield makes the caller's coroutine resume on the next frame, after
			// OpenTween has been called.
			yield return null;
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
