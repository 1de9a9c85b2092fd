/*
 * Logout result carrying only the user id.
 */
namespace Garberex.Connection.Model
{
    public class Logout
    {
        public int user_id;
    }
}
