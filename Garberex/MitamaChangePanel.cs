/*
 * Builds a scrollable grid of mitama items from UserMitama data, binds each item's click to a
 * method the caller names, and tracks one selected item so the OK button can hand it to the
 * organization scene. CreateInventoryItems spawns the items and then calls initTables, which
 * caches the grid's direct children in mScrollObjs, marks items matching the selected party's
 * members, and clears the selection. OnClickCharacterIcon finds the clicked object's position in
 * that cached array by name and highlights only that item. Sort order and sort type go through a
 * MitamaItemGridSort component on the same GameObject, fetched on first use.
 */
using UnityEngine;
using System.Collections;
using Garberex.Const;
using System.Linq;
using Garberex.Connection.Model.Common;
using Garberex.Scene.MitamaLab;
using Garberex.Utility;
using Garberex.Scene;
using Garberex.Scene.MitamaLab.Sort;
using Debug = Garberex.Utility.NotEditor.Debug;

public class MitamaChangePanel : MonoBehaviour
{
    [UnityEngine.SerializeField]
    UIScrollView mitamaView;
    [UnityEngine.SerializeField]
    UIGrid mitamaGrid;
    [UnityEngine.SerializeField]
    GameObject mitamaItemPrefab;
    [UnityEngine.SerializeField]
    UIButton ascendingButton;
    [UnityEngine.SerializeField]
    UIButton descendngButton;
    [UnityEngine.SerializeField]
    GameObject sotrSelectDialogPrefab;
    [UnityEngine.SerializeField]
    UIButton sortButton;

    public ConstMitamaLab.LabFunctionType labType;

    /// <summary>
    /// Fetched with GetComponent on first use by initTables, SetOrderBy or the sort dialog
    /// callback; UpdateOrderByDisplay reads it without a null check, so the component has to be on
    /// this GameObject.
    /// </summary>
    private MitamaItemGridSort g_mitamaSort = null;

    /// <summary>
    /// タップしたアイテムの番号(登録しているindex)
    /// リストのアイテムの追加削除を行った際に再設定する必要があるので注意
    /// </summary>
    /// <value>The index of the current.</value>
    public int currentIdx
    {
        get { return mCurrentIdx; }
    }

    public Party selectParty { get; set; }

    int mCurrentIdx = 0;
    string mCurrentItemName;
    public UIButton okButton;
    /// <summary>
    /// Direct grid children captured by initTables; the index stored in mCurrentIdx is a position
    /// in this array, not in the grid's current order.
    /// </summary>
    UIWidget[] mScrollObjs;

    MitamaItem selectMitama;
    #region Iventoryの生成処理

    /// <summary>
    /// 魂アイテムの生成
    /// </summary>
    /// <param name="userMitamas">魂アイテムのデータ</param>
    /// <param name="targetMono">タップした時のコールバック受け取るクラス</param>
    /// <param name="methodName">タップした時のコールバック受け取るメソッド</param>
    public void CreateInventoryItems(UserMitama[] userMitamas, MonoBehaviour targetMono, string methodName, MitamaItem.MitamaItemDelegate longTapCall)
    {
        Debug.Log("CreateInventoryItems アイテムを生成する");
        foreach (var mitma in userMitamas)
        {
            var obj = NGUITools.AddChild(mitamaGrid.gameObject, mitamaItemPrefab);
            // OnClickCharacterIcon finds items by this name, so two entries with the same id would
            // both resolve to the first match.
            obj.name = string.Format("mitama_{0}", mitma.id);
            var item = obj.GetComponent<MitamaItem>();
            item.mitamaInfo = mitma;
            item.matType = ConstMitamaLab.MaterialType.MITAMA;
            item.labType = labType;
            item.SetMitamaItemInfo();
            //遠征中を表示
            if (labType == ConstMitamaLab.LabFunctionType.UNION && mitma.is_during_expendition)
            {
                item.SetEnableMitamaItem(ConstMitamaLab.MitamaItemState.expedition, string.Empty);
            }
            //親クラスに登録する
            UIButton itemButton = obj.GetComponent<UIButton>();
            EventDelegate ed = new EventDelegate(targetMono, methodName);
            // The named callback must take one parameter; the item itself is bound as that
            // argument, e.g. a method OnItem(MitamaItem m) receives the clicked item.
            EventDelegate.Parameter param = ed.parameters[0];

            param.value = item;
            itemButton.onClick.Add(ed);
            item.SetMitamaItemCallbackEvent(longTapCall);
        }
        mitamaGrid.Reposition();
        mitamaView.ResetPosition();

        // Runs after the items exist so the cached child array and the party marking cover the new
        // items.
        initTables();
    }

    /// <summary>
    /// アイテムリスト削除
    /// </summary>
    public void DeleteMitamaItems()
    {
        foreach (Transform _child in mitamaGrid.GetChildList())
        {
            Debug.Log("mitama List削除 => " + _child.name);
            // NGUITools.Destroy removes each item, and ResetPosition then scrolls the view back to
            // its start.
            NGUITools.Destroy(_child.gameObject);
        }
        mitamaView.ResetPosition();
    }

    #endregion

