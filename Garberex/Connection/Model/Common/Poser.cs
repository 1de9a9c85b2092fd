/*
 * A poser entry with publication time, move count and reward; PublishedAt parses published_at
 * lazily and caches the DateTime.
 */
using System;
using UnityEngine;

namespace Garberex.Connection.Model.Common
{
    public class Poser
    {
        public int              id;
        public string           title;
        public string           description;
        public string           published_at;
        public int              question_id;
        public int              moves;
        public Item             reward;
        public bool             is_new;
        public bool             is_cleared;

        /// <summary>
        /// Cache for PublishedAt. It stays empty until a parse succeeds, so a failing string is
        /// parsed again on every call.
        /// </summary>
        private DateTime?       _published_at;
        
        public DateTime PublishedAt()
        {
            if (!_published_at.HasValue) {
                try {
                    _published_at = DateTime.Parse(this.published_at);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }

            // On a failed parse the exception has already been logged, and the current local time
            // is returned in place of a date.
            return _published_at.HasValue ? _published_at.Value : DateTime.Now;
        }
    }
}
