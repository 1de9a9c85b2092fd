/*
 * Login result: access token, expiry string, tutorial step, user settings and user code.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class Login
    {
        public string    access_token;
        public string    expired_at;
        public int       tutorial_step;
        public UserSetting user_setting;
        public string    user_code;
    }
}
