/*
 * Unlock window as start and end strings, with the user's two magatama stocks.
 */
namespace Garberex.Connection.Model
{
    public class QuestUnlock
    {
        public string start_at;
        public string end_at;
        public QuestUnlockUser user;
    }

    public sealed class QuestUnlockUser
    {
        public int free_magatama;
        public int paid_magatama;
    }
}
