/*
 * Expendition status after an immediate finish, together with the resulting user.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class ExpenditionCompleteImmediately
    {
        public Common.ExpenditionStatus status;
        public User user;
    }
}
