/*
 * Gives each concrete scene a static Instance of its own type and manages the NGUI panels inside
 * it. Setting isReady rebuilds the shared OutgameHistoryManager from the panels active at that
 * moment. When the scene was not reached through SceneLoader.loadScene, the setter also runs
 * willAppear and didAppear itself. togglePanels closes the open content panels, opens the one
 * whose name starts with the given prefix and records it in the history. historyBack replays the
 * history or falls back to HomeScene, and showModalPanels opens a dialog whose buttons close it.
 */
using UnityEngine;
using System;

using Garberex.Scene;
using Garberex.Tween;
using Garberex.Tutorial;
using Garberex.Utility;

using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Scene
{
    public class SceneRoot<T> : SceneRootBase where T : SceneRootBase
    {

        private const float fadeDuration = 0.25f;
        private const float fadeInScale = 0.1f;
        private const float fadeOutScaleX = 2f;
        private const float fadeOutScaleY = 0f;

        /// <summary>
        /// Assigned only in the isReady setter, so the history methods below need isReady to have
        /// been set first.
        /// </summary>
        private OutgameHistoryManager _history;
        
        public virtual void Awake()
        {
            // The cast yields null if this object is not a T.
            _instance = this as T;
        }
        public virtual void OnDestroy()
        {
            _instance = null;
        }
        
        static private T _instance;
        static public T Instance
        {
            get
            {
                return _instance;
            }
        }
        
        /// <summary>
        /// set時の挙動をオーバーライド
        /// </summary>
        /// <value><c>true</c> if is ready; otherwise, <c>false</c>.</value>
        public override bool isReady
        {
            get
            {
                return _isReady;
            }
            set
            {
                _isReady = value;
                
                // This history work runs on every assignment, false included: it clears the shared
                // history and refills it from the panels active right now.
                _history = SingletonMonoBehaviourAuto<OutgameHistoryManager>.Instance;
                _history.clear();
                setupHistory();

                // このシーンを読み込んだのが SceneLoader じゃない場合
                //		→ 好きなタイミングで didAppear を呼ばないといけないため、 Awake タイミングで呼ぶ
                if (_isReady &&
                    (SingletonMonoBehaviour<SceneLoader>.Instance == null ||
                        !SingletonMonoBehaviour<SceneLoader>.Instance.isLoadSceneUsed))
                {
                    // isLoadSceneUsed stays true once any loadScene call has started, so this path
                    // only serves scenes opened without the loader.
                    this.StartCoroutine(this.proceedAppear());
                }

            }
        }

        // モーダル表示
        public GameObject showModalPanels(string activePanelName,EventDelegate.Callback okEvent, EventDelegate.Callback cancelEvent, string okButtonName="okButton", string cancelButtonName="cancelButton")
        {
            // Precondition: some panel under the UI root, inactive ones included, must have a name
            // starting with activePanelName; the first one found is used, e.g. "ShopDialog"
            // matches the prefix "Shop".
            GameObject modal = null;
            UIRoot root = this.transform.FindRootObject();
            UIPanel [] panels = root.gameObject.GetComponentsInChildren<UIPanel>(true);
            foreach(UIPanel panel in panels)
            {
                string panelName = panel.transform.name;
                if(panelName.IndexOf(activePanelName)==0 && modal == null)
                {
                    modal = panel.gameObject;
                }
            }
            NGUITools.SetActive(modal, true);
            
            // The delegate is bound by method name, so dialogWindowClose must keep its name and
            // its single GameObject parameter; the modal is stored as that argument.
            EventDelegate dialogClose = new EventDelegate(this, "dialogWindowClose");
            dialogClose.parameters[0].value = modal;
            
            if(modal.gameObject.transform.FindChild(okButtonName) != null)
            {
                UIButton okButton = modal.gameObject.transform.FindChild(okButtonName).GetComponent<UIButton>();
                // Set replaces any earlier handlers and Add then appends the close, so a click
                // runs the caller's callback first and closes the dialog after it; a missing
                // button is left unwired.
                EventDelegate.Set(okButton.onClick, okEvent);
                EventDelegate.Add(okButton.onClick, dialogClose);
            }
            if(modal.gameObject.transform.FindChild(cancelButtonName) != null)
            {
                UIButton cancelButton = modal.gameObject.transform.FindChild(cancelButtonName).GetComponent<UIButton>();
                EventDelegate.Set(cancelButton.onClick, cancelEvent);
                EventDelegate.Add(cancelButton.onClick, dialogClose);
            }
            
            // Animation
            DialogAction dialogAnimation = modal.GetComponent<DialogAction>();
            if(dialogAnimation)
            {
                dialogAnimation.OpenTween();
            }
            
            return modal;
        }
        
        /// <summary>
        /// Prefers the DialogAction close tween and deactivates the panel directly only when it has
        /// none.
        /// </summary>
        public void dialogWindowClose(GameObject activePanel)
        {
            DialogAction dialogAnimation = activePanel.GetComponent<DialogAction>();
            if(dialogAnimation)
            {
                dialogAnimation.CloseTween(true);
            }
            else
            {
                NGUITools.SetActive(activePanel, false);
            }
        }
        
        
        // パネル切り替え
        public void togglePanels(string activePanelName, bool isBack=false)
        {
            easePanel(activePanelName, isBack);
            // The history entry is added after the switch, also when historyBack calls this.
            historyAdd(activePanelName);
        }
        
        // パネル切り替え
        private void easePanel(string activePanelName,bool isBack)
        {
            GameObject activePanel = null;
            UIRoot root = this.transform.FindRootObject();
            UIPanel [] panels = root.gameObject.GetComponentsInChildren<UIPanel>(true);
            foreach(UIPanel panel in panels)
            {
                string panelName = panel.transform.name;
                // Closes each open content panel: its name must contain "Panel" past the first
                // character, must not start with HeaderPanel or FooterPanel and must not be a
                // clone. "ShopPanel" qualifies, while "PanelShop" and "HeaderPanel" do not.
                if(panelName.IndexOf("Panel")>0 && panelName.IndexOf("HeaderPanel")!=0 && panelName.IndexOf("FooterPanel")!=0 && panelName.IndexOf("(Clone)")<0 )
                {
                    if(NGUITools.GetActive(panel.gameObject))
                    {
                        DialogAction dialog = panel.gameObject.GetComponentInChildren<DialogAction>();
                        PanelSlideAction panelAnimation = panel.gameObject.GetComponent<PanelSlideAction>();
                        if(dialog)
                        {
                            dialog.CloseTween(true);
                        }
                        else if(panelAnimation)
                        {
                            panelAnimation.ClosePanelAction(null);
                        }
                        else
                        {
                            NGUITools.SetActive(panel.gameObject, false);
                        }
                    }
                }
                // This check comes after the close step, so an already open target is first closed
                // and then shown again; only the first match becomes activePanel, but
                // ShowPanelAction runs on it once per matching panel.
                if(panelName.IndexOf(activePanelName)==0)
                {
                    if(activePanel == null)
                    {
                        activePanel = panel.gameObject;
                    }
                    PanelSlideAction panelAnimation = activePanel.GetComponent<PanelSlideAction>();
                    if(panelAnimation)
                    {
                        panelAnimation.ShowPanelAction(null);
                    }
                }
            }
            NGUITools.SetActive(activePanel, true);
            if(activePanel)
            {
                DialogAction dialog = activePanel.GetComponentInChildren<DialogAction>();
                if(dialog)
                {
                    dialog.OpenTween();
                }
            }
        }
        
        public string historyCurrent()
        {
            return _history.showCurrent();
        }
        public void historyAdd(string name)
        {
            _history.add(name);
            _history.showRest();
        }
        public void historyBack()
        {
            if(_history.isEnabled())
            {
                // getOne supplies the panel to return to; with no usable history the player leaves
                // for HomeScene, and nothing happens if no SceneLoader exists.
                togglePanels(_history.getOne(), true);
            }
            else
            {
                string nextScene = "HomeScene";
                if(SingletonMonoBehaviour<SceneLoader>.Instance)
                {
                    SingletonMonoBehaviour<SceneLoader>.Instance.loadScene(nextScene, SceneLoader.TransitType.BlackSlide);
                }
            }
        }
        public void historyPop()
        {
            _history.popScreen();
        }
        public void clearHistory()
        {
            _history.clear();
        }
        public bool historyEnable()
        {
            return _history.isEnabled();
        }
        
        public void setupHistory()
        {
            // Unlike easePanel, this searches the whole loaded scene rather than the UI root,
            // since FindObjectsOfType skips inactive objects only active panels are found, and
            // StatusPanel is also excluded.
            UIPanel [] panels = UIPanel.FindObjectsOfType<UIPanel>();
            foreach(UIPanel panel in panels)
            {
                string panelName = panel.transform.name;
                if(panelName.IndexOf("Panel")>0 && panelName.IndexOf("StatusPanel") != 0 && panelName.IndexOf("(Clone)")<0 && panelName.IndexOf("HeaderPanel")!=0 && panelName.IndexOf("FooterPanel")!=0)
                {
                    if(NGUITools.GetActive(panel))
                    {
                        historyAdd(panelName);
                    }
                }
            }
        }
        
    }
}
