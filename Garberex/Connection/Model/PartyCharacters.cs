/*
 * Wraps a UserCharacter array with no further logic or filtering.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class PartyCharacters
    {
        /// <summary>
        /// ユーザーの所持キャラクタ
        /// </summary>
        public UserCharacter[] characters;
    }
}
