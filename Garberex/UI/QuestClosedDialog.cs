/*
 * Wraps the DialogAction on the same object so this dialog opens with its open tween and closes
 * with a tween that destroys it. When a close button is assigned, pressing it reports false
 * through OnSelect.
 */
using UnityEngine;
using System;
using Garberex.Tween;

namespace Garberex.UI
{
    [RequireComponent( typeof( DialogAction ) )]
    public class QuestClosedDialog : MonoBehaviour
    {
        [SerializeField] private UIButton _CloseButton;

        private DialogAction _cache_dialog_action;
        public DialogAction CacheDialogAction
        {
            get
            {
                return _cache_dialog_action ?? (_cache_dialog_action = GetComponent<DialogAction>() );
            }
        }

        void Start()
        {
            if( _CloseButton )
            {
                // The listener is added once in Start, so a button assigned after Start never
                // reports through OnSelect.
                EventDelegate.Add( _CloseButton.onClick, () => { this.OnSelect( false ); } );
            }
        }

        /// <summary>
        /// ダイアログを開く
        /// </summary>
        public void Open()
        {
            if( CacheDialogAction )
            {
                CacheDialogAction.OpenTween();
            }
        }

        /// <summary>
        /// ダイアログを閉じる
        /// </summary>
        public void Close()
        {
            if( CacheDialogAction )
            {
                CacheDialogAction.CloseTweenWithDestroy();
            }
        }

        /// <summary>
        /// Starts as an empty handler so invoking it needs no null check; callers replace it to
        /// receive the choice.
        /// </summary>
        public Action<bool> OnSelect = ( a ) => {};
    }
}
