/*
 * Displays one dropped item as an icon, a name and a count, and can switch to a locked look that
 * hides them behind lock and mask sprites. DropViewCtrl creates it and calls Initialize, after
 * which SetLocked toggles between the two looks.
 */
using Garberex.Connection.Model.Common;
using UnityEngine;

namespace Garberex.UI.DropItem
{
	public class DropItemViewCtrl : MonoBehaviour
	{
		[SerializeField]
		private UITexture _IconTexture;

		[SerializeField]
		private UILabel _NameLabel;

		[SerializeField]
		private UILabel _NumLabel;


		[SerializeField]
		private UISprite _LockIconSprite;

		[SerializeField]
		private UISprite _MaskIconSprite;

		private Transform _cache_transform;
		public Transform CacheTransform
		{
			get
			{
				return this._cache_transform ?? (this._cache_transform = base.transform);
			}
		}


		private Item _item_data;
		public Item ItemData
		{
			get
			{
				return this._item_data;
			}
		}

		private bool _is_locked;
		public bool isLocked
		{
			get
			{
				return this._is_locked;
			}
		}
		public void SetLocked(bool value, bool force = false)
		{
			// Visuals are reapplied only when the state changes or force is set. Initialize forces
			// it because a view created unlocked matches the default state and would otherwise
			// never be set up.
			if(force || this.isLocked != value)
			{
				this._is_locked = value;

				if(this._IconTexture)
				{
					this._IconTexture.enabled = !this.isLocked;
				}
				if(this._LockIconSprite)
				{
					NGUITools.SetActive(this._LockIconSprite.gameObject,this.isLocked);
				}

				if(this._MaskIconSprite)
				{
					NGUITools.SetActive(this._MaskIconSprite.gameObject,this.isLocked);
				}

				if(this._NameLabel)
				{
					if(this.isLocked)
					{
						// Locked items show a fixed placeholder name and an empty count.
						this._NameLabel.text = "？？？";
					}
					else
					{
						this._NameLabel.text = this._item_data.name;
					}
				}
				if(this._NumLabel)
				{
					if(this.isLocked)
					{
						this._NumLabel.text = string.Empty;
					}
					else
					{
						this._NumLabel.text = "x"+this._item_data.num;
					}
				}
			}
		}


		public bool Initialize(DropViewCtrl parent, Item itemData, bool isLock)
		{
			if(itemData == null)
			{
				// A null item leaves the view untouched and reports failure.
				return false;
			}
			this._item_data = itemData;
			if(this._IconTexture && parent && parent.CacheItemIcon)
			{
				this._IconTexture.mainTexture = parent.CacheItemIcon.Get(this.ItemData);
			}

			if(this._NameLabel)
			{
				this._NameLabel.text = itemData.name;
			}
			if(this._NumLabel)
			{
				this._NumLabel.text = "x"+itemData.num;
			}
			if(this._MaskIconSprite)
			{
				// Items of type 2 get a different gray mask sprite from all other types.
				if(this.ItemData.type == 2)
				{
					this._MaskIconSprite.spriteName = "item_gray2";
				}
				else
				{
					this._MaskIconSprite.spriteName = "item_gray1";
				}
			}
			this.SetLocked(isLock, true);

			return true;
		}


	}
}
