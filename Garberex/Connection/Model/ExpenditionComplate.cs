/*
 * Completed expendition result: success level, drops, new item ids and extra drops. Its status is
 * the Common per-expendition type, not Model.ExpenditionStatus.
 */
using System.Collections.Generic;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class ExpenditionComplate
    {
        public int success_level;
        public Common.ExpenditionStatus status;
        public List<Item> drops;
        public int[] new_acuired_items;
        public List<Common.AdditionalDrop> additional_drop;
    }
}
