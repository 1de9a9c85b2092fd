/*
 * Today's posers with their counts, plus archive counts. Each Status holds opened, challenged and
 * cleared numbers.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class PoserTop
    {
        public Today today;
        public Status archives;

        public sealed class Today
        {
            public Poser   []posers;
            public Status  status;
        }

        public sealed class Status
        {
            public int opened;
            public int challenged;
            public int cleared;
        }
    }
}
