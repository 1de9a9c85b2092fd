/*
 * Tracks expenditions against a slot limit; AddStatus and RemoveStatus keep current_count equal to
 * the list size.
 */
using System.Collections.Generic;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class ExpenditionStatus
    {
        public int    current_count;
        public int    max_count;
        public List<Common.ExpenditionStatus> status;

        /// <summary>
        /// A slot is free while current_count is below max_count; for example, 2 of 3 gives true
        /// and 3 of 3 gives false.
        /// </summary>
        public bool isEmptySlot {
            get {
                return this.current_count < this.max_count;
            }
        }

        public void AddStatus(Common.ExpenditionStatus statusData)
        {
            if (statusData == null) return;
            this.status.Add(statusData);
            this.current_count = this.status.Count;
        }

        public void RemoveStatus(Common.ExpenditionStatus statusData)
        {
            if (statusData == null) return;
            // Removes every entry with a matching id, so duplicates go together; an unknown id
            // leaves the list unchanged.
            this.status.RemoveAll((a) => a.id == statusData.id);
            this.current_count = this.status.Count;
        }
    }
}
