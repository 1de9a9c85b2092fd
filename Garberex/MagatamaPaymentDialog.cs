/*
 * Runs the magatama shop dialog. On start it records the user's current magatama count and waits
 * for textures. It then fetches the commodity list from the server and hands the commodities'
 * billing IDs to PurchaseManager to initialise the store. Once the store is ready, it builds one
 * clickable row per commodity and sends any restored receipts to the server. A purchase moves from
 * the shop panel through an optional limit check and the confirm panel to
 * PurchaseManager.Purchase. On store success the receipt and signature go to the server, whose
 * reply fills the result or error panel, and closing reports the counts through OnCloseDialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garberex.Utility;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Service;
using Garberex.Textures;
using Garberex.Data.User;
using Garberex.Scene;
using Uri = System.Uri;
using Debug = Garberex.Utility.NotEditor.Debug;

public class MagatamaPaymentDialog : MonoBehaviour {
	[SerializeField]
	private UIPanel shopPanel;
	[SerializeField]
	private UIPanel confirmPanel;
	[SerializeField]
	private UIPanel resultPanel;
	[SerializeField]
	private UIPanel errorPanel;
	[SerializeField]
	private UIScrollView paymentItemScrollView;
	[SerializeField]
	private GameObject shopPaymentItemPrefab;
	[SerializeField]
	private GameObject webViewPopWindowPrefab;
	[SerializeField]
	private GameObject webViewRoot;
	/// <summary>
	/// Billing IDs from the latest commodity list, in list order; cleared and refilled on each list
	/// response, then passed to PurchaseManager.Initialize.
	/// </summary>
	private	List<string> _PaymentItem_productIds = new List<string>();

	/// <summary>
	/// User item counts taken from the list response; read only by getUserPaymentItemNum.
	/// </summary>
	private Item[] _user_payment_items;
	private ShopPaymentList _shop_payment_list;
	private ShopPaymentBuy _shop_payment_buy;

	/// <summary>
	/// Commodity shown on the confirm panel; PurchaseSuccessEvent sends this one to the server, so
	/// it must stay unchanged between confirm and store success.
	/// </summary>
	ShopPaymentCommodity selectPaymentCommodity;
	int buyNum;
	/// <summary>
	/// OnCloseDialog reports these three: the opening count (moved up to the new total after each
	/// successful purchase), the count after the latest purchase, and the amount of the latest
	/// purchase only, not a running total.
	/// </summary>
	private	int	_previeousMagatamaNum;
	private	int _followingMagatamaNum;
	private	int	_paidMagatamaNum;

    /// <summary>
    /// Cleared before each restored receipt is uploaded and set once ShopPaymentBuyConnection's
    /// request has returned; CoRestoreConnection waits on it.
    /// </summary>
    private bool paymentBuyConnectionCompleted = false;
    /// <summary>
    /// Stays true while a notice web view is open so repeated taps open only one window.
    /// </summary>
    private bool isClicked;
    private Garberex.UI.WebViewPopWindow webViewPop;
    /// ダイアログを閉じる際の通知
    public System.Action<int, int, int> OnCloseDialog = ( a, b, c ) => {};
    void Start()
	{
        StartCoroutine(init());
	}

    IEnumerator init()
	{
		// Both counts start at the current total, so closing without buying reports no change.
		_followingMagatamaNum = _previeousMagatamaNum = SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.Magatama;
		_paidMagatamaNum = 0;

        // texture がロード終わるまで待機させます
        while (!SingletonMonoBehaviour<TextureManager>.Instance.isReady)
        {
            yield return null;
        }

		//この中でshopPanel表示
		StartCoroutine (proceedMagatamaButton ());
	}

	IEnumerator proceedMagatamaButton(){
		// The list must arrive first: its callback starts store initialisation, which both later
		// steps wait for.
		yield return StartCoroutine (ShopPaymentListConnection ());

		shopPanel.gameObject.SetActive (true);

		yield return StartCoroutine(waitPurchaseInitialise());

		// Restore runs after the rows exist and needs _shop_payment_list to match restored
		// receipts to commodities.
		yield return StartCoroutine (RestorePurchase ());
	}

    /// <summary>
    /// Waits for store initialisation, then clears the grid and builds one row per commodity; if no
    /// list response filled _shop_payment_list, it only waits.
    /// </summary>
    public IEnumerator waitPurchaseInitialise()
	{
		while(!SingletonMonoBehaviourAuto<PurchaseManager>.Instance.purchaseInitialised){
			yield return null;
		}

        if (_shop_payment_list != null)
        {
            var grid = paymentItemScrollView.GetComponentInChildren<UIGrid>();
            foreach (Transform child in grid.GetChildList())
            {
                // Unparenting first keeps the old rows out of the Reposition below, because
                // Destroy only takes effect at the end of the frame.
                child.parent = null;
                Destroy(child.gameObject);
            }

            grid.Reposition();
            paymentItemScrollView.ResetPosition();

            // 中に入るアイテム作成
            
            foreach (ShopPaymentCommodity item in _shop_payment_list.commodities)
            {
				Debug.Log ("payment item:id="+item.id+" name="+item.name+" desc="+item.comment);
                // クリックイベント付きのものを作りたいので、ここで個別に生成します
                createPaymentShopItem(item);
            }

            _user_payment_items = _shop_payment_list.user_items;

            // 先に位置を調整しておかないと一瞬あたらしいのが下にでます
            paymentItemScrollView.ResetPosition();
            paymentItemScrollView.GetComponentInChildren<UIGrid>().Reposition();
        }
	}

	IEnumerator ShopPaymentListConnection()
	{
		Debug.Log( "---ShopPaymentListService---" );
		var service = new ShopPaymentListService();

		// Runs on the server's answer: keeps the list, collects each commodity's billing ID,
		// starts store initialisation with them and masks the screen until it finishes.
		service.ServiceCallBack += ( object _sender, ServiceCallBackEvent e ) =>
		{
			var _service = _sender as ShopPaymentListService;
			Debug.Assert( null != _service );

			_shop_payment_list = _service.response.shopPaymentList.data;

            _PaymentItem_productIds.Clear();
            foreach (ShopPaymentCommodity item in _shop_payment_list.commodities)
            {
                _PaymentItem_productIds.Add(item.in_app_billing_product_id);
            }

            Debug.Log("ServerConnectionManager - responce -");

            SingletonMonoBehaviourAuto<PurchaseManager>.Instance.Initialize(_PaymentItem_productIds.ToArray());

            StartCoroutine(showMaskUntilPurchaseInitialised());
        };
        // Reject and accept handlers are attached before the request, so they already listen when
        // Initialize reports; RestorePurchase detaches them.
        addPurchaseInitEvents();
        yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<ShopPaymentList>( service );
	}

    private void addPurchaseInitEvents()
    {
        SingletonMonoBehaviourAuto<PurchaseManager>.Instance.PurchaseRejectEvent += PurchaseRejectEvent;
        SingletonMonoBehaviourAuto<PurchaseManager>.Instance.PurchaseAcceptEvent += PurchaseAcceptEvent;
    }

    private void removePurchaseInitEvents()
    {
        SingletonMonoBehaviourAuto<PurchaseManager>.Instance.PurchaseRejectEvent -= PurchaseRejectEvent;
        SingletonMonoBehaviourAuto<PurchaseManager>.Instance.PurchaseAcceptEvent -= PurchaseAcceptEvent;
    }

    private void PurchaseRejectEvent(string msg)
    {
        Debug.Log(msg);
        // Shown when store initialisation is rejected; the text asks the user to check the
        // device's account settings.
        DialogManager.Show("勾玉の情報が取得できませんでした\nご利用中の端末の\nアカウント設定を確認してください。", null);
    }
    private void PurchaseAcceptEvent(string msg)
    {
        Debug.Log(msg);
    }

    private IEnumerator showMaskUntilPurchaseInitialised()
    {
        SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.showConnection();
        yield return new WaitUntil(() => SingletonMonoBehaviourAuto<PurchaseManager>.Instance.purchaseInitialised);
        SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.hideConnection();
    }

    /// <summary>
    /// Starts a store restore only once initialised, waits for it to finish, then drops the init
    /// handlers and uploads each restored receipt.
    /// </summary>
    IEnumerator RestorePurchase()
    {
        yield return new WaitUntil(() => SingletonMonoBehaviourAuto<PurchaseManager>.Instance.purchaseInitialised);
        SingletonMonoBehaviourAuto<PurchaseManager>.Instance.Restore();
        yield return new WaitUntil(() => SingletonMonoBehaviourAuto<PurchaseManager>.Instance.restoreCompleted);

        removePurchaseInitEvents();

        yield return StartCoroutine(CoRestoreConnection());
    }
    IEnumerator CoRestoreConnection()
    {
        // Each restored receipt is matched against both the billing and the purchase product ID;
        // if several commodities match, the last one wins, and a receipt with no match is skipped.
        foreach (var info in SingletonMonoBehaviourAuto<PurchaseManager>.Instance.RestoreInfoList)
        {
            ShopPaymentCommodity commodity = null;
            for (var i = 0; i < _shop_payment_list.commodities.Length; i++)
            {
                ShopPaymentCommodity data = _shop_payment_list.commodities[i];
                if (data == null)
                    continue;
                if (data.in_app_billing_product_id == info.product_id || data.in_app_purchase_product_id == info.product_id)
                {
                    commodity = data;
                }
            }

            if (commodity != null)
            {
                paymentBuyConnectionCompleted = false;
                // Receipts are uploaded one at a time; the wait below holds the loop until the
                // request has returned.
                yield return StartCoroutine(ShopPaymentBuyConnection(commodity,info.purchase_data,info.signature));
                yield return new WaitUntil(() => {bool flag = true;return paymentBuyConnectionCompleted == flag;} );
            }
            yield return null;
        }

    }

	/// <summary>
	/// Builds one shop row under the grid, named by commodity ID, with labels filled by their child
	/// name, an icon chosen by the padded ID and a click bound to this commodity.
	/// </summary>
	private void createPaymentShopItem(ShopPaymentCommodity _item){
		
		GameObject _go = GameObject.Instantiate (shopPaymentItemPrefab)as GameObject;
		
		if (_go != null) {
			
			Vector3 position = new Vector3(0, 0, 0);
			_go.name = "item_"+_item.id;
			_go.transform.parent = paymentItemScrollView.GetComponentInChildren<UIGrid>().transform;
			_go.transform.localPosition=position;
			_go.transform.localScale = new Vector3(1f,1f,1f);
			
			var	labels			= _go.GetComponentsInChildren<UILabel>();
			foreach( var item in labels ){
				if(item.name=="Name"){
					item.text =  _item.name;
				}else if(item.name=="Num"){
					item.text =  _item.item.num.ToString() + "個";
				}else if(item.name=="Price"){
					// Formats the price with group separators, so 1200 is shown as 1,200 after the
					// backslash sign.
					item.text = string.Format("価格 \\{0:#,0}", _item.price);
				}
			}
			
			Debug.Log ("IconID:" + _item.id.ToString ());

			var	iconTexture		= _go.GetComponentsInChildren<UITexture>();
			foreach( var item in iconTexture ){
				if(item.name=="itemIcon"){
					if (SingletonMonoBehaviour<TextureManager>.Instance ) {
						// D3 pads the ID to three digits, so ID 5 looks up icon 005 while ID 123
						// stays 123.
						var iconIDText = string.Format("{0:D3}", _item.id);
						item.mainTexture = SingletonMonoBehaviour<TextureManager>.Instance.getMagatamaIconTexture (iconIDText);
					}
				}
			}

			var onButton 			= _go.GetComponentInChildren<UIButton>();
			
			// EventDelegate calls the method by name; setting its first parameter to this
			// commodity makes the click hand it back to onClickMagatamaBuyButton.
			var	eventDegate		= new EventDelegate( this, "onClickMagatamaBuyButton" );
			eventDegate.parameters[0].value = _item;
			EventDelegate.Add( onButton.onClick, eventDegate );
		}
	}
	
	/// <summary>
	/// サーバーへの購入通知
	/// </summary>
	/// <param name="item">item.</param>
	IEnumerator ShopPaymentBuyConnection(ShopPaymentCommodity item,string purchase_data,string signature)
    {
        Debug.Log("---ShopPaymentBuyService---");
        var service = new ShopPaymentBuyService();
        service.request.commodity_id = item.id;
        service.request.payment_type = 2;   //androidPay決め打ち
        // Signature and receipt are URI-escaped, so characters such as +, / and = survive as
        // request data.
        service.request.payment_signature = Uri.EscapeDataString(signature);
        service.request.payment_data = Uri.EscapeDataString(purchase_data);

        // A non-zero result means the server refused the call: its error dialog is shown and
        // nothing is saved locally. With result 0 the status decides: 0 records the purchase as
        // completed, stores the new paid total and fills the result panel; any other status puts
        // the alert code and message on the error panel.
        service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) =>
        {
            var _service = _sender as ShopPaymentBuyService;
            Debug.Assert(null != _service);

            //サーバーで弾かれた
            if (_service.response.shopPaymentBuy.result != 0) 
            {
                StartCoroutine(SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.showErrorDialog(_service.response.shopPaymentBuy));
                return;
            }
            _shop_payment_buy = _service.response.shopPaymentBuy.data;
			ShopPaymentCommodity selectItem = _shop_payment_buy.commodity;
			Debug.Log ("commodity item:id="+selectItem.id+" name="+selectItem.name+" desc="+selectItem.comment);

			if(_service.response.shopPaymentBuy.status==0){

                SingletonMonoBehaviourAuto<PurchaseManager>.Instance.savePurchaseData(PurchaseData.Status.Completed, selectItem.in_app_billing_product_id, signature, null, 0, null, string.Empty);
                // The total is read before paid_magatama is overwritten, so the inventory line can
                // show the before and after values; Magatama is read again below for the new
                // total.
                int beforePaymentMagatamaNum = SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.Magatama;
				SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.paid_magatama = _shop_payment_buy.bought.after;
				
				_followingMagatamaNum = SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.Magatama;
                _paidMagatamaNum = selectItem.item.num;
                
				var labels			= resultPanel.GetComponentsInChildren<UILabel>();
				foreach( var label in labels ){
					if(label.name=="BuyMessage"){
						label.text = "勾玉の購入が完了しました！\n購入個数　" + _paidMagatamaNum.ToString() + "個";
					}else if(label.name=="InventoryMessage"){
						label.text = "所持数 " + beforePaymentMagatamaNum.ToString() + "個 → " + _followingMagatamaNum.ToString() + "個";
					}
				}

				// ヘッダー部分の表示を再取得する
				UIRoot mainUI = transform.FindRootObject ();
				Garberex.Panel.HeaderPanelControl header = mainUI.GetComponentInChildren<Garberex.Panel.HeaderPanelControl> ();
				if( header != null ) {
					header.SetUserParameters ();
				}

				// After this the first two close arguments are equal until another purchase
				// changes the following count.
				_previeousMagatamaNum = _followingMagatamaNum;
			}else{
				errorPanel.gameObject.SetActive( true );
				var labels			= errorPanel.GetComponentsInChildren<UILabel>();
				foreach( var label in labels ){
					if(label.name=="ErrorMessage"){
						label.text = "購入に失敗しました。\n" + _service.response.shopPaymentBuy.alert.code + ":" + _service.response.shopPaymentBuy.alert.message;
					}
				}
			}
			
			Debug.Log("ShopPaymentBuyService - responce -");
        };
        // Recorded as requested before the upload; the callback records it as completed when the
        // status is 0.
        SingletonMonoBehaviourAuto<PurchaseManager>.Instance.savePurchaseData(PurchaseData.Status.Requested, item.in_app_billing_product_id, signature, null, 0, null, string.Empty);
        yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<ShopPaymentBuy>(service);
        // Set once the request returns, whatever the outcome, so the restore loop also moves on
        // after a rejected receipt.
        paymentBuyConnectionCompleted = true;
		resultPanel.gameObject.SetActive( true );
    }
    
	/// <summary>
	/// Returns the count of the user item with this ID, or 0 if there is none; if IDs repeat, the
	/// last match counts.
	/// </summary>
	private	int getUserPaymentItemNum( int _id ){
		int num = 0;
		foreach(var item in _user_payment_items){
			if( item.id == _id ){
				num = item.num;
			}
		}
		return num;
	}

	public void onClickCloseButton()
	{
        // Counts are reported before the GameObject is destroyed, so listeners get them while the
        // dialog still exists.
        OnCloseDialog.Invoke(_previeousMagatamaNum, _followingMagatamaNum, _paidMagatamaNum);
        UnityEngine.Object.Destroy(this.gameObject);
	}

	public void onClickMagatamaBuyButton(	ShopPaymentCommodity item )
	{
		// Without a PaymentLimitManager the click does nothing; otherwise the buy proceeds only
		// when the check reports no limit, using the commodity it hands back.
		if ( SingletonMonoBehaviour<PaymentLimitManager>.Instance != null ) {
			SingletonMonoBehaviour<PaymentLimitManager>.Instance.checkPaymentLimit (item, (bool isLimited,ShopPaymentCommodity checkedItem)=>{
				if(isLimited){
					Debug.Log("制限されているので購入処理は行いません");
				}else{
					proceedMagatamaBuy(checkedItem);
				}
			});
		}
	}

	public void proceedMagatamaBuy(	ShopPaymentCommodity item){
		shopPanel.gameObject.SetActive (false);
		confirmPanel.gameObject.SetActive (true);

		selectPaymentCommodity = item;
		// buyNum is the commodity's item count, the number of magatama it grants, shown in the
		// confirm message.
		buyNum = selectPaymentCommodity.item.num;

		var labels			= confirmPanel.GetComponentsInChildren<UILabel>();
		foreach( var label in labels ){
			if(label.name=="BuyMessage"){
				label.text =  selectPaymentCommodity.name + "（勾玉" + buyNum.ToString() + "個）を購入します\nよろしいですか？";
			}else if(label.name=="PriceNum"){
				label.text = "価格 \\" + selectPaymentCommodity.price.ToString();
			}
		}
	}

	public void onClickBackButton()
	{
		shopPanel.gameObject.SetActive (true);
		confirmPanel.gameObject.SetActive( false );
		errorPanel.gameObject.SetActive( false );
	}

	public void onClickMagatamaBuyConfirmButton(){
		// Buy handlers are attached before Purchase starts; each handler detaches all three, so
		// every attempt attaches them afresh.
		addPurchaseBuyEvents ();
		SingletonMonoBehaviourAuto<PurchaseManager>.Instance.Purchase(selectPaymentCommodity, 1);
		confirmPanel.gameObject.SetActive (false);
		StartCoroutine (showMaskUntilPurchaseCompleted ());
    }

	/// <summary>
	/// Masks the screen until PurchaseManager reports the purchase completed; the server upload
	/// after success runs in its own coroutine.
	/// </summary>
	private IEnumerator showMaskUntilPurchaseCompleted()
	{
        SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.showConnection();
        yield return new WaitUntil(()=> SingletonMonoBehaviourAuto<PurchaseManager>.Instance.purchaseCompleted);
        SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.hideConnection();
	}

	private	void addPurchaseBuyEvents()
	{
		SingletonMonoBehaviourAuto<PurchaseManager>.Instance.PurchaseFailedEvent += PurchaseFailedEvent;
		SingletonMonoBehaviourAuto<PurchaseManager>.Instance.PurchaseCancelEvent += PurchaseCancelEvent;
		SingletonMonoBehaviourAuto<PurchaseManager>.Instance.PurchaseSuccessEvent += PurchaseSuccessEvent;
	}

	private	void removePurchaseBuyEvents()
	{
		SingletonMonoBehaviourAuto<PurchaseManager>.Instance.PurchaseFailedEvent -= PurchaseFailedEvent;
		SingletonMonoBehaviourAuto<PurchaseManager>.Instance.PurchaseCancelEvent -= PurchaseCancelEvent;
		SingletonMonoBehaviourAuto<PurchaseManager>.Instance.PurchaseSuccessEvent -= PurchaseSuccessEvent;
	}

	private void PurchaseFailedEvent(string msg)
	{
		Debug.Log(msg);
		removePurchaseBuyEvents ();
		errorPanel.gameObject.SetActive (true);
		var labels			= errorPanel.GetComponentsInChildren<UILabel>();
		foreach( var item in labels ){
			if(item.name=="ErrorMessage"){
				item.text = "購入に失敗しました。";
			}
		}
	}
	private void PurchaseCancelEvent(string msg)
	{
		Debug.Log(msg);
		removePurchaseBuyEvents ();
		errorPanel.gameObject.SetActive (true);
		var labels			= errorPanel.GetComponentsInChildren<UILabel>();
		foreach( var item in labels ){
			if(item.name=="ErrorMessage"){
				item.text = "購入をキャンセルしました。";
			}
		}
	}
	private void PurchaseSuccessEvent(string msg,string signature)
	{
		Debug.Log(msg);
		removePurchaseBuyEvents ();
		// msg is passed on as the purchase data, together with the signature, for the commodity
		// chosen on the confirm panel.
		StartCoroutine (ShopPaymentBuyConnection (selectPaymentCommodity,msg,signature));
	}
	

	public void onClickMagatamaBuyResultCloseButton()
	{
		shopPanel.gameObject.SetActive (true);
		resultPanel.gameObject.SetActive (false);
    }

    public void onClickNoticeButton()
    {
        if (isClicked) { return; }
        isClicked = true;
        StartCoroutine(CoOpneWebView("http://notice.example/gamesctl/"));
    }

    /// <summary>
    /// Opens the web view under webViewRoot and polls its isClosed flag each frame before allowing
    /// another window.
    /// </summary>
    IEnumerator CoOpneWebView(string url)
    {
        webViewPop = null;

        GameObject go = GameObject.Instantiate(webViewPopWindowPrefab) as GameObject;
        go.transform.parent = webViewRoot.transform;
        webViewPop = go.GetComponent<Garberex.UI.WebViewPopWindow>();
        webViewPop.openUrl = url;
        webViewPop.onShow();

        while (!webViewPop.isClosed) yield return null;

        isClicked = false;
    }

}
