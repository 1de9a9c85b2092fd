/*
 * Holds the User for a transfer check.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class TransferCheck
    {                      
        public User user;
    }
}
