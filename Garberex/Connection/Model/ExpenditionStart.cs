/*
 * Holds the per-expendition status of a started expendition.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class ExpenditionStart
    {
        public Common.ExpenditionStatus status;
    }
}
