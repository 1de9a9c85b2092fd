/*
 * Shows one item in a popup whose layout depends on what is being done with it: plain info, owned
 * count, choosing a sell quantity, confirming a sale, the sale result, a book entry, or buying
 * from the shop. For owned items, the caller sets the public displayType field and then calls
 * SetUserItemDetailInfo. A switch turns on one detail widget group and moves the shared name,
 * icon, info and close widgets to fixed positions for that layout. The sell quantity in
 * _sellSelectNum is reset to 1 by the DISPLAY_SELL layout and changed by OnClickPlus and
 * OnClickMinus. CONFIRM_SELL and RESULT_SELL read that count (also settable through
 * MySelectCount), and RESULT_SELL also shows ResultPrice. Shop items take a separate path:
 * SetShopItemDetailInfo picks coin or magatama pricing, and OnClickBuyPlus and OnClickBuyMinus
 * step _buySelectNum between 1 and BuyLimit.
 */
using DG.Tweening;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using Garberex.Const;
using Garberex.Helper;
using Garberex.Textures;
using Garberex.UI;
using Garberex.Utility.NotEditor;
using UnityEngine;

namespace Garberex.Scene.MitamaLab
{
    ///
    /// 魂鑑アイテム詳細窓
    ///
    public class ItemDetailWindow : CommonPopWindowBase
    {
        ///
        /// 役立ち判別フィールド
        ///
        public ConstMitamaLab.ItmeDetailWindowType displayType = ConstMitamaLab.ItmeDetailWindowType.INFO_ONLY;

        ///
        /// userItemインスタンス
        ///
        public UserItem userItemInfo { get; set; }

        ///
        /// 所持してるアイテムの詳細
        ///
        [SerializeField]
        private UILabel itemName_lbl;

        [SerializeField]
        private UITexture itemIcon;

        [SerializeField]
        private UILabel info_lbl;

        ///
        /// 所持してる数と詳細
        ///
        [SerializeField]
        private UIWidget detailType_1;

        [SerializeField]
        private UIWidget detailType_2;

        [SerializeField]
        private UILabel number_2_lbl;

        [SerializeField]
        private UILabel max_number_2_lbl;

        [SerializeField]
        private UILabel detail_2_lbl;

        [SerializeField]
        private UILabel itemName_2_lbl;

        ///
        /// アイテムの売る単価と決定
        ///
        [SerializeField]
        private UIWidget detailType_3;

        [SerializeField]
        private UILabel itemName_3;

        [SerializeField]
        private UILabel info_3;

        [SerializeField]
        private UILabel selectNum_3;

        [SerializeField]
        private UILabel onePrice_3;

        [SerializeField]
        private UILabel selectPrice_3;

        public UIButton sellButton;

        ///
        /// アイテムの売る単価と決定
        ///
        [SerializeField]
        private UIWidget detailType_4;

        [SerializeField]
        private UILabel numberFrom_4_lbl;

        [SerializeField]
        private UILabel numberTo_4_lbl;

        [SerializeField]
        private UILabel sellPrice_4;

        public UIButton confirmButton;

        ///
        /// アイテムの売る単価と決定
        ///
        [SerializeField]
        private UIWidget detailType_5;

        [SerializeField]
        private UILabel numberFrom_5_lbl;

        [SerializeField]
        private UILabel numberTo_5_lbl;

        [SerializeField]
        private UILabel sellPrice_5;

        ///
        /// ショップアイテムの詳細
        ///
        [SerializeField]
        private UIWidget detailType_shop;

        [SerializeField]
        private UILabel itemName_shop;

        [SerializeField]
        private UILabel info_shop;

        [SerializeField]
        private UILabel selectNum_shop;

        [SerializeField]
        private UILabel onePrice_shop;

        [SerializeField]
        private UILabel selectPrice_shop;

        ///
        /// ショップアイテムのタイプ
        ///
        [SerializeField]
        private UISprite typeIcon_1;

        [SerializeField]
        private UISprite typeIcon_2;

        ///
        /// ショップアイテムの購入
        ///
        public UIButton buyButton;

        [SerializeField]
        private UIButton closeButton;

        private int selectNumMax = 1;

        /// <summary>
        /// Sell quantity. The plus and minus handlers keep it between 1 and the owned count. The
        /// DISPLAY_SELL layout resets it to 1, and CONFIRM_SELL and RESULT_SELL use it to work out
        /// the remaining count.
        /// </summary>
        private int _sellSelectNum = 1;

        public int MySelectCount
        {
            get { return _sellSelectNum; }
            set { _sellSelectNum = value; }
        }

