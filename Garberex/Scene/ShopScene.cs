/*
 * Runs the shop screen. On start it waits for audio and textures, loads the ordinary item
 * catalogue into a scroll grid, and picks a random shop character with a greeting voice. Ordinary
 * purchases pass through onClickItemBuyButton, CoBuyItemPop, onClickItemBuyOKButton,
 * onClickItemBuyConfirmButton and ShopCommonBuyConnection, which share selectCommodity and buyNum.
 * The magatama shop loads the payment catalogue, initialises PurchaseManager with its product ids,
 * replays restored store purchases to the server, then lets the user buy. Each store success hands
 * its purchase data and signature to ShopPaymentBuyConnection. PurchaseManager handlers are
 * subscribed before each phase and removed when it ends.
 */
using UnityEngine;
using System.Collections;
using System;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Service;
using Garberex.Utility;
using Garberex.Textures;
using Garberex.Panel;
using Garberex.Audio;
using System.Collections.Generic;
using Garberex.UI;
using Garberex.Const;
using Garberex.Scene.MitamaLab;
using Garberex.Data.User;
using System.Linq;

namespace Garberex.Scene
{
    public class ShopScene : SceneRoot<ShopScene>
    {
        /// <summary>
        /// Optional parameter for this scene. When openMitamaShop is true, Start skips the ordinary
        /// catalogue and opens the magatama shop straight away.
        /// </summary>
        public class SceneParam
        {
            public bool openMitamaShop;
        }

        [SerializeField]
        UIPanel shopRootPanel;

        [SerializeField]
        UIScrollView commonItemScrollView;

        [SerializeField]
        UIScrollView paymentItemScrollView;

        [SerializeField]
        GameObject shopCommonItemPrefab;

        [SerializeField]
        GameObject shopPaymentItemPrefab;

        [SerializeField]
        GameObject webViewPopWindowPrefab;

        [SerializeField]
        GameObject webViewRoot;

        // ShopSceneのキャラクター画像
        [SerializeField]
        UITexture shopCharacter;
        /// <summary>
        /// Character picture for the magatama shop panel, chosen separately from shopCharacter.
        /// </summary>
        [SerializeField]
        UITexture magatamaShopCharacter;
        /// <summary>
        /// Indexed by shopCharaType and magatamaShopCharaType, which are each 0 or 1, so the array
        /// needs at least two entries.
        /// </summary>
        [SerializeField]
        Texture2D[] charaTexture;

        /// <summary>
        /// Catalogue from the last ShopCommonListConnection response. It stays null until that
        /// response arrives, and it is never loaded when the scene opens directly on the magatama
        /// shop.
        /// </summary>
        ShopCommonList _shop_common_list = null;
        /// <summary>
        /// Inventory read by getUserItemNum and changed by updateUserItemNum. Both the common list
        /// response and the payment list response overwrite it.
        /// </summary>
        Item[] _user_items = null;
        /// <summary>
        /// Inventory copy taken from the payment list when the magatama grid is built in
        /// waitPurchaseInitialise.
        /// </summary>
        Item[] _user_payment_items = null;
        // アイテム購入コネクション
        ShopCommonBuy _shop_common_buy = null;
        ShopPaymentList _shop_payment_list = null;
        /// <summary>
        /// Store product ids from the payment catalogue, passed to PurchaseManager.Initialize. The
        /// list is cleared on each response so repeated loads do not pile up ids.
        /// </summary>
        List<string> _PaymentItem_productIds = new List<string>();
        ShopPaymentBuy _shop_payment_buy = null;
        /// <summary>
        /// Set by onClickItemBuyButton. The confirm panel, onChangeBuyNum and
        /// ShopCommonBuyConnection all read it, so it must be set before any of them run.
        /// </summary>
        ShopCommonCommodity selectCommodity;
    /// <summary>
    /// Quantity shared by both shops. The ordinary shop sets it from the quantity popup, while
    /// proceedMagatamaBuy sets it to the commodity's magatama count for the confirm message.
    /// </summary>
    int buyNum;
        /// <summary>
        /// Set in proceedMagatamaBuy and read later by Purchase and by PurchaseSuccessEvent, so it
        /// must hold the item being bought until the store answers.
        /// </summary>
        ShopPaymentCommodity selectPaymentCommodity;
        /// <summary>
        /// CoRestoreConnection waits on this flag. Only the close button of the magatama success
        /// dialog sets it to true.
        /// </summary>
        bool paymentBuyConnectionCompleted;

        [SerializeField]
        GameObject itemDetailPopPrefab;
        [SerializeField]
        GameObject uiRootObj;

        [SerializeField]
        GameObject ScreenMaskPanel;

        [SerializeField]
        GameObject shopItemDetailPrefab;

    // 店ボイス
    int shopCharaType;
    /// <summary>
    /// Greeting voice for each character, indexed by shopCharaType (0 or 1).
    /// </summary>
    readonly string[] voiceStartTbl = new string[]
    {
        "Kiri_Edit_28",
        "Fu_Edit_28",
    };

    /// <summary>
    /// Purchase voice for each character. The ordinary shop indexes it by shopCharaType and the
    /// magatama shop by magatamaShopCharaType.
    /// </summary>
    readonly string[] voiceBuyTbl = new string[]
    {
        "Kiri_Edit_56",
        "Fu_Edit_55",
    };

    /// <summary>
    /// Tap voices for each character. The inner arrays differ in length (8 and 14), and each tap
    /// picks one at random with Random.Range(0, Length).
    /// </summary>
    readonly string[][] voiceTbl = new string[][]
    {
        new string[]{
            "Kiri_Edit_02",
            "Kiri_Edit_05",
            "Kiri_Edit_09",
            "Kiri_Edit_11",
            "Kiri_Edit_12",
            "Kiri_Edit_13",
            "Kiri_Edit_15",
            "Kiri_Edit_16",
        },
        new string[]{
            "Fu_Edit_02",
            "Fu_Edit_03",
            "Fu_Edit_05",
            "Fu_Edit_06",
            "Fu_Edit_07",
            "Fu_Edit_09",
            "Fu_Edit_10",
            "Fu_Edit_11",
            "Fu_Edit_13",
            "Fu_Edit_14",
            "Fu_Edit_15",
            "Fu_Edit_17",
            "Fu_Edit_18",
            "Fu_Edit_19",
         },
    };

