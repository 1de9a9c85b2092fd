/*
 * Opens and closes a sort-choice dialog through its DialogAction. It turns a pressed button's name
 * into a UserMitamaGrid.SortType and hands that type, with its sprite name, to OnSelect.
 */
using UnityEngine;
using System;
using Garberex.Tween;

namespace Garberex.UI
{
    [RequireComponent( typeof( DialogAction ) )] 
    public class UserMitamaSortSelectDialog : MonoBehaviour
    {
        private DialogAction _cache_dialog_action;
        public DialogAction CacheDialogAction
        {
            get
            {
                return _cache_dialog_action ?? (_cache_dialog_action = GetComponent<DialogAction>() );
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
        public void OnSelectSort( UnityEngine.Object target )
        {
            if( null == target )
            {
                return;
            }

            // A button named "Button-Level" gives "Level", which parses to SortType.Level and maps
            // to the sprite "button_lv".
            string _name_sort_key = target.name.Replace( "Button-", string.Empty );
            // A name that is only the prefix leaves an empty key, and the method returns without
            // calling back.
            if( string.IsNullOrEmpty( _name_sort_key ) )
            {
                return;
            }
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not a SortType member.
            UserMitamaGrid.SortType _sort_type = (UserMitamaGrid.SortType)(System.Enum.Parse( typeof( UserMitamaGrid.SortType ), _name_sort_key ));
            string _type_sprite_name = UserMitamaGrid.GetSortTypeToSpriteName( _sort_type );

            //コールバック呼び出し
            this.OnSelect( _sort_type, _type_sprite_name );
        }
        /// <summary>
        /// Starts as an empty handler so a selection needs no null check; the caller assigns it to
        /// receive the type and its sprite name.
        /// </summary>
        public Action <UserMitamaGrid.SortType, string> OnSelect = ( a, b) =>{};
    }
}
