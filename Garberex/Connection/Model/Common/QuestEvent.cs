/*
 * An event with a title, description, start and end time strings, and remaining time.
 */
namespace Garberex.Connection.Model.Common
{
    public class QuestEvent
    {
        public int    id;
        public string title;
        public string description;
        public string start_at;
        public string end_at;
        public int    remaining_time;
    }
}
