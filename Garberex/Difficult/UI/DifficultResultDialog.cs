/*
 * Fills the puzzle result dialog with a success or failure panel and the puzzle's title, number
 * and move count. On OK it closes all battle dialogs and returns to DifficultScene.
 */
using System.Collections;
using UnityEngine;
using Garberex.Scene;
using Garberex.Battle.UI;
using Garberex.Connection;
using Garberex.Connection.Model.Common;
using Garberex.Utility;

namespace Garberex.Difficult.UI {
    public class DifficultResultDialog : BattleDialogBase {

        [SerializeField]
        private GameObject success;
        [SerializeField]
        private GameObject failure;
        [SerializeField]
        private UILabel title;
        [SerializeField]
        private UILabel questionNumber;
        [SerializeField]
        private UILabel modeText;

        private void Start()
        {
        }
		
		public void SetResulInfo(int resultParam, Poser getPoser)
		{
            // Only the value 1 shows the success panel; any other value shows the failure panel.
            if (resultParam == 1)
            {
                this.success.SetActive(true);
            }
            else
            {
			    this.failure.SetActive(true);
            }
            
            this.title.text = getPoser.title;
            // D3 zero-pads the id to three digits: id 7 gives "No.007", and id 1234 gives
            // "No.1234".
            this.questionNumber.text = string.Format("No.{0:D3}", getPoser.id);
            this.modeText.text = string.Format("{0}手詰め", getPoser.moves);
		}

        public void onResultOKClick()
        {
            StartCoroutine(CloseDifficultPlay());
        }
        
        private IEnumerator CloseDifficultPlay()
        {
            // Waits one frame before popping the dialogs and loading the scene.
            yield return 0;
            BattleUIManager.Instance.popDialogAll();
            SceneLoader.Instance.loadScene("DifficultScene", SceneLoader.TransitType.BlackSlide);
        }
    }
}