        /// <summary>
        /// Shown only by the RESULT_SELL layout. Nothing in this class computes it, so the caller
        /// sets ResultPrice before building that layout.
        /// </summary>
        private int _resultPrice;

        public int ResultPrice
        {
            get { return _resultPrice; }
            set { _resultPrice = value; }
        }

        /// <summary>
        /// Purchase quantity for the shop layout. It is reset to 1 by SetShopItemDetailInfo and
        /// kept between 1 and _buyLimit by the buy handlers.
        /// </summary>
        private int _buySelectNum = 1;

        public int MyBuyCount
        {
            get { return _buySelectNum; }
            set { _buySelectNum = value; }
        }

        /// <summary>
        /// Upper bound for OnClickBuyPlus. It starts at 0, so unless BuyLimit is set to at least 2
        /// the check 1 &lt; limit fails and the count stays at 1.
        /// </summary>
        private int _buyLimit;

        public int BuyLimit
        {
            get { return _buyLimit; }
            set { _buyLimit = value; }
        }

        /// <summary>
        /// Selects which price field and currency icon the shop layout uses. It starts true, and
        /// SetShopItemDetailInfo sets it to false when price_coin is 0.
        /// </summary>
        private bool isCoin = true;

        public BookItem bookItemInfo { get; set; }

        ///
        /// 個数の最少値は１
        ///
        public void SetUserItemDetailInfo(UserItem target)
        {
            // The target is stored even when null. A null target leaves every widget as it was.
            userItemInfo = target;

            if (userItemInfo != null)
            {
                // The icon lookup is skipped when no TextureManager instance exists, and the icon
                // then keeps whatever texture it already had. The numeric asset_id is turned into
                // a string for the lookup.
                if (TextureManager.Instance)
                {
                    itemIcon.mainTexture = TextureManager.Instance.getItmeIconTexture(userItemInfo.item.asset_id.ToString());
                    itemIcon.MakePixelPerfect();
                }
                // Fetched before the switch because only the CONFIRM_SELL and RESULT_SELL layouts
                // change the close button's sprite.
                var closeSprite = closeButton.GetComponent<UISprite>();
                // Only the group for the chosen layout is switched on, and other groups keep the
                // active state they already have. A displayType not listed here changes nothing
                // beyond the icon.
                switch (displayType)
                {
                    case ConstMitamaLab.ItmeDetailWindowType.INFO_ONLY:
                        NGUITools.SetActive(detailType_1.gameObject, true);
                        itemName_lbl.text = userItemInfo.item.name;
                        itemName_lbl.transform.localPosition = ConstMitamaLab.itemNamePosType_1;
                        itemIcon.transform.localPosition = ConstMitamaLab.itemIconPosType_1;
                        info_lbl.text = userItemInfo.item.description;
                        info_lbl.transform.localPosition = ConstMitamaLab.infoPosType_1;
                        closeButton.transform.localPosition = ConstMitamaLab.closeButtonPosType_1;
                        break;
                    case ConstMitamaLab.ItmeDetailWindowType.DISPLAY_NUMBER:
                        NGUITools.SetActive(detailType_2.gameObject, true);
                        // This layout hides the shared name and info labels and uses group 2's own
                        // name and description labels instead.
                        NGUITools.SetActive(itemName_lbl.gameObject, false);
                        NGUITools.SetActive(info_lbl.gameObject, false);
                        detail_2_lbl.text = userItemInfo.item.description;
                        itemName_2_lbl.text = userItemInfo.item.name;
                        itemIcon.transform.localPosition = ConstMitamaLab.itemIconPosType_4;
                        // The label's current text is used as the format string, so it must hold a
                        // {0} placeholder. For example, "{0}" with num 12 becomes "12". Once
                        // formatted, the placeholder is gone, so a later call has nothing left to
                        // fill.
                        number_2_lbl.text = string.Format(number_2_lbl.text, userItemInfo.item.num);
                        // The maximum is written as the fixed value 99 into the label's {0}
                        // placeholder.
                        max_number_2_lbl.text = string.Format(max_number_2_lbl.text, 99);
                        closeButton.transform.localPosition = ConstMitamaLab.closeButtonPosType_5;
                        break;
                    case ConstMitamaLab.ItmeDetailWindowType.DISPLAY_SELL:
                        NGUITools.SetActive(itemName_lbl.gameObject, false);
                        NGUITools.SetActive(info_lbl.gameObject, false);
                        // The close button is hidden in the sell-selection layout.
                        NGUITools.SetActive(closeButton.gameObject, false);
                        NGUITools.SetActive(detailType_3.gameObject, true);
                        itemName_3.text = userItemInfo.item.name;
                        itemIcon.transform.localPosition = ConstMitamaLab.itemIconPosType_3;
                        itemIcon.MakePixelPerfect();
                        info_3.text = userItemInfo.item.description;
                        // Each time this layout is built, the chosen quantity starts again at 1.
                        _sellSelectNum = 1;
                        selectNum_3.text = string.Format("{0}", _sellSelectNum);
                        // "{0:#,0}" prints a whole number with the current culture's group
                        // separator, for example 12345 as "12,345".
                        onePrice_3.text = string.Format("{0:#,0}", userItemInfo.price);
                        // The total is the count times the unit price in int arithmetic. For
                        // example, 3 items at 150 each shows "450".
                        selectPrice_3.text = string.Format("{0:#,0}", _sellSelectNum * userItemInfo.price);
                        break;
                    case ConstMitamaLab.ItmeDetailWindowType.CONFIRM_SELL:
                        NGUITools.SetActive(detailType_4.gameObject, true);
                        itemName_lbl.text = userItemInfo.item.name;
                        itemName_lbl.transform.localPosition = ConstMitamaLab.itemNamePosType_2;
                        itemIcon.transform.localPosition = ConstMitamaLab.itemIconPosType_2;
                        info_lbl.text = userItemInfo.item.description;
                        info_lbl.transform.localPosition = ConstMitamaLab.infoPosType_4;
                        // Shows the owned count and the count left after the sale. With num 10 and
                        // _sellSelectNum 3, the labels read "所持数 10個" and "7個", and the price is 3
                        // times userItemInfo.price.
                        numberFrom_4_lbl.text = string.Format("所持数 {0}個", userItemInfo.item.num);
                        numberTo_4_lbl.text = string.Format("{0}個", (userItemInfo.item.num - _sellSelectNum));
                        sellPrice_4.text = string.Format("{0:#,0}", _sellSelectNum * userItemInfo.price);
                        // The close button takes the "btn_no" sprite here, but its click still
                        // goes to OnClickCloseButton.
                        closeSprite.spriteName = "btn_no";
                        closeButton.transform.localPosition = ConstMitamaLab.closeButtonPosType_3;
                        break;
                    case ConstMitamaLab.ItmeDetailWindowType.RESULT_SELL:
                        NGUITools.SetActive(detailType_5.gameObject, true);
                        itemName_lbl.text = userItemInfo.item.name;
                        itemName_lbl.transform.localPosition = ConstMitamaLab.itemNamePosType_2;
                        itemIcon.transform.localPosition = ConstMitamaLab.itemIconPosType_2;
                        info_lbl.text = userItemInfo.item.description;
                        info_lbl.transform.localPosition = ConstMitamaLab.infoPosType_4;
                        numberFrom_5_lbl.text = string.Format("所持数 {0}個", userItemInfo.item.num);
                        numberTo_5_lbl.text = string.Format("{0}個", (userItemInfo.item.num - _sellSelectNum));
                        // Unlike the confirm layout, the price here is not worked out from count
                        // and unit price. It is the ResultPrice value supplied from outside.
                        sellPrice_5.text = string.Format("{0:#,0}", _resultPrice);
                        closeSprite.spriteName = "btn_ok";
                        closeButton.transform.localPosition = ConstMitamaLab.closeButtonPosType_4;
                        break;
                }
            }
        }

