/*
 * Purchase result: commodity, quantity, currency before and after, bought count before and after,
 * and user magatama.
 */
namespace Garberex.Connection.Model
{
    public class ShopCommonBuy
    {
        public ShopCommonCommodity commodity;
        public int num;
        public Currency currency;
        public Bought bought;
        public User user;

        public class Currency
        {
            public int type;
            public int before;
            public int after;
        }

        public class Bought
        {
            public int before;
            public int after;
        }

        /// <summary>
        /// This nested User is what the field user refers to; it holds only the two magatama
        /// stocks.
        /// </summary>
        public class User
        {
            public int free_magatama;
            public int paid_magatama;
        }
    }
}
