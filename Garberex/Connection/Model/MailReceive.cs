/*
 * Holds the user state after a mail is received.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class MailReceive
    {
        public User       user;
    }
}
