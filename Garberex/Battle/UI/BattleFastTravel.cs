/*
 * Toggles fast travel, where the battle camera's forward speed goes from 1x to 3x and an icon is
 * shown. OnPress only records press and release flags, and Update consumes them. A press always
 * toggles at once, and a release toggles back only after a hold of at least 0.2 s. So a quick tap
 * latches the new mode, while a long hold lasts only as long as the finger stays down.
 */
using UnityEngine;
using Garberex.Utility;
using Garberex.Scene;
using Garberex.Connection;
using Garberex.Connection.Service;
using Garberex.Connection.Model;

namespace Garberex.Battle.UI {
	public class BattleFastTravel : MonoBehaviour {

		[SerializeField]
		private GameObject icon;

		private float pressingTime;

		private bool isPressing;
		private bool isTouchDown;
		private bool isTouchUp;
		private bool isFastTraveling;

		private float tapThreshould = 0.2f;
		
		public void enableUI() { 
			gameObject.SetActive(true);
			isFastTraveling = false;
			icon.SetActive(false);
		}
		
		public void disableUI() { 
			gameObject.SetActive(false);
		}
		
		private void OnPress (bool isPressed) {
			if (isPressed) { 
				isTouchDown = true;
			} else { 
				isTouchUp = true;
			}
		}
		
		/// <summary>
		/// Example: a 0.5 s hold turns fast mode on at the press and off at the release; a 0.1 s
		/// tap turns it on and leaves it on.
		/// </summary>
		private void Update () {
			if (isPressing) {
				pressingTime += Time.deltaTime;
			}
			if (isTouchDown) {
				isTouchDown = false;
				pressingTime = 0;
				isPressing = true;
				changeMode();
			} else if (isTouchUp) {
				isTouchUp = false;
				isPressing = false;
				if (pressingTime >= tapThreshould) { 
					changeMode();
				}
			}
		}
		
		private void changeMode() {
			if (isFastTraveling) {
				SceneRoot<BattleScene>.Instance.battleStageCamera.forwardSpeedMultiplier = 1f;
				icon.SetActive(false);
			} else {
				SceneRoot<BattleScene>.Instance.battleStageCamera.forwardSpeedMultiplier = 3f;
				icon.SetActive(true);
			}
			isFastTraveling = !isFastTraveling;
		}
	}

}
