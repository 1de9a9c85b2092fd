/*
 * Listing of paid commodities and user items. Each commodity has one price, a purchase limit and
 * count, and separate product ids for in-app purchase and in-app billing.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class ShopPaymentList
    {
        public ShopPaymentCommodity[] commodities;
        public Item[] user_items;
    }

    public class ShopPaymentCommodity
    {
        public int id;
        public string name;
        public string description;
        public string comment;
        public Item item;
        public int price;
        public int purchase_limit;
        public int purchased_count;
        public string in_app_purchase_product_id;
        public string in_app_billing_product_id;
    }
}
