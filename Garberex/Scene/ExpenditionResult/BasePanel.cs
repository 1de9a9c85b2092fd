/*
 * Serves as the base for result-scene panels. Initialize stores the owning scene, keeps the panel
 * invisible while a subclass's OnInitialize coroutine runs, then shows it and plays its slide-in.
 * The icon cache properties read through the stored scene, so they need Initialize to have run
 * first. Dispose slides the panel out and destroys it when the close action completes.
 */
using UnityEngine;
using System.Collections;
using Garberex.Scene;
using Garberex.Assets;
using Garberex.Tween;

namespace Garberex.Scene.ExpenditionResult
{
    [RequireComponent(typeof(UIPanel))]
    public abstract class BasePanel : MonoBehaviour
    {
        private UIPanel _cache_panel;
        public UIPanel CachePanel
        {
            get
            {
                // The UIPanel is looked up once, on the first read, and then reused.
                // RequireComponent ensures one is present.
                return _cache_panel ?? (_cache_panel = base.GetComponent<UIPanel>());
            }
        }

        private ExpenditionResultScene _parent_scene;
        public ExpenditionResultScene ParentScene
        {
            get
            {
                return (_parent_scene);
            }
        }

        public MitamaIconCache MitamaIconCache
        {
            get
            {
                return this.ParentScene.CacheMitamaIcon;
            }
        }

        public ItemIconCache ItemIconCache
        {
            get
            {
                return this.ParentScene.CacheItemIcon;
            }
        }

        public DemoniconCache DemonIconCache
        {
            get
            {
                return this.ParentScene.CacheDemonIcon;
            }
        }

        public IEnumerator Initialize(ExpenditionResultScene parentScene)
        {
            _parent_scene = parentScene;

            if (CachePanel)
            {
                // Alpha 0 hides the panel while OnInitialize builds its content, so a half-filled
                // panel is never seen.
                CachePanel.alpha = 0f;
            }
            yield return StartCoroutine(this.OnInitialize());
            if (CachePanel)
            {
                CachePanel.alpha = 1f;
            }

            // The slide-in is optional. Without a PanelSlideAction the panel just appears at alpha
            // 1.
            var action = base.GetComponent<PanelSlideAction>();

            if (action)
            {
                action.ShowPanelAction();
            }
            yield return null;
        }

        protected virtual IEnumerator OnInitialize()
        {
            yield return null;
        }

        public void Dispose()
        {
            var action = base.GetComponent<PanelSlideAction>();

            if (action)
            {
                action.ClosePanelAction(() =>
                {
                    // Destroy runs in the close action's callback, after the slide-out, so a panel
                    // without PanelSlideAction is not destroyed by Dispose.
                    Destroy(base.gameObject);
                });
            }
        }
    }
}
