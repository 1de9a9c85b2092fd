/*
 * Sorts a UIGrid's children by the current sort type and order. The setters store a new value and,
 * by default, call Reposition. Reposition picks a comparer from func_table, wraps it as the grid's
 * custom sort reading MitamaData from each child's UserMitamaGridTarget, and repositions the grid.
 * A missing comparer or an unknown order turns sorting off.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Garberex.Tween;

namespace Garberex.UI
{
    /// <summary>
    /// Orders grid children by a comparer chosen from func_table. Comparers return a difference, so
    /// a negative result puts arg1 first. Acquire compares whole seconds, truncated to int. Each
    /// attribute entry compares how far attr lies from its own constant, so that attribute sorts
    /// first. Rank and Proficiency have no entry and fall
    /// back to no sorting.
    /// </summary>
    public class UserMitamaGrid : MonoBehaviour
    {
        /// <summary>
        /// Without a grid, Reposition returns at once and nothing is sorted.
        /// </summary>
        [SerializeField] private UIGrid _Grid;

        [SerializeField] private SortType _DefaultSort;
        [SerializeField] private OrderBy _DefaultOrder;
        /// <summary>
        /// Passed to Reposition by both setters, so it controls whether changes made through them
        /// animate.
        /// </summary>
        [SerializeField] private bool _SmoothTween = true;

        //ソートテーブル
        private Dictionary<SortType, System.Func<Garberex.Connection.Model.Common.UserMitama, Garberex.Connection.Model.Common.UserMitama, int>>     
            func_table = new Dictionary<SortType, System.Func<Garberex.Connection.Model.Common.UserMitama, Garberex.Connection.Model.Common.UserMitama, int>>(){
                { SortType.Acquire,         ( arg1, arg2 ) => (int)(arg1.CreatedAt() - arg2.CreatedAt()).TotalSeconds },
                { SortType.Level,           ( arg1, arg2 ) => arg1.level - arg2.level },
                { SortType.AttributeSin,    ( arg1, arg2 ) => Math.Abs( 1 - (int)arg1.mitama.attr ) - Math.Abs( 1 - (int)arg2.mitama.attr ) },
                { SortType.AttributeGi,     ( arg1, arg2 ) => Math.Abs( 2 - (int)arg1.mitama.attr ) - Math.Abs( 2 - (int)arg2.mitama.attr ) },
                { SortType.AttributeTai,    ( arg1, arg2 ) => Math.Abs( 3 - (int)arg1.mitama.attr ) - Math.Abs( 3 - (int)arg2.mitama.attr ) },
                { SortType.StatusHP,        ( arg1, arg2 ) => arg1.status.hp - arg2.status.hp },
                { SortType.StatusATK,       ( arg1, arg2 ) => arg1.status.attack - arg2.status.attack },
                { SortType.StatusDEF,       ( arg1, arg2 ) => arg1.status.defense - arg2.status.defense },
                { SortType.StatusAGI,       ( arg1, arg2 ) => arg1.status.speed - arg2.status.speed },
            };

        //カレントソートタイプ・カレントオーダー
        public OrderBy CurrentOrderby { get; private set; }
        /// <summary>
        /// Set from the serialized defaults in Awake; GetSortTypeToSpriteName derives the button
        /// sprite from this value.
        /// </summary>
        public SortType CurrentSortType { get; private set; }
        public string CurrentSortTypeSpriteName { get { return GetSortTypeToSpriteName( CurrentSortType ); } }

        //Awakeでデフォルト値を適用する
        void Awake()
        {
            // Sets the defaults without calling Reposition; the grid is sorted only when a setter
            // or Reposition runs.
            CurrentOrderby = _DefaultOrder;
            CurrentSortType = _DefaultSort;
        }

        //Setterメソッド
        public void setOrderBy( OrderBy orderBy, bool autoReposition = true, bool force = false )
        {
            // force reapplies the same value, which re-sorts the grid after its children change
            // even though the setting did not.
            if( force == true || CurrentOrderby != orderBy )
            {
                CurrentOrderby = orderBy;
                if( autoReposition == true )
                {
                    this.Reposition( _SmoothTween );
                }
            }
        }
        /// <summary>
        /// Same pattern as setOrderBy: the value is applied only when force is set or it differs,
        /// and the grid repositions only when autoReposition is true.
        /// </summary>
        public void setSortType( SortType sortType, bool autoReposition = true, bool force = false )
        {
            if( force == true || CurrentSortType != sortType )
            {
                CurrentSortType = sortType;
                if( autoReposition == true )
                {
                    this.Reposition( _SmoothTween );
                }
            }
        }

        public void Reposition( bool smoothTween = false )
        {
            if( null == _Grid )
            {
                return;
            }

            // Rank and Proficiency have no table entry, so for them func stays null.
            System.Func<Garberex.Connection.Model.Common.UserMitama, Garberex.Connection.Model.Common.UserMitama, int> func = null;
            if(  null != func_table && func_table.ContainsKey( CurrentSortType ) )
            {
                func = func_table[CurrentSortType];
            }
            if( null == func )
            {
                // With no comparer, sorting and smooth animation are both turned off, so
                // Reposition only lays children out in their current order.
                _Grid.onCustomSort = null;
                _Grid.sorting = UIGrid.Sorting.None;
                _Grid.animateSmoothly = false;
            }
            else
            {
                switch( CurrentOrderby )
                {
                    case OrderBy.Upper:
                        // Upper passes children in grid order, so the smaller value comes first.
                        // For example, with Level, level 3 against level 7 gives -4 and level 3 is
                        // placed first.
                        _Grid.onCustomSort = ( UnityEngine.Transform _x, UnityEngine.Transform _y ) => {
                            UserMitamaGridTarget _target_x = _x.GetComponent<UserMitamaGridTarget>();
                            UserMitamaGridTarget _target_y = _y.GetComponent<UserMitamaGridTarget>();
                            // Each child must carry a UserMitamaGridTarget; the comparer reads the
                            // data through MitamaData.
                            return func( _target_x.MitamaData, _target_y.MitamaData );
                        };
                        _Grid.sorting = UIGrid.Sorting.Custom;
                        _Grid.animateSmoothly = smoothTween;
                        break;
                    case OrderBy.Lower:
                        // Lower swaps the arguments so the same comparer yields the reverse order:
                        // level 7 against level 3 becomes 3 - 7 = -4, so level 7 comes first.
                        _Grid.onCustomSort = ( UnityEngine.Transform _x, UnityEngine.Transform _y ) => {
                            UserMitamaGridTarget _target_x = _x.GetComponent<UserMitamaGridTarget>();
                            UserMitamaGridTarget _target_y = _y.GetComponent<UserMitamaGridTarget>();
                            return func( _target_y.MitamaData, _target_x.MitamaData );
                        };
                        _Grid.sorting = UIGrid.Sorting.Custom;
                        _Grid.animateSmoothly = smoothTween;
                        break;
                    // An order outside Upper and Lower is treated like a missing comparer.
                    default:
                        _Grid.onCustomSort = null;
                        _Grid.sorting = UIGrid.Sorting.None;
                        _Grid.animateSmoothly = false;
                        break;
                }
            }

            // The grid is repositioned in every branch except the missing-grid case, so sorting
            // changes take effect immediately.
            _Grid.Reposition();
            return;
        }

        /// <summary>
        /// ソートタイプのスプライト名を取得する
        /// </summary>
        public static string GetSortTypeToSpriteName( SortType sortType )
        {
            // Rank and Proficiency still get sprite names, so their buttons can be shown even
            // though they do not sort.
            switch( sortType )
            {
                case SortType.Acquire:       return "button_nyuushu";
                case SortType.Rank:          return "button_rank";
                case SortType.Level:         return "button_lv";
                case SortType.AttributeSin:  return "button_attribute_kokoro";
                case SortType.AttributeGi:   return "button_attribute_waza";
                case SortType.AttributeTai:  return "button_attribute_tai";
                case SortType.StatusHP:      return "button_life";
                case SortType.StatusATK:     return "button_attack";
                case SortType.StatusDEF:     return "button_def";
                case SortType.StatusAGI:     return "button_speed";
                case SortType.Proficiency:   return "button_skillevel";
                // Reached only for a value outside the declared members.
                default: return string.Empty;
            }
        }
        
        //ソート順
        public enum OrderBy
        {
            Upper,
            Lower,
        }

        /// <summary>
        /// The member names must match the selection buttons' names with the "Button-" prefix
        /// removed, because UserMitamaSortSelectDialog turns those names into values with
        /// Enum.Parse.
        /// </summary>
        public enum SortType
        {
            Acquire,
            Rank,
            Level,
            AttributeSin,
            AttributeGi,
            AttributeTai,
            StatusHP,
            StatusATK,
            StatusDEF,
            StatusAGI,
            Proficiency,
        }
    }


}
