/*
 * Wires every child button of the footer to one click handler, enables or greys out feature
 * buttons from the user's released feature level, and shows the friend badge while friend requests
 * are pending. A click turns the button's GameObject name into a scene name. The menu button opens
 * a popup panel instead of loading a scene. Any other button locks further clicks and loads its
 * scene after a short delay. The popup is built once from the prefab under the root object and is
 * only reactivated after that; CloseMenuWindow hides it and re-enables the menu button.
 */
using UnityEngine;
using System.Collections;
using Garberex.Utility;
using Garberex.Scene;
using System.Collections.Generic;

namespace Garberex.Panel
{
	public class FooterPanelControl : MonoBehaviour
	{

		[SerializeField]
		GameObject menuPanelPrefab;
		[SerializeField]
		GameObject friendBadge;
		
		GameObject menuWindow;
		MenuPanelControl menuControl;
		UIButton menuButton;
		
		bool _isClicked;

		// Use this for initialization
		void Start ()
		{
			UIButton[] buttons = gameObject.GetComponentsInChildren<UIButton>();
			for (int i = 0; i < buttons.Length; i++) {
				EventDelegate.Add(buttons[i].onClick, onClickHandler);
			}

            SetReleasedFeature(GameDataManager.Instance.User.released_feature);
			setFriendBadge (GameDataManager.Instance.Home.new_friend_request>0);
		}

        // 解放フラグ. ボタンが押せるか押せないか. Panel は遷移しない. !Enabled
        public void SetReleasedFeature(int released_feature_level)
        {
            UIButton[] buttons = gameObject.GetComponentsInChildren<UIButton>();
            for (int i = 0; i < buttons.Length; i++)
            {
                switch (buttons[i].name)
                {
                    case "ExpenditionButton":
                        // Thresholds are Shop 1, Mitama 2 and Expendition 3. For example, level 2
                        // enables Shop and Mitama and disables Expendition. Both enabled and state
                        // are set, so a locked button neither reacts to clicks nor keeps its
                        // normal look.
                        buttons[i].enabled = (released_feature_level >= 3);
                        buttons[i].state = ((released_feature_level >= 3) ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled);                        
                        break;
                    case "MitamaButton":
                        buttons[i].enabled = (released_feature_level >= 2);
                        buttons[i].state = ((released_feature_level >= 2) ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled);
                        break;
                    case "ShopButton":
                        buttons[i].enabled = (released_feature_level >= 1);
                        buttons[i].state = ((released_feature_level >= 1) ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled);
                        break;
                    default:
                        buttons[i].enabled = true;
                        buttons[i].state = UIButtonColor.State.Normal;
                        break;
                }
            }
        }

		// Update is called once per frame
		void Update ()
		{
	
		}
		
		public void setFriendBadge (bool isActive)
		{
			if (friendBadge != null) {
				friendBadge.SetActive (isActive);
			}
		}

		public void onClickHandler ()
		{
            if (_isClicked)
                return;            

            SingletonMonoBehaviour<Audio.AudioManager>.Instance.stopVoice();

            // Replace rewrites every "Button" in the name, so "ShopButton" becomes "ShopScene" and
            // "MenuButton" becomes "MenuScene".
            string nextScene = UIButton.current.gameObject.name.Replace("Button", "Scene");
			switch (nextScene) {
			case "MenuScene":
				menuButton = UIButton.current;
				StartCoroutine (createPopWindow ());
				break;
			default:
				// Set before the delayed load, so repeated taps during the 0.2 s wait start no
				// second load; nothing in this class clears it.
				_isClicked = true;
				StartCoroutine (gotoNextScene (nextScene));
				break;
			}
		}

		IEnumerator gotoNextScene (string sceneName)
		{
			yield return new WaitForSeconds (0.2f);
			if (SceneLoader.Instance)
                SceneLoader.Instance.loadScene(sceneName, SceneLoader.TransitType.BlackSlide);
		}

		IEnumerator createPopWindow ()
		{
			// Stays disabled until CloseMenuWindow runs, which is why menuButton is stored, so the
			// popup cannot be requested twice.
			menuButton.isEnabled = false;
			Debug.Log ("createPopWindow");
			if (menuWindow == null) {
				var root = transform.FindRootObject ();
				Debug.Log (root.name);
				menuWindow = root.gameObject.AddChild (menuPanelPrefab);
				menuControl = menuWindow.GetComponent<MenuPanelControl> ();
				menuControl.footerControl = this;

			} else {
				Debug.Log ("2回目以降");
				menuWindow.SetActive (true);
			}

			yield return 0;
		}

		public void CloseMenuWindow ()
		{
			// Needs createPopWindow to have run first; before that, menuWindow and menuButton are
			// null.
			menuWindow.SetActive (false);
			menuButton.isEnabled = true;
		}
	}
}
