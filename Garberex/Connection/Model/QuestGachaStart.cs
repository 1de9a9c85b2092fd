/*
 * Plain container of public fields with no logic, grouping stage, rounds, user, helper, party and
 * boost data.
 */
using Garberex.Connection.Model.Common;


namespace Garberex.Connection.Model
{
    public class QuestGachaStart
	{
        public QuestStage stage;
		/// <summary>
		/// Round type comes from QuestStart, so both classes share one round shape.
		/// </summary>
		public QuestStart.Round[] rounds;
		public User user;
		public Friend helper;
        public Party party;
		public int start_round;
		public string quest_hash;
        public ItemBoost[] boosts;
    }
}
