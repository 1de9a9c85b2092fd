/*
 * Holds the user data after the expendition maximum is raised.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    /// <summary>
    /// 派遣最大数増加情報
    /// </summary>
    public class ExpenditionIncreaseMax
    {
        public User user;
    }
}
