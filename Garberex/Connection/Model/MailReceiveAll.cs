/*
 * Totals of magatama, coin, mitama and items from a bulk receive, plus the user and the mails left
 * unreceived.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class MailReceiveAll
    {
        public User       user;
        public int        magatama;
        public int        coin;
        public int        mitama;
        public int        item;
        public Mail[]     not_received;
    }
}