    /// <summary>
    /// Chosen by its own coin flip, so the magatama shop character can differ from the ordinary
    /// one.
    /// </summary>
    int magatamaShopCharaType;

        /// <summary>
        /// Casts the base parameter. The result is null when the scene is loaded without a
        /// SceneParam or with an object of another type, and Start checks for that.
        /// </summary>
        public SceneParam sceneParam { get { return base.sceneParam as SceneParam; } }

        private void Update()
        {
        }

        /// <summary>
        /// Requires a TweenAlpha and a UIButton on the same object. ResetToBeginning followed by
        /// PlayForward replays the fade from its start each time, even if it has run before.
        /// </summary>
        private void characterFadein(UITexture _chara)
        {
            var alpha = _chara.gameObject.GetComponent<TweenAlpha>();
            _chara.GetComponent<UIButton>().defaultColor = Color.white;
            alpha.enabled = true; alpha.ResetToBeginning(); alpha.PlayForward();
        }

        private void selectShopCharacter()
        {
            // Two independent coin flips. For example, Random.value 0.3 gives 0 and 0.7 gives 1.
            // Since proceedMagatamaBuyButton calls this again, the ordinary character can also
            // change when the magatama shop opens.
            shopCharaType = (UnityEngine.Random.value < 0.5f) ? 0 : 1;
            magatamaShopCharaType = (UnityEngine.Random.value < 0.5f) ? 0 : 1;
            shopCharacter.mainTexture = charaTexture[shopCharaType];
            shopCharacter.enabled = true;

            magatamaShopCharacter.mainTexture = charaTexture[magatamaShopCharaType];
            magatamaShopCharacter.enabled = true;
        }

        /// <summary>Start this instance.</summary>
        IEnumerator Start()
        {

            // AudioManagerの初期化待ち
            while (!AudioManager.Instance.isInitted)
            {
                // Waits one frame per loop until AudioManager reports that it is initialised.
                yield return 0;
            }

            // The BGM is prepared first; playBGM is called only after isReady turns true.
            AudioManager.Instance.getReadyForBGM(new string[]{
                    "bgm04_shop"
            });

            // BGM再生
            while (!AudioManager.Instance.isReady){
                yield return 0;
            }

            AudioManager.Instance.playBGM("bgm04_shop");

            // テクスチャマネージャー初期化待ち
            while (!TextureManager.Instance.isReady) {
                // Item icons come from TextureManager, so the catalogue is not built until it is
                // ready.
                yield return null;
            }

            // イベント開催中だったらミタマラボからショップ開始

            if (sceneParam != null && sceneParam.openMitamaShop)
            {
                // isReady is set before the magatama coroutine starts, and Start ends without
                // waiting for it. In this path the ordinary catalogue, character and greeting are
                // never set up here.
                isReady = true;
                StartCoroutine(proceedMagatamaButton());
                yield break;
            }

            // ショップ一覧情報取得コネクション
            yield return StartCoroutine(ShopCommonListConnection());

            // Refreshes the header only after the catalogue request has been yielded on.
            this.gameObject.GetComponentInChildren<HeaderPanelControl>().SetUserParameters();

            selectShopCharacter();
            // Must follow selectShopCharacter, because the greeting index comes from the character
            // it just chose.
            AudioManager.Instance.playVoice(voiceStartTbl[shopCharaType]);

            isReady = true;
            
            // 通常ショップ商品一覧を表示
            togglePanels("ShopRootPanel", false);
            // The root panel is shown first and then the character fades in over it.
            characterFadein(shopCharacter);
         
        }

        // ショップ一覧情報取得コネクション
        IEnumerator ShopCommonListConnection()
        {
            Debug.Log("---ShopCommonListService---");

            ShopCommonListService service = new ShopCommonListService();
            // Runs when the server replies. It rebuilds the grid from scratch so that a reload
            // never duplicates rows.
            service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) =>
            {
                ShopCommonListService _service = _sender as ShopCommonListService;

                _shop_common_list = _service.response.shopCommonList.data;
                if (_shop_common_list != null)
                {
                  UIGrid _scrollViewGrid = commonItemScrollView.GetComponentInChildren<UIGrid>();
                  foreach (Transform _child in _scrollViewGrid.GetChildList())
                  {
                    // Destroy is deferred to the end of the frame, so each child is detached
                    // first; otherwise Reposition would still lay out the dying rows.
                    _child.parent = null;
                    Destroy(_child.gameObject);
                  }
                  _scrollViewGrid.Reposition();
                  commonItemScrollView.ResetPosition();

                  foreach (ShopCommonCommodity _item in _shop_common_list.commodities)
                  {
                    Debug.Log("commodity item:id=" + _item.id
                      + " name=" + _item.name
                      + " desc=" + _item.comment);

                    createShopItem(_item);
                  }
                  // Inventory is replaced only when a catalogue came back; a null list leaves the
                  // previous inventory in place.
                  _user_items = _shop_common_list.user_items;
                }

                // Runs again after the rows are added so the grid and scroll position match the
                // new content.
                commonItemScrollView.ResetPosition();
                commonItemScrollView.GetComponentInChildren<UIGrid>().Reposition();

                Debug.Log("ServerConnectionManager - responce -");
            };

            yield return ServerConnectionManager.Instance.Request<ShopCommonList>(service);
        }

