/*
 * Paid purchase result with the commodity and a before and after bought count.
 */
namespace Garberex.Connection.Model
{
    public class ShopPaymentBuy
    {
        public ShopPaymentCommodity commodity;
        public Bought               bought;

        public class Bought
        {
            public int before;
            public int after;
        }
    }
}
