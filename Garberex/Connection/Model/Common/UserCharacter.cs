/*
 * A character owned by a user, linking user and character ids with a status.
 */
namespace Garberex.Connection.Model.Common
{
    public class UserCharacter
    {
        public int       id;
        public int       user_id;
        public int       character_id;
        public int       status;
        public Character character;
    }
}
