/*
 * Builds the list of expedition destinations. OnInitialize first preloads enemy icons and drop
 * item icons into the panel's caches. It then creates one DestinationViewCtrl per expedition and
 * waits for each one to fill in turn, so every view finds its textures already loaded. Tapping an
 * entry opens a detail dialog, and confirming that dialog raises this panel's OnSelect with the
 * chosen expedition. A label is shown instead when no entry view could be created.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Garberex.Connection.Model.Common;
using Garberex.Scene.Expendition.DestinationList;
using Garberex.Scene.Expendition.Dialog;

namespace Garberex.Scene.Expendition
{
	[RequireComponent(typeof(UIPanel))]
	public class DestinationListPanel : BasePanel
	{
		[SerializeField] private UIGrid _ExpenditionContainerGrid = null;
		[SerializeField] private GameObject _ExpenditionViewPrefab = null;
		[SerializeField] private GameObject _DetailDialogPrefab = null;
		[SerializeField] private UILabel _EmptySlotLabel = null;

		public System.Action<global::Garberex.Connection.Model.Common.Expendition> OnSelect = (a) => { };
		
		protected override IEnumerator OnInitialize ()
		{
			if( DemoniconCache
				&& ExpenditionDestinationData != null
				&& ExpenditionDestinationData.expenditions != null
			)
			{
				// Enemy icon ids are deduplicated, so three destinations that share one enemy icon
				// request it only once.
				List<int> demon_ids = new List<int>();
				foreach( var expendition_data in ExpenditionDestinationData.expenditions )
				{
					if( expendition_data == null )
					{
						continue;
					}

					if( demon_ids.Contains(expendition_data.icon_id) )
					{
						continue;
					}
					demon_ids.Add( expendition_data.icon_id );
				}

				yield return DemoniconCache.Load( demon_ids.ToArray() );
			}

			if( ItemIconCache
				&& ExpenditionDestinationData != null
				&& ExpenditionDestinationData.expenditions != null
			)
			{
				// Drop items are collected without deduplication: every non-null drop item of
				// every destination is passed to the cache.
				List<Item> item_ids = new List<Item>();
				foreach( var expendition_data in ExpenditionDestinationData.expenditions )
				{
					if( expendition_data == null || expendition_data.main_drops == null )
					{
						continue;
					}
				
					foreach( var drop_item in expendition_data.main_drops )
					{
						if( drop_item.item == null )
						{
							continue;
						}

						item_ids.Add( drop_item.item );
					}
				}

				yield return ItemIconCache.Load( item_ids.ToArray() );
			}

			bool valid_view = false;
			if( ExpenditionDestinationData != null
				&& ExpenditionDestinationData.expenditions != null
				&& _ExpenditionContainerGrid
				&& _ExpenditionViewPrefab
			)
			{
				foreach( var expendition_data in ExpenditionDestinationData.expenditions )
				{
					// Null entries in the list still get a view, whose OnInitialize stops at once,
					// and such an entry still counts toward valid_view.
					GameObject target = NGUITools.AddChild( _ExpenditionContainerGrid.gameObject, _ExpenditionViewPrefab );
					if( null == target )
					{
						continue;
					}
					
					DestinationViewCtrl target_view = target.GetComponent<DestinationViewCtrl>();
					if( null == target_view )
					{
						continue;
					}

					// Waiting here fills the views one after another, in list order.
					yield return target_view.OnInitialize( this, expendition_data );
					// The handler receives this entry's data as its parameter, and every tap
					// creates a fresh dialog instance.
					target_view.OnSelect += (global::Garberex.Connection.Model.Common.Expendition expenditionData) =>
					{
						if( _DetailDialogPrefab )
						{
							GameObject dialog_go = NGUITools.AddChild( gameObject, _DetailDialogPrefab );
							if( null == dialog_go )
							{
								return;
							}

							ExpenditionDetailDialog dialog = dialog_go.GetComponent<ExpenditionDetailDialog>();
							if( null == dialog )
							{
								return;
							}

							dialog.OnSelect += (bool submit) =>
							{
								// Only a confirm is forwarded, but both answers close the dialog.
								if( submit )
								{
									OnSelect( expenditionData );
								}

								dialog.Close();
							};

							StartCoroutine( dialog.Open( this, expenditionData ) );
						}
					};

					valid_view = true;
				}

				_ExpenditionContainerGrid.Reposition();
			}

			if( _EmptySlotLabel )
			{
				// The empty label is visible exactly when no created object carried a
				// DestinationViewCtrl, which includes a null or empty list.
				NGUITools.SetActive( _EmptySlotLabel.gameObject, !valid_view );
			}

			yield return null;
		}
	}
}
