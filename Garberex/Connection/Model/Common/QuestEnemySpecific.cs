/*
 * An enemy's specific ability with a name, description, attribute and cooldown turns.
 */
using Garberex.Const;

namespace Garberex.Connection.Model.Common
{
    public class QuestEnemySpecific
    {
        public int    id;
        public string name;
        public string description;
        public ConstCommon.AttrType attr;
        public int    cool_turn;
    }
}
