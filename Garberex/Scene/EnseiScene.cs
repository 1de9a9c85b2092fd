/*
 * Waits for the shared AudioManager to initialise, prepares and starts the main theme BGM, then
 * marks the scene ready. Its button handlers either go back through the scene history or toggle
 * the panel named after the clicked button.
 */
using UnityEngine;
using System.Collections;

namespace Garberex.Scene
{
    public class EnseiScene : SceneRoot<EnseiScene>
    {
        void Update()
        {
        }

        private IEnumerator Start()
        {
            while (!Garberex.Utility.SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.isInitted)
            {
                yield return 0;
            }

            Garberex.Utility.SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.getReadyForBGM(new string[] { "bgm01_main_theme" });
            while (!Garberex.Utility.SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.isReady)
            {
                yield return 0;
            }
            Garberex.Utility.SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.playBGM("bgm01_main_theme");
            
            isReady = true;
        }
        
        public void onClickBackButton()
        {
            historyBack();
        }

        public void onClickMenuButton()
        {
            // UIButton.current is read inside the click handler, so this method only gets a sender
            // when NGUI invokes it from a button's onClick.
            string srcName = UIButton.current.gameObject.name;
            // Every "Button" in the name becomes "Panel", so a button named "MenuButton" toggles
            // "MenuPanel".
            string panelName = srcName.Replace("Button", "Panel");
            togglePanels(panelName);
        }
    }
}
