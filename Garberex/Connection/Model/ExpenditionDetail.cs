/*
 * Wraps a single Expendition entry for its details.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class ExpenditionDetail
    {
        public Expendition expendition;
    }
}
