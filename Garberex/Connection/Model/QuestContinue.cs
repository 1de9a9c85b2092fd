/*
 * Holds the user state after a quest is continued.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class QuestContinue
    {
        public User         user;
    }
}
