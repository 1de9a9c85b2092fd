/*
 * Loads the navigator dock prefab from Resources at start and attaches it under this object. It
 * then routes every UIButton inside the dock to onClickHandler. That handler turns the pressed
 * button's name into a scene name and loads the scene after a short delay. Only the first click is
 * accepted.
 */
using UnityEngine;
using System.Collections;
using Garberex.Scene;
using Garberex.Utility;

namespace Garberex.Panel {
	public class NavigatorDock : MonoBehaviour {
        const string prefabName = "Outgame/NavigatorDock";

        private GameObject dock = null;
        
        private bool _isClicked = false;

        void Start() {
            // ドックの読み込み

            Debug.Log("スタート");

            // If no prefab exists at this path, Load returns null and the log on the next line
            // throws.
            GameObject dockPrefab = (GameObject)Resources.Load(prefabName);

            Debug.Log(dockPrefab.name);

            dock = NGUITools.AddChild(transform.gameObject, dockPrefab);

            // タッチイベント登録
            UIButton[] buttons = dock.GetComponentsInChildren<UIButton>();
            foreach(UIButton button in buttons) {
                // Set replaces whatever handlers each button's onClick list already held.
                EventDelegate.Set(button.onClick, onClickHandler);
            }
        }

        void Update() {

        }

        public void onClickHandler() {
            // This class never resets the flag, so for the life of this component only the first
            // click navigates.
            if (_isClicked) return;
            
            _isClicked = true;
            GameObject go = UIButton.current.gameObject;
            // Every "Button" in the name becomes "Scene", so "HomeButton" gives "HomeScene".
            var sceneName = go.name.Replace("Button", "Scene");
			StartCoroutine(gotoNextScene(sceneName));
         }

        IEnumerator gotoNextScene(string sceneName) {
			// After the 0.2 second wait, nothing loads if no SceneLoader instance exists, and the
			// click flag stays set.
			yield return new WaitForSeconds(0.2f);

			if (SingletonMonoBehaviour<SceneLoader>.Instance) {
				SingletonMonoBehaviour<SceneLoader>.Instance.loadScene(sceneName, SceneLoader.TransitType.BlackSlide);
			}
        }

    }
}
