/*
 * Lets the player toggle the BGM and SE mute flags on AudioManager and keeps each pair of on/off
 * indicators in step with those flags. It also offers closing and retiring. Retiring waits a
 * frame, pops every battle dialog and loads DifficultScene, which is the same exit the result
 * dialog uses.
 */
using UnityEngine;
using Garberex.Audio;
using Garberex.Battle.Model;
using Garberex.Battle.UI;
using Garberex.Utility;
using Garberex.Utility.NotEditor;
using Garberex.Scene;
using System.Collections;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Difficult.UI {
    public class DifficultSettingDialog : BattleDialogBase {
        
        [SerializeField]
        private GameObject bgmOn;
        [SerializeField]
        private GameObject bgmOff;
        [SerializeField]
        private GameObject seOn;
        [SerializeField]
        private GameObject seOff;
        
        private void Start()
        {
            // Matches the indicators to the current mute flags when the dialog appears.
            updateBgmSetting();
            updateSeSetting();
        }

        private void updateBgmSetting()
        {
            if (AudioManager.Instance.isBgmMute)
            {
                bgmOn.SetActive(false);
                bgmOff.SetActive(true);
            }
            else
            {
                bgmOn.SetActive(true);
                bgmOff.SetActive(false);
            }
        }

        private void updateSeSetting()
        {
            if (AudioManager.Instance.isSeMute)
            {
                seOn.SetActive(false);
                seOff.SetActive(true);
            }
            else
            {
                // Plays the confirm sound only when SE is unmuted, so turning SE back on can be
                // heard; this also runs from Start whenever SE is on.
                AudioManager.Instance.playSE("se01_ok");
                seOn.SetActive(true);
                seOff.SetActive(false);
            }
        }

        public void onClickBGM()
        {
            // The sound plays before the toggle, unlike onClickSE, which relies on updateSeSetting
            // to play it only when SE ends up unmuted.
            AudioManager.Instance.playSE("se01_ok");
            AudioManager.Instance.isBgmMute = !AudioManager.Instance.isBgmMute;
            updateBgmSetting();
        }

        public void onClickSE()
        {
            AudioManager.Instance.isSeMute = !AudioManager.Instance.isSeMute;
            updateSeSetting();
        }

        public void onCloseClick()
        {
            Debug.Log("onCloseClick");
            // Sets the inherited isClosed flag; this method does not hide the dialog itself.
            isClosed = true;
        }
        
        public void onClickRetire()
        {
            Debug.Log("onClickRetire");
            StartCoroutine(openRetireDialogCR());
        }
        
        private IEnumerator openRetireDialogCR()
        {
            yield return 0;
            Debug.Log("難問リタイア");
            BattleUIManager.Instance.popDialogAll();
            SceneLoader.Instance.loadScene("DifficultScene", SceneLoader.TransitType.BlackSlide);
        }
    }
}
