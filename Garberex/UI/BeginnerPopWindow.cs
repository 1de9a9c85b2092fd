/*
 * A pop-up menu of rule tutorials: each manual button maps to a battle tutorial state and label, a
 * confirmation dialog shows the label, and Yes loads BattleScene in tutorial mode with that state.
 * action_dialog holds the open confirmation between these calls, and the Yes, No and close
 * handlers use it without a null check.
 */
using UnityEngine;
using Garberex.Tween;
using Garberex.Const;
using Garberex.Scene;
using Garberex.Utility;

namespace Garberex.UI
{
    public class BeginnerPopWindow : CommonPopWindowBase
    {
        [SerializeField]
        private GameObject _selectConfirmDialog;
        
        [SerializeField]
        private UILabel _dialogText;

        private DialogAction action_dialog = null;

        private ConstBattle.TutorialState currentState;

        /// <summary>
        /// Hides the base onShow: through this type it only clears the dialog reference and plays
        /// no open animation.
        /// </summary>
        public void onShow()
        {
            action_dialog = null;
        }

        public void OnClickSelectButton(GameObject targetObj)
        {
			currentState = ConstBattle.TutorialState.None;
            var name = string.Empty;
            // Matching is on the clicked object's name; e.g. Button_manual_3 gives label 3.利きについて
            // and state Kiki, while an unknown name still opens the dialog with an empty label and
            // state None.
            switch (targetObj.name)
            {
                case "Button_manual_1":
                    name = "1.駒の動きについて";
                    currentState = ConstBattle.TutorialState.Movement;
                    break;
                case "Button_manual_2":
                    name = "2.成について";
                    currentState = ConstBattle.TutorialState.Nari;
                    break;
                case "Button_manual_3":
                    name = "3.利きについて";
                    currentState = ConstBattle.TutorialState.Kiki;
                    break;
                case "Button_manual_4":
                    name = "4.詰みについて";
                    currentState = ConstBattle.TutorialState.Tsumi;
                    break;
                default:
                    {
                    }
                    break;
            }

            CallConfirmDialog(currentState, name);
        }

        private void CallConfirmDialog(ConstBattle.TutorialState state , string textMsg)
        {
            action_dialog = null;
            _selectConfirmDialog.SetActive(true);
            _dialogText.text = string.Format("【{0}】を始めます。\nよろしいですか？", textMsg);
            action_dialog = _selectConfirmDialog.GetComponent<DialogAction>();
            action_dialog.OpenTween();
        }

        public void ConfirmDialogOnYes()
        {
            action_dialog.CloseTween(true);

            action_dialog = null;

            // currentState is the value from the last OnClickSelectButton call.
            SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("BattleScene", new BattleScene.SceneParam()
            {
                isTutorial = true,
                tutorialState = this.currentState
            }, SceneLoader.TransitType.WhileFade);
        }
        public void ConfirmDialogOnNo()
        {
            action_dialog.CloseTween(true);

            action_dialog = null;
        }

        public void CloseActionDialog()
        {
            // Unlike the No handler, the reference is kept after closing.
            action_dialog.CloseTween(true);
        }
        
        public void OnClickBackButton()
        {
            if (action_dialog != null)
            {
                action_dialog.CloseTween(true);
            }

            // The base onClose then plays the window's own close tween, which destroys it.
            onClose();
        }


    }
}
