/*
 * Builds a grid of DropItemViewCtrl children from a list of items. When the items are not locked,
 * it plays a staggered pop-in in which each item scales up and spins about the Y axis with a
 * sound. The item views read their icons through CacheItemIcon, which goes through the controller
 * that Initialize stores first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Garberex.Assets;
using Garberex.Audio;
using Garberex.Connection.Model.Common;
using UnityEngine;

namespace Garberex.UI.DropItem
{

	public class DropViewCtrl : MonoBehaviour
	{
		[SerializeField]
		protected float _ItemShowTime;

		[SerializeField]
		protected float _ItemShowDelayTime;


		[SerializeField]
		private UIGrid _ItemViewGrid;

		[SerializeField]
		private GameObject _ItemViewPrefab;

		[SerializeField]
		private GameObject _NoItemBar;

		private Transform _cache_transform;
		public Transform CacheTransform
		{
			get
			{
				return this._cache_transform ?? (this._cache_transform = base.transform);
			}
		}


		private IDropViewController _controller;

		protected IDropViewController Controller
		{
			get
			{
				return this._controller;
			}
		}

		public ItemIconCache CacheItemIcon
		{
			get
			{
				return this.Controller.CacheItemIcon;
			}
		}

		private List<DropItemViewCtrl> _drop_items = new List<DropItemViewCtrl>();
		protected List<DropItemViewCtrl> DropItems
		{
			get
			{
				return this._drop_items;
			}
		}

		public virtual void Initialize(IDropViewController controller, List<Item> dropItems, bool isLock)
		{
			this._controller = controller;
			// Nothing is built unless both the grid and the prefab are assigned; an empty list
			// shows the no-item bar instead.
			if(this._ItemViewGrid && this._ItemViewPrefab)
			{
				if(dropItems.Count == 0) {
					if (this._NoItemBar != null) {
						this._NoItemBar.SetActive (true);
					}
				} else {
					if (this._NoItemBar != null) {
						this._NoItemBar.SetActive (false);
					}

					foreach(var item_data in dropItems)
					{
						GameObject drop_item = NGUITools.AddChild(this._ItemViewGrid.gameObject,this._ItemViewPrefab);
						if(null == drop_item)
						{
							continue;
						}
						var drop_item_comp = drop_item.GetComponent<DropItemViewCtrl>();
						if(null == drop_item_comp)
						{
							continue;
						}

						drop_item_comp.Initialize(this,item_data,isLock);
						this._drop_items.Add(drop_item_comp);
					}
					this._ItemViewGrid.Reposition();
				}
			}

			// Locked views skip the animation; AdditionalDropViewCtrl plays its own when it is
			// unlocked.
			if(!isLock)
			{
				base.StartCoroutine(this._process());
			}
		}


		protected IEnumerator _process()
		{
			foreach(var target in this.DropItems)
			{
				NGUITools.SetActive(target.gameObject,false);
			}
			var isPlaySE = Enumerable.Repeat(false,this.DropItems.Count).ToArray();
			float ep = 0.0f;
			// The loop runs at least one frame and ends once the last item has had its full show
			// time, e.g. 0.5 + 0.1 × 3 = 0.8 s for three items with a 0.5 show time and a 0.1
			// delay.
			do
			{
				ep += Time.deltaTime;
				for(int i=0;i<this.DropItems.Count;++i)
				{
					var target_view = this.DropItems[i];
					if(null == target_view)continue;

					// Each item starts _ItemShowDelayTime after the previous one; with a delay of
					// 0.1, the third item (i = 2) starts at 0.2 s.
					var time = ep - this._ItemShowDelayTime*i;
					if(time <= 0.0f)continue;

					NGUITools.SetActive(target_view.gameObject,true);
					if(!isPlaySE[i])
					{
						AudioManager.Instance.playSE("se07_drop_open");
						isPlaySE[i] = true;
					}

					// Normalised progress is clamped to 1; a show time of 0 gives an infinite
					// ratio, so items jump straight to their final pose.
					var t = Mathf.Min(time/this._ItemShowTime,1.0f);
					var t1 = (1-t)*(1-t);
					var t2 = 2*(1-t)*t;
					var t3 = t*t;

					// Quadratic Bezier from zero through 1.4 to one: at t = 0.5 the scale is 0 +
					// 0.7 + 0.25 = 0.95, and it rises above 1 after about t = 0.56 before settling
					// at 1. The angle is -(2t - t²)·360, ending at one full turn.
					target_view.CacheTransform.localScale = t1*Vector3.zero + t2*Vector3.one*1.4f + t3*Vector3.one;
					target_view.CacheTransform.localRotation = Quaternion.AngleAxis(t1*0-t2*360-t3*360,Vector3.up);
				}

				yield return new WaitForEndOfFrame();
			}while(ep < this._ItemShowTime+this._ItemShowDelayTime*this.DropItems.Count);
		}
	}
}
