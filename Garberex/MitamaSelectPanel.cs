/*
 * Builds and drives a three-tab selection panel of NGUI grids filled with MitamaItem cells:
 * mitama, union items and evol items. Data comes from user inventory, book (record) entries or
 * evolution candidates. Each Create method instantiates the prefab per entry, wires its click to a
 * caller-named method and its long tap to a delegate, then calls initTables to snapshot the grids
 * and reset the tabs, selection slots and sort display. Selection lives in selectMitamasDic, whose
 * slots 1..maxSelectMitamaNum hold null when empty; the price, count and list getters read those
 * slots. tabMode decides which sort order, sort sprite and open count apply, and DeleteMitamaItems
 * clears the grids before a rebuild.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Garberex.Const;
using Garberex.Scene;
using Garberex.Scene.MitamaLab;
using Garberex.Scene.MitamaLab.Sort;
using Garberex.Utility.NotEditor;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using System.Collections;
using Debug = Garberex.Utility.NotEditor.Debug;

/// <summary>
/// 育成、実験、進化、記録 時に選択するパネル
/// </summary>
public class MitamaSelectPanel : MonoBehaviour
{

    private MitamaZukanScene rootScene;

    /// <summary>
    /// Holds -1 from Start until OnClickTableIcon finds the clicked cell in the current tab's
    /// snapshot, then that cell's index within the tab.
    /// </summary>
    public int currentIdx { get { return mCurrentIdx; } }
    /// <summary>
    /// Copied onto every created cell; BOOK also switches the union/evol sort dialogs to their book
    /// variants and enables the open-count label in OnTabChanged.
    /// </summary>
    public ConstMitamaLab.LabFunctionType labType;

    // 選択数
    [SerializeField]
    private int maxSelectMitamaNum; // 1 = 素材選択 3 = 合体選択(進化素材,合体素材)　
	public GameObject sortPanel;

	// 一覧UI
    public UIWidget mitamaTable;        // みたま一覧
    /// <summary>
    /// The three tables map to mTableItems indices 0 (mitama), 1 (union) and 2 (evol); the union
    /// and evol tables are optional and every use checks them for null.
    /// </summary>
    public UIWidget gattaiItemTable;    // み魂一覧
    public UIWidget sinkaItemTable;     // 真み魂一覧

    /// <summary>
    /// OnTabChanged does not compare against these references; it picks the tab by the firing
    /// toggle's GameObject name ("MitamaTab", "GattaiItemTab", "SinkaItemTab").
    /// </summary>
    public UIToggle mitamaTabButton;
    public UIToggle gattaiItemTabButton;
    public UIToggle sinkaItemTabButton;

    // 全リストアイテム生成
    private List<MitamaItem> currentMitama = new List<MitamaItem>();

    /// <summary>
    /// Index of the highlighted cell inside mTableItems[mCurrentTabIdx]; it is only meaningful
    /// together with mCurrentTabIdx.
    /// </summary>
    private int mCurrentIdx;
    /// <summary>
    /// Name of the last clicked cell; OnTabChanged empties it so the first click on a new tab is
    /// always treated as a change.
    /// </summary>
    private string mCurrentItemName;
    /// <summary>
    /// One array of direct grid-child widgets per tab, captured by initInventoryItems, so cells
    /// created after the last initTables call are not found by OnClickTableIcon.
    /// </summary>
    private UIWidget[][] mTableItems;

    /// <summary>
    /// Slot number (1-based) to selected cell, with null for a free slot; rebuilt with every key
    /// present whenever selection is reset, so indexing by 1..maxSelectMitamaNum never misses.
    /// </summary>
    private Dictionary<int, MitamaItem> selectMitamasDic;

    // 現在のタブ番号
    private int mCurrentTabIdx;

    // 売却時かどうか
    private bool isSellMode;

    // 選択数インジケータ
    private GameObject currentNumberSelector;

    // Unity要素
    private UIGrid mitamaGrid;
    /// <summary>
    /// Views and grids are fetched lazily from the tables on first use and cached; each user
    /// re-checks for null before use.
    /// </summary>
    private UIScrollView mitamaView;
    /// <summary>
    /// The MitamaItemGridSort on this same GameObject; it keeps a separate order per material type,
    /// selected through its matType.
    /// </summary>
    private MitamaItemGridSort g_mitamaSort;

    private UIGrid unionGrid;
    private UIScrollView unionView;

    private UIGrid evolutionGrid;
    private UIScrollView evolutionView;

    //sprite
    private string mitamaSortSprite = "button_nyuushu";
    /// <summary>
    /// Remembers the sprite chosen in the sort dialog for each tab so OnTabChanged can put it back
    /// on the shared sort button when that tab is shown again.
    /// </summary>
    private string unionSortSprite = "button_nyuushu";
    private string evolSortSprite = "button_nyuushu";

    /// <summary>
    /// 現在のタブに対応するタブ要素
    /// </summary>
    ConstMitamaLab.MaterialType tabMode {
        get;
        set;
    }

    /// <summary>
    /// On the mitama tab OnMenuModeChange shows mitamaNum outside sell mode and mitamaSellNum
    /// inside it.
    /// </summary>
    [SerializeField]
    private GameObject mitamaNum;
    [SerializeField]
    private GameObject mitamaSellNum;
    /// <summary>
    /// The prefab must carry MitamaItem and UIButton components, since every Create method reads
    /// both from each new instance.
    /// </summary>
    [SerializeField]
    private GameObject mitamaItemPrefab;
    /// <summary>
    /// Shown only in sell mode on the union and evol tabs, in place of the mitama counters.
    /// </summary>
    [SerializeField]
    private UIWidget itemSellWindow;

    [SerializeField]
    private UIButton sellButton;

    /// <summary>
    /// These buttons are disabled while their order is already the active one for the current tab
    /// (see UpdateOrderByDisplay).
    /// </summary>
    [SerializeField]
    private UIButton m_ascendingButton;
    [SerializeField]
    private UIButton m_descendngButton;

    /// <summary>
    /// Used for the mitama tab; the union and evol tabs share item_sortSelectDialogPrefab and pick
    /// the dialog variant at open time.
    /// </summary>
    [SerializeField]
    private GameObject sotrSelectDialogPrefab;
    [SerializeField]
    private GameObject item_sortSelectDialogPrefab;
    [SerializeField]
    private UIButton sortButton;

    //書庫演出
    [SerializeField]
    private UILabel bookOpenCount;   //開放数   
    /// <summary>
    /// Each map holds key 1 = entries with status 2 and key 2 = total entries for that book tab;
    /// only CreateBookItems fills them.
    /// </summary>
    private Dictionary<int, int> mitamaOpneCount;//みたまの開放数
    private Dictionary<int, int> unionOpneCount;//み魂の開放数
    private Dictionary<int, int> evolOpneCount;//真み魂の開放数

    /// <summary>
    /// 各一覧(みたま、み魂、真み魂)を作成します。
    /// </summary>
    /// <param name="userMitamsData"></param>
    /// <param name="userUnionsData"></param>
    /// <param name="userEvolsData"></param>
    public void CreateUserItems(UserMitama[] userMitamsData, UserItem[] userUnionsData, UserItem[] userEvolsData, MonoBehaviour targetMono, string methodName, MitamaItem.MitamaItemDelegate longTapCall)
    {
        //みたま一覧
        if( mitamaGrid == null ){
            // Cached after the first lookup; later Create calls append to the same grid rather
            // than replacing its children.
            mitamaGrid = mitamaTable.GetComponentInChildren<UIGrid>();
        }

        // Each entry becomes one cell: named by id, given its data, material type and lab type,
        // rendered by SetMitamaItemInfo, tracked in currentMitama and wired for click and long
        // tap.
        foreach( UserMitama mitama in userMitamsData ){
            GameObject child = NGUITools.AddChild(mitamaGrid.gameObject, mitamaItemPrefab);
            child.name = string.Format("mitama_{0}", mitama.id);
            MitamaItem item = child.GetComponent<MitamaItem>();
            item.mitamaInfo = mitama;
            item.matType = ConstMitamaLab.MaterialType.MITAMA;
            item.labType = labType;
            item.SetMitamaItemInfo();

            currentMitama.Add(item);

            UIButton button = child.GetComponent<UIButton>();
            // NGUI resolves methodName on targetMono at invoke time; parameters[0] is set to this
            // cell, so the named method receives the clicked MitamaItem as its first argument.
            EventDelegate eventDelegate = new EventDelegate(targetMono, methodName);
            eventDelegate.parameters[0].value = item;
            button.onClick.Add( eventDelegate );
            item.SetMitamaItemCallbackEvent(longTapCall);
        }
        // Reposition lays the new children out in the grid; without it they stack at the prefab's
        // position.
        mitamaGrid.Reposition();

        // A null array leaves this grid and its existing children untouched, whereas the mitama
        // data is always iterated.
        if( userUnionsData != null ){

            //みたま合体一覧
            // 追加消せない場合はtable自体を非表示にするので何度もGetComoentするようにする
            if( unionView == null ){
                unionView = gattaiItemTable.GetComponentInChildren<UIScrollView>();
            }

            if( unionGrid == null ){
                unionGrid = gattaiItemTable.GetComponentInChildren<UIGrid>();
            }

            foreach( UserItem userItem in userUnionsData ){

                GameObject child = NGUITools.AddChild(unionGrid.gameObject, mitamaItemPrefab);

                child.name = string.Format("union_{0}", userItem.item.id);
                MitamaItem item = child.GetComponent<MitamaItem>();
                item.itemInfo = userItem;
                item.matType = ConstMitamaLab.MaterialType.UNION;
                item.labType = labType;
                item.SetMitamaItemInfo();

                currentMitama.Add(item);
                
                UIButton button = child.GetComponent<UIButton>();
                EventDelegate eventDelegate = new EventDelegate(targetMono, methodName);
                eventDelegate.parameters[0].value = item;
                button.onClick.Add(eventDelegate);
                item.SetMitamaItemCallbackEvent(longTapCall);
            }
            // The scroll view is reset to its start before the grid is laid out, so a refilled
            // list opens at the top.
            unionView.ResetPosition();
            unionGrid.Reposition();
        }
        
        if( userEvolsData != null ){

            //み魂進化一覧

            // 追加消せないのでtable自体を非表示にしますので、何度もGetComoentするようにしないと参照切れます
            if( evolutionView == null ){
                evolutionView = sinkaItemTable.GetComponentInChildren<UIScrollView>();
            }

            if( evolutionGrid == null ){
                evolutionGrid = sinkaItemTable.GetComponentInChildren<UIGrid>();
            }

            foreach( UserItem userItem in userEvolsData ){

                GameObject child = NGUITools.AddChild(evolutionGrid.gameObject, mitamaItemPrefab);

                child.name = string.Format("union_{0}", userItem.item.id);

                MitamaItem item = child.GetComponent<MitamaItem>();
                item.itemInfo = userItem;
                item.matType = ConstMitamaLab.MaterialType.EVOL;
                item.labType = labType;
                item.SetMitamaItemInfo();

                currentMitama.Add(item);

                UIButton button = child.GetComponent<UIButton>();
                EventDelegate eventDelegate = new EventDelegate(targetMono, methodName);
                eventDelegate.parameters[0].value = item;
                button.onClick.Add(eventDelegate);
                item.SetMitamaItemCallbackEvent(longTapCall);
            }
            evolutionView.ResetPosition();
            evolutionGrid.Reposition();
        }
        
        // Must run after all grids are filled, because initTables snapshots the grid children into
        // mTableItems and resets tabs, slots and sort.
        initTables();
    }

    /// <summary>
    /// 記録画面時の図鑑一覧を作成
    /// </summary>
    /// <param name="bookMitamsData"></param>
    /// <param name="bookUnionsData"></param>
    /// <param name="BookEvolsData"></param>
    public void CreateBookItems(BookMitama[] bookMitamsData, BookItem[] bookUnionsData, BookItem[] BookEvolsData, MonoBehaviour targetMono, string methodName, MitamaItem.MitamaItemDelegate longTapCall)
    {
        // Counts entries whose status is 2; reused and reset between the three categories.
        int counter = 0;       //開放数        

        //みたま一覧
        if( mitamaGrid == null ){
            mitamaGrid = mitamaTable.GetComponentInChildren<UIGrid>();
        }

        foreach( BookMitama mitama in bookMitamsData ){
            GameObject child = NGUITools.AddChild(mitamaGrid.gameObject, mitamaItemPrefab);
            child.name = string.Format("mitama_book{0}", mitama.book_number);
            MitamaItem item = child.GetComponent<MitamaItem>();
            item.bookMitamaInfo = mitama;
            item.matType = ConstMitamaLab.MaterialType.MITAMA;
            item.labType = labType;
            item.SetMitamaItemInfo();

            currentMitama.Add(item);
            // Status 2 is the only value counted toward the first number of the open-count label.
            if (mitama.status == 2) {
                counter++;
            }

            UIButton button = child.GetComponent<UIButton>();
            EventDelegate eventDelegate = new EventDelegate(targetMono, methodName);
            eventDelegate.parameters[0].value = item;
            button.onClick.Add( eventDelegate );
            item.SetMitamaItemCallbackEvent(longTapCall);
        }
        // For example, 10 book entries with 4 at status 2 give {1:4, 2:10}, which OnTabChanged
        // shows as "4/10" on the mitama tab in BOOK mode.
        mitamaOpneCount = new Dictionary<int, int>();
        mitamaOpneCount.Add(1, counter);
        mitamaOpneCount.Add(2, bookMitamsData.Length);
        mitamaGrid.Reposition();

        // Reset so union entries are counted from zero, independent of the mitama total.
        counter = 0;

        // 追加消せない場合はtable自体を非表示にするので何度もGetComoentするようにする
        if( unionView == null ){
            unionView = gattaiItemTable.GetComponentInChildren<UIScrollView>();
        }

        if( unionGrid == null ){
            unionGrid = gattaiItemTable.GetComponentInChildren<UIGrid>();
        }

        //合体	
        foreach( BookItem item in bookUnionsData ){

            // Unlike the mitama loop, the union and evol book cells here are not added to
            // currentMitama, so MitamaSelectRelease, SettingUserMitamaState and
            // RemoveSettingUserMitamaState never reach them.
            GameObject child = NGUITools.AddChild(unionGrid.gameObject, mitamaItemPrefab);

            child.name = string.Format("union_{0}", item.book_id);
            MitamaItem bookItem = child.GetComponent<MitamaItem>();
            bookItem.bookItemInfo = item;
            bookItem.matType = ConstMitamaLab.MaterialType.UNION;
            bookItem.labType = labType;
            bookItem.SetMitamaItemInfo();

			if (item.status == 2) {
				counter++;
			}

            UIButton button = child.GetComponent<UIButton>();
            EventDelegate eventDelegate = new EventDelegate(targetMono, methodName);
            eventDelegate.parameters[0].value = bookItem;
            button.onClick.Add(eventDelegate);
            bookItem.SetMitamaItemCallbackEvent(longTapCall);
        }

        unionOpneCount = new Dictionary<int, int>();
        unionOpneCount.Add(1, counter);
        unionOpneCount.Add(2, bookUnionsData.Length);
        unionView.ResetPosition();
        unionGrid.Reposition();

        // Reset again before counting the evol entries.
        counter = 0;

        // 追加消せないのでtable自体を非表示にしますので、何度もGetComoentするようにしないと参照切れます
        if( evolutionView == null ){
            evolutionView = sinkaItemTable.GetComponentInChildren<UIScrollView>();
        }

        if( evolutionGrid == null ){
            evolutionGrid = sinkaItemTable.GetComponentInChildren<UIGrid>();
        }

        //進化
        foreach( BookItem item in BookEvolsData ){

            GameObject child = NGUITools.AddChild(evolutionGrid.gameObject, mitamaItemPrefab);

            child.name = string.Format("union_{0}", item.book_id);

            MitamaItem bookItem = child.GetComponent<MitamaItem>();
            bookItem.bookItemInfo = item;
            bookItem.matType = ConstMitamaLab.MaterialType.EVOL;
            bookItem.labType = labType;
            bookItem.SetMitamaItemInfo();

            if (item.status == 2) {
                counter++;
            }

            UIButton button = child.GetComponent<UIButton>();
            EventDelegate eventDelegate = new EventDelegate(targetMono, methodName);
            eventDelegate.parameters[0].value = bookItem;
            button.onClick.Add(eventDelegate);
            bookItem.SetMitamaItemCallbackEvent(longTapCall);
        }

        evolOpneCount = new Dictionary<int, int>();
        evolOpneCount.Add(1, counter);
        evolOpneCount.Add(2, BookEvolsData.Length);
        evolutionView.ResetPosition();
        evolutionGrid.Reposition();

        initTables();        
    }

    /// <summary>
    /// 進化画面で使用するみたまを生成
    /// </summary>
    /// <param name="EvolMitamsData"></param>
    public void CreateEvolutionItems(EvolutionList[] EvolMitamsData, MonoBehaviour targetMono, string methodName, MitamaItem.MitamaItemDelegate longTapCall)
    {
        //みたま一覧
        if( mitamaGrid == null ){
            mitamaGrid = mitamaTable.GetComponentInChildren<UIGrid>();
        }

        // Only the mitama grid is filled here; the union and evol grids keep whatever they already
        // hold when initTables snapshots them.
        foreach( var mitama in EvolMitamsData ){

            GameObject child = NGUITools.AddChild(mitamaGrid.gameObject, mitamaItemPrefab);
            child.name = string.Format("mitama_{0}", mitama.user_mitama.id);
            MitamaItem item = child.GetComponent<MitamaItem>();
            item.mitamaInfo = mitama.user_mitama;
            item.matType = ConstMitamaLab.MaterialType.MITAMA;
            item.labType = labType;
            item.SetMitamaItemInfo();

            // The evolution checks are exclusive: a null evolution masks the cell as notEvolution,
            // otherwise a non-max proficiency masks it as notLevle, and a maxed one stays
            // selectable.
            if( mitama.evolution == null ){
                // 進化なし
                item.SetEnableMitamaItem(ConstMitamaLab.MitamaItemState.notEvolution, string.Empty);
            } else if( !mitama.evolution.is_max_proficiency ){
                // レベル足りず
                item.SetEnableMitamaItem(ConstMitamaLab.MitamaItemState.notLevle, string.Empty);
            }

            // Checked independently of the evolution state, so a dispatched mitama gets a second
            // mask call with the expedition state after any earlier one.
            if( mitama.user_mitama.is_during_expendition ){
                // 派遣中
                item.SetEnableMitamaItem(ConstMitamaLab.MitamaItemState.expedition, string.Empty);
            }

            currentMitama.Add(item);

            UIButton button = child.GetComponent<UIButton>();
            EventDelegate eventDelegate = new EventDelegate(targetMono, methodName);
            eventDelegate.parameters[0].value = item;
            button.onClick.Add( eventDelegate );
            item.SetMitamaItemCallbackEvent(longTapCall);
        }

        mitamaGrid.Reposition();

        initTables();
    }

    /// <summary>
    /// 各一覧削除
    /// </summary>
    public void DeleteMitamaItems()
    {
        // Clearing the tracking list first keeps later passes over currentMitama from touching
        // cells that are about to be destroyed.
        currentMitama.Clear();

        //みたま一覧
        if( mitamaTable != null ){
            
            // 追加消せない場合はtable自体を非表示にするので何度もGetComoentするようにする
            if( mitamaView == null ){
                mitamaView = mitamaTable.GetComponentInChildren<UIScrollView>();
            }

            if( mitamaGrid == null ){
                mitamaGrid = mitamaTable.GetComponentInChildren<UIGrid>();
            }

            // Every current child of the grid is destroyed, whichever Create method made it.
            foreach( Transform child in mitamaGrid.GetChildList() ){
                Debug.Log("mitama List削除 => " + child.name);
                NGUITools.Destroy(child.gameObject);
            }
            // Resetting the view after the cells are removed returns the scroll to its start for
            // the next fill.
            mitamaView.ResetPosition();
        }

        //みたま合体一覧
        if( gattaiItemTable != null ){

            if( unionView == null ){
                unionView = gattaiItemTable.GetComponentInChildren<UIScrollView>();
            }

            if( unionGrid == null ){
                unionGrid = gattaiItemTable.GetComponentInChildren<UIGrid>();
            }
           
            foreach( Transform child in unionGrid.GetChildList() ){
                Debug.Log("union List削除 => " + child.name);
                NGUITools.Destroy(child.gameObject);
            }
            unionView.ResetPosition();
        }
        
        //み魂進化一覧
        if( sinkaItemTable != null ){

            if( evolutionView == null ){
                evolutionView = sinkaItemTable.GetComponentInChildren<UIScrollView>();
            }

            if( evolutionGrid == null ){
                evolutionGrid = sinkaItemTable.GetComponentInChildren<UIGrid>();
            }

            foreach( Transform child in evolutionGrid.GetChildList() ){
                Debug.Log("evolution List削除 => " + child.name);
                NGUITools.Destroy(child.gameObject);
            }
            evolutionView.ResetPosition();
        }
    }

    /// <summary>
    /// True when the mitama grid has at least one child; the union and evol variants below follow
    /// the same pattern for their own grids.
    /// </summary>
    public bool CheckExistGridMitamas()
    {	
		if( mitamaView == null){
			mitamaView = mitamaTable.GetComponentInChildren<UIScrollView>();
		}
		if ( mitamaGrid == null) {
			mitamaGrid = mitamaTable.GetComponentInChildren<UIGrid>();		
		} 

        bool isExist = true;

        if( mitamaGrid.GetChildList().Count == 0 ){
            Debug.Log("みたま一覧は生成されていません");
            isExist = false;
        }else{
            Debug.Log("みたま一覧は生成済です");
            isExist = true;
        }
        return isExist;
    }

    public bool CheckExistGridUnions()
    {
        if( unionView == null ){
			unionView = gattaiItemTable.GetComponentInChildren<UIScrollView>();
		}
		if ( unionGrid == null ) {
			unionGrid = gattaiItemTable.GetComponentInChildren<UIGrid>();
		}

        bool isExist = true;

        if( unionGrid.GetChildList().Count == 0 ){
            Debug.Log("合体一覧は生成されていません");
            isExist = false;
        }else{
            Debug.Log("合体一覧は生成済です");
            isExist = true;
        }
        return isExist;
    }

    public bool CheckExistGridEvols()
    {
        if( evolutionView == null ){
			evolutionView = sinkaItemTable.GetComponentInChildren<UIScrollView>();
        }
        if( evolutionGrid == null ){
            evolutionGrid = sinkaItemTable.GetComponentInChildren<UIGrid>();
		} 

        bool isExist = true;

        if( evolutionGrid.GetChildList().Count == 0 ){
            Debug.Log("進化一覧は生成されていません");
            isExist = false;
        }else{
            Debug.Log("進化一覧は生成済です");
            isExist = true;
        }
        return isExist;
    }

    /// <summary>
    /// 選択の解除
    /// </summary>
    public void MitamaSelectRelease()
    {
        // 全アイテム選択解除
        foreach( MitamaItem item in this.currentMitama ){
            item.SetMitamaItemState(false, -1);
        }

        // 選択辞書初期化
        selectMitamasDic = new Dictionary<int, MitamaItem>();
        for(int  key = 0; key < maxSelectMitamaNum; key++){
            selectMitamasDic.Add(key + 1, null);
        }
    }

    /// <summary>
    /// みたまタブの初期化
    /// </summary>
    public void InitMenuTabMode()
    {
        Debug.Log("InitMenuTabMode");

        // 表示タブをみたまに
        tabMode = ConstMitamaLab.MaterialType.MITAMA;

        // sort関連表示情報更新
        UpdateOrderByDisplay();
    }

    /// <summary>
    /// 選択(売却)時の表示設定
    /// </summary>
    /// <param name="isSell">クリックなら true / 解除なら false</param>
    public void OnMenuModeChange(bool isSell)
    {
        isSellMode = isSell;

        Debug.Log("OnMenuModeChange");
        Debug.Log("tab Mode =>" + this.tabMode);

        if( mitamaTabButton != null ){
            // The toggles are enabled exactly when not selling.
            mitamaTabButton.enabled = (isSell)? false : true;
        }
        if( gattaiItemTabButton != null ){
            gattaiItemTabButton.enabled = (isSell)? false : true;
        }
        if( sinkaItemTabButton != null ){
            sinkaItemTabButton.enabled = (isSell)? false : true;
        }

        switch( this.tabMode ){
            
            case ConstMitamaLab.MaterialType.MITAMA:
                if( isSell ){
                    mitamaNum.SetActive(false);
                    mitamaSellNum.SetActive(true);
                    sellButton.gameObject.SetActive(false);
                }else{
                    // Leaving sell mode on the mitama tab drops every selection, so sell-time
                    // picks never carry over into normal mode.
                    MitamaSelectRelease();
                    mitamaNum.SetActive(true);
                    mitamaSellNum.SetActive(false);
                    sellButton.gameObject.SetActive(true);
                }
                break;

            case ConstMitamaLab.MaterialType.UNION:
            case ConstMitamaLab.MaterialType.EVOL:

                // Union and evol tabs use one shared sell window instead of the mitama counters;
                // their selections are not released on exit.
                if( isSell ){
                    itemSellWindow.gameObject.SetActive(true);
                    sellButton.gameObject.SetActive(false);
                }else{
                    itemSellWindow.gameObject.SetActive(false);
                    sellButton.gameObject.SetActive(true);
                }
                break;

            default:
                break;
        }

    }

    /// <summary>
    /// 一覧表示
    /// </summary>
    private void initTables()
    {
        if( g_mitamaSort == null ){
            g_mitamaSort = GetComponent<MitamaItemGridSort>();
        }
        // Refreshed here with whatever tabMode currently holds; InitMenuTabMode below refreshes it
        // again after tabMode is set to mitama.
        UpdateOrderByDisplay();

        if( mTableItems == null ){
            mTableItems = new UIWidget[3][];
        }

        // 一覧初期化
        if( mitamaTable != null ){
            initInventoryItems(mitamaTable, 0);
        }
        if( gattaiItemTable != null ){
            initInventoryItems(gattaiItemTable, 1);
        }
        if( sinkaItemTable != null ){
            initInventoryItems(sinkaItemTable, 2);
        }

        // A leftover count indicator from earlier use is hidden and dropped so a rebuilt list
        // starts without one.
        if( currentNumberSelector ){
            currentNumberSelector.SetActive(false);
            currentNumberSelector = null;
        }

        // 選択辞書
        selectMitamasDic = new Dictionary<int, MitamaItem>();
        for(int  key = 0; key < maxSelectMitamaNum; key++){
            selectMitamasDic.Add(key + 1, null);
        }

        // Only the mitama table starts visible, matching the mitama toggle being switched on
        // below.
        if( mitamaTable != null ){
            mitamaTable.gameObject.SetActive(true);
        }
        if( gattaiItemTable != null ){
            gattaiItemTable.gameObject.SetActive(false);
        }
        if( sinkaItemTable != null ){
            sinkaItemTable.gameObject.SetActive(false);
        }

		isSellMode = false;

        if( mitamaTabButton != null ){
            mitamaTabButton.enabled = true;
            mitamaTabButton.value = true;
            // The toggles are registered in NGUI's static toggle list as part of this reset.
            UIToggle.list.Add(mitamaTabButton);
            mitamaTabButton.gameObject.SetActive(true);
        }
        if( gattaiItemTabButton != null ){
            gattaiItemTabButton.enabled = true;
            gattaiItemTabButton.value = false;
            UIToggle.list.Add(gattaiItemTabButton);
        }
        if( sinkaItemTabButton != null ){
            sinkaItemTabButton.enabled = true;
            sinkaItemTabButton.value = false;
            UIToggle.list.Add(sinkaItemTabButton);
        }

        //売却モードの初期化
        InitMenuTabMode();

        //InitSort
        InitSort();
    }

    /// <summary>
    /// 所持アイテムの一覧表示
    /// </summary>
    /// <param name="table"></param>
    /// <param name="tableIdx"></param>
    private void initInventoryItems(UIWidget table, int tableIdx)
    {
        UIScrollView view = table.GetComponentInChildren<UIScrollView>(true);
        UIGrid grid = view.GetComponentInChildren<UIGrid>(true);

        // Only direct children of the grid are kept, so widgets nested inside a cell (frame,
        // labels, icons) do not count as cells; array index equals the cell's index in
        // mTableItems.
        UIWidget[] widget = grid.GetComponentsInChildren<UIWidget>()
            .Where(obj=>obj.transform.parent == grid.transform)
                .ToArray();

        mTableItems[tableIdx] = widget;

    }

    // Use this for initialization
    private void Start()
    {
        mCurrentItemName = string.Empty;
        mCurrentIdx = -1;

        if( mTableItems == null ){
            mTableItems = new UIWidget[3][];
        }
    }


	//みたまタブ、ごかくタブ、みたまタブでもらうActionになる。
	//渡されるのは、選択されているアイテム情報。
    //アイテムを選択したとき
    public void OnClickTableIcon()
    {
        UIWidget[] widget = mTableItems[mCurrentTabIdx];

        var obj = UIButton.current.gameObject;
        string name = obj.name;

        // 現在のアイテム名と、UIButton名が違ったら
        if( name != mCurrentItemName ){
            int idx = getIconIndex(widget, name);
            // A name not in the snapshot (for example a cell created after the last initTables)
            // returns -1 and leaves the previous highlight in place.
            if (idx != -1) {
                mCurrentIdx = idx;
                mCurrentItemName = name;
                var items = widget.Select((val, idx2) => new { val, idx2 });
                foreach (var e in items) {
                    var iconFrameObject = e.val.transform.FindChild("Frame");
                    if (e.idx2 == mCurrentIdx) {
                         iconFrameObject.GetComponent<UISprite>().enabled = true;
                    } else {
                        iconFrameObject.GetComponent<UISprite>().enabled = false;
                    }
                }
            }
        }
    }

    // 選択解除ボタンを押した時
    public void OnClickCancelButton()
    {
        clearMitamaSelect();
    }

    /// <summary>
    /// Only cells held in a slot are reset to unselected, then every slot is recreated empty, so
    /// unselected cells are not touched.
    /// </summary>
    private void clearMitamaSelect()
    {
        UIWidget[] widget = mTableItems[mCurrentTabIdx];

        foreach( MitamaItem item in selectMitamasDic.Values ){
            if( item != null ){
                item.SetMitamaItemState(false, -1);
            }
        }
        selectMitamasDic = new Dictionary<int, MitamaItem>();
        for(int key = 0; key < maxSelectMitamaNum; key++){
            selectMitamasDic.Add(key + 1, null);
        }
    }

	//みたま一個。をもらう。
    public void OnSelectMitamaItem(MitamaItem target)
    {
        UIWidget[] widget = mTableItems[mCurrentTabIdx];

        int selectNumber = target.selectedNum;
        bool isSelected = false;

        // Single-select mode: an unselected target replaces whatever holds slot 1, which is
        // unmarked first. A target already holding slot 1 is left as is, so this mode never
        // deselects by clicking.
        if(maxSelectMitamaNum == 1){
            Debug.Log("selectNumber => " + selectNumber.ToString());
            if( selectNumber == -1 ){
                // 未選択
                if( selectMitamasDic[maxSelectMitamaNum] != null ){
                    selectMitamasDic[maxSelectMitamaNum].SetMitamaItemState(false, -1);
                    target.SetMitamaItemState(true, 1);
                    selectMitamasDic[maxSelectMitamaNum] = target;
                }else{
                    target.SetMitamaItemState(true, 1);
                    selectMitamasDic[maxSelectMitamaNum] = target;
                }
            }
        }else{
            if( selectNumber == -1 ){
                // 未選択

                int selectable = -1;
                // 空きIndexか調べる
                foreach( KeyValuePair<int, MitamaItem> val in selectMitamasDic ){
                    if( val.Value == null ){
                        Debug.Log("選択追加 => key:" + val.Key);
                        selectable = val.Key;
                        break;
                    }
                }

                // 空きindexが存在すれば
                if( selectable > 0 ){
                    isSelected = true;
                    target.SetMitamaItemState(isSelected, selectable);
                    selectMitamasDic[selectable] = target;
                    Debug.Log(selectMitamasDic[selectable]);
                }

            }else{
                // 選択済み
                if( selectMitamasDic.ContainsKey(selectNumber) ){
                    Debug.Log("選択解除 => selectNumber:" + selectNumber);
                    isSelected = false;
                    target.SetMitamaItemState(isSelected, -1);
                    selectMitamasDic[selectNumber] = null;
                    Debug.Log(selectMitamasDic[selectNumber]);
                }
            }
        }
    }

    /// <summary>
    /// 素材選択アップデート用
    /// </summary>
    /// <param name="isRelease">素材選択解除</param>
    /// <param name="baseMitama">今選択しているみたま情報</param>
    public void SettingUserMitamaState(bool isRelease = false, MitamaItem baseMitama = null, MitamaItem[] selectMitamas = null, bool isFinisherSelected = false)
    {
        foreach( var item in this.currentMitama ){
            switch( item.matType ){
                // みたま単体の有無
                case ConstMitamaLab.MaterialType.MITAMA:
                    // Party membership outranks expedition, which outranks the base-mitama check,
                    // so a party member is masked as Organization even when it is also the base.
                    if( item.mitamaInfo.is_party_member ){
                        //編成中
                        if( !isRelease ){
                            item.SetEnableMitamaItem(ConstMitamaLab.MitamaItemState.Organization,string.Empty);
                        } else {
                            item.ReleaseMaskMitamaItem();
                        }
                    }else if( item.mitamaInfo.is_during_expendition ){
                        // 派遣中
                        if( !isRelease ){
                            item.SetEnableMitamaItem(ConstMitamaLab.MitamaItemState.expedition,string.Empty);
                        }else{
                            item.ReleaseMaskMitamaItem();
                        }
                    }else if( baseMitama != null &&
                              !isRelease &&
                              item.mitamaInfo.id == baseMitama.mitamaInfo.id ){
                        // 同じみたまは選択してない限り、参照可能
                        item.SetEnableMitamaItem( true );
                    }else{
                        // Each selected material is compared in order: a match (when not
                        // releasing) masks the cell and stops the loop, and a non-match releases
                        // it. For example, item A with selection [B, A] is released at B, then
                        // masked at A.
                        if( selectMitamas != null ){
                            for(int i = 0; i < selectMitamas.Length; i++){
                                if( selectMitamas[i] != null && selectMitamas[i].matType == ConstMitamaLab.MaterialType.MITAMA ){
                                    if( selectMitamas[i].mitamaInfo.id == item.mitamaInfo.id ){
                                        // 選択素材と比較して同じなら
                                        if( !isRelease ){
                                            item.SetEnableMitamaItem( ConstMitamaLab.MitamaItemState.none , "素材選択中" );
                                            break;
                                        }
                                    }else{
                                        item.ReleaseMaskMitamaItem();
                                    }
                                }
                            }
                        }
                        // Leaves the switch for this cell; the following break is reached only by
                        // the earlier branches.
                        break;
                    }
                    break;
                
                //み魂合体素材選択
                case ConstMitamaLab.MaterialType.UNION:
                    // Same order-dependent comparison as the mitama case, matching on the item id
                    // instead of the mitama id.
                    if( selectMitamas != null ){
                        for(int i = 0; i < selectMitamas.Length; i++){
                            if( selectMitamas[i] != null && selectMitamas[i].matType == ConstMitamaLab.MaterialType.UNION ){
                                if( selectMitamas[i].itemInfo.item.id == item.itemInfo.item.id ){
                                    if( !isRelease ){
                                        item.SetEnableMitamaItem( ConstMitamaLab.MitamaItemState.none , "素材選択中" );
                                        break;
                                    }
                                }else{
                                    item.ReleaseMaskMitamaItem();
                                }
                            }
                        }
                    }
                    // フェニックス踏み魂
                    if( item.isFinisherItem ){
                        if( isFinisherSelected ){
                            item.SetEnableMitamaItem( ConstMitamaLab.MitamaItemState.none , "選択不可" );
                        } else {
                            item.ReleaseMaskMitamaItem();
                        }
                    }
                    
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// みたま選択設定解除
    /// </summary>
    /// <param name="target">選択解除するみたま情報</param>
    public void RemoveSettingUserMitamaState(MitamaItem target)
    {
        switch( target.matType ){

            // みたま単体の有無
            case ConstMitamaLab.MaterialType.MITAMA:
                var mitamaItems = currentMitama.FindAll( a => a.matType == ConstMitamaLab.MaterialType.MITAMA );
                foreach( var item in mitamaItems ){
                    if( item.mitamaInfo.id == target.mitamaInfo.id ){
                        item.ReleaseMaskMitamaItem();
                    }
                }
                break;

            //み魂合体
            case ConstMitamaLab.MaterialType.UNION:
                var unionItems = currentMitama.FindAll( a => a.matType == ConstMitamaLab.MaterialType.UNION );
                foreach( var item in unionItems ){
                    if( item.itemInfo.item.id == target.itemInfo.item.id ){
                        item.ReleaseMaskMitamaItem();
                    }
                }
                break;
            
            //み魂進化
            case ConstMitamaLab.MaterialType.EVOL:
                var evolItems = currentMitama.FindAll( a => a.matType == ConstMitamaLab.MaterialType.EVOL );
                foreach( var item in evolItems ){
                    if( item.itemInfo.item.id == target.itemInfo.item.id ){
                        item.ReleaseMaskMitamaItem();
                    }
                }
                break;
            
            default:
                break;
        }

    }

    /// <summary>
    /// 売却額の更新
    /// </summary>
    /// <returns></returns>
    public int UpdateSellPrice() 
    {
        int totalPrice = 0;
        foreach( MitamaItem item in this.selectMitamasDic.Values ){
            Debug.Log(item);
            if( item != null ){
                totalPrice += item.mitamaInfo.status.sale_price;
            }
        }
        return totalPrice;
    }

    /// <summary>
    /// 数の更新
    /// </summary>
    /// <returns></returns>
    public int UpdateSelectCount() 
    {
        int count = 0;
        foreach( MitamaItem item in this.selectMitamasDic.Values ){
            if( item != null ){
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// みたま一覧情報を渡す
    /// </summary>
    /// <returns></returns>
    public UserMitama[] GetSelectMitamas()
    {
        var list = new List<UserMitama>();
        foreach( MitamaItem item in this.selectMitamasDic.Values ){
            if( item != null ){
                list.Add(item.mitamaInfo);
            }
        }
        return list.ToArray();
    }

    // 重複なし
    private int getIconIndex(UIWidget[] table, string name)
    {
        var items = table.Select((val, idx) => new { val, idx });
        foreach (var e in items) {
            Debug.Log("itmeObject Name >> " + e.val.gameObject.name);
            if (e.val.name.Equals(name)) {
                return e.idx;
            }
        }

        return -1;
    }

    /// <summary>
    /// Applies the current sort to the grids after a rebuild; Reposition is called with false.
    /// </summary>
    private void InitSort()
    {
        if( g_mitamaSort == null ){
            g_mitamaSort = GetComponent<MitamaItemGridSort>();
        }
        g_mitamaSort.Reposition(false);
    }
    
	/// <summary>
	/// The ascending and descending handlers share SetOrderBy, which applies the order to the
	/// current tab only.
	/// </summary>
	public void OnClickAscending()
    {
        SetOrderBy(MitamaItemGridSort.OrderBy.Upper);
    }

    public void OnClickDescendng()
    {
        SetOrderBy(MitamaItemGridSort.OrderBy.Lower);
    }

    public void OnClickSelectSort()
    {    
		StartCoroutine(CoOpenSelectSortDialog());
    }

    /// <summary>
    /// Opens the sort dialog matching tabMode and waits until it reports closed. g_mitamaSort is
    /// used here without a lazy fetch, so a Create method (via initTables) must have run first.
    /// </summary>
    private IEnumerator CoOpenSelectSortDialog()
    {
        GameObject go = null;
        MitamaItemSotrSelectDialog dialog = null;

        Debug.Log("tabMode => " + this.tabMode);
        switch( this.tabMode )
        {
            case ConstMitamaLab.MaterialType.MITAMA:
            g_mitamaSort.matType = tabMode;
                go = NGUITools.AddChild(this.gameObject, this.sotrSelectDialogPrefab);
                dialog = go.GetComponent<MitamaItemSotrSelectDialog>();

                // On pick, the dialog closes, the chosen sort type is applied, and its sprite goes
                // onto all four states of the shared sort button and into this tab's remembered
                // sprite.
                dialog.OnSelect += delegate(MitamaItemGridSort.SortType arg1, string arg2) {
                    dialog.OnDialogClose();
                    if( g_mitamaSort == null ){
                        g_mitamaSort = GetComponent<MitamaItemGridSort>();
                    }
                    g_mitamaSort.setSortType(arg1, true);
                    sortButton.normalSprite = arg2;
                    sortButton.pressedSprite = arg2;
                    sortButton.hoverSprite = arg2;
                    sortButton.disabledSprite = arg2;
                    mitamaSortSprite = arg2;
                };
                break;

            case ConstMitamaLab.MaterialType.UNION:
            g_mitamaSort.matType = tabMode;
                go = NGUITools.AddChild(this.gameObject, this.item_sortSelectDialogPrefab);
                dialog = go.GetComponent<MitamaItemSotrSelectDialog>();

                // Book (record) mode needs a different set of sort choices, so the union dialog
                // opens in its book variant.
                if(labType != ConstMitamaLab.LabFunctionType.BOOK){
                    dialog.OpenItemDialogType(MitamaItemSotrSelectDialog.ItemSortType.UNION);
                }else{
                    dialog.OpenItemDialogType(MitamaItemSotrSelectDialog.ItemSortType.BOOK_UNION);
                }

                dialog.OnSelect += delegate(MitamaItemGridSort.SortType arg1, string arg2) {
                    dialog.OnDialogClose();
                    if( g_mitamaSort == null ){
                        g_mitamaSort = GetComponent<MitamaItemGridSort>();
                    }
                    g_mitamaSort.setSortType(arg1, true);
                    sortButton.normalSprite = arg2;
                    sortButton.pressedSprite = arg2;
                    sortButton.hoverSprite = arg2;
                    sortButton.disabledSprite = arg2;
                    unionSortSprite = arg2;
                };
                break;

            case ConstMitamaLab.MaterialType.EVOL:
            g_mitamaSort.matType = tabMode;
                go = NGUITools.AddChild(this.gameObject, this.item_sortSelectDialogPrefab);
                dialog = go.GetComponent<MitamaItemSotrSelectDialog>();

                if(labType != ConstMitamaLab.LabFunctionType.BOOK){
                    dialog.OpenItemDialogType(MitamaItemSotrSelectDialog.ItemSortType.EVOL);
                }else{
                    dialog.OpenItemDialogType(MitamaItemSotrSelectDialog.ItemSortType.BOOK_EVOL);
                }

                dialog.OnSelect += delegate(MitamaItemGridSort.SortType arg1, string arg2) {
                    dialog.OnDialogClose();
                    if( g_mitamaSort == null ){
                        g_mitamaSort = GetComponent<MitamaItemGridSort>();
                    }
                    g_mitamaSort.setSortType(arg1, true);
                    sortButton.normalSprite = arg2;
                    sortButton.pressedSprite = arg2;
                    sortButton.hoverSprite = arg2;
                    sortButton.disabledSprite = arg2;
                    evolSortSprite = arg2;
                };
                break;

        }
        // Runs before the dialog is shown; the coroutine then yields one frame at a time until
        // isClosed, and no tab is matched when tabMode is outside the three cases, so dialog stays
        // null and nothing waits.
        UpdateOrderByDisplay();

        if( dialog != null ){
            dialog.onShow();

            while( !dialog.isClosed ){
                yield return null;
            }
        }

    }

	private void SetOrderBy(MitamaItemGridSort.OrderBy order)
    {
        Debug.Log("SetOrderBy => " + order);
        Debug.Log("tabMode => " + this.tabMode);

        if( g_mitamaSort == null ){
            g_mitamaSort = GetComponent<MitamaItemGridSort>();
        }
        // The order is stored for the current tabMode only, so each tab keeps its own
        // ascending/descending state.
        g_mitamaSort.setOrderBy(order, true, false, tabMode);

        UpdateOrderByDisplay();
    }

    /// <summary>
    /// Syncs the sorter's material type with tabMode, then disables the button for the order
    /// already in effect. For example, with the union order at Upper, ascending is disabled and
    /// descending enabled.
    /// </summary>
    private void UpdateOrderByDisplay()
    {
        if( g_mitamaSort == null ){
            g_mitamaSort = GetComponent<MitamaItemGridSort>();
        }

        g_mitamaSort.matType = tabMode;

        switch( this.tabMode )
        {
            case ConstMitamaLab.MaterialType.MITAMA:
                if( m_ascendingButton ){
                    m_ascendingButton.isEnabled = !(g_mitamaSort.CurrentOrderby == MitamaItemGridSort.OrderBy.Upper);
                }
                if( m_descendngButton ){
                    m_descendngButton.isEnabled = !(g_mitamaSort.CurrentOrderby == MitamaItemGridSort.OrderBy.Lower);
                }
                break;
            case ConstMitamaLab.MaterialType.UNION:
                if( m_ascendingButton ){
                    m_ascendingButton.isEnabled = !(g_mitamaSort.CurrentOrderby_Union == MitamaItemGridSort.OrderBy.Upper);
                }
                if( m_descendngButton ){
                    m_descendngButton.isEnabled = !(g_mitamaSort.CurrentOrderby_Union == MitamaItemGridSort.OrderBy.Lower);
                }
                break;
            case ConstMitamaLab.MaterialType.EVOL:
                if( m_ascendingButton ){
                    m_ascendingButton.isEnabled = !(g_mitamaSort.CurrentOrderby_Evol == MitamaItemGridSort.OrderBy.Upper);
                }
                if( m_descendngButton ){
                    m_descendngButton.isEnabled = !(g_mitamaSort.CurrentOrderby_Evol == MitamaItemGridSort.OrderBy.Lower);
                }
                break;
        }
    }

    /// <summary>
    /// タブインスペクタの設定
    /// </summary>
    public void OnTabChanged()
    {
        // Cleared so the first click on the newly shown tab is never mistaken for the previously
        // highlighted cell.
        mCurrentItemName = string.Empty;

        var toggle = UIToggle.current;

        UIWidget menuTable = null;
        int tableIdx = -1;

        switch( toggle.name ){
            
            case "MitamaTab":
                mitamaTable.gameObject.SetActive(toggle.value);
                menuTable = mitamaTable;
                tableIdx = 0;

                tabMode = ConstMitamaLab.MaterialType.MITAMA;

                if( mitamaView == null ){
			        mitamaView = mitamaTable.GetComponentInChildren<UIScrollView>();
                }
                mitamaView.ResetPosition();

                sortButton.normalSprite = mitamaSortSprite;
                sortButton.pressedSprite = mitamaSortSprite;
                sortButton.hoverSprite = mitamaSortSprite;
                sortButton.disabledSprite = mitamaSortSprite;

				if(labType == ConstMitamaLab.LabFunctionType.BOOK && mitamaOpneCount != null){
                    // In BOOK mode the label reads opened/total for this tab, and stays unchanged
                    // if CreateBookItems never filled the counts.
                    bookOpenCount.text = string.Format("{0}/{1}", mitamaOpneCount[1], mitamaOpneCount[2]);
                }
                break;

            case "GattaiItemTab":
                gattaiItemTable.gameObject.SetActive(toggle.value);
                menuTable = gattaiItemTable;
                tableIdx = 1;

                tabMode = ConstMitamaLab.MaterialType.UNION;

                if( unionView == null ){
			        unionView = gattaiItemTable.GetComponentInChildren<UIScrollView>();
                }
                unionView.ResetPosition();

                sortButton.normalSprite = unionSortSprite;
                sortButton.pressedSprite = unionSortSprite;
                sortButton.hoverSprite = unionSortSprite;
                sortButton.disabledSprite = unionSortSprite;

				if(labType == ConstMitamaLab.LabFunctionType.BOOK && unionOpneCount != null){
                    bookOpenCount.text = string.Format("{0}/{1}", unionOpneCount[1], unionOpneCount[2]);
                }
                break;

            case "SinkaItemTab":
                sinkaItemTable.gameObject.SetActive(toggle.value);
                menuTable = sinkaItemTable;
                tableIdx = 2;

                tabMode = ConstMitamaLab.MaterialType.EVOL;

                if( evolutionView == null ){
			        evolutionView = sinkaItemTable.GetComponentInChildren<UIScrollView>();
                }
                evolutionView.ResetPosition();

                sortButton.normalSprite = evolSortSprite;
                sortButton.pressedSprite = evolSortSprite;
                sortButton.hoverSprite = evolSortSprite;
                sortButton.disabledSprite = evolSortSprite;

				if(labType == ConstMitamaLab.LabFunctionType.BOOK && evolOpneCount != null){
                    bookOpenCount.text = string.Format("{0}/{1}", evolOpneCount[1], evolOpneCount[2]);
                }
                break;
        }

        UpdateOrderByDisplay();

        // Only the toggle being switched on moves mCurrentTabIdx, so the off event of the old tab
        // does not redirect clicks and selection to a hidden table.
        if( toggle.value ){
            mCurrentTabIdx = tableIdx;
        }

        Debug.Log(this.tabMode);
    }

    /// <summary>
    /// Switches tabs from code by turning on the matching toggle; tabMode and table visibility
    /// change only through whatever handles that toggle's change, such as OnTabChanged.
    /// </summary>
    public void TabValueChange(ConstMitamaLab.MaterialType changeMode){
        switch (changeMode)
        {
            case ConstMitamaLab.MaterialType.MITAMA:
                mitamaTabButton.value = true;
                break;
            case ConstMitamaLab.MaterialType.UNION:
                gattaiItemTabButton.value = true;
                break;
            case ConstMitamaLab.MaterialType.EVOL:
                sinkaItemTabButton.value = true;
                break;
        }
    }
}
