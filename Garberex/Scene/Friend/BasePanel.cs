/*
 * Shared lifecycle for the friend scene's panels. Initialize stores the parent scene and param and
 * keeps the panel invisible while the subclass's OnInitialize coroutine builds its content. It
 * then shows the panel and plays the APanelAction show animation. Dispose hands destruction to the
 * close animation, and OnBack is a hook that subclasses extend.
 */
using System.Collections;
using UnityEngine;
using Garberex.Tween;

namespace Garberex.Scene.Friend
{
	[RequireComponent(typeof(UIPanel))]
	public abstract class BasePanel : MonoBehaviour 
	{
		/// <summary>共通ビュー表示</summary>
		[SerializeField]
		private bool _ShowCommonView = true;
		/// <summary>共通ビュー表示</summary>
		public bool isShowCommonView
		{
			get { return _ShowCommonView; }
		}

		private UIPanel _cache_panel;
		/// <summary>UIPanelキャッシュ</summary>
		public UIPanel CachePanel
		{
			get{ return _cache_panel ?? (_cache_panel = GetComponent<UIPanel>()); }
		}
		
		private APanelAction _cache_panel_action;
		/// <summary>APanelActionキャッシュ</summary>
		public APanelAction CachePanelAction
		{
			get{ return _cache_panel_action ?? (_cache_panel_action = GetComponent<APanelAction>()); }
		}

		/// <summary>親シーンを保持する</summary>
		private FriendScene _parent_scene;
		/// <summary>親シーン</summary>
		public FriendScene ParentScene
		{
			get { return _parent_scene; }
		}

		private PanelParam _param;
		/// <summary>InitializeParam</summary>
		public virtual PanelParam Param
		{
			get { return _param; } 
		}

		/// <summary>
		/// Empty base class; each panel nests its own PanelParam subclass.
		/// </summary>
		public abstract class PanelParam
		{}
		/// <summary>
		/// <see cref="OnInitialize"/>
		/// </summary>
		public virtual IEnumerator Initialize(FriendScene parentScene, BasePanel.PanelParam param)
		{
			_parent_scene = parentScene;
			_param = param;

			if(CachePanel)
			{
				CachePanel.alpha = 0.0f;
			}

			// Waits for OnInitialize to finish completely, so rows are never seen while they are
			// being built.
			yield return StartCoroutine(OnInitialize());

			if(CachePanel)
			{
				CachePanel.alpha = 1.0f;
			}

			if(CachePanelAction)
			{
				CachePanelAction.ShowPanelAction();
			}

			yield return null;
		}

		protected virtual IEnumerator OnInitialize()
		{
			yield return null;
		}
	
		/// <summary>Panel閉める</summary>
		public virtual void Dispose()
		{
			// The GameObject is destroyed only in the close animation's callback, so without an
			// APanelAction component Dispose leaves the panel in place.
			if(CachePanelAction)
			{
				CachePanelAction.ClosePanelAction(delegate {
					Destroy(gameObject); }
				);
			}
		}

		public virtual void OnBack()
		{
		}
	}
}
