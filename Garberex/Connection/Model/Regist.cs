/*
 * Registration result holding a user id and a user token.
 */
namespace Garberex.Connection.Model
{
    public class Regist
    {
        public int    user_id;
        public string user_token;
    }
}
