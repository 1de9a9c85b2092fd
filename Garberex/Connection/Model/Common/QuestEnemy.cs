/*
 * One enemy: attribute, level, combat stats, a specific ability, a MitamaSkill, a drop type, and
 * exp and coin values.
 */
using Garberex.Const;

namespace Garberex.Connection.Model.Common
{
    public class QuestEnemy
    {
        public int    id;
        public string name;
        public ConstCommon.AttrType attr;
        public int    level;
        public int    hp;
        public int    pattern;
        public int    wait;
        public int    attack;
        public int    defense;
        public float  critical;
        public float  evasion;

        /// <summary>
        /// A specific ability with its own cooldown, kept separate from skill.
        /// </summary>
        public QuestEnemySpecific specific;
        public MitamaSkill        skill;
        public int                drop_type;

        public string asset_id;
        public int    exp;
        public int    coin;
    }
}
