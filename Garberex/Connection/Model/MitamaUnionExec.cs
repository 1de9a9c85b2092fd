/*
 * Union execution result with success code, exp, price, skill change, before and after mitama, and
 * user. UnionExecParam adds a skill material alongside the base id and the UnionMaterials list
 * shared with the check.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class MitamaUnionExec
    {
        public int success;
        public int exp;
        public int price;
        public int skill_change;
        public UserMitama before;
        public UserMitama after;
        public User user;
    }

    public class UnionExecParam
    {
        public int base_id;
        public UnionSkillMaterial skill_material;
        public UnionMaterials[] materials;
    }

    public class UnionSkillMaterial
    {
        public int type;
        public int object_id;
    }
}
