/*
 * Holds the user data after the mitama maximum is raised.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    /// <summary>
    /// 最大御霊数増加情報
    /// </summary>
    public class MitamaIncreaseMax
    {
        public User user;
    }
}
