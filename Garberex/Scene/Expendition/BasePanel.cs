/*
 * Base class for the expendition screen's panels, each driven by ExpenditionScene. Initialize
 * stores the parent scene and hides the UIPanel by setting its alpha to 0. It then waits for the
 * subclass's OnInitialize coroutine, shows the panel again and plays a slide-in if a
 * PanelSlideAction is attached. The data and icon-cache properties forward to the parent scene, so
 * they only return its values after Initialize has run. Dispose plays the slide-out when possible
 * and destroys the GameObject afterwards.
 */
using System.Collections;
using UnityEngine;
using Garberex.Assets;
using Garberex.Connection.Model;
using Garberex.Tween;

namespace Garberex.Scene.Expendition
{
	//======================================================================
	//	定義
	//======================================================================
	[RequireComponent(typeof(UIPanel))]
	public abstract class BasePanel : MonoBehaviour
	{
		private UIPanel			_cache_panel = null;
		public UIPanel CachePanel
		{
			get
			{
				// The GetComponent lookup runs once and is then cached. Because Unity's == treats
				// a destroyed component as null, the lookup runs again if the cached component was
				// destroyed.
				return (_cache_panel == null ? _cache_panel = GetComponent<UIPanel>() : _cache_panel);
			}
		}

		private ExpenditionScene	_parent_scene = null;
		public ExpenditionScene ParentScene { get { return _parent_scene; } }

		/// <summary>
		/// Unlike the data properties below, these three have no null check, so they need
		/// Initialize to have set the parent scene.
		/// </summary>
		public MitamaIconCache MitamaIconCache { get { return this.ParentScene.CacheMitamaIcon; } }
		public ItemIconCache ItemIconCache { get { return this.ParentScene.CacheItemIcon; } }
		public DemoniconCache DemoniconCache { get { return this.ParentScene.CacheDemonIcon; } }
		/// <summary>
		/// These return null until a parent scene is set, so subclasses must handle null data.
		/// </summary>
		protected ExpenditionStatus ExpenditionStatusData { get { return (this.ParentScene == null ? null : this.ParentScene.ExpenditionStatusData); } }
		protected ExpenditionDestination ExpenditionDestinationData { get { return (this.ParentScene == null ? null : this.ParentScene.ExpenditionDestinationData); } }
		protected MitamaList MitamaListData { get { return (this.ParentScene == null ? null : this.ParentScene.MitamaListData); } }
		protected ExpenditionIncreaseMaxInfo ExpenditionIncreaseMaxInfo { get { return (this.ParentScene == null ? null : this.ParentScene.ExpenditionIncreaseMaxInfo); } }

		//----------------------------------------------------------
		//	概要：初期化
		//----------------------------------------------------------
		public IEnumerator Initialize(ExpenditionScene parentScene)
		{
			// 親シーン設定
			_parent_scene = parentScene;

			// 初期化前は非表示に
			if(CachePanel) {
				// The panel stays invisible while OnInitialize fills it, so half-built content
				// never shows.
				CachePanel.alpha = 0.0f;
			}

			// 子クラスオリジナル
			yield return StartCoroutine(OnInitialize());

			// 初期化完了したら表示
			if(CachePanel) {
				CachePanel.alpha = 1.0f;
			}
			// The slide-in starts only after the panel is visible again.
			PanelSlideAction ps = GetComponent<PanelSlideAction>();
			if(ps) {
				ps.ShowPanelAction();
			}
			yield return null;
		}

		/// <summary>
		/// The default implementation just waits one frame.
		/// </summary>
		protected virtual IEnumerator OnInitialize() { yield return null; }

		//----------------------------------------------------------
		//	概要：破棄
		//----------------------------------------------------------
		public void Dispose()
		{
			PanelSlideAction ps = GetComponent<PanelSlideAction>();
			if(ps) {
				// Destruction waits for the close callback so the slide-out animation can finish
				// first.
				ps.ClosePanelAction(() => {
					Destroy(gameObject);
				});
			} else {
				Destroy(gameObject);
			}
		}

	}
}
