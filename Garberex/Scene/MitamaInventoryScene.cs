/*
 * Lists the mitamas, union items and evolution items the user owns, and lets the user inspect them
 * or sell them. Start waits for the texture manager, then CoGetUserPossession fetches the three
 * arrays from the server and hands them to a MitamaSelectPanel, which builds the list. Taps are
 * routed by currentMode: in browse mode they open a detail popup, and in select mode they toggle
 * mitamas for sale or open an item sell popup. Each sale is a chain of coroutines (confirm, server
 * call, result popup), after which the possession is fetched again and the scene returns to select
 * mode. The isClicked flag is shared by these coroutines to ignore taps while a popup is open.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garberex;
using Garberex.UI;
using Garberex.Const;
using Garberex.Panel;
using Garberex.Audio;
using Garberex.Textures;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Service;
using Garberex.Scene.MitamaLab;
using Garberex.Utility;
using Garberex.Utility.NotEditor;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex {
    namespace Scene {
        /// <summary>
        /// isReady, clearHistory, historyBack and togglePanels are not declared in this class; they
        /// are members of the SceneRoot base that this scene relies on for panel history and
        /// readiness.
        /// </summary>
        public class MitamaInventoryScene : SceneRoot<MitamaInventoryScene> {

            [SerializeField]
            private GameObject topPanel;
            [SerializeField]
            private GameObject rootObj;
            [SerializeField]
            private GameObject mitamaDetailPopPrefab;
            [SerializeField]
            private GameObject itemDetailPopPrefab;
            [SerializeField]
            private GameObject mitamaSellDialogPrefab;
            [SerializeField]
            private UILabel mitamaNumLabel;
            [SerializeField]
            private UILabel sellSelectCntLabel;
            [SerializeField]
            private UILabel sellPriceLabel;
            [SerializeField]
            private UIButton mitamaSellButton;

            /// <summary>
            /// Fetched from topPanel in Start and null before that point, so every list, label and
            /// selection method below depends on Start having got past the texture-manager wait.
            /// </summary>
            private MitamaSelectPanel selectPanel;

            /// <summary>
            /// Filled only by a successful possession response and replaced on every reload; the
            /// three arrays are passed together to CreateUserItems, so they always come from the
            /// same response.
            /// </summary>
            public UserMitama[] getUserMitamas;
            public UserItem[] getUserUnions;
            public UserItem[] getUserEvols;

            /// <summary>
            /// Length of getUserMitamas at the last successful load, shown as the numerator of the
            /// box label, for example 25 owned with max_mitama_box 100 gives "25/100".
            /// </summary>
            private int userMitamaCount = 0;    //表示しているみたまの数

            /// <summary>
            /// Copies of what selectPanel reports for the current selection; they are recomputed
            /// from the panel after each change rather than counted here, and set back to 0
            /// whenever the scene returns to browse mode.
            /// </summary>
            private int sellSelectCount = 0;   //売却行動時に選択されているみたま個数
            private int sellPrice = 0;      //売却行動時の売却額

            /// <summary>
            /// Chooses the branch CallOnClickMitamaItem takes: BROWSE opens details, SELECT toggles
            /// or sells. OnClickSellButton sets SELECT and OnClickBackSellMode sets BROWSE.
            /// </summary>
            private ConstMitamaLab.ModeType currentMode = ConstMitamaLab.ModeType.BROWSE;
            /// <summary>
            /// Passed to TabValueChange after each reload so the same tab is shown again; set to
            /// the tapped item's type when an item sell popup opens and reset to MITAMA after a
            /// mitama sale.
            /// </summary>
            private ConstMitamaLab.MaterialType currentMaterial = ConstMitamaLab.MaterialType.MITAMA;

            /// <summary>
            /// Set when a tap opens a popup and cleared when that popup's wait loop ends, so a
            /// second tap while a popup is open returns early instead of stacking another popup.
            /// </summary>
            private bool isClicked = false;     //選択行動時の多重入力抑止用フラグ

            void Update() {
            }

            //---------------------------------------------------------------------------------------------------
            //--　開始時処理
            //---------------------------------------------------------------------------------------------------
            private IEnumerator Start() {
                // マネージャ待ち
                while (!SingletonMonoBehaviour<TextureManager>.Instance.isReady) {
                    // Polls once per frame; nothing else in Start runs until the texture manager
                    // reports ready.
                    yield return null;
                }

                //選択画面処理参照
                selectPanel = topPanel.GetComponent<MitamaSelectPanel>();

                // Waits for the whole possession request, including the list build and tab setup
                // in its callback, before touching the header.
                yield return StartCoroutine(CoGetUserPossession());

                while (!SingletonMonoBehaviour<AudioManager>.Instance.isInitted) {
                    // In a Unity coroutine yielding 0 waits one frame, the same as yielding null
                    // above.
                    yield return 0;
                }
                gameObject.GetComponentInChildren<HeaderPanelControl>().SetUserParameters();

                // Nothing is selected yet, so selling starts disabled; later changes follow the
                // selection count.
                mitamaSellButton.isEnabled = false;

                // Set only after the list, header and button are ready, so readiness is not
                // signalled while the first request is still running.
                isReady = true;
            }

            //---------------------------------------------------------------------------------------
            // ユーザー所持情報取得処理
            //---------------------------------------------------------------------------------------
            private IEnumerator CoGetUserPossession() {
                //所持情報一覧取得API発行
                var service = new MitamaListService();  //みたま一覧取得API
                // The callback is attached before the request is issued so it is in place when the
                // response is handled.
                service.ServiceCallBack += (sender, e) => {
                    var result = e.result as MitamaListService;
                    // A result of 0 is the only success case; on any other value only a warning is
                    // logged, and the arrays, list and labels keep their previous contents.
                    if (result.response.mitamaList.result == 0) {
                        //ユーザーの所持一覧
                        getUserMitamas = result.response.mitamaList.data.user_mitamas;   //(所持)みたま群
                        getUserUnions = result.response.mitamaList.data.union_items;     //(所持)合体素材群
                        getUserEvols = result.response.mitamaList.data.evolution_items;   //(所持)進化素材群

                        // Deleting before creating matters because this method runs again after
                        // every sale; without it the new entries would be added next to the old
                        // ones.
                        DeleteMitamaItemList();     //リストの削除（複数回入った場合のゴミを削除）
                        CreateMitamaItemList();     //リストの作成

                        selectPanel.InitMenuTabMode();

                        //現在所持しているみたまの数を更新
                        userMitamaCount = getUserMitamas.Length;
                        mitamaNumLabel.text = string.Format("{0}/{1}", userMitamaCount, GameDataManager.Instance.User.max_mitama_box);

                        Debug.Log("所持みたま数" + getUserMitamas.Length);
                        Debug.Log("合体素材数" + getUserUnions.Length);
                        Debug.Log("進化素材数" + getUserEvols.Length);

                        // Reopens the tab in currentMaterial, so after an item sale the list
                        // returns to that item type instead of the mitama tab.
                        selectPanel.TabValueChange(currentMaterial);
                    }
                    else {
                        Debug.LogWarning("所持一覧API 失敗");
                    }
                };
                // The caller's yield on this coroutine lasts as long as this Request enumerator
                // runs.
                yield return ServerConnectionManager.Instance.Request<MitamaList>(service);
            }

            //---------------------------------------------------------------------------------------
            // 所持情報更新
            //---------------------------------------------------------------------------------------
            private void UpdateDisplayInventory() {
                // The counters and labels set here are shown only briefly: OnClickBackSellMode at
                // the end releases the selection, sets both counters and labels back to 0,
                // disables the sell button and returns to browse mode.
                sellPrice = 0;
                sellSelectCount = 0;

                //売却ポイント更新
                sellPrice = selectPanel.UpdateSellPrice();
                sellPriceLabel.text = string.Format("{0}", sellPrice);

                //選択数更新
                sellSelectCount = selectPanel.UpdateSelectCount();
                // NGUI colour markup: with 3 selected the label reads "3/10", the 3 in yellow and
                // the fixed 10 in orange; [-] closes each colour.
                sellSelectCntLabel.text = string.Format(
                    "[ffff00]{0}[-]/[ffaa00]10[-]",
                    sellSelectCount
                    );

                // The sell button is enabled only while at least one mitama is selected.
                if (sellSelectCount == 0) {
                    mitamaSellButton.isEnabled = false;
                }
                else {
                    mitamaSellButton.isEnabled = true;
                }

                OnClickBackSellMode();
            }

            //---------------------------------------------------------------------------------------
            // みたま一覧作成処理
            //---------------------------------------------------------------------------------------
            private void CreateMitamaItemList() {
                // The method name is passed as a string alongside this, while ShowDetailWindow is
                // passed as a delegate; the compiler does not check the string, so renaming
                // CallOnClickMitamaItem without changing it would put the two out of step.
                selectPanel.CreateUserItems(
                    getUserMitamas,
                    getUserUnions,
                    getUserEvols,
                    this,
                    "CallOnClickMitamaItem", ShowDetailWindow
                );
            }
            //---------------------------------------------------------------------------------------
            // みたま一覧削除処理
            //---------------------------------------------------------------------------------------
            private void DeleteMitamaItemList() {
                selectPanel.DeleteMitamaItems();
            }

            //---------------------------------------------------------------------------------------
            //  戻るボタン処理
            //---------------------------------------------------------------------------------------
            public void onClickBackButton() {
                // An active topPanel means the user is at the first level of this scene, so
                // history is cleared and MitamaScene is loaded; otherwise one step of panel
                // history is undone.
                if (topPanel.activeSelf) {
                    clearHistory();
                    // Unity's overloaded bool test on the instance: the scene change is skipped
                    // when no SceneLoader exists.
                    if (SingletonMonoBehaviour<SceneLoader>.Instance) {
                        SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("MitamaScene", SceneLoader.TransitType.BlackSlide);
                    }
                }
                else {
                    historyBack();
                }
            }

            //---------------------------------------------------------------------------------------
            //  みたま売却ボタン処理
            //---------------------------------------------------------------------------------------
            public void onClickMitamaSellButton() {
                // Price and selection are read from the panel at the moment of the tap and passed
                // to the dialog coroutine, which keeps them even if the panel changes later.
                StartCoroutine(CoSellMitamaConfirmDialog(
                    selectPanel.UpdateSellPrice(),
                    selectPanel.GetSelectMitamas()
                ));
            }

            //---------------------------------------------------------------------------------------
            // みたま選択モード変更処理
            //---------------------------------------------------------------------------------------
            public void OnClickSellButton() {
                // Switches taps to selection handling; the panel calls change the list and menu
                // for select mode, and OnClickBackSellMode makes the reverse calls.
                currentMode = ConstMitamaLab.ModeType.SELECT;
                selectPanel.SettingUserMitamaState(false);
                selectPanel.OnMenuModeChange(true);
            }
            //---------------------------------------------------------------------------------------
            // みたま閲覧モード（戻る）処理
            //---------------------------------------------------------------------------------------
            public void OnClickBackSellMode() {
                //情報リセット
                sellPrice = 0;
                // Zeroed before the labels below are written so they show 0 and "0/10".
                sellSelectCount = 0;

                // Clears the panel's selection so that the next UpdateSellPrice and
                // UpdateSelectCount calls start from nothing.
                selectPanel.MitamaSelectRelease();

                sellPriceLabel.text = string.Format("{0}", sellPrice);

                sellSelectCntLabel.text = string.Format(
                    "[ffff00]{0}[-]/[ffaa00]10[-]",
                    sellSelectCount
                    );

                //売却ボタン非表示
                mitamaSellButton.isEnabled = false;

                //閲覧状態
                currentMode = ConstMitamaLab.ModeType.BROWSE;
                selectPanel.SettingUserMitamaState(true);

                selectPanel.OnMenuModeChange(false);
            }

            //---------------------------------------------------------------------------------------
            // みたまが押された処理
            //---------------------------------------------------------------------------------------
            public void CallOnClickMitamaItem(MitamaItem  target) {
                // Browse mode: every material type opens its detail popup, guarded by isClicked,
                // which the detail coroutine clears when the popup closes.
                if (currentMode == ConstMitamaLab.ModeType.BROWSE) {
                    //閲覧
                    if (isClicked) {
                        return;
                    }
                    isClicked = true;

                    //詳細ポップアップ
                    ShowDetailWindow(target);
                }
                else if (currentMode == ConstMitamaLab.ModeType.SELECT) {
                    // Select mode: mitamas toggle in the selection and the price, count and button
                    // are refreshed at once, with no isClicked guard; union and evolution items
                    // open a sell popup instead.
                    if (target.matType == ConstMitamaLab.MaterialType.MITAMA) {
                        //選択状態更新
                        selectPanel.OnSelectMitamaItem(target);
                        Debug.Log("売却情報更新");
                        //売却ポイント更新
                        sellPrice = selectPanel.UpdateSellPrice();
                        sellPriceLabel.text = string.Format("{0}", sellPrice);

                        //選択数更新
                        sellSelectCount = selectPanel.UpdateSelectCount();
                        sellSelectCntLabel.text = string.Format(
                            "[ffff00]{0}[-]/[ffaa00]10[-]",
                            sellSelectCount
                            );

                        // Same rule as in UpdateDisplayInventory: the button is enabled only for a
                        // non-zero count.
                        if (sellSelectCount == 0) {
                            mitamaSellButton.isEnabled = false;
                        }
                        else {
                            mitamaSellButton.isEnabled = true;
                        }
                    }
                    else {
                        //アイテムの場合

                        //多重入力抑止
                        if (isClicked) {
                            return;
                        }
                        isClicked = true;

                        // Stored so the reload after this item sale reopens the same item tab.
                        currentMaterial = target.matType;

                        //ポップアップ開始
                        StartCoroutine(CoSellItemPop(target.itemInfo));
                    }
                }
            }

            //---------------------------------------------------------------------------------------
            // みたま詳細を表示
            //---------------------------------------------------------------------------------------
            public void ShowDetailWindow(MitamaItem target) {
                // MITAMA opens the mitama detail, UNION and EVOL share the item detail; any other
                // type starts nothing.
                switch (target.matType) {
                    case ConstMitamaLab.MaterialType.MITAMA:
                        StartCoroutine(CoShowMitamaDetail(target.mitamaInfo));
                        break;
                    case ConstMitamaLab.MaterialType.UNION:
                    case ConstMitamaLab.MaterialType.EVOL:
                        StartCoroutine(CoShowItemDetail(target.itemInfo));
                        break;
                }
            }

            //---------------------------------------------------------------------------------------
            //--　みたま詳細を表示
            //--引数：　UserMitama target 詳細表示したいみたまの情報
            //---------------------------------------------------------------------------------------
            IEnumerator CoShowMitamaDetail(UserMitama target) {
                //生成
                GameObject go = GameObject.Instantiate(mitamaDetailPopPrefab) as GameObject;
                // Parenting under rootObj places the popup in this scene's UI tree; each popup
                // instance is created fresh from the prefab for a single use.
                go.transform.parent = rootObj.transform;

                MitamaDetailWindow detailPop = go.GetComponent<MitamaDetailWindow>();

                //　みたま情報格納
                detailPop.SetMitamaDetailInfo(target);

                //ウィンドウ表示アニメーション
                detailPop.onShow();

                //待ち
                while (!detailPop.isClosed) {
                    // Waits one frame at a time until the window reports closed; only then is
                    // isClicked cleared, so taps stay blocked for the popup's whole lifetime.
                    yield return null;
                }

                isClicked = false;
            }

            //---------------------------------------------------------------------------------------
            // 売却確認ダイアログ生成処理
            //---------------------------------------------------------------------------------------
            IEnumerator CoSellMitamaConfirmDialog(int price, UserMitama[] targets) {
                //生成
                GameObject go = GameObject.Instantiate(mitamaSellDialogPrefab) as GameObject;
                go.transform.parent = rootObj.transform;

                MitamaSellDialog dialog = go.GetComponent<MitamaSellDialog>();

                //ダイアログタイプ設定
                dialog.displayType = ConstMitamaLab.MitamaSellDialogType.CONFIRM;
                // The confirm layout receives both the price and the mitamas; the result dialog
                // below reuses the same prefab with only a price.
                dialog.SetMitamaSellDialog(price, targets);

                //ボタンイベント 登録
                EventDelegate.Add(dialog.okButton.onClick, () => {
                    dialog.onClose();
                    StartCoroutine(CoSellMitamaExec(price, targets));
                });

                dialog.onShow();

                //待ち
                while (!dialog.isClosed) {
                    yield return null;
                }

                isClicked = false;
            }

            //---------------------------------------------------------------------------------------
            // みたま売却実行API処理
            //---------------------------------------------------------------------------------------
            IEnumerator CoSellMitamaExec(int price, UserMitama[] targets) {

                //みたま売却実行API発行
                var service = new MitamaSellExecService();

                //みたまのid格納
                service.request.user_mitama_ids = targets.Select(m => m.id).ToArray();

                service.ServiceCallBack += (sender, e) => {
                    var result = e.result as MitamaSellExecService;
                    // On success the user data is replaced with the server's copy, the header is
                    // redrawn from it, and the result dialog shows the price returned by the
                    // server rather than the price argument.
                    if (result.response.sellExec.result == 0) {
                        //ユーザーデータを更新
                        if (GameDataManager.Instance != null) {
                            // Skipped when there is no GameDataManager; the header refresh below
                            // still runs.
                            GameDataManager.Instance.UpdateUser(result.response.sellExec.data.user);
                        }
                        //HederPanelにデータを格納
                        HeaderPanelControl header = gameObject.GetComponentInChildren<HeaderPanelControl>();
                        header.SetUserParameters();

                        //結果ダイアログ
                        StartCoroutine(CoSellMitamaResultDialog(result.response.sellExec.data.price));
                    }
                    else {
                        Debug.LogWarning("みたま売却実行API エラー");
                    }
                };
                // Other failure values only log a warning, so no result dialog appears and no
                // reload happens.
                yield return ServerConnectionManager.Instance.Request<MitamaSellExec>(service);
            }

            //---------------------------------------------------------------------------------------
            // 売却結果ダイアログ生成処理
            //---------------------------------------------------------------------------------------
            IEnumerator CoSellMitamaResultDialog(int price) {
                //生成
                GameObject go = GameObject.Instantiate(mitamaSellDialogPrefab) as GameObject;
                go.transform.parent = rootObj.transform;

                MitamaSellDialog dialog = go.GetComponent<MitamaSellDialog>();

                //ダイアログタイプ設定
                dialog.displayType = ConstMitamaLab.MitamaSellDialogType.RESULT;
                // Only the price is passed because the result layout does not show the sold
                // mitamas.
                dialog.SetMitamaSellDialog(price);

                dialog.onShow();

                //待ち
                while (!dialog.isClosed) {
                    yield return null;
                }

                // After the result closes, history is cleared, the inventory panel is hidden, the
                // selection and labels are reset to browse mode, the tab is set back to MITAMA,
                // and the list is reloaded.
                clearHistory();

                //今表示しているもの
                togglePanels("MitamaInventoryPanel", false);

                //リストを一度リセットして再表示
                selectPanel.MitamaSelectRelease();
                UpdateDisplayInventory();

                // Must be set before the reload, since the reload's callback passes
                // currentMaterial to TabValueChange.
                currentMaterial = ConstMitamaLab.MaterialType.MITAMA;

                // OnClickSellButton runs only after this reload finishes, so select mode is
                // applied to the rebuilt list.
                yield return StartCoroutine(CoGetUserPossession());

                //みたまの選択に戻る
                OnClickSellButton();
            }

            //---------------------------------------------------------------------------------------
            //--　アイテム詳細を表示
            //--引数：　UserItem target 詳細表示したいアイテムの情報
            //---------------------------------------------------------------------------------------
            IEnumerator CoShowItemDetail(UserItem target) {
                //生成
                GameObject go = GameObject.Instantiate(itemDetailPopPrefab) as GameObject;
                go.transform.parent = rootObj.transform;

                ItemDetailWindow detailPop = go.GetComponent<ItemDetailWindow>();

                //ウィンドウの状態教える
                detailPop.displayType = ConstMitamaLab.ItmeDetailWindowType.DISPLAY_NUMBER;

                //　アイテム情報格納
                detailPop.SetUserItemDetailInfo(target);

                //ウィンドウ表示アニメーション
                detailPop.onShow();

                //待ち
                while (!detailPop.isClosed) {
                    yield return null;
                }

                isClicked = false;
            }

            //---------------------------------------------------------------------------------------
            //--　アイテム売却ポップアップ生成
            //--引数：　UserItem target 売却するアイテムの情報
            //---------------------------------------------------------------------------------------
            IEnumerator CoSellItemPop(UserItem target) {
                //生成
                GameObject go = GameObject.Instantiate(itemDetailPopPrefab) as GameObject;
                go.transform.parent = rootObj.transform;

                ItemDetailWindow detailPop = go.GetComponent<ItemDetailWindow>();

                //ウィンドウの状態教える
                detailPop.displayType = ConstMitamaLab.ItmeDetailWindowType.DISPLAY_SELL;

                //　アイテム情報格納
                detailPop.SetUserItemDetailInfo(target);

                // The count is read from the popup when its sell button is pressed and passed by
                // value, so the confirm step and the server request use that number.
                EventDelegate.Add(detailPop.sellButton.onClick, () => {
                    detailPop.onClose();
                    //選択数を格納
                    int count = detailPop.MySelectCount;
                    //確認
                    StartCoroutine(CoSellItemConfirmPop(target, count));
                });

                //ウィンドウ表示アニメーション
                detailPop.onShow();

                //待ち
                while (!detailPop.isClosed) {
                    yield return null;
                }

                // Cleared when this sell popup closes, even though the confirm popup started from
                // its button may still be open.
                isClicked = false;
            }

            //---------------------------------------------------------------------------------------
            //--　アイテム売却時確認ポップアップ生成
            //--引数：　UserItem target 売却するアイテムの情報
            //-------　int myselectCount 売却するアイテムの数
            //---------------------------------------------------------------------------------------
            IEnumerator CoSellItemConfirmPop(UserItem target, int myselectCount) {
                //生成
                GameObject go = GameObject.Instantiate(itemDetailPopPrefab) as GameObject;
                go.transform.parent = rootObj.transform;

                ItemDetailWindow detailPop = go.GetComponent<ItemDetailWindow>();

                //ウィンドウの状態教える
                detailPop.displayType = ConstMitamaLab.ItmeDetailWindowType.CONFIRM_SELL;
                //選択数格納
                detailPop.MySelectCount = myselectCount;

                //　アイテム情報格納
                detailPop.SetUserItemDetailInfo(target);
                //メタ的にいうと詳細と同じ情報でいい

                EventDelegate.Add(detailPop.confirmButton.onClick, () => {
                    detailPop.onClose();
                    StartCoroutine(CoSellItemExec(target, myselectCount));
                });

                //ウィンドウ表示アニメーション
                detailPop.onShow();

                //待ち
                while (!detailPop.isClosed) {
                    yield return null;
                }
            }

            //---------------------------------------------------------------------------------------
            // アイテム売却実行API処理
            //---------------------------------------------------------------------------------------
            IEnumerator CoSellItemExec(UserItem target, int myselectCount) {

                //アイテム売却実行API発行
                var service = new ItemSellExecService();

                //アイテムのid格納
                service.request.item_id = target.item.id;
                service.request.num = myselectCount;

                service.ServiceCallBack += (sender, e) => {
                    var result = e.result as ItemSellExecService;
                    // On success the user data and header are refreshed, as in a mitama sale, and
                    // the result popup is given the count and the price returned by the server.
                    if (result.response.itemSell.result == 0) {
                        //ユーザーデータを更新
                        if (GameDataManager.Instance != null) {
                            GameDataManager.Instance.UpdateUser(result.response.itemSell.data.user);
                        }
                        //HederPanelにデータを格納
                        HeaderPanelControl header = gameObject.GetComponentInChildren<HeaderPanelControl>();
                        header.SetUserParameters();

                        //結果ダイアログ
                        StartCoroutine(CoSellItemResultPanel(target, myselectCount, result.response.itemSell.data.price));
                    }
                    else {
                        // On failure only a warning is logged; no result popup and no reload
                        // happen.
                        Debug.LogWarning("アイテム売却実行API エラー");
                    }
                };
                yield return ServerConnectionManager.Instance.Request<ItemSellExec>(service);
            }

            //---------------------------------------------------------------------------------------
            //--　アイテム売却結果ポップアップ生成
            //--引数：　UserItem target 売却するアイテムの情報
            //-------　int myselectCount 売却したアイテムの数
            //-------　int resultPrice   売却したアイテムの値落ちの結果
            //---------------------------------------------------------------------------------------
            IEnumerator CoSellItemResultPanel(UserItem target, int myselectCount, int resultPrice) {
                //生成
                GameObject go = GameObject.Instantiate(itemDetailPopPrefab) as GameObject;
                go.transform.parent = rootObj.transform;

                ItemDetailWindow detailPop = go.GetComponent<ItemDetailWindow>();

                //ウィンドウの状態教える
                detailPop.displayType = ConstMitamaLab.ItmeDetailWindowType.RESULT_SELL;
                //選択数格納
                detailPop.MySelectCount = myselectCount;
                //値落ち格納
                detailPop.ResultPrice = resultPrice;

                //　アイテム情報格納
                detailPop.SetUserItemDetailInfo(target);

                //ウィンドウ表示アニメーション
                detailPop.onShow();

                //待ち
                while (!detailPop.isClosed) {
                    yield return null;
                }

                // The list is reloaded with currentMaterial still the sold item's type, so the
                // same item tab reopens, and select mode is restored only after the reload
                // completes.
                UpdateDisplayInventory();
                yield return StartCoroutine(CoGetUserPossession());

                OnClickSellButton();
            }
        }
    }
}
