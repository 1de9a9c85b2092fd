/*
 * A party with a number, a main flag, a character and positioned members.
 */
namespace Garberex.Connection.Model.Common
{
    public class Party
    {
        public int           id;
        public int           num;
        public bool          is_main;
        public UserCharacter character;
        public Party.Member[]       members;

        /// <summary>
        /// True only when members is non-empty and at least one member holds a mitama. For example,
        /// three members with mitama null, set and null gives true; a null or empty array gives
        /// false.
        /// </summary>
        public bool isValid {
            get {
                if (members != null && 0 < members.Length)
                {
                    foreach (var member in members)
                    {
                        if (member.mitama == null) continue;
                        return true;
                    }
                }
 
                return false;
            }
        }

        /// <summary>
        /// パーティメンバー
        /// </summary>
        public class Member
        {
            public int       pos;
            public UserMitama mitama;
        }                    
    }
}
