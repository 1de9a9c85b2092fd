/*
 * Wraps an array of Poser entries.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class PoserList
    {
        public Poser[] posers;
    }
}
