/*
 * Additional expendition drop result: dropped items, newly acquired item ids and the user's
 * magatama counts.
 */
using System.Collections.Generic;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    /// <summary>
    /// 派遣追加報酬抽選
    /// </summary>
    public class ExpenditionAdditionalDrop
    {
        public List<Item>  drops;
        public int[]       new_acquired_items;
        /// <summary>
        /// A nested type carrying only free and paid magatama rather than a full User.
        /// </summary>
        public UserMagatama    user;

        /// <summary>
        /// ユーザー所持マガタマ
        /// </summary>
        public class UserMagatama
        {
            public int     free_magatama;
            public int     paid_magatama;
        }
    }
}