        /// <summary>
        /// Book items always get the INFO_ONLY arrangement, whatever displayType holds. The steps
        /// match that case of SetUserItemDetailInfo.
        /// </summary>
        public void SetBookItemDetailInfo(BookItem target)
        {
            bookItemInfo = target;

            if (bookItemInfo != null)
            {
                if (TextureManager.Instance)
                {
                    itemIcon.mainTexture = TextureManager.Instance.getItmeIconTexture(bookItemInfo.item.asset_id.ToString());
                    itemIcon.MakePixelPerfect();
                }
                NGUITools.SetActive(detailType_1.gameObject, true);
                itemName_lbl.text = bookItemInfo.item.name;
                itemName_lbl.transform.localPosition = ConstMitamaLab.itemNamePosType_1;
                itemIcon.transform.localPosition = ConstMitamaLab.itemIconPosType_1;
                info_lbl.text = bookItemInfo.item.description;
                info_lbl.transform.localPosition = ConstMitamaLab.infoPosType_1;
                closeButton.transform.localPosition = ConstMitamaLab.closeButtonPosType_1;
            }
        }

        /// <summary>
        /// Raises the sell count only while it is below the owned count, and refreshes the labels
        /// either way. With num 3, clicks give 1, 2, 3, 3. It needs userItemInfo to be set, since
        /// it reads num and price.
        /// </summary>
        public void OnClickPlus()
        {
            if (userItemInfo.item.num > _sellSelectNum)
            {
                _sellSelectNum++;
            }
            selectNum_3.text = string.Format("{0}", _sellSelectNum);
            selectPrice_3.text = string.Format("{0:#,0}", _sellSelectNum * userItemInfo.price);
        }

