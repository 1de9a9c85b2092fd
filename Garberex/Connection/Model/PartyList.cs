/*
 * Wraps an array of Party entries.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    /// <summary>
    /// パーティ一覧
    /// </summary>
    public class PartyList
    {
        public Party[] parties;
    }
}
