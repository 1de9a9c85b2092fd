/*
 * Friend requests, each pairing a Friend with its request time kept as a raw string.
 */
using System;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class FriendRequestList
    {
        public System.Collections.Generic.List<FriendRequest> requests;

        public class FriendRequest
        {
            public String requested_at;
            public Friend friend;
        }
    }
}