        // 通常アイテムをスクロールビューに表示
        void createShopItem(ShopCommonCommodity _item)
        {
            GameObject _shop_item = GameObject.Instantiate(shopCommonItemPrefab) as GameObject;
            if (_shop_item != null)
            {
                Vector3 pos = new Vector3(0f, 0f, 0f);

                // The row is named "item_" + id. The button loop below compares against the same
                // name to find the row's own button, so this name and that check must stay in
                // step.
                _shop_item.name = "item_" + _item.id;
                _shop_item.transform.parent = commonItemScrollView.GetComponentInChildren<UIGrid>().transform;
                _shop_item.transform.localPosition = pos;
                _shop_item.transform.localScale = new Vector3(1f, 1f, 1f);

                UILabel[] labels = _shop_item.GetComponentsInChildren<UILabel>();
                foreach (var label in labels)
                {
                    if (label.name == "Description")
                    {
                        label.text = _item.name;
                    }
                    else if (label.name == "Price")
                    {
                        // A nonzero coin price wins; otherwise the magatama price is shown. The
                        // "#,0" format adds thousands separators, so 12000 becomes "12,000".
                        if (_item.price_coin > 0)
                        {
                            label.text = string.Format("{0:#,0}コバン", _item.price_coin);
                        }
                        else
                        {
                            label.text = string.Format("勾玉{0:#,0}個", _item.price_magatama);
                        }
                    }
                }

                Debug.Log("IconID:" + _item.item.id);
                UITexture[] textures = _shop_item.GetComponentsInChildren<UITexture>();

                TextureManager.Instance.LoadALLCharactarStand();
                foreach (var texture in textures)
                {
                    if (texture.name == "itemIcon")
                    {
                     // The icon is looked up by the inner item's id, not the commodity id.
                     texture.mainTexture = TextureManager.Instance.getItmeIconTexture(_item.item.id.ToString());

                     // Tapping the icon also starts the quantity flow through
                     // onClickItemBuyButton, with this commodity as the argument.
                     var detailButton = texture.GetComponent<UIButton>();

                     // EventDelegate 生成+呼び出しメソッド名（onClickItemBuyButton）設定
                     var ed = new EventDelegate(this, "onClickItemBuyButton");
                     // EventDelegate 引数設定
                     ed.parameters[0].value = _item;
                     // UIButton に EventDelegate を登録
                     EventDelegate.Add(detailButton.onClick, ed);
                    }
                }

                // "BuyButton" goes straight to the quantity flow, while the button named like the
                // row opens the detail popup through onClickItemPanel.
                UIButton[] buttons = _shop_item.GetComponentsInChildren<UIButton>();
                foreach (var button in buttons)
                {
                    if (button.name == "BuyButton")
                    {
                    // EventDelegate 生成+呼び出しメソッド名（onClickItemBuyButton）設定
                    var ed = new EventDelegate(this, "onClickItemBuyButton");
                    // EventDelegate 引数設定
                    ed.parameters[0].value = _item;
                    // UIButton に EventDelegate を登録
                    EventDelegate.Add(button.onClick, ed);
                }
                    else if (button.name == "item_" + _item.id)
                    {
                     // EventDelegate 生成+呼び出しメソッド名（onClickItemPanel）設定
                     var ed = new EventDelegate(this, "onClickItemPanel");
                     // EventDelegate 引数設定
                     ed.parameters[0].value = _item;
                     // UIButton に EventDelegate を登録
                     EventDelegate.Add(button.onClick, ed);
                    }
                }
            }
        }

        // アイテム購入決定コネクション
        IEnumerator ShopCommonBuyConnection()
        {
            Debug.Log("---ShopCommonBuyService---");

            ShopCommonBuyService service = new ShopCommonBuyService();
        // A nonzero coin price sends currency type 2, otherwise 1. The response handler branches
        // on the same two values.
        service.request.commodity_id = selectCommodity.id;
        if(selectCommodity.price_coin > 0){
          service.request.currency_type = 2;
        } else {
          service.request.currency_type = 1;
        }
            // 購入数
        service.request.num = buyNum;

            service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) =>
            {
                ShopCommonBuyService _service = _sender as ShopCommonBuyService;

                // A result of 0 means success; any other value shows the error panel with the
                // server's alert message.
                if (_service.response.shopCommonBuy.result == 0)
                {
                    // アイテム購入成功
                    togglePanels("BuyResultPanel", false);
                    // Read before updateUserItemNum so the message shows old and new counts. For
                    // example, owning 3 and buying 2 shows "3個 → 5個".
                    var cur_num = getUserItemNum(selectCommodity.item.id);
                    // GameObject.Find only returns active objects, so the panel must already be
                    // shown by the togglePanels call above.
                    GameObject _dialog = GameObject.Find("BuyResultPanel");
                    var labels = _dialog.GetComponentsInChildren<UILabel>();
                    foreach (var label in labels)
                    {
                     if (label.name == "BuyMessage")
                     {
                     label.text = "「" + this.selectCommodity.name + "」を\n" + buyNum.ToString ()+ "個購入しました！";
                     }
                     else if (label.name == "BuyNum")
                     {
                     label.text = "購入数\u3000" + buyNum.ToString () + "個";
                     }
                     else if (label.name == "InventoryMessage")
                     {
                     label.text = "所持数 " + cur_num.ToString ()+ "個 → " + (cur_num + buyNum).ToString () + "個";
                     }
                    }

                    this._shop_common_buy = _service.response.shopCommonBuy.data;

                   // Updates the local inventory so later limit checks in onClickItemBuyButton see
                   // the new count without reloading the catalogue.
                   updateUserItemNum(_shop_common_buy.commodity.item, cur_num + buyNum);

                    Debug.Log("commodity item:id=" + _shop_common_buy.commodity.id
                      + " name=" + _shop_common_buy.commodity.name
                      + " desc=" + _shop_common_buy.commodity.comment);

                    AudioManager.Instance.playVoice(voiceBuyTbl[shopCharaType]);

                   var data = _service.response.shopCommonBuy.data;

                   // Type 1 paid in magatama, so both magatama balances are copied. If the bought
                   // item has id 1, which onClickItemBuyButton treats as coins, the coin balance
                   // comes from bought.after. Type 2 paid in coins, so the coin balance comes from
                   // currency.after.
                   if (data.currency.type == 1) {

                     GameDataManager.Instance.User.free_magatama = data.user.free_magatama;
                     GameDataManager.Instance.User.paid_magatama = data.user.paid_magatama;

                   if (data.commodity.item.id == 1) {
                     GameDataManager.Instance.User.coin = data.bought.after;
                   }

                  }else if(data.currency.type == 2){
                     GameDataManager.Instance.User.coin = data.currency.after;
                  }

                    // UIのユーザパラメータ更新
                    UIRoot uiRoot = this.transform.FindRootObject();
                    // The header is looked up from the UI root and skipped if it is absent.
                    HeaderPanelControl _headerPanel = uiRoot.GetComponentInChildren<HeaderPanelControl>();
                    if (_headerPanel != null)
                    {
                        _headerPanel.SetUserParameters();
                    }
                }
                else
                {
                    // 購入失敗
                    togglePanels("BuyErrorPanel", false);
                    // Same label lookup as the success path; only the "ErrorMessage" label is
                    // filled.
                    var buyError = GameObject.Find("BuyErrorPanel");
                    var buyErrorLabels = buyError.GetComponentsInChildren<UILabel>();
                    foreach(var label in buyErrorLabels)
                    {
                        if(label.name == "ErrorMessage")
                        {
                            label.text = "購入に失敗しました。\n" + _service.response.shopCommonBuy.alert.message;
                        }
                    }
                }

                Debug.Log("ShopCommonBuyService - responce -");
            };