        /// <summary>
        /// Lowers the sell count but never below 1. The labels are rewritten even when the count
        /// does not change.
        /// </summary>
        public void OnClickMinus()
        {
            if (_sellSelectNum > 1)
            {
                _sellSelectNum--;
            }
            selectNum_3.text = string.Format("{0}", _sellSelectNum);
            selectPrice_3.text = string.Format("{0:#,0}", _sellSelectNum * userItemInfo.price);
        }

        public ShopCommonCommodity shopItemInfo { get; set; }

        /// <summary>
        /// Always uses the shop widget group. This path never reads displayType.
        /// </summary>
        public void SetShopItemDetailInfo(ShopCommonCommodity target)
        {
            shopItemInfo = target;

            if (shopItemInfo != null)
            {
                // A coin price of 0 means the item is priced in magatama instead.
                if (shopItemInfo.price_coin == 0)
                {
                    isCoin = false;
                }
                if (TextureManager.Instance)
                {
                    // The icon is moved only inside this check, so without a TextureManager it
                    // stays where it was.
                    itemIcon.transform.localPosition = ConstMitamaLab.itemIconPosType_3;
                    // Here asset_id is passed as it is, without the ToString conversion the other
                    // two setters use.
                    itemIcon.mainTexture = TextureManager.Instance.getItmeIconTexture(shopItemInfo.item.asset_id);
                    itemIcon.MakePixelPerfect();

                }
                NGUITools.SetActive(itemName_lbl.gameObject, false);
                NGUITools.SetActive(info_lbl.gameObject, false);
                NGUITools.SetActive(closeButton.gameObject, false);
                NGUITools.SetActive(detailType_shop.gameObject, true);
                itemName_shop.text = shopItemInfo.item.name;
                info_shop.text = shopItemInfo.item.description;
                // Each shop item shown starts at a purchase count of 1.
                _buySelectNum = 1;
                selectNum_shop.text = string.Format("{0}", _buySelectNum);
                if (isCoin)
                {
                    onePrice_shop.text = string.Format("{0:#,0}", shopItemInfo.price_coin);
                    selectPrice_shop.text = string.Format("{0:#,0}", _buySelectNum * shopItemInfo.price_coin);
                    typeIcon_1.spriteName = "kobanIcon";
                    typeIcon_2.spriteName = "kobanIcon";
                }
                else
                {
                    onePrice_shop.text = string.Format("{0:#,0}", shopItemInfo.price_magatama);
                    selectPrice_shop.text = string.Format("{0:#,0}", _buySelectNum * shopItemInfo.price_magatama);
                    typeIcon_1.spriteName = "icon_magatama";
                    typeIcon_2.spriteName = "icon_magatama";
                }
            }
        }

        /// <summary>
        /// Raises the purchase count only while it is below _buyLimit. With a limit of 5, clicks
        /// give 1 through 5 and then stay at 5. It needs shopItemInfo to be set.
        /// </summary>
        public void OnClickBuyPlus()
        {
            if (_buySelectNum < _buyLimit)
            {
                _buySelectNum++;

            }
            // Both branches write the same count label. Only the price field differs: price_coin
            // or price_magatama.
            if (isCoin)
            {
                selectNum_shop.text = string.Format("{0}", _buySelectNum);
                selectPrice_shop.text = string.Format("{0:#,0}", _buySelectNum * shopItemInfo.price_coin);
            }
            else
            {
                selectNum_shop.text = string.Format("{0}", _buySelectNum);
                selectPrice_shop.text = string.Format("{0:#,0}", _buySelectNum * shopItemInfo.price_magatama);
            }
        }

        /// <summary>
        /// Lowers the purchase count but never below 1, then rewrites the count and total labels.
        /// </summary>
        public void OnClickBuyMinus()
        {
            if (_buySelectNum > 1)
            {
                _buySelectNum--;
            }
            if (isCoin)
            {
                selectNum_shop.text = string.Format("{0}", _buySelectNum);
                selectPrice_shop.text = string.Format("{0:#,0}", _buySelectNum * shopItemInfo.price_coin);
            }
            else
            {
                selectNum_shop.text = string.Format("{0}", _buySelectNum);
                selectPrice_shop.text = string.Format("{0:#,0}", _buySelectNum * shopItemInfo.price_magatama);
            }
        }

        public void OnClickCloseButton()
        {
            // Closing is handed to onClose, inherited from CommonPopWindowBase.
            this.onClose();
        }
    }
}
