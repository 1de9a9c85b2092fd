/*
 * Fills one entry of the expedition destination list with the destination name, enemy name,
 * strength text, enemy icon, attribute sprite and up to five drop item icons. DestinationListPanel
 * loads the enemy and item icon caches first, because this view reads from them. It then runs
 * OnInitialize as a coroutine on each entry and subscribes to OnSelect. The submit button raises
 * OnSelect with the stored expedition data.
 */
using UnityEngine;
using System;
using System.Collections;

using Garberex.Connection.Model.Common;
using Garberex.Const;
using Garberex.Scene.Expendition.Common;

namespace Garberex.Scene.Expendition.DestinationList
{
	public class DestinationViewCtrl : MonoBehaviour
	{
		[SerializeField] private UIButton _SubmitButton = null;
		[SerializeField] private UILabel _ExpenditionLabel = null;
		[SerializeField] private UILabel _EnemyNameLabel = null;
		[SerializeField] private UISprite _EnemyAttrIconSprite = null;
		[SerializeField] private UILabel _StrengthLabel = null;
		[SerializeField] private UITexture _EnemyIconTexture = null;
		[SerializeField] private UIGrid _ItemIconContainer = null;
		[SerializeField] private GameObject _ItemIconPrefab = null;
		
		public global::Garberex.Connection.Model.Common.Expendition ExpenditionData { get; private set; }

		/// <summary>
		/// Starts as an empty lambda, so the button handler can invoke it without a null check even
		/// when nobody has subscribed.
		/// </summary>
		public System.Action<global::Garberex.Connection.Model.Common.Expendition> OnSelect = (a) => { };

		private void Start()
		{
			if( _SubmitButton )
			{
				EventDelegate.Add( _SubmitButton.onClick, () =>
				{
					OnSelect( ExpenditionData );
				});
			}
		}

		public IEnumerator OnInitialize( DestinationListPanel parent, global::Garberex.Connection.Model.Common.Expendition expenditionData )
		{
			ExpenditionData = expenditionData;
			// A null expedition is still stored and the view is left unfilled, so a later tap
			// raises OnSelect with null.
			if( ExpenditionData == null )
			{
				yield break;
			}
			
			if( _ExpenditionLabel )
			{
				_ExpenditionLabel.text = expenditionData.name;
			}

			if( _EnemyNameLabel )
			{
				_EnemyNameLabel.text = expenditionData.enemy_name;
			}

			if( _StrengthLabel )
			{
				_StrengthLabel.text = ConstExpendition.GetStrengthText( expenditionData.strength );
			}

			if( _EnemyIconTexture )
			{
				_EnemyIconTexture.mainTexture = parent.DemoniconCache.Get( expenditionData.icon_id );
			}

			if( _EnemyAttrIconSprite )
			{
				string attrIcon = string.Empty;
				// The numeric attr is cast to the enum, and any value outside the named cases gets
				// the same sprite as None.
				switch( (ConstCommon.AttrType)expenditionData.attr )
				{
					case ConstCommon.AttrType.Sin: attrIcon = "icon_sin"; break;
					case ConstCommon.AttrType.Gi: attrIcon = "icon_gi"; break;
					case ConstCommon.AttrType.Tai: attrIcon = "icon_tai"; break;
					case ConstCommon.AttrType.All: attrIcon = "icon_zen"; break;
					case ConstCommon.AttrType.None: default: attrIcon = "icon_mu"; break;
				}
				_EnemyAttrIconSprite.spriteName = attrIcon;
			}

			if( _ItemIconContainer && _ItemIconPrefab && expenditionData.main_drops != null )
			{
				int count = 0;
				Debug.Log( "アイテムアイコン生成" );
				foreach( var drop_item in expenditionData.main_drops )
				{
					ItemIconViewCtrl view = ItemIconViewCtrl.Create( _ItemIconContainer.gameObject, _ItemIconPrefab );
					if( null == view )
					{
						continue;
					}
					
					view.Initialize( drop_item.item, parent.ItemIconCache );
					view.CacheTransform.localScale = Vector3.one * 0.48f;

					// The count rises only for views that were actually created, so at most five
					// icons are shown. With seven drops, the loop stops right after the fifth
					// icon.
					if( 5 <= ++count )
					{
						break;
					}
				}

				// Lays out the newly added icons once, after all of them exist.
				_ItemIconContainer.Reposition();
			}
		}
	}
}
