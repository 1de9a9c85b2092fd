/*
 * Shows one item's icon. Create instantiates a prefab under a parent with NGUITools.AddChild and
 * returns its ItemIconViewCtrl, then Initialize stores the item and sets the texture from an
 * ItemIconCache.
 */
using UnityEngine;
using Garberex.Connection.Model.Common;
using Garberex.Assets;

namespace Garberex.Scene.Expendition.Common
{
	//======================================================================
	//	定義
	//======================================================================
	public class ItemIconViewCtrl : MonoBehaviour
	{
		[SerializeField]
		private UITexture	_IconTexture = null;

		private Transform	_cache_transform = null;
		/// <summary>
		/// The Transform is fetched once and cached on first access.
		/// </summary>
		public Transform CacheTransform { get { return (this._cache_transform == null ? this._cache_transform = this.transform : this._cache_transform); } }

		private Item	_item_data = null;
		public Item ItemData { get { return this._item_data; } }

		//----------------------------------------------------------
		//	概要：作成
		//----------------------------------------------------------
		public static ItemIconViewCtrl Create(GameObject parent, GameObject prefab)
		{
			GameObject obj = NGUITools.AddChild(parent, prefab);
			if(null == obj) {
				return null;
			}
			// Returns null if the prefab has no ItemIconViewCtrl component.
			return obj.GetComponent<ItemIconViewCtrl>();
		}

		//----------------------------------------------------------
		//	概要：初期化
		//----------------------------------------------------------
		public void Initialize(Item itemData, ItemIconCache iconCache)
		{
			this._item_data = itemData;
			// The item is stored even when it is null, so ItemData always reflects the last call.
			// When either argument is null, the texture is left as it was.
			if(this._item_data == null || null == iconCache) {
				return;
			}

			if(this._IconTexture) {
				this._IconTexture.mainTexture = iconCache.Get(this._item_data);
			}
		}
	}
}
