/*
 * Owned mitama plus user items grouped as union items and evolution items.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    /// <summary>
    /// ユーザー御霊情報
    /// </summary>
    public class MitamaList
    {
        public UserMitama[]  user_mitamas;
        public UserItem[]    union_items;
        public UserItem[]    evolution_items;
    }
}
