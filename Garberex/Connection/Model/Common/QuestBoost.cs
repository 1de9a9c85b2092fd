/*
 * A quest boost with its magatama cost, a type code and an effect value.
 */
namespace Garberex.Connection.Model.Common
{
    public class QuestBoost
    {
        public int       id;
        public string    name;
        public int       magatama;
        public int       type;
        public float     effect;
    }
}
