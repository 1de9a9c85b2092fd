/*
 * Stat block for a mitama: combat stats, union price and exp, and sale price, each paired with a
 * plus_ field.
 */
namespace Garberex.Connection.Model.Common
{
    public class MitamaStatus
    {
        public int    hp;
        public int    attack;
        public int    defense;
        public int    speed;
        public float  critical;
        public float  evasion;
        public int    union_price;
        public int    union_exp;
        public int    sale_price;
        /// <summary>
        /// Each plus_ field mirrors one base field; this class never adds the two together.
        /// </summary>
        public int    plus_hp;
        public int    plus_attack;
        public int    plus_defense;
        public int    plus_speed;
        public float  plus_critical;
        public float  plus_evasion;
        public int    plus_union_price;
        public int    plus_union_exp;
        public int    plus_sale_price;
    }
}
