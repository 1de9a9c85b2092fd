/*
 * One difficulty level of a stage with its energy value, cleared flag and reward.
 */
namespace Garberex.Connection.Model.Common
{
    /// <summary>
    /// Quest情報
    /// </summary>
    public class QuestStageDifficulty
    {
        public int       id;
        public int       difficulty;
        public int       energy;
        public bool      is_cleared;
        public Item      reward;
    }
}
