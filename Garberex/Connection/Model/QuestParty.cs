/*
 * Wraps an array of Party entries.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class QuestParty
    {
        public Party[] parties;
    }
}
