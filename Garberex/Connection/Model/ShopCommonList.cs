/*
 * Shop listing of commodities plus the user's items. Each commodity has magatama and coin prices
 * and a purchase limit with a purchased count.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class ShopCommonList
    {
        public ShopCommonCommodity[] commodities;
        public Item[] user_items;
    }

    public class ShopCommonCommodity
    {
        public int id;
        public string name;
        public string description;
        public string comment;
        public Item item;
        public int price_magatama;
        public int price_coin;
        public int purchase_limit;
        public int purchased_count;
    }
}
