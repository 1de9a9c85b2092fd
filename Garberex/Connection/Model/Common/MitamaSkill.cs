/*
 * Battle skill data used by both mitama and enemies: attribute, type code, cooldown, rate, four
 * effect parameters, and prefab and se names.
 */
using Garberex.Const;

namespace Garberex.Connection.Model.Common
{
    public class MitamaSkill
    {
        public int              id;
        public string           name;
        public string           description;
        public ConstCommon.AttrType        attr;
        public int              type;
        public int              cool_turn;
        public float            rate;
        public float            effect_x;
        public float            effect_y;
        public float            effect_z;
        public float            effect_w;
        public string           prefab_name;
        public string           se_name;
    }
}
