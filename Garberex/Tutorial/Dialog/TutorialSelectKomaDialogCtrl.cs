/*
 * Wraps a DialogAction-driven dialog with two buttons that report a koma choice through
 * OnKomaSelect: the original button sends 2, the special button sends 1. Open and Close only
 * forward to the DialogAction tweens, and Close also destroys the dialog.
 */
using UnityEngine;
using Garberex.UI;
using DG.Tweening;
using Garberex.Tween;

namespace Garberex.Tutorial.Dialog
{
    [RequireComponent(typeof(DialogAction))]
    public class TutorialSelectKomaDialogCtrl : MonoBehaviour
    {

        #region メンバ変数

        [SerializeField]
        private UIButton _OriginalKomaButton;

        [SerializeField]
        private UIButton _SpecialKomaButton;

        #endregion

        #region イベント

        /// <summary>
        /// Starts as a no-op so the button handlers can invoke it even when nobody has subscribed.
        /// </summary>
        public System.Action<int> OnKomaSelect = new System.Action<int>(a => { });   // 駒選択イベント

        #endregion

        #region プロパティ

        private DialogAction _cache_dialog_action;
        public DialogAction CacheDialogAction
        {
            get
            {
                // Looked up once on first use; RequireComponent makes sure the component exists on
                // this object.
                return _cache_dialog_action ?? (_cache_dialog_action = this.GetComponent<DialogAction>());
            }
        }

        #endregion

        void Start()
        {
            // An unassigned button is skipped, so that choice simply cannot be made.
            if (_OriginalKomaButton)
            {
                EventDelegate.Add(_OriginalKomaButton.onClick, () =>
                {
                    OnKomaSelect(2);
                });
            }
            if (_SpecialKomaButton)
            {
                EventDelegate.Add(_SpecialKomaButton.onClick, () =>
                {
                    OnKomaSelect(1);
                });
            }
        }

        #region ダイアログ操作

        public void Open()
        {
            if (CacheDialogAction)
            {
                CacheDialogAction.OpenTween();
            }
        }

        public void Close()
        {
            if (CacheDialogAction)
            {
                CacheDialogAction.CloseTweenWithDestroy();
            }
        }

        #endregion

    }
}
