/*
 * Base for the views the quest result scene shows one at a time. The scene passes itself in
 * through OnInitialize, drives OnTransitionIn and OnTransitionOut with a 0 to 1 rate during the
 * crossfade, and then polls OnProcess until it returns true.
 */
using UnityEngine;

namespace Garberex.Scene.QuestResult
{
	[RequireComponent( typeof( UIWidget ) )]
	public abstract class AView : MonoBehaviour
	{
		private UnityEngine.Transform _cache_transform;
		private UIWidget _cache_widget;
		private QuestResultScene _parent_view;

		/// <summary>
		/// Both caches fill on first read; RequireComponent keeps a UIWidget on the object for
		/// CacheWidget to find.
		/// </summary>
		public UnityEngine.Transform CacheTransform { get { return this._cache_transform ?? ( this._cache_transform = this.transform ); } }
		public UIWidget CacheWidget { get { return this._cache_widget ?? ( this._cache_widget = this.GetComponent<UIWidget>() ); } }
		public QuestResultScene ParentView { get { return this._parent_view; } }

		public virtual bool OnInitialize( QuestResultScene parent ) { this._parent_view = parent; return true; }
		public virtual void OnTransitionIn( float t ) { }
		public virtual void OnTransitionOut( float t ) { }
		/// <summary>
		/// The default returns true, so a view that does not override it lets the scene move on to
		/// waiting for submit at once.
		/// </summary>
		public virtual bool OnProcess( float ep ) { return true; }
	}
}
