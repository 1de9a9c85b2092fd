/*
 * Wraps an array of Mail entries.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class MailList
    {
        public Mail[] mails;
    }
}
