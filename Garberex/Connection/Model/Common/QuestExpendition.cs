/*
 * Expendition parameters of a stage: strength, speed, attribute as a plain int, exp, proficiency
 * and base drop count.
 */
namespace Garberex.Connection.Model.Common
{
    public class QuestExpendition
    {
        public int       id;
        public string    name;
        public int       strength;
        public int       speed;
        public int       attr;
        public int       exp;
        public int       proficiency;
        public int       base_drop_num;
    }
}
