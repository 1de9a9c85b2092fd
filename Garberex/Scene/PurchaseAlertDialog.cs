/*
 * Alert dialog run by a DialogAction component. Open plays its opening tween, Close its closing
 * tween, and pressing OK calls OnSelect(true). OnSelect starts as a no-op lambda, so it can be
 * invoked before anyone subscribes.
 */
using UnityEngine;

namespace Garberex.Scene
{
    [RequireComponent(typeof(Garberex.Tween.DialogAction))]
    public class PurchaseAlertDialog : MonoBehaviour
    {
        [SerializeField] UIButton _OkButton;

        Garberex.Tween.DialogAction _cache_dialog_action;

        public System.Action<bool> OnSelect = (a) => { };

        #region properties
        /// <summary>
        /// cache component
        /// </summary>
        public Garberex.Tween.DialogAction CacheDialogAction
        {
            get { return _cache_dialog_action ?? (_cache_dialog_action = GetComponent<Garberex.Tween.DialogAction>()); }
        }
        #endregion

        #region MonoBehaviour methods
        void Start()
        {
            if (_OkButton)
            {
                // The handler reads OnSelect at click time, so a delegate assigned after Start is
                // still the one called.
                EventDelegate.Add(_OkButton.onClick, delegate ()
                {
                    OnSelect(true);
                });
            }
        }
        #endregion

        #region initialize
        public void Open()
        {
            if (CacheDialogAction)
            {
                CacheDialogAction.OpenTween();
            }
        }
        #endregion

        #region public methods
        public void Close()
        {
            // The required DialogAction normally exists, so this check only guards against its
            // removal.
            if (CacheDialogAction)
            {
                CacheDialogAction.CloseTweenWithDestroy();
            }
        }
        #endregion
    }
}