    private void initTables()
    {
        if (null == g_mitamaSort)
        {
            g_mitamaSort = GetComponent<MitamaItemGridSort>();
        }
        UpdateOrderByDisplay();
        // GetComponentsInChildren also returns nested widgets, so only objects parented directly
        // to the grid count as list entries.
        mScrollObjs = mitamaGrid.GetComponentsInChildren<UIWidget>()
            .Where(obj => obj.transform.parent == mitamaGrid.transform)
            .ToArray();
        foreach (var item in mScrollObjs.Select((val, idx) => new { val, idx }))
        {
            MitamaItem _item = item.val.GetComponent<MitamaItem>();
            // With no selectParty set, the items keep the state set at creation and only the
            // selection reset below applies.
            if(selectParty != null)
            {
                foreach (Party.Member _member in selectParty.members)
                {
                    if (_member.mitama == null) { continue; }
                    if (_item.mitamaInfo.id == _member.mitama.id)
                    {
                        _item.SetEnableMitamaItem(true);
                    }

                    // This runs after the id check, so a member matching on both id and mitama_id
                    // leaves the item with false.
                    if(_item.mitamaInfo.mitama_id == _member.mitama.mitama_id)
                    {
                        _item.SetEnableMitamaItem(false);
                    }
                }
            }
        }
        mCurrentItemName = string.Empty;
        // -1 means nothing is selected; the OK button stays disabled until an item is clicked.
        mCurrentIdx = -1;
        okButton.isEnabled = false;
    }
    void Start()
    {
    }


    /// <summary>
    /// アイテムをクリックした時のコールバック
    /// インデックス値を作り直す
    /// </summary>
    public void OnClickCharacterIcon()
    {
        GameObject obj = UIButton.current.gameObject;
        string _name = obj.name;
        //クリックした対象が前回と違うアイテムの場合だけインデックスを再計算する
        if (_name != mCurrentItemName)
        {
            mCurrentItemName = _name;
            //親の子供を探して自分と一致するのを探す
            foreach (var item in mScrollObjs.Select((val, idx) => new { val, idx }))
            {
                if (item.val.name.Equals(_name))
                {
                    mCurrentIdx = item.idx;
                    break;
                }
            }
            // Every cached item is updated, so exactly the item at mCurrentIdx is highlighted and
            // all others are cleared.
            foreach (var item in mScrollObjs.Select((val, idx) => new { val, idx }))
            {
                MitamaItem _item = item.val.GetComponent<MitamaItem>();
                if (item.idx == mCurrentIdx)
                {
                    if(_item != null)
                    {
                        _item.SetMitamaItemState(true);
                        selectMitama = _item;
                    }
                    else
                    {
                        Debug.LogWarning("Item null !!");
                    }
                }
                else
                {
                    if(_item != null)
                    {
                        _item.SetMitamaItemState(false);
                    }
                    else
                    {
                        Debug.LogWarning("Item null !!");
                    }
                }
            }
        }
        okButton.isEnabled = true;
    }

    public void onClickCommitMitama()
    {
        // Commits whichever item was last highlighted by OnClickCharacterIcon.
        SceneRoot<MitamaOrganizationScene>.Instance.ChangeCommitMitama(selectMitama);
    }

    /// <summary>
    /// 並び順： 昇順
    /// </summary>
    public void OnClickAscending()
    {
        SetOrderBy(MitamaItemGridSort.OrderBy.Upper);
    }

    /// <summary>
    /// 並び順： 降順
    /// </summary>
    public void OnClickDescendng()
    {
        SetOrderBy(MitamaItemGridSort.OrderBy.Lower);
    }
    /// <summary>
	/// Sortの種別を選択するSelectDialogを表示する
	/// </summary>
	public void OnClickSelectSort()
    {
        StartCoroutine(CoOpenSelectSortDialog());
    }

    /// <summary>
    /// ソート種別選択画面
    /// </summary>
    private IEnumerator CoOpenSelectSortDialog()
    {
        GameObject go = NGUITools.AddChild(gameObject, sotrSelectDialogPrefab);
        MitamaItemSotrSelectDialog dialog = go.GetComponent<MitamaItemSotrSelectDialog>();
        // The dialog supplies the chosen sort type and a sprite name; the handler closes the
        // dialog, applies the type and shows that sprite on the sort button.
        dialog.OnSelect += (type, name) =>
        {
            dialog.OnDialogClose();
            if (g_mitamaSort == null)
            {
                g_mitamaSort = GetComponent<MitamaItemGridSort>();
            }
            g_mitamaSort.setSortType(type, true);
            //念のためすべての項目を設定しておく
            sortButton.normalSprite = name;
            sortButton.pressedSprite = name;
            sortButton.hoverSprite = name;
            sortButton.disabledSprite = name;
        };
        dialog.onShow();
        // Polls once per frame until the dialog reports closed, so the coroutine ends only after a
        // selection closes it.
        while (true)
        {
            if (dialog.isClosed)
            {
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// 並び替えの設定を行う
    /// </summary>
    /// <param name="order">Order.</param>
    private void SetOrderBy(MitamaItemGridSort.OrderBy order)
    {
        if (g_mitamaSort == null)
        {
            g_mitamaSort = GetComponent<MitamaItemGridSort>();
        }
        // Applies the order to the MITAMA material list, then refreshes the buttons so the active
        // order's button is disabled.
        g_mitamaSort.setOrderBy(order, true, false, ConstMitamaLab.MaterialType.MITAMA);

        UpdateOrderByDisplay();
    }

    /// <summary>
    /// 並び順ボタンの表示更新
    /// </summary>
    private void UpdateOrderByDisplay()
    {
        //昇順ボタン
        if (ascendingButton)
        {
            // Example: with Upper current, the ascending button is disabled and the descending
            // button stays enabled, so only the other order can be chosen.
            ascendingButton.isEnabled = !(g_mitamaSort.CurrentOrderby == MitamaItemGridSort.OrderBy.Upper);
        }
        //降順ボタン
        if (descendngButton)
        {
            descendngButton.isEnabled = !(g_mitamaSort.CurrentOrderby == MitamaItemGridSort.OrderBy.Lower);
        }
    }
}
