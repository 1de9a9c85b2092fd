/*
 * Sale price and updated user after an item is sold.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class ItemSellExec
    {
        public int  price;
        public User user;
    }
}
