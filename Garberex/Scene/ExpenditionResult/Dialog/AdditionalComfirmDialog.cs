/*
 * A confirmation dialog that reports the user's choice through OnSelect, passing true for submit
 * and false for cancel. Open fills the title with the cost and the info text with the user's
 * Magatama count, enables submit only when the cost is affordable, then plays the dialog's open
 * tween. Close plays the closing tween, which destroys the dialog.
 */
using UnityEngine;
using System;
using Garberex.Utility;
using Garberex.Tween;

namespace Garberex.Scene.ExpenditionResult.Dialog
{
    [RequireComponent(typeof(DialogAction))]
    public class AdditionalComfirmDialog : MonoBehaviour
    {
        [SerializeField]
        private UILabel _TitleLabel;
        [SerializeField]
        private UILabel _InfoLabel;
        [SerializeField]
        private UIButton _SubmitButton;
        [SerializeField]
        private UIButton _CancelButton;

        private DialogAction _cache_dialog_action;
        public DialogAction CacheDialogAction
        {
            get
            {
                return _cache_dialog_action ?? (_cache_dialog_action = base.GetComponent<DialogAction>());
            }
        }

        /// <summary>
        /// The default handler does nothing, so the button callbacks can call Invoke without a null
        /// check unless a caller assigns null.
        /// </summary>
        public Action<bool> OnSelect = new Action<bool>((bool a) =>
        {
            // なにもしません
        });

        private void Start()
        {
            if (_SubmitButton)
            {
                // Each button is wired once in Start, and only if it is assigned.
                EventDelegate.Add(_SubmitButton.onClick, new EventDelegate.Callback(() =>
                {
                    this.OnSelect.Invoke(true);
                }));
            }

            if (_CancelButton)
            {
                EventDelegate.Add(_CancelButton.onClick, new EventDelegate.Callback(() =>
                {
                    this.OnSelect.Invoke(false);
                }));
            }
        }

        public void Open(int cost)
        {
            if (_TitleLabel)
            {
                // The label's current text serves as the format string, with the cost filling
                // placeholder {0}.
                _TitleLabel.text = string.Format(_TitleLabel.text, cost);
            }
            if (_InfoLabel)
            {
                _InfoLabel.text = string.Format(_InfoLabel.text, SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.Magatama);
            }
            if (_SubmitButton)
            {
                // With a cost of 50 and 30 Magatama, 50 <= 30 is false, so submit is disabled. An
                // equal cost is allowed.
                _SubmitButton.isEnabled = (cost <= SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.Magatama);
            }
            if (this.CacheDialogAction)
            {
                this.CacheDialogAction.OpenTween();
            }
        }

        public void Close()
        {
            if (this.CacheDialogAction)
            {
                this.CacheDialogAction.CloseTweenWithDestroy();
            }
        }
    }
}
