/*
 * Holds an access token and its expiry time as a string.
 */
namespace Garberex.Connection.Model
{
    public class Continue
    {
        public string access_token;
        public string expired_at;
    }
}
