/*
 * Holds an array of Friend entries as candidate users.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class QuestHelpers
    {
        public Friend[] users;
    }
}