            yield return ServerConnectionManager.Instance.Request<ShopCommonBuy>(service);
        }

        // ショップ一覧情報取得コネクション（勾玉課金）
        IEnumerator ShopPaymentListConnection()
        {
            Debug.Log("---ShopPaymentListService---");
          // Starts without waiting. The mask stays up until PurchaseManager reports initialised,
          // which can only happen after the Initialize call in the callback below.
          StartCoroutine(showMaskUntilPurchaseInitialised());

            ShopPaymentListService service = new ShopPaymentListService();
            service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) =>
            {
                ShopPaymentListService _service = _sender as ShopPaymentListService;

                _shop_payment_list = _service.response.shopPaymentList.data;
            _PaymentItem_productIds.Clear();
                // Each commodity contributes its billing product id in catalogue order.
                foreach (ShopPaymentCommodity _item in _shop_payment_list.commodities)
                {
              _PaymentItem_productIds.Add(_item.in_app_billing_product_id);
                }

                Debug.Log("ServerConnectionManager - responce -");

                // The payment list's inventory replaces the one from the common list.
                _user_items = _service.response.shopPaymentList.data.user_items;

            // Called inside the callback so that Initialize receives the full list of product ids.
            PurchaseManager.Instance.Initialize(_PaymentItem_productIds.ToArray());
            };

          // Subscribed before the request goes out, so a rejection during initialisation reaches
          // PurchaseRejectEvent. It also turns the mask on.
          addPurchaseInitEvents();
          yield return ServerConnectionManager.Instance.Request<ShopPaymentList>(service);
        }

      /// <summary>
      /// Pairs with removePurchaseInitEvents, which RestorePurchase calls once the restore has
      /// finished.
      /// </summary>
      private void addPurchaseInitEvents()
      {
        Debug.Log("addPurchaseInitEvents");
        PurchaseManager.Instance.PurchaseRejectEvent += PurchaseRejectEvent;
			PurchaseManager.Instance.PurchaseAcceptEvent += PurchaseAcceptEvent;

        if (ScreenMaskPanel != null)
        {
          ScreenMaskPanel.SetActive(true);
        }
      }

      /// <summary>
      /// Also hides the mask that addPurchaseInitEvents showed.
      /// </summary>
      private void removePurchaseInitEvents()
      {
        Debug.Log("removePurchaseInitEvents");
        PurchaseManager.Instance.PurchaseRejectEvent -= PurchaseRejectEvent;
			PurchaseManager.Instance.PurchaseAcceptEvent -= PurchaseAcceptEvent;

        if (ScreenMaskPanel != null)
        {
          ScreenMaskPanel.SetActive(false);
        }
      }

      /// <summary>
      /// Store setup failed. After the dialog closes, the panel history is cleared and the ordinary
      /// shop root is shown again.
      /// </summary>
      private void PurchaseRejectEvent(string msg)
      {
        Debug.Log(msg);

        DialogManager.Show(
          "勾玉の情報が取得できませんでした" + "\n" +
          "ご利用中の端末の" + "\n" +
          "アカウント設定を確認してください。",
          ()=>{
            clearHistory();
            togglePanels("ShopRootPanel", false);
          });
      }

      /// <summary>
      /// Only logs; the handlers stay subscribed until RestorePurchase removes them.
      /// </summary>
      private void PurchaseAcceptEvent(string msg)
      {
        Debug.Log(msg);
      }

      private IEnumerator showMaskUntilPurchaseInitialised()
      {
        if (ScreenMaskPanel != null)
        {
          ScreenMaskPanel.SetActive(true);
        }

        ServerConnectionManager.Instance.showConnection();
        // WaitUntil checks the condition every frame and has no timeout, so the mask and
        // connection indicator stay up until initialisation is reported.
        yield return new WaitUntil(() =>
        {
          return (PurchaseManager.Instance.purchaseInitialised);
        });
        ServerConnectionManager.Instance.hideConnection();

        if (ScreenMaskPanel != null)
        {
          ScreenMaskPanel.SetActive(false);
        }
      }

      /// <summary>
      /// The order matters: wait for initialisation, then Restore, then wait for restoreCompleted,
      /// then unsubscribe the init handlers, and only then send the restored purchases to the
      /// server.
      /// </summary>
      private IEnumerator RestorePurchase()
      {
        yield return new WaitUntil(() =>
        {
          return (PurchaseManager.Instance.purchaseInitialised);
        });

        PurchaseManager.Instance.Restore();

        yield return new WaitUntil(() =>
        {
          return (PurchaseManager.Instance.restoreCompleted);
        });

        removePurchaseInitEvents();
        yield return StartCoroutine(CoRestoreConnection());
      }

      private IEnumerator CoRestoreConnection()
      {
        // Each restored purchase is matched against the payment catalogue by either of its two
        // product id fields. When several commodities match, the last one wins.
        foreach (PurchaseManager.RestoreInfo info in PurchaseManager.Instance.RestoreInfoList)
        {
          ShopPaymentCommodity commodity = null;
          for (int i=0; i<_shop_payment_list.commodities.Length; i++)
          {
            ShopPaymentCommodity data = _shop_payment_list.commodities[i];
            if (data != null)
            {
              if (data.in_app_billing_product_id == info.product_id || data.in_app_purchase_product_id == info.product_id)
              {
                commodity = data;
              }
            }
          }
          if (commodity != null)
          {
            // Reset before each send so the wait below waits for this purchase's dialog, not an
            // earlier one.
            paymentBuyConnectionCompleted = false;
            yield return StartCoroutine(ShopPaymentBuyConnection(commodity, info.purchase_data, info.signature));
            // The flag turns true only when the success dialog's close button is pressed, so
            // restored purchases are handled one per dismissed result dialog.
            yield return new WaitUntil(()=> {
              bool commited = true;
              return (paymentBuyConnectionCompleted == commited);
            });
          }
          // Yields one frame between entries, including entries with no matching commodity.
          yield return null;
        }
      }

        // 勾玉アイテムをスクロールビューに表示
        void createPaymentShopItem(ShopPaymentCommodity _item)
        {
            GameObject _shop_item = GameObject.Instantiate(shopPaymentItemPrefab) as GameObject;
            if (_shop_item != null)
            {
                Vector3 pos = new Vector3(0f, 0f, 0f);

                // The same "item_" + id naming as the ordinary rows.
                _shop_item.name = "item_" + _item.id;
                _shop_item.transform.parent = paymentItemScrollView.GetComponentInChildren<UIGrid>().transform;
                _shop_item.transform.localPosition = pos;
                _shop_item.transform.localScale = new Vector3(1f, 1f, 1f);

                UILabel[] labels = _shop_item.GetComponentsInChildren<UILabel>();
                foreach (var label in labels)
                {
                    if (label.name == "Name")
                    {
                        label.text = (_item.name);
                    }
                    else if (label.name == "Num")
                    {
                        // Shows the magatama count with thousands separators, for example 1200
                        // becomes "1,200個".
                        label.text = string.Format("{0:#,0}個", _item.item.num);
                    }
                    else if (label.name == "Price")
                    {
                        label.text = string.Format("価格 \\{0:#,0}", _item.price);
                    }
                }

                Debug.Log("IconID:" + _item.id);
                UITexture[] textures = _shop_item.GetComponentsInChildren<UITexture>();
                foreach (var texture in textures)
                {
                    if ((texture.name == "itemIcon")
                      && (TextureManager.Instance != null))
                    {
                        // Pads the id to three digits for the icon lookup, for example 7 becomes
                        // "007".
                        string item_id = _item.id.ToString("D3");
                        texture.mainTexture = TextureManager.Instance.getMagatamaIconTexture(item_id);
                    }
                }

                // Takes the first UIButton under the row and wires it to onClickMagatamaBuyButton
                // with this commodity.
                UIButton button = _shop_item.GetComponentInChildren<UIButton>();
                // EventDelegate 生成+呼び出しメソッド名（onClickMagatamaBuyButton）設定
                var ed = new EventDelegate(this, "onClickMagatamaBuyButton");
                // EventDelegate 引数設定
                ed.parameters[0].value = _item;
                // UIButton に EventDelegate を登録
                EventDelegate.Add(button.onClick, ed);
            }
        }

        // 勾玉アイテム購入決定コネクション
        IEnumerator ShopPaymentBuyConnection(ShopPaymentCommodity item, string purchase_data, string signature)
        {
            Debug.Log("---ShopPaymentBuyService---");

            ShopPaymentBuyService service = new ShopPaymentBuyService();
            service.request.commodity_id = item.id;
            service.request.payment_type = 2;
            // Both values are percent-encoded with Uri.EscapeDataString before they are placed in
            // the request.
            service.request.payment_signature = Uri.EscapeDataString(signature);
            service.request.payment_data = Uri.EscapeDataString(purchase_data);

            service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) =>
            {
                ShopPaymentBuyService _service = _sender as ShopPaymentBuyService;
                // A nonzero result shows the server error dialog and stops here. No purchase
                // record is updated, and paymentBuyConnectionCompleted stays false.
                if (_service.response.shopPaymentBuy.result != 0)
                {
                    // 失敗ポップ
                    StartCoroutine(ServerConnectionManager.Instance.showErrorDialog<ShopPaymentBuy>(_service.response.shopPaymentBuy));
                    return;
                }

                this._shop_payment_buy = _service.response.shopPaymentBuy.data;
                ShopPaymentCommodity _commodity = this._shop_payment_buy.commodity;

                // Status 0 marks the purchase as Completed in PurchaseManager before the balances
                // and UI are updated.
                if (_service.response.shopPaymentBuy.status == 0)
                {
                    // アイテム購入成功
                  PurchaseManager.Instance.savePurchaseData(
                    PurchaseData.Status.Completed,
                    _commodity.in_app_billing_product_id,
                    signature,
                    null,
                    0,
                    null,
                    string.Empty);

                    // 現在の勾玉数保持
                    int before_magatama = GameDataManager.Instance.User.Magatama;
                    // 有料勾玉更新
                    GameDataManager.Instance.User.paid_magatama = this._shop_payment_buy.bought.after; 

                 // 更新後の勾玉数
                 int after_magatama = GameDataManager.Instance.User.Magatama;
                 // 入手した勾玉数
                 int magatama_num = _commodity.item.num;

                    // 確認パネルを消す
                    togglePanels("BuyMagatamaResultPanel", false);
                    var cur_num = getUserItemNum(item.id);
                    GameObject _dialog = GameObject.Find("BuyMagatamaResultPanel");
                    var labels = _dialog.GetComponentsInChildren<UILabel>();
                    foreach (var label in labels)
                    {
                     if (label.name == "BuyMessage")
                     {
                     label.text = item.name + " の購入が完了しました！" + "\n" + "購入個数\u3000" + magatama_num.ToString() + "個";
                     }
                     else if (label.name == "InventoryMessage")
                     {
                     label.text = "所持数 " + before_magatama.ToString() + "個 → " + after_magatama.ToString() + "個";
                     }
                    }

                    var closeButton = _dialog.GetComponentInChildren<UIButton>();
                    // EventDelegate.Set replaces any earlier listener, so repeated purchases do
                    // not stack close handlers. Closing releases CoRestoreConnection and returns
                    // to the magatama list.
                    EventDelegate.Set(closeButton.onClick, () => {
                      this.paymentBuyConnectionCompleted = true;
                      clearHistory();
                      togglePanels("MagatamaShopPanel", false);
                    });

                    // ボイス再生
                    AudioManager.Instance.playVoice(voiceBuyTbl[magatamaShopCharaType] ,0f);

                    UIRoot uiRoot = this.transform.FindRootObject();
                    uiRoot.GetComponentInChildren<HeaderPanelControl>().SetUserParameters();
                }
                else
                {
                    // 購入失敗
                    togglePanels("BuyErrorPanel", false);
                    var buyError = GameObject.Find("BuyErrorPanel");
                    var buyErrorLabels = buyError.GetComponentsInChildren<UILabel>();
                    foreach(var label in buyErrorLabels)
                    {
                        if(label.name == "ErrorMessage")
                        {
                            label.text = "購入に失敗しました。\n" + _service.response.shopPaymentBuy.alert.code + ":" + _service.response.shopPaymentBuy.alert.message;
                        }
                    }


                }
            };
        // A Requested record is saved before the request goes out, and the success path above
        // saves a Completed record for the same product id.
        PurchaseManager.Instance.savePurchaseData(
          PurchaseData.Status.Requested,
          item.in_app_billing_product_id,
          signature,
          null,
          0,
          null,
          string.Empty);

            yield return ServerConnectionManager.Instance.Request<ShopPaymentBuy>(service);
        }

        // 共通戻るボタン
        public void onClickBackButton()
        {
            // Leaves for the home scene only from the shop root panel. Anywhere else it steps back
            // one panel and replays the character fade-in if that step lands on the root.
            AudioManager.Instance.stopAllSE();



            if (shopRootPanel.isActiveAndEnabled)
            {
                clearHistory();
                SceneLoader.Instance.loadScene("HomeScene", SceneLoader.TransitType.BlackSlide);
            }
            else
            {
                historyBack();

                if(historyCurrent() == "ShopRootPanel"){
                    characterFadein(shopCharacter);
                }
            }
        }
    
    /// <summary>
    /// Opens the detail popup under uiRootObj. Choosing yes continues to onClickItemBuyButton, and
    /// the popup closes either way.
    /// </summary>
    public void onClickItemPanel(ShopCommonCommodity item)
    {

      GameObject go = GameObject.Instantiate(shopItemDetailPrefab) as GameObject;
      go.transform.parent = this.uiRootObj.transform;
      go.transform.localScale = Vector3.one;

      var dialog = go.GetComponent<ShopItemDetailPop>();
      //>>設定押した際のメソッド登録

      dialog.OnSelect += (bool result) =>{
        if(result == true){
          onClickItemBuyButton(item);
        }
        dialog.Close();
      };

      dialog.Open(item);
       
    }


    // 商品選択
    public void onClickItemBuyButton(ShopCommonCommodity item)
        {
            // Works out how many can be bought. A nonzero purchase_limit caps the total bought,
            // while 0 caps the inventory at item_limit. For example, limit 5 with 3 bought allows
            // 2; no limit with 95 of 99 owned allows 4; owning 50 allows 49, which is then clamped
            // to 10.
            selectCommodity = item;
        //ユーザの現在の所持数
        int max_count = item.purchase_limit;
        int bought_count = item.purchased_count;
        int inventry_count = getUserItemNum (selectCommodity.item.id);

        //コバンは999,999、道中アイテムは99が上限
        int item_limit = (selectCommodity.item.id==1)?999999:99; 

          // Rejects with an error panel when nothing more can be bought, before any popup opens.
          if((max_count!=0 && (bought_count >= max_count)) || //最大数設定がある場合は本来の購入限度を超えていないかをチェック
            (max_count==0 && inventry_count >= item_limit)) //最大数設定がない場合は所持数　
            {
             togglePanels("BuyErrorPanel", false);
             var buyError = GameObject.Find("BuyErrorPanel");
             var buyErrorLabels = buyError.GetComponentsInChildren<UILabel>();
             foreach(var label in buyErrorLabels)
             {
              if(label.name == "ErrorMessage")
              {
               label.text = "これ以上購入できません。";
              }
             }
             return;
            }


          int buyLimit = 99;
          if(max_count==0)
          {
          buyLimit = item_limit-inventry_count;
          }else{
          buyLimit = max_count-bought_count;
          }
          // The quantity popup never offers more than 10 at once.
          if(buyLimit>10)
          {
          buyLimit = 10;
          }
          // The quantity starts at 1 and is replaced by the popup's count when its buy button is
          // pressed.
          buyNum = 1;
          StartCoroutine(CoBuyItemPop(selectCommodity,buyLimit));
        

        }

    //購入数決定モーダルを表示
    IEnumerator CoBuyItemPop(ShopCommonCommodity target,int buyLimit)
    {
      // Configures the popup in shop mode with the computed limit before onShow. Its buy button
      // stores the chosen count, closes the popup, then opens the confirm panel.
      GameObject go = GameObject.Instantiate(itemDetailPopPrefab) as GameObject;
      go.transform.parent = this.uiRootObj.transform;
      ItemDetailWindow detailPop = go.GetComponent<ItemDetailWindow>();

      detailPop.displayType = ConstMitamaLab.ItmeDetailWindowType.SHOP;
      detailPop.BuyLimit = buyLimit;
      detailPop.SetShopItemDetailInfo(target);

      EventDelegate.Add(detailPop.buyButton.onClick, () =>{

        buyNum = detailPop.MyBuyCount;
        detailPop.onClose();
        onClickItemBuyOKButton();
      });
      detailPop.onShow();

      // Keeps the coroutine alive until the popup reports closed; nothing runs after it.
      while (!detailPop.isClosed)
      {
        yield return null;
      }

    }
        //購入個数変更時
        public void onChangeBuyNum()
        {
            // int.Parse throws on non-numeric popup text. The displayed price is unit price times
            // quantity, so a coin price of 300 with a quantity of 3 shows "900".
            int num = int.Parse(UIPopupList.current.value);
            if (this.buyNum != num)
            {
                this.buyNum = num;
                GameObject _dialog = GameObject.Find("BuySelectNumPanel");
                var labels = _dialog.GetComponentsInChildren<UILabel>();
                foreach (var label in labels)
                {
                    if (label.name == "PriceNum")
                    {
                        if (selectCommodity.price_coin > 0)
                        {
                            label.text = (selectCommodity.price_coin * this.buyNum).ToString();
                        }
                        else
                        {
                            label.text = (selectCommodity.price_magatama * this.buyNum).ToString();
                        }
                    }
                }

            }
        }

        // 購入アイテム決定
        public void onClickItemBuyOKButton()
        {
            // Fills the confirm panel with selectCommodity and buyNum, using the same coin-first
            // price rule as the catalogue rows.
            togglePanels("BuyConfirmPanel", false);
            Debug.Log("購入アイテム　:id=" + this.selectCommodity.id + " name=" + this.selectCommodity.name);

            GameObject _dialog = GameObject.Find("BuyConfirmPanel");
            var labels = _dialog.GetComponentsInChildren<UILabel>();
            foreach (var label in labels)
            {
                if (label.name == "BuyMessage")
                {
                    label.text = "「" + this.selectCommodity.name + "」を" + this.buyNum.ToString() + "個購入します\nよろしいですか？";
                }
                else if (label.name == "PriceNum")
                {
                    if (selectCommodity.price_coin > 0)
                    {
                        label.text = (selectCommodity.price_coin * this.buyNum).ToString();
                    }
                    else
                    {
                        label.text = (selectCommodity.price_magatama * this.buyNum).ToString();
                    }
                }
                else if (label.name == "ItemInventory")
                {
                    var cur_num = getUserItemNum(selectCommodity.item.id);
                    label.text = "現在所持数「" + this.selectCommodity.name + "」\u3000\u3000" + cur_num.ToString() + "個";  
                }
            }

            var icons = _dialog.GetComponentsInChildren<UISprite>();
            foreach (var icon in icons)
            {
                // Each currency icon is shown only when its price is nonzero.
                if (icon.name == "kobanIcon")
                {
                    icon.enabled = selectCommodity.price_coin > 0;
                }
                else if (icon.name == "magatamaIcon")
                {
                    icon.enabled = selectCommodity.price_magatama > 0;
                }
            }
        }

        public void onClickItemBuyConfirmButton()
        {
            // The request uses whatever selectCommodity and buyNum hold at this moment.
            StartCoroutine(ShopCommonBuyConnection());
        }

        public void onClickItemBuyResultButton()
        {
          clearHistory();
            // 通常ショップ商品一覧を表示
            togglePanels("ShopRootPanel", false);
        }

        public void onClickMagatamaButton()
        {
            StartCoroutine(proceedMagatamaButton());
        }

        /// <summary>
        /// The order matters: show the panel, load the payment catalogue, which also starts store
        /// initialisation, pick characters, build the grid once initialised, then run the restore.
        /// </summary>
        IEnumerator proceedMagatamaButton()
        {
            AudioManager.Instance.stopAllSE();
            // この画面に留まって勾玉課金のリストを表示
            togglePanels("MagatamaShopPanel", false);
            this.gameObject.GetComponentInChildren<HeaderPanelControl>().SetUserParameters();

            yield return StartCoroutine(ShopPaymentListConnection());

            selectShopCharacter();
            characterFadein(magatamaShopCharacter);

            yield return StartCoroutine(waitPurchaseInitialise());
            yield return StartCoroutine(RestorePurchase());
        }

        public IEnumerator waitPurchaseInitialise()
        {
            // Polls every frame. Unlike the WaitUntil versions above, it shows no mask of its own.
            while (!PurchaseManager.Instance.purchaseInitialised)
            {
                yield return null;
            }

            // Rows are built only after store initialisation, and only when a payment catalogue
            // was received.
            if (_shop_payment_list != null)
            {
                // 勾玉ショップスクロールビュー初期化
                UIGrid _scrollViewGrid = paymentItemScrollView.GetComponentInChildren<UIGrid>();
                foreach (Transform _child in _scrollViewGrid.GetChildList())
                {
                    _child.parent = null;
                    Destroy(_child.gameObject);
                }
                _scrollViewGrid.Reposition();
                paymentItemScrollView.ResetPosition();

                foreach (ShopPaymentCommodity _item in _shop_payment_list.commodities)
                {
                    createPaymentShopItem(_item);
                }
                _user_payment_items = _shop_payment_list.user_items;

                paymentItemScrollView.ResetPosition();
                paymentItemScrollView.GetComponentInChildren<UIGrid>().Reposition();
            }
        }

        /// <summary>
        /// Nothing happens if PaymentLimitManager has no instance. Otherwise the buy continues only
        /// when the callback reports no limit, and it uses the item returned by the check.
        /// </summary>
        public void onClickMagatamaBuyButton(ShopPaymentCommodity item)
        {
            if (PaymentLimitManager.Instance != null)
            {
                PaymentLimitManager.Instance.checkPaymentLimit(item, (bool isLimited, ShopPaymentCommodity checkedItem) =>
                {
                    if (isLimited)
                    {
                        Debug.Log("制限されているので購入処理は行いません");
                        return;
                    }
                    proceedMagatamaBuy(checkedItem);
                });
            }
        }

        public void proceedMagatamaBuy(ShopPaymentCommodity item)
        {
            selectPaymentCommodity = item;
            // This is the magatama count of the commodity, used only for the confirm message.
            buyNum = item.item.num;

            // 確認パネルを表示
            togglePanels("BuyMagatamaConfirmPanel", true);

            Debug.Log("onClickMagatamaBuyButton:id=" + item.id.ToString());

            GameObject _dialog = GameObject.Find("BuyMagatamaConfirmPanel");
            var labels = _dialog.GetComponentsInChildren<UILabel>();
            foreach (var label in labels)
            {
                if (label.name == "BuyMessage")
                {
                    label.text = selectPaymentCommodity.name + "（勾玉" + this.buyNum.ToString() + "個）を購入します\nよろしいですか？";
                }
                else if (label.name == "PriceNum")
                {
                    label.text = "価格 \\" + selectPaymentCommodity.price.ToString();
                }
            }
        }

        public void onClickMagatamaBuyConfirmButton()
        {
            Debug.Log("onClickMagatamaBuyConfirmButton");

            // The handlers are subscribed before Purchase so that the store's answer can reach
            // them.
            addPurchaseBuyEvents();
            // Always buys a quantity of 1 of the selected commodity.
            PurchaseManager.Instance.Purchase(selectPaymentCommodity, 1);

            webViewRoot.SetActive(false);
            // The mask stays up until PurchaseManager reports purchaseCompleted, with no timeout.
            StartCoroutine(showMaskUntilPurchaseCompleted());
        }

        private IEnumerator showMaskUntilPurchaseCompleted()
        {
            if (ScreenMaskPanel != null)
            {
                ScreenMaskPanel.SetActive(true);
            }

            ServerConnectionManager.Instance.showConnection();
            yield return new WaitUntil(() =>
            {
                return (PurchaseManager.Instance.purchaseCompleted);
            });
            ServerConnectionManager.Instance.hideConnection();

            if (ScreenMaskPanel != null)
            {
                ScreenMaskPanel.SetActive(false);
            }
        }

        private void addPurchaseBuyEvents()
        {
            PurchaseManager.Instance.PurchaseFailedEvent += PurchaseFailedEvent;
            PurchaseManager.Instance.PurchaseCancelEvent += PurchaseCancelEvent;
            PurchaseManager.Instance.PurchaseSuccessEvent += PurchaseSuccessEvent;
        }

        private void removePurchaseBuyEvents()
        {
            PurchaseManager.Instance.PurchaseFailedEvent -= PurchaseFailedEvent;
            PurchaseManager.Instance.PurchaseCancelEvent -= PurchaseCancelEvent;
            PurchaseManager.Instance.PurchaseSuccessEvent -= PurchaseSuccessEvent;
        }

        /// <summary>
        /// Each of the three handlers unsubscribes all three, so the next purchase starts with
        /// exactly one set of handlers.
        /// </summary>
        private void PurchaseFailedEvent(string msg)
        {
            Debug.Log(msg);
            removePurchaseBuyEvents();

            togglePanels("BuyErrorPanel", true);
            var buyError = GameObject.Find("BuyErrorPanel");
            var buyErrorLabels = buyError.GetComponentsInChildren<UILabel>();
            foreach(var label in buyErrorLabels)
            {
                if(label.name == "ErrorMessage")
                {
                    label.text = "購入に失敗しました。";
                }
            }
        }

        private void PurchaseCancelEvent(string msg)
        {
            Debug.Log(msg);
            removePurchaseBuyEvents();

            togglePanels("BuyErrorPanel", true);
            var buyError = GameObject.Find("BuyErrorPanel");
            var buyErrorLabels = buyError.GetComponentsInChildren<UILabel>();
            foreach(var label in buyErrorLabels)
            {
                if(label.name == "ErrorMessage")
                {
                    label.text = "購入をキャンセルしました。";
                }
            }
        }

        /// <summary>
        /// The store's message string is passed on as the purchase data, together with its
        /// signature, for server registration.
        /// </summary>
        private void PurchaseSuccessEvent(string msg, string signature)
        {
            removePurchaseBuyEvents();
            StartCoroutine(ShopPaymentBuyConnection(selectPaymentCommodity, msg, signature));
        }

    // 購入完了
    public void onClickMagatamaBuyResultButton()
        {
          clearHistory();
            togglePanels("MagatamaShopPanel", false);
        }

        /// <summary>
        /// Returns the count from _user_items for the given id. It returns 0 when there is no
        /// inventory or no match, and if the id appears more than once the last entry wins.
        /// </summary>
        int getUserItemNum(int _id)
        {
            int ret_num = 0;
            if (_user_items != null)
            {
                foreach (Item item in _user_items)
                {
                    if (item.id == _id)
                    {
                        ret_num = item.num;
                    }
                }
            }

            return ret_num;
        }

        /// <summary>
        /// Changes a matching entry in place and otherwise appends target with the new count.
        /// Nothing changes when _user_items is null.
        /// </summary>
        void updateUserItemNum(Item target, int updateNum)
        {
            var isNewItem = true;

            if (_user_items != null)
            {                               
                var items = _user_items.ToList();

                foreach (var it in _user_items)
                {
                    if(it.id == target.id)
                    {
                        it.num = updateNum;
                        isNewItem = false;
                        break;
                    }

                    // Only the value after the loop matters; the break on a match is what keeps it
                    // false.
                    isNewItem = true;
                }

                //存在しないアイテムは新規追加
                if(isNewItem)
                {
                    target.num = updateNum;
                    items.Add(target);
                    _user_items = items.ToArray();
                }

                
            }
        }


    /// <summary>
    /// Replays the scale tween from its start and plays a random tap voice for the current ordinary
    /// character, after stopping any playing sound effects.
    /// </summary>
    public void onClickShopCharacter(){

      var scale = shopCharacter.gameObject.GetComponent<TweenScale>();
      scale.enabled = true; scale.ResetToBeginning(); scale.PlayForward();

      AudioManager.Instance.stopAllSE();
        AudioManager.Instance.playVoice(voiceTbl[shopCharaType][UnityEngine.Random.Range(0,voiceTbl[shopCharaType].Length)]);

    }

    /// <summary>
    /// Same as onClickShopCharacter but uses the magatama shop character and its tween.
    /// </summary>
    public void onClickMagatamaShopCharacter(){

      var scale = magatamaShopCharacter.gameObject.GetComponent<TweenScale>();
      scale.enabled = true; scale.ResetToBeginning(); scale.PlayForward();

      AudioManager.Instance.stopAllSE();
    
        AudioManager.Instance.playVoice(voiceTbl[magatamaShopCharaType][UnityEngine.Random.Range(0,voiceTbl[magatamaShopCharaType].Length)]);

    }

    // お知らせボタン
    bool isClicked = false;

    /// <summary>
    /// isClicked blocks a second web view until CoOpneWebView sees the first one close.
    /// </summary>
    public void onClickNoticeButton()
    {
      if(isClicked){
        return;
      }
      isClicked = true;

      StartCoroutine(CoOpneWebView("http://notice.example/gamesctl/"));

    }

    private WebViewPopWindow webViewPop;

    /// <summary>
    /// Opens the web view window under webViewRoot and waits until it closes before allowing
    /// another. A panel depth of 120 puts it in front of panels with lower depth.
    /// </summary>
    private IEnumerator CoOpneWebView(string url) {

        webViewPop = null;


        //ウィンドウ開く
        GameObject go = Instantiate(webViewPopWindowPrefab) as GameObject;
        go.transform.parent = webViewRoot.transform;
        this.webViewPop = go.GetComponent<WebViewPopWindow>();
        UIPanel panel = webViewPop.GetComponent<UIPanel>();

        panel.depth = 120;


        this.webViewPop.openUrl = url;

        this.webViewPop.onShow();

        while (!this.webViewPop.isClosed) {
            yield return null;
        }


        isClicked = false;

    }

  }
}
