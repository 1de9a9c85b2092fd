/*
 * Wraps one UserMitama for its details.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class MitamaDetail
    {
        public UserMitama user_mitama;
    }
}
