/*
 * An owned item with a price and last acquisition time; CreatedAt parses that time once and caches
 * it.
 */
using System;
using UnityEngine;

namespace Garberex.Connection.Model.Common
{
    public class UserItem
    {
        public Item   item;
        public int    price;
        public string last_acquired_at;

        private DateTime? _last_acquired_at;
        
        public DateTime CreatedAt()
        {
            if (!_last_acquired_at.HasValue) {
                try {
                    _last_acquired_at = DateTime.Parse(this.last_acquired_at);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }

            // A missing or unparsable string is logged and replaced by the current local time, and
            // it is parsed again on the next call.
            return _last_acquired_at.HasValue ? _last_acquired_at.Value : DateTime.Now;
        }
    }
}
