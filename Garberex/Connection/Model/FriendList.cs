/*
 * Pairs the friend entries with a friend cap; nothing here checks the list length against that
 * cap.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class FriendList
    {
        /// <summary>
        /// フレンド
        /// </summary>
        public System.Collections.Generic.List<Friend> friends;

        /// <summary>
        /// フレンド上限
        /// </summary>
        public int max_friend;
    }
}
