/*
 * Builds a scrollable grid of NewMemberInfo cells from UserMitama records and can clear it again.
 * Each cell's click is wired to a method that the caller names on its own MonoBehaviour, with the
 * record as the argument. A sort dialog opens with the remembered order and sort type and passes
 * each choice straight to the NewMitamaItemGridSort on this GameObject. When the dialog closes,
 * the panel rewrites the sort label. The arrow buttons scroll the view by the serialized deltas.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Service;
using Garberex.Const;
using Garberex.Utility;
using Garberex.Utility.NotEditor;
using Garberex.Scene.MitamaLab;
using Garberex.Scene.MitamaLab.Sort;
using NotEditorDebug = Garberex.Utility.NotEditor.Debug;

public class NewMitamaChangePanel : MonoBehaviour {
	public ConstMitamaLab.LabFunctionType labType;

	[SerializeField]
	private int _maxSelectMitamaNum = 0;
	[SerializeField]
	private UIScrollView _mitamaView;
	[SerializeField]
	private UIGrid _mitamaGrid;
    [SerializeField]
    private GameObject _NewMemberInfoPrefab;
	[SerializeField]
	private UIButton _ascendingButton;
	[SerializeField]
	private UIButton _descendngButton;
    [SerializeField]
    private GameObject _sotrSelectDialogPrefab;
    [SerializeField]
    private UIButton _sortButton;
    [SerializeField]
    private UILabel _currentSortMode;

    /// <summary>
    /// Fetched from this GameObject the first time a sort or order choice arrives, not in Awake or
    /// Start.
    /// </summary>
    private NewMitamaItemGridSort g_mitamaSort;

    public List<NewMemberInfo> myMitamaList;
    [SerializeField]
    private float deltaRight = 9f;
    [SerializeField]
    private float deltaLeft = -9f;
    /// <summary>
    /// These two fields carry the last choices into the next dialog. Until the user picks
    /// something, they hold each enum's zero value.
    /// </summary>
    private NewMitamaItemGridSort.OrderBy currentOrderType;
    private NewMitamaItemGridSort.SortType currentSortType;
	public void CreateMemberInfos(UserMitama[] userMitamas, MonoBehaviour targetMono, string methodName, NewMemberInfo.NewMemberInfoDelegate longTapCall)
	{
		NotEditorDebug.Log("CreateInventoryItems アイテムを生成する");
		// The list is replaced, not extended, but cells from an earlier call stay in the grid
		// until DeleteMemberInfos destroys them.
		myMitamaList = new List<NewMemberInfo>();
		foreach (UserMitama userMitama in userMitamas) {
            GameObject go = NGUITools.AddChild(this._mitamaGrid.gameObject, _NewMemberInfoPrefab);
            // Cell names follow the record id, so id 42 gives "mitama_42".
            go.name = string.Format("mitama_{0}", userMitama.id);
			NewMemberInfo mNew = go.GetComponent<NewMemberInfo>();
			mNew.matType = ConstMitamaLab.MaterialType.MITAMA;
			mNew.labType = labType;
			mNew.isParty = false;
			//みたま情報を持たせ、サムネと星数表示を操作
            mNew.mitamaInfo = userMitama;
            mNew.labType = this.labType;
            mNew.SetMitamaListData();

            myMitamaList.Add(mNew);


			UIButton type = go.GetComponent<UIButton>();
			// methodName must name a method on targetMono that takes at least one parameter. Its
			// first parameter is set to this UserMitama, so each click passes its own record.
			EventDelegate del = new EventDelegate(targetMono, methodName);
			EventDelegate.Parameter delP = del.parameters[0];
			delP.value = userMitama;
			type.onClick.Add(del);

            // The long-tap handler is optional, and cells get none when it is null.
            if (longTapCall != null) {
                mNew.SetNewMemberInfoCallbackEvent(longTapCall);
            }

			// A mitama that is away on an expedition is shown in the expedition state instead of
			// the normal one.
			if (userMitama.is_during_expendition) {
				mNew.SetEnableNewMemberInfo(ConstMitamaLab.MitamaItemState.expedition, string.Empty);
			}
		}
		// Lays out the newly added children and then scrolls the view back to its start.
		this._mitamaGrid.Reposition();
		this._mitamaView.ResetPosition();
	}

	public void DeleteMemberInfos()
	{
		// Destroys every child of the grid, not only the cells made by CreateMemberInfos.
		foreach (Transform tr in this._mitamaGrid.GetChildList()) {
			NGUITools.Destroy(tr.gameObject);
		}
		this._mitamaView.ResetPosition();
	}

    //みたまソートのセレクトボタン
    public void OnClickSelectSort()
    {
        StartCoroutine(CoOpenSelectSortDialog());
    }

    IEnumerator CoOpenSelectSortDialog()
    {
        // Turning off the sort button stops a second dialog from opening. It is turned back on
        // only after this dialog closes.
        this._sortButton.isEnabled = false;
        GameObject go = NGUITools.AddChild(this.gameObject, _sotrSelectDialogPrefab);

        NewMitamaItemSotrSelectDialog dialog = go.GetComponent<NewMitamaItemSotrSelectDialog>();

        dialog.SettingOrderBy(currentOrderType);
        dialog.SettingSort(currentSortType);

        // The sort is applied as soon as the user picks it, not when the dialog closes. The string
        // argument is not used.
        dialog.OnSelect += (NewMitamaItemGridSort.SortType arg1, string arg2) => {
            this.currentSortType = arg1;
            if (this.g_mitamaSort == null)
            {
                this.g_mitamaSort = this.GetComponent<NewMitamaItemGridSort>();
            }
            g_mitamaSort.setSortType(arg1, true, false);
        };

        dialog.OnOrderBy += (NewMitamaItemGridSort.OrderBy orderType) =>
        {
            this.SetOrderBy(orderType);
        };

        dialog.onShow();
        // Checks the dialog once per frame until it reports that it has closed.
        while (!dialog.isClosed)
        {
            yield return null;
        }

        this._sortButton.isEnabled = true;

        // The label shows the current choices only after the dialog closes.
        UpdateSortButtonLabel();
    }

    private void SetOrderBy(NewMitamaItemGridSort.OrderBy order)
    {
        this.currentOrderType = order;
        if (this.g_mitamaSort == null)
        {
            this.g_mitamaSort = this.GetComponent<NewMitamaItemGridSort>();
        }

        this.g_mitamaSort.setOrderBy(order, true, false);
    }

    private void UpdateSortButtonLabel()
    {
        var sort = "";
        var order = "";

        // An order value that no case matches leaves the text empty, so the label can read "ランク /
        // ".
        switch (this.currentOrderType)
        {
            case NewMitamaItemGridSort.OrderBy.Upper:
                order = "昇順";
                break;
            case NewMitamaItemGridSort.OrderBy.Lower:
                order = "降順";
                break;
            default:
                break;
        }

        switch (this.currentSortType)
        {
            case NewMitamaItemGridSort.SortType.Rank:
                sort = "ランク";
                break;
            case NewMitamaItemGridSort.SortType.Level:
                sort = "Lv";
                break;
            case NewMitamaItemGridSort.SortType.Proficiency:
                sort = "熟練度";
                break;
            case NewMitamaItemGridSort.SortType.BookNo:
                sort = "図鑑 No.";
                break;
            case NewMitamaItemGridSort.SortType.Acquire:
                sort = "入手順";
                break;
            case NewMitamaItemGridSort.SortType.AttributeSin:
                sort = "心属性";
                break;
            case NewMitamaItemGridSort.SortType.AttributeGi:
                sort = "技属性";
                break;
            case NewMitamaItemGridSort.SortType.AttributeTai:
                sort = "体属性";
                break;
            case NewMitamaItemGridSort.SortType.StatusATK:
                sort = "こうげき";
                break;
            case NewMitamaItemGridSort.SortType.StatusDEF:
                sort = "ぼうぎょ";
                break;
            case NewMitamaItemGridSort.SortType.StatusAGI:
                sort = "すばやさ";
                break;
            case NewMitamaItemGridSort.SortType.StatusHP:
                sort = "たいりょく";
                break;
            default:
                break;
        }
        // For example, Level with Lower gives "Lv / 降順".
        this._currentSortMode.text = string.Format("{0} / {1}", sort, order);
    }

    /// <summary>
    /// 右矢印ボタン  
    /// </summary>
    public void OnClickRightButton()
    {
        // The sign of each serialized delta sets the scroll direction; the defaults are +9 for
        // right and -9 for left.
        this._mitamaView.Scroll(this.deltaRight);
    }

    /// <summary>
    /// 左矢印ボタン
    /// </summary>
    public void OnClickLeftButton()
    {
        this._mitamaView.Scroll(this.deltaLeft);

    }
}
