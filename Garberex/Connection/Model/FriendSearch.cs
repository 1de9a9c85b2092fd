/*
 * Holds the single Friend found by a search, stored in user.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class FriendSearch
    {
        public Friend user;
    }
}
