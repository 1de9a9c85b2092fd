/*
 * Keeps the item cells of three UIGrid lists (mitama, union material and evol material) ordered by
 * a chosen sort key and direction. Six dictionaries map each SortType to a comparator over two
 * MitamaItem components. The tables are split by material kind and by whether the grid shows owned
 * entries (mitamaInfo, itemInfo) or book entries (bookMitamaInfo, bookItemInfo). setSortType and
 * setOrderBy record a choice and by default call Reposition. Reposition reads the public matType
 * and labType fields to pick one grid and one table, installs a wrapper as that grid's
 * onCustomSort and has the grid lay out again. The sort key is shared by all grids while each grid
 * keeps its own direction, and Reposition acts on whatever matType and labType hold when it runs.
 */
using System;
using System.Collections.Generic;
using Garberex.Const;
using static Garberex.Const.ConstCommon;
using Garberex.Utility.NotEditor;
using UnityEngine;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Scene.MitamaLab.Sort
{
    /// <summary>
    /// 並び替え
    /// </summary>
    public class MitamaItemGridSort : MonoBehaviour
    {
        /// <summary>
        /// Grid laid out when matType is MITAMA; if it is unassigned, Reposition returns in that
        /// branch without changing anything.
        /// </summary>
        [SerializeField] private UIGrid _mitamaGrid;
        /// <summary>
        /// Grid laid out when matType is UNION; if it is unassigned, Reposition returns early in
        /// that branch.
        /// </summary>
        [SerializeField] private UIGrid _unionGrid;
        /// <summary>
        /// Grid laid out when matType is EVOL; if it is unassigned, Reposition returns early in
        /// that branch.
        /// </summary>
        [SerializeField] private UIGrid _evolGrid;
        /// <summary>
        /// Passed as smoothTween whenever setSortType or setOrderBy trigger Reposition. It becomes
        /// the grid's animateSmoothly only when a custom comparator is installed.
        /// </summary>
        [SerializeField] private bool _SmoothTween = true;
        /// <summary>
        /// Starting sort key, copied into CurrentSortType in Awake.
        /// </summary>
        [SerializeField] private SortType _DefaultSort;
        /// <summary>
        /// Starting direction for all three grids, copied into each direction property in Awake.
        /// </summary>
        [SerializeField] private OrderBy _DefaultOrder;
        /// <summary>
        /// ラボ機能タイプ
        /// </summary>
        public ConstMitamaLab.LabFunctionType labType;
        /// <summary>
        /// 素材種別
        /// </summary>
        public ConstMitamaLab.MaterialType matType;
        /// <summary>
        /// 御魂の並び替え関数テーブル
        /// </summary>
        private Dictionary<SortType, Func<MitamaItem, MitamaItem, int>> func_table_userMitama =
            new Dictionary
                <SortType, Func<MitamaItem, MitamaItem, int>>
            {
                {SortType.Acquire, (arg1, arg2) => (int) (arg1.mitamaInfo.CreatedAt() - arg2.mitamaInfo.CreatedAt()).TotalSeconds},
                {SortType.Rank, (arg1, arg2) => arg1.mitamaInfo.mitama.RankToInt() - arg2.mitamaInfo.mitama.RankToInt()},
                {SortType.Level, (arg1, arg2) => arg1.mitamaInfo.level - arg2.mitamaInfo.level},
                {SortType.AttributeSin, (arg1, arg2) => (arg1.mitamaInfo.mitama.attr == AttrType.Sin ? 0 : (int) arg1.mitamaInfo.mitama.attr) - (arg2.mitamaInfo.mitama.attr == AttrType.Sin ? 0 : (int) arg2.mitamaInfo.mitama.attr)},
                {SortType.AttributeGi, (arg1, arg2) => (arg1.mitamaInfo.mitama.attr == AttrType.Gi ? 0 : (int) arg1.mitamaInfo.mitama.attr) - (arg2.mitamaInfo.mitama.attr == AttrType.Gi ? 0 : (int) arg2.mitamaInfo.mitama.attr)},
                {SortType.AttributeTai, (arg1, arg2) => (arg1.mitamaInfo.mitama.attr == AttrType.Tai ? 0 : (int) arg1.mitamaInfo.mitama.attr) - (arg2.mitamaInfo.mitama.attr == AttrType.Tai ? 0 : (int) arg2.mitamaInfo.mitama.attr)},
                {SortType.StatusHP, (arg1, arg2) => arg1.mitamaInfo.status.hp - arg2.mitamaInfo.status.hp},
                {SortType.StatusATK, (arg1, arg2) => arg1.mitamaInfo.status.attack - arg2.mitamaInfo.status.attack},
                {SortType.StatusDEF, (arg1, arg2) => arg1.mitamaInfo.status.defense - arg2.mitamaInfo.status.defense},
                {SortType.StatusAGI, (arg1, arg2) => arg1.mitamaInfo.status.speed - arg2.mitamaInfo.status.speed},
                {SortType.Proficiency, (arg1, arg2) => arg1.mitamaInfo.proficiency - arg2.mitamaInfo.proficiency},
                {SortType.BookNo, (arg1, arg2) => arg1.mitamaInfo.mitama.book_number - arg2.mitamaInfo.mitama.book_number},
            };
        /// <summary>
        /// 図鑑御魂の並び替え関数テーブル
        /// </summary>
        private Dictionary<SortType, Func<MitamaItem, MitamaItem, int>> func_table_bookMitama =
            new Dictionary
                <SortType, Func<MitamaItem, MitamaItem, int>>
            {
                {SortType.Acquire, (arg1, arg2) => (int) (arg1.bookMitamaInfo.AcquiredAt - arg2.bookMitamaInfo.AcquiredAt).TotalSeconds},
                {SortType.Rank, (arg1, arg2) => arg1.bookMitamaInfo.mitama.RankToInt() - arg2.bookMitamaInfo.mitama.RankToInt()},
                {SortType.Level, (arg1, arg2) => arg1.bookMitamaInfo.mitama.max_level - arg2.bookMitamaInfo.mitama.max_level},
                {SortType.AttributeSin, (arg1, arg2) => (arg1.bookMitamaInfo.mitama.attr == AttrType.Sin ? 0 : (int) arg1.bookMitamaInfo.mitama.attr) - (arg2.bookMitamaInfo.mitama.attr == AttrType.Sin ? 0 : (int) arg2.bookMitamaInfo.mitama.attr)},
                {SortType.AttributeGi, (arg1, arg2) => (arg1.bookMitamaInfo.mitama.attr == AttrType.Gi ? 0 : (int) arg1.bookMitamaInfo.mitama.attr) - (arg2.bookMitamaInfo.mitama.attr == AttrType.Gi ? 0 : (int) arg2.bookMitamaInfo.mitama.attr)},
                {SortType.AttributeTai, (arg1, arg2) => (arg1.bookMitamaInfo.mitama.attr == AttrType.Tai ? 0 : (int) arg1.bookMitamaInfo.mitama.attr) - (arg2.bookMitamaInfo.mitama.attr == AttrType.Tai ? 0 : (int) arg2.bookMitamaInfo.mitama.attr)},
                {SortType.StatusHP, (arg1, arg2) => arg1.bookMitamaInfo.mitama.max_status.hp - arg2.bookMitamaInfo.mitama.max_status.hp},
                {SortType.StatusATK, (arg1, arg2) => arg1.bookMitamaInfo.mitama.max_status.attack - arg2.bookMitamaInfo.mitama.max_status.attack},
                {SortType.StatusDEF, (arg1, arg2) => arg1.bookMitamaInfo.mitama.max_status.defense - arg2.bookMitamaInfo.mitama.max_status.defense},
                {SortType.StatusAGI, (arg1, arg2) => arg1.bookMitamaInfo.mitama.max_status.speed - arg2.bookMitamaInfo.mitama.max_status.speed},
                {SortType.Proficiency, (arg1, arg2) => arg1.bookMitamaInfo.mitama.max_proficiency - arg2.bookMitamaInfo.mitama.max_proficiency},
                {SortType.BookNo, (arg1, arg2) => arg1.bookMitamaInfo.book_number - arg2.bookMitamaInfo.book_number},
            };
        /// <summary>
        /// 合成素材(ユーザー)の並び替え関数テーブル
        /// </summary>
        private Dictionary<SortType, Func<MitamaItem, MitamaItem, int>> func_table_union =
            new Dictionary<SortType, Func<MitamaItem, MitamaItem, int>>
            {
                {SortType.Acquire, (arg1, arg2) => (int) (arg1.itemInfo.CreatedAt() - arg2.itemInfo.CreatedAt()).TotalSeconds},
                {SortType.Rank, (arg1, arg2) => arg1.itemInfo.item.rank - arg2.itemInfo.item.rank},
                {SortType.AttributeSin, (arg1, arg2) => arg1.itemInfo.item.SortAttr(AttrType.Sin) - arg2.itemInfo.item.SortAttr(AttrType.Sin)},
                {SortType.AttributeGi, (arg1, arg2) => arg1.itemInfo.item.SortAttr(AttrType.Gi) - arg2.itemInfo.item.SortAttr(AttrType.Gi)},
                {SortType.AttributeTai, (arg1, arg2) => arg1.itemInfo.item.SortAttr(AttrType.Tai) - arg2.itemInfo.item.SortAttr(AttrType.Tai)},
                {SortType.AttributeMu, (arg1, arg2) => arg1.itemInfo.item.SortAttr(AttrType.None) - arg2.itemInfo.item.SortAttr(AttrType.None)},
                {SortType.BookNo, (arg1, arg2) => arg1.itemInfo.item.book_number - arg2.itemInfo.item.book_number},
                {SortType.MatNormal, (arg1, arg2) => arg1.itemInfo.item.union.exp - arg2.itemInfo.item.union.exp},
                {SortType.Proficiency, (arg1, arg2) => arg1.itemInfo.item.union.proficiency - arg2.itemInfo.item.union.proficiency},
                {SortType.MatSkill, (arg1, arg2) => arg1.itemInfo.item.SortSkillId() - arg2.itemInfo.item.SortSkillId()},
                {SortType.Have, (arg1, arg2) => arg1.itemInfo.item.num - arg2.itemInfo.item.num}
            };
        /// <summary>
        /// 合成素材(図鑑)の並び替え関数テーブル
        /// </summary>
        private Dictionary<SortType, Func<MitamaItem, MitamaItem, int>> func_table_bookUnion =
            new Dictionary<SortType, Func<MitamaItem, MitamaItem, int>>
            {
                {SortType.Acquire, (arg1, arg2) => (int) (arg1.bookItemInfo.AcquiredAt - arg2.bookItemInfo.AcquiredAt).TotalSeconds},
                {SortType.Rank, (arg1, arg2) => arg1.bookItemInfo.item.rank - arg2.bookItemInfo.item.rank},
                {SortType.AttributeSin, (arg1, arg2) => arg1.bookItemInfo.item.SortAttr(AttrType.Sin) - arg2.bookItemInfo.item.SortAttr(AttrType.Sin)},
                {SortType.AttributeGi, (arg1, arg2) => arg1.bookItemInfo.item.SortAttr(AttrType.Gi) - arg2.bookItemInfo.item.SortAttr(AttrType.Gi)},
                {SortType.AttributeTai, (arg1, arg2) => arg1.bookItemInfo.item.SortAttr(AttrType.Tai) - arg2.bookItemInfo.item.SortAttr(AttrType.Tai)},
                {SortType.AttributeMu, (arg1, arg2) => arg1.bookItemInfo.item.SortAttr(AttrType.None) - arg2.bookItemInfo.item.SortAttr(AttrType.None)},
                {SortType.BookNo, (arg1, arg2) => arg1.bookItemInfo.book_id - arg2.bookItemInfo.book_id},
                {SortType.MatNormal, (arg1, arg2) => arg1.bookItemInfo.item.union.exp - arg2.bookItemInfo.item.union.exp},
                {SortType.Proficiency, (arg1, arg2) => arg1.bookItemInfo.item.union.proficiency - arg2.bookItemInfo.item.union.proficiency},
                {SortType.MatSkill, (arg1, arg2) => arg1.bookItemInfo.item.SortSkillId() - arg2.bookItemInfo.item.SortSkillId()},
                {SortType.Freed, (arg1, arg2) => arg1.bookItemInfo.status - arg2.bookItemInfo.status}
            };
        /// <summary>
        /// 転生素材(ユーザー)の並び替え関数テーブル
        /// </summary>
        private Dictionary<SortType, Func<MitamaItem, MitamaItem, int>> func_table_evol =
            new Dictionary<SortType, Func<MitamaItem, MitamaItem, int>>
            {
                {SortType.Acquire, (arg1, arg2) => (int) (arg1.itemInfo.CreatedAt() - arg2.itemInfo.CreatedAt()).TotalSeconds},
                {SortType.Rank, (arg1, arg2) => arg1.itemInfo.item.rank - arg2.itemInfo.item.rank},
                {SortType.AttributeSin, (arg1, arg2) => arg1.itemInfo.item.SortAttr(AttrType.Sin) - arg2.itemInfo.item.SortAttr(AttrType.Sin)},
                {SortType.AttributeGi, (arg1, arg2) => arg1.itemInfo.item.SortAttr(AttrType.Gi) - arg2.itemInfo.item.SortAttr(AttrType.Gi)},
                {SortType.AttributeTai, (arg1, arg2) => arg1.itemInfo.item.SortAttr(AttrType.Tai) - arg2.itemInfo.item.SortAttr(AttrType.Tai)},
                {SortType.AttributeMu, (arg1, arg2) => arg1.itemInfo.item.SortAttr(AttrType.None) - arg2.itemInfo.item.SortAttr(AttrType.None)},
                {SortType.BookNo, (arg1, arg2) => arg1.itemInfo.item.book_number - arg2.itemInfo.item.book_number},
                {SortType.Have, (arg1, arg2) => arg1.itemInfo.item.num - arg2.itemInfo.item.num}
            };
        /// <summary>
        /// 転生素材(図鑑)の並び替え関数テーブル
        /// </summary>
        private Dictionary<SortType, Func<MitamaItem, MitamaItem, int>> func_table_bookEvol =
            new Dictionary<SortType, Func<MitamaItem, MitamaItem, int>>
            {
                {SortType.Acquire, (arg1, arg2) => (int) (arg1.bookItemInfo.AcquiredAt - arg2.bookItemInfo.AcquiredAt).TotalSeconds},
                {SortType.Rank, (arg1, arg2) => arg1.bookItemInfo.item.rank - arg2.bookItemInfo.item.rank},
                {SortType.AttributeSin, (arg1, arg2) => arg1.bookItemInfo.item.SortAttr(AttrType.Sin) - arg2.bookItemInfo.item.SortAttr(AttrType.Sin)},
                {SortType.AttributeGi, (arg1, arg2) => arg1.bookItemInfo.item.SortAttr(AttrType.Gi) - arg2.bookItemInfo.item.SortAttr(AttrType.Gi)},
                {SortType.AttributeTai, (arg1, arg2) => arg1.bookItemInfo.item.SortAttr(AttrType.Tai) - arg2.bookItemInfo.item.SortAttr(AttrType.Tai)},
                {SortType.AttributeMu, (arg1, arg2) => arg1.bookItemInfo.item.SortAttr(AttrType.None) - arg2.bookItemInfo.item.SortAttr(AttrType.None)},
                {SortType.BookNo, (arg1, arg2) => arg1.bookItemInfo.book_id - arg2.bookItemInfo.book_id},
                {SortType.Freed, (arg1, arg2) => arg1.bookItemInfo.status - arg2.bookItemInfo.status}
            };
 
        /// <summary>
        /// 現在の並び順
        /// </summary>
        /// <value>The current orderby.</value>
        public OrderBy CurrentOrderby { get; private set; }
        /// <summary>
        /// Direction for the union material grid, read by Reposition only when matType is UNION;
        /// the property above serves the mitama grid.
        /// </summary>
        public OrderBy CurrentOrderby_Union { get; private set; }
        /// <summary>
        /// Direction for the evol material grid, read only in the EVOL branch of Reposition.
        /// </summary>
        public OrderBy CurrentOrderby_Evol { get; private set; }
 
        /// <summary>
        /// 現在の並び替えタイプ
        /// </summary>
        /// <value>The type of the current sort.</value>
        public SortType CurrentSortType { get; private set; }

        /// <summary>
        /// 現在の並び替えスプライト名
        /// </summary>
        /// <value>The name of the current sort type sprite.</value>
        public string CurrentSortTypeSpriteName { get { return GetSortTypeToSpriteName(CurrentSortType); } }
 
        /// <summary>
        /// Seeds the runtime sort state from the serialized defaults, so all three directions start
        /// equal and only diverge through setOrderBy.
        /// </summary>
        void Awake()
        {
            this.CurrentOrderby = this._DefaultOrder;
            this.CurrentOrderby_Union = this._DefaultOrder;
            this.CurrentOrderby_Evol = this._DefaultOrder;
            this.CurrentSortType = this._DefaultSort;
        }
 
        /// <summary>
        /// 並び順設定
        /// </summary>
        /// <param name="orderBy"></param>
        /// <param name="autoReposition"></param>
        public void setOrderBy(OrderBy orderBy, bool autoReposition = true,
                                bool force = false, ConstMitamaLab.MaterialType currentType = ConstMitamaLab.MaterialType.NONE)
        {
            // The direction to update is chosen by currentType. With the default NONE, no case
            // matches, so the call changes nothing and never repositions.
            switch (currentType)
            {
                // MITAMA updates CurrentOrderby, the direction the mitama grid reads.
                case ConstMitamaLab.MaterialType.MITAMA:
                    // force makes the update and Reposition run even when orderBy equals the
                    // stored direction.
                    if (force || this.CurrentOrderby != orderBy)
                    {
                        this.CurrentOrderby = orderBy;
                        // Reposition lays out the grid chosen by the matType field, not by
                        // currentType. This call therefore reorders the mitama grid only when
                        // matType is also MITAMA.
                        if (autoReposition)
                        {
                            Reposition(this._SmoothTween);
                        }
                    }
                    break;
                // Same steps for the union direction; the EVOL case below repeats them for
                // CurrentOrderby_Evol.
                case ConstMitamaLab.MaterialType.UNION:
                    if (force || this.CurrentOrderby_Union != orderBy)
                    {
                        this.CurrentOrderby_Union = orderBy;
                        if (autoReposition)
                        {
                            Reposition(this._SmoothTween);
                        }
                    }
                    break;
                case ConstMitamaLab.MaterialType.EVOL:
                    if (force || this.CurrentOrderby_Evol != orderBy)
                    {
                        this.CurrentOrderby_Evol = orderBy;
                        if (autoReposition)
                        {
                            Reposition(this._SmoothTween);
                        }
                    }
                    break;
            }
        }
 
        /// <summary>
        /// 並び替えタイプ設定
        /// </summary>
        /// <param name="sortType"></param>
        /// <param name="autoReposition"></param>
        public void setSortType(SortType sortType, bool autoReposition = true,
                                bool force = false)
        {
            // One sort key is shared by every grid, so a change here also alters the key the next
            // Reposition uses for the other material kinds.
            if (force || this.CurrentSortType != sortType)
            {
                this.CurrentSortType = sortType;
                if (autoReposition)
                {
                    // Uses the serialized _SmoothTween flag rather than Reposition's own default
                    // of false.
                    Reposition(this._SmoothTween);
                }
            }
        }
 
        /// <summary>
        /// 並び替え実行
        /// </summary>
        /// <param name="smoothTween"></param>
        public void Reposition(bool smoothTween = false)
        {
            // Logs the two selectors that decide which grid and which comparator table are used.
            Debug.Log(string.Format("matType:{0} labType:{1}", matType, labType));
            // func stays null when the active table has no entry for CurrentSortType, for example
            // Level on the union grid, or MatProficiencyUp and IsDiscovery on any grid. The grid
            // is then left without a custom order.
            Func<MitamaItem, MitamaItem, int> func = null;
            // matType picks the grid. A value other than MITAMA, UNION or EVOL leaves every grid
            // untouched.
            switch (matType)
            {
                case ConstMitamaLab.MaterialType.MITAMA:
                    // A missing grid reference ends the call before any grid setting changes.
                    if (null == this._mitamaGrid) { return; }
                    // labType picks the table: BOOK uses the book-entry comparators, while PARTY,
                    // UNION, EVOL and LIST use the owned-entry ones. Any other lab type leaves
                    // func null here.
                    switch (labType)
                    {
                        case ConstMitamaLab.LabFunctionType.PARTY:
                        case ConstMitamaLab.LabFunctionType.UNION:
                        case ConstMitamaLab.LabFunctionType.EVOL:
                        case ConstMitamaLab.LabFunctionType.LIST:
                            if (func_table_userMitama != null &&
                                func_table_userMitama.ContainsKey(this.CurrentSortType))
                            {
                                // Owned-mitama comparators subtract two mitamaInfo values, so a
                                // negative result puts the first item first: Level 10 against
                                // Level 25 gives -15. Acquire takes the CreatedAt gap in seconds,
                                // truncated to int, so items made under a second apart compare
                                // equal. Each attribute key scores the chosen attribute as 0 and
                                // any other by its AttrType integer. This groups the chosen
                                // attribute ahead of attributes with positive values.
                                func = func_table_userMitama[this.CurrentSortType];
                            }
                            break;
                        case ConstMitamaLab.LabFunctionType.BOOK:
                            if (func_table_bookMitama != null &&
                                func_table_bookMitama.ContainsKey(this.CurrentSortType))
                            {
                                // Book-mitama comparators read bookMitamaInfo and compare the
                                // mitama's maximum values (max_level, max_status, max_proficiency)
                                // rather than current ones. Acquire uses AcquiredAt, and BookNo
                                // uses the book entry's own book_number.
                                func = func_table_bookMitama[this.CurrentSortType];
                            }
                            break;
                    }
                    // Without a comparator, the grid is switched to no sorting and no animation
                    // before its Reposition below.
                    if (null == func)
                    {
                        this._mitamaGrid.onCustomSort = null;
                        this._mitamaGrid.sorting = UIGrid.Sorting.None;
                        this._mitamaGrid.animateSmoothly = false;
                    }
                    else
                    {
                        // CurrentOrderby applies only to this grid; the union and evol branches
                        // read their own direction fields.
                        switch (this.CurrentOrderby)
                        {
                            case OrderBy.Upper:
                                // The grid's callback receives objects carrying a MitamaItem
                                // component, looked up with GetComponent on every comparison
                                // before the table comparator runs. Upper keeps the comparator's
                                // order, so smaller values come first.
                                this._mitamaGrid.onCustomSort = (_x, _y) =>
                                {
                                    var x = _x.GetComponent<MitamaItem>();
                                    var y = _y.GetComponent<MitamaItem>();
                                    return func.Invoke(x, y);
                                };
                                this._mitamaGrid.sorting = UIGrid.Sorting.Custom;
                                this._mitamaGrid.animateSmoothly = smoothTween;
                                break;
                            case OrderBy.Lower:
                                // Lower swaps the arguments, so the same comparator gives the
                                // reverse order: Level 25 now sorts before Level 10.
                                this._mitamaGrid.onCustomSort = (_x, _y) =>
                                {
                                    var x = _x.GetComponent<MitamaItem>();
                                    var y = _y.GetComponent<MitamaItem>();
                                    return func.Invoke(y, x);
                                };
                                this._mitamaGrid.sorting = UIGrid.Sorting.Custom;
                                this._mitamaGrid.animateSmoothly = smoothTween;
                                break;
                            default:
                                // A direction other than Upper or Lower falls back to the same
                                // unsorted settings used when func is null.
                                this._mitamaGrid.onCustomSort = null;
                                this._mitamaGrid.sorting = UIGrid.Sorting.None;
                                this._mitamaGrid.animateSmoothly = false;
                                break;
                        }
                    }
                    // Applies the settings just installed; every path that passes the null-grid
                    // check reaches this call.
                    this._mitamaGrid.Reposition();
                    break;
                case ConstMitamaLab.MaterialType.UNION:
                    // Same early return as the mitama branch, for the union grid.
                    if (null == this._unionGrid) { return; }
                    switch (labType)
                    {
                        // Same labType mapping as the mitama branch, applied to the union-material
                        // tables.
                        case ConstMitamaLab.LabFunctionType.PARTY:
                        case ConstMitamaLab.LabFunctionType.UNION:
                        case ConstMitamaLab.LabFunctionType.EVOL:
                        case ConstMitamaLab.LabFunctionType.LIST:
                            if (func_table_union != null &&
                                func_table_union.ContainsKey(this.CurrentSortType))
                            {
                                // Owned union-material comparators read itemInfo.item. Attributes
                                // use the item's SortAttr score (None for AttributeMu), MatNormal
                                // compares union.exp, MatSkill compares SortSkillId, and Have
                                // compares the held count num.
                                func = func_table_union[this.CurrentSortType];
                            }
                            break;
                        case ConstMitamaLab.LabFunctionType.BOOK:
                            if (func_table_bookUnion != null &&
                                func_table_bookUnion.ContainsKey(this.CurrentSortType))
                            {
                                // Book union-material comparators read bookItemInfo. BookNo
                                // compares book_id, and Freed, which takes the place of Have,
                                // compares the entry's status value.
                                func = func_table_bookUnion[this.CurrentSortType];
                            }
                            break;
                    }
                    if (null == func)
                    {
                        this._unionGrid.onCustomSort = null;
                        this._unionGrid.sorting = UIGrid.Sorting.None;
                        this._unionGrid.animateSmoothly = false;
                    }
                    else
                    {
                        // Direction for this grid comes from CurrentOrderby_Union, set by
                        // setOrderBy with currentType UNION.
                        switch (this.CurrentOrderby_Union)
                        {
                            case OrderBy.Upper:
                                this._unionGrid.onCustomSort = (_x, _y) =>
                                {
                                    var x = _x.GetComponent<MitamaItem>();
                                    var y = _y.GetComponent<MitamaItem>();
                                    return func.Invoke(x, y);
                                };
                                this._unionGrid.sorting = UIGrid.Sorting.Custom;
                                this._unionGrid.animateSmoothly = smoothTween;
                                break;
                            case OrderBy.Lower:
                                this._unionGrid.onCustomSort = (_x, _y) =>
                                {
                                    var x = _x.GetComponent<MitamaItem>();
                                    var y = _y.GetComponent<MitamaItem>();
                                    return func.Invoke(y, x);
                                };
                                this._unionGrid.sorting = UIGrid.Sorting.Custom;
                                this._unionGrid.animateSmoothly = smoothTween;
                                break;
                            default:
                                this._unionGrid.onCustomSort = null;
                                this._unionGrid.sorting = UIGrid.Sorting.None;
                                this._unionGrid.animateSmoothly = false;
                                break;
                        }
                    }
                    this._unionGrid.Reposition();
                    break;
                case ConstMitamaLab.MaterialType.EVOL:
                    if (null == this._evolGrid) { return; }
                    // Unlike the other two branches, func is already taken from func_table_evol
                    // before the lab type switch. For a lab type not listed below, that
                    // comparator stays in use; the BOOK case clears it first.
                    if (this.func_table_evol != null &&
                        this.func_table_evol.ContainsKey(this.CurrentSortType))
                    {
                        func = this.func_table_evol[this.CurrentSortType];
                    }
                    switch (labType)
                    {
                        case ConstMitamaLab.LabFunctionType.PARTY:
                        case ConstMitamaLab.LabFunctionType.UNION:
                        case ConstMitamaLab.LabFunctionType.EVOL:
                        case ConstMitamaLab.LabFunctionType.LIST:
                            if (func_table_evol != null &&
                                func_table_evol.ContainsKey(this.CurrentSortType))
                            {
                                // Owned evol-material comparators match the union ones for
                                // Acquire, Rank, the four attributes, BookNo and Have. They have
                                // no MatNormal, Proficiency or MatSkill entries, so those keys
                                // leave the evol grid unsorted.
                                func = func_table_evol[this.CurrentSortType];
                            }
                            break;
                        case ConstMitamaLab.LabFunctionType.BOOK:
                            // Clearing first means a key missing from the book table leaves the
                            // grid unsorted rather than keeping the owned-entry comparator picked
                            // above.
                            func = null;
                            if (func_table_bookEvol != null &&
                                func_table_bookEvol.ContainsKey(this.CurrentSortType))
                            {
                                // Book evol-material comparators cover Acquire, Rank, the four
                                // attributes, BookNo via book_id, and Freed via status.
                                func = func_table_bookEvol[this.CurrentSortType];
                            }
                            break;
                    }
                    if (null == func)
                    {
                        this._evolGrid.onCustomSort = null;
                        this._evolGrid.sorting = UIGrid.Sorting.None;
                        this._evolGrid.animateSmoothly = false;
                    }
                    else
                    {
                        // Direction comes from CurrentOrderby_Evol, set by setOrderBy with
                        // currentType EVOL.
                        switch (this.CurrentOrderby_Evol)
                        {
                            case OrderBy.Upper:
                                this._evolGrid.onCustomSort = (_x, _y) =>
                                {
                                    var x = _x.GetComponent<MitamaItem>();
                                    var y = _y.GetComponent<MitamaItem>();
                                    return func.Invoke(x, y);
                                };
                                this._evolGrid.sorting = UIGrid.Sorting.Custom;
                                this._evolGrid.animateSmoothly = smoothTween;
                                break;
                            case OrderBy.Lower:
                                this._evolGrid.onCustomSort = (_x, _y) =>
                                {
                                    var x = _x.GetComponent<MitamaItem>();
                                    var y = _y.GetComponent<MitamaItem>();
                                    return func.Invoke(y, x);
                                };
                                this._evolGrid.sorting = UIGrid.Sorting.Custom;
                                this._evolGrid.animateSmoothly = smoothTween;
                                break;
                            default:
                                this._evolGrid.onCustomSort = null;
                                this._evolGrid.sorting = UIGrid.Sorting.None;
                                this._evolGrid.animateSmoothly = false;
                                break;
                        }
                    }
                    this._evolGrid.Reposition();
                    break;
                default:
                    break;
            }
        }
 
        /// <summary>
        /// ソートタイプから対応するスプライト名を取得
        /// </summary>
        /// <returns>The sort type to sprite name.</returns>
        /// <param name="sortType">Sort type.</param>
        public static string GetSortTypeToSpriteName(SortType sortType)
        {
            // Maps a sort key to the sprite name of its button. CurrentSortTypeSpriteName calls
            // this with the shared CurrentSortType.
            switch (sortType)
            {
                case SortType.Acquire: return "button_nyuushu";
                case SortType.Rank: return "button_rank";
                case SortType.Level: return "button_lv";
                case SortType.AttributeSin: return "button_attribute_kokoro";
                case SortType.AttributeGi: return "button_attribute_waza";
                case SortType.AttributeTai: return "button_attribute_tai";
                case SortType.AttributeMu: return "button_attribute_mu";
                case SortType.StatusHP: return "button_life";
                case SortType.StatusATK: return "button_attack";
                case SortType.StatusDEF: return "button_def";
                case SortType.StatusAGI: return "button_speed";
                case SortType.Proficiency: return "button_skillevel";
                case SortType.BookNo: return "button_no";
                case SortType.MatNormal: return "button_tuujou";
                // MatProficiencyUp has a sprite, but no table holds a comparator for it, so
                // choosing it leaves the active grid unsorted.
                case SortType.MatProficiencyUp: return "button_skillevelup";
                case SortType.MatSkill: return "button_skillmaterial";
                case SortType.Have: return "button_syojikosuu";
                case SortType.Freed: return "button_kaihou";
            }
            // IsDiscovery, or any value outside the listed cases, yields an empty name.
            return string.Empty;
        }
 
        /// <summary>
        /// 並び順
        /// </summary>
        public enum OrderBy
        {
            /// <summary>
            /// Passes the two items to the comparator in the order the grid gives them, so smaller
            /// values come first.
            /// </summary>
            Upper,
            /// <summary>
            /// Swaps the two items before comparing, so larger values come first.
            /// </summary>
            Lower,
        }
 
        /// <summary>
        /// 並び順タイプ
        /// </summary>
        public enum SortType
        {
            /// <summary>
            /// A key sorts only where its table has an entry. The union and evol tables lack Level
            /// and the four Status keys. Among material tables, Have exists only in the owned ones
            /// and Freed only in the book ones, and neither mitama table has either key.
            /// </summary>
            Acquire,
            Rank,
            Level,
            AttributeSin,
            AttributeGi,
            AttributeTai,
            /// <summary>
            /// Only the material tables have this key, where it scores SortAttr(AttrType.None); the
            /// mitama tables have no entry for it.
            /// </summary>
            AttributeMu,
            StatusHP,
            StatusATK,
            StatusDEF,
            StatusAGI,
            Proficiency,
            BookNo,
            MatNormal,
            MatProficiencyUp,
            MatSkill,
            Have,
            Freed,
            /// <summary>
            /// No table holds a comparator for this key and it has no sprite name, so selecting it
            /// leaves grids unsorted and the sprite name empty.
            /// </summary>
            IsDiscovery,
        }
    }
}
