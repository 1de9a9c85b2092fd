/*
 * Sale price and updated user after mitama are sold.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class MitamaSellExec
    {
        public int  price;
        public User user;
    }
}
