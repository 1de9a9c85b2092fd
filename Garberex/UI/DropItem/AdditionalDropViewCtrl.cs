/*
 * Presents a drop group that stays locked behind a cost until it is unlocked, then reveals its
 * items with an effect and a pop-in animation. Views can be chained: a view that watches another
 * only gets an enabled select button once the watched view raises OnUnlock from its own Unlock
 * call. The select button reports this view through OnSelect, and Unlock then runs _processUnlock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Garberex.Audio;
using Garberex.Connection.Model.Common;
using UnityEngine;

namespace Garberex.UI.DropItem
{
	public class AdditionalDropViewCtrl : DropViewCtrl
	{
		[SerializeField]
		private UIButton _SelectButton;

		[SerializeField]
		private UILabel _NeedCostLabel;

		[SerializeField]
		private GameObject _UnlockEffect;

		/// <summary>
		/// Another additional view that must be unlocked before this one can be selected; null
		/// means there is no dependency.
		/// </summary>
		private AdditionalDropViewCtrl _watch_drop_view;

		public System.Action<AdditionalDropViewCtrl> OnSelect=(AdditionalDropViewCtrl a)=>{};

		public System.Action OnUnlock=()=>{};

		public bool isLocked { get; private set; }

		public int NeedCost { get; private set; }

		private void Start()
		{
			if(this._SelectButton)
			{
				EventDelegate.Add(
					this._SelectButton.onClick,
					()=>
					{
						// Only a still-locked view can be selected, so clicks are ignored when the
						// cost was 0 (isLocked never set) or the view is already unlocked.
						if(!isLocked)return;
						if(this._watch_drop_view && this._watch_drop_view.isLocked)return;
						OnSelect(this);
					});
			}
		}

		public virtual void Initialize(IDropViewController controller, List<Item> dropItems, int costValue, bool forceLock, AdditionalDropViewCtrl watchDropView = null)
		{
			// Items are always created locked, which also stops the base class from starting its
			// own reveal animation.
			base.Initialize(controller,dropItems,true);
			this._watch_drop_view = watchDropView;
			this.NeedCost = costValue;

			if(forceLock)
			{
				this._SelectButton.isEnabled = false;
			}
			else
			if(this._watch_drop_view)
			{
				// Enables this button when the watched view unlocks, so for views A then B, B
				// stays disabled until A.Unlock runs.
				this._watch_drop_view.OnUnlock+=()=>
				{
					if(this._SelectButton)
					{
						this._SelectButton.isEnabled = true;
					}
				};
				this._SelectButton.isEnabled = false;
			}
			else
			{
				this._SelectButton.isEnabled = true;
			}

			if(0 < this.NeedCost)this.isLocked = true;

			if(this._NeedCostLabel)
			{
				this._NeedCostLabel.text=string.Format("x{0}",this.NeedCost);
			}
		}

		public void Unlock(List<Item> dropItems,int[] newAcquiredItems)
		{
			// The coroutine runs synchronously up to its first yield, so the effect is spawned
			// before OnUnlock is raised, and the items are revealed 0.6 s later.
			base.StartCoroutine(this._processUnlock());

			this.isLocked = false;
			if(this._SelectButton)
			{
				this._SelectButton.isEnabled =false;
			}
			this.OnUnlock();
		}


		protected IEnumerator _processUnlock()
		{
			if(this._UnlockEffect)
			{
				GameObject effect = GameObject.Instantiate(this._UnlockEffect) as GameObject;
				if(effect)
				{
					effect.transform.parent = this.CacheTransform;
					effect.transform.localPosition = Vector3.zero;
					effect.transform.localScale = effect.transform.localScale*2;

					Renderer[] renderers = effect.GetComponentsInChildren<Renderer>();
					foreach(Renderer render in renderers)
					{
						render.material.renderQueue = 4000;
					}
					NGUITools.SetLayer(
						effect,
						this.gameObject.layer);

					GameObject.Destroy(effect,1.0f);
				}
			}

			yield return new WaitForSeconds(0.6f);

			foreach(var target_view in this.DropItems)
			{
				target_view.SetLocked(false);
			}

			var isPlaySE = Enumerable.Repeat(false,this.DropItems.Count).ToArray();
			float ep = 0.0f;
			do
			{
				ep += Time.deltaTime;
				for(int i=0;i<this.DropItems.Count;++i)
				{
					var target_view = this.DropItems[i];
					if(null == target_view)continue;

					var time = ep - this._ItemShowDelayTime*i;
					if(time <= 0.0f)continue;

					NGUITools.SetActive(target_view.gameObject,true);
					if(!isPlaySE[i])
					{
						AudioManager.Instance.playSE("se07_drop_open");
						isPlaySE[i] = true;
					}

					// Unlike the base animation, the scale starts at one, so at t = 0.5 it is 0.25
					// + 0.7 + 0.25 = 1.2, a swell that settles back to 1.
					var t = Mathf.Min(time/this._ItemShowTime,1.0f);
					var t1 = (1-t)*(1-t);
					var t2 = 2*(1-t)*t;
					var t3 = t*t;

					target_view.CacheTransform.localScale = t1*Vector3.one + t2*Vector3.one*1.4f + t3*Vector3.one;
					target_view.CacheTransform.localRotation = Quaternion.AngleAxis(t1*0-t2*360-t3*360,Vector3.up);
				}

				yield return new WaitForEndOfFrame();
			}while(ep < this._ItemShowTime+this._ItemShowDelayTime*this.DropItems.Count);
		}
	}
}
