/*
 * Finished poser, an int result and a reward-received flag.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class PoserEnd
    {
        public Poser poser;
        public int result;
        public bool get_reward;
    }
}
