/*
 * Union check result with exp, price, skill change and before and after mitama. UnionCheckParam
 * pairs a base id with typed materials and their counts.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class MitamaUnionCheck
    {
        public int exp;
        public int price;
        public int skill_change;
        public UserMitama before;
        public UserMitama after;
    }

    public class UnionCheckParam
    {
        public int base_id;
        public UnionMaterials[] materials;
    }

    public class UnionMaterials
    {
        public int type;
        public int object_id;
        public int num;
    }
}
