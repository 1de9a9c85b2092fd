/*
 * Union data: an item id, a MitamaSkill, exp, proficiency and a limit break count.
 */
namespace Garberex.Connection.Model.Common
{
    public class Union
    {
        public int item_id;
        public MitamaSkill mitama_skill;
        public int exp;
        public int proficiency;
        public int limit_break;
    }
}
