/*
 * Quest start data: quest, enemy rounds, user, helper, party, starting round number, a quest token
 * and item boosts.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class QuestStart
    {
        public Quest     quest;
        public Round[]   rounds;
        public User      user;
        public Friend    helper;
        public Party     party;
        public int       start_round;
        public string    quest_token;
        public ItemBoost []boosts;

        /// <summary>
        /// One round, numbered by num, with its enemy list.
        /// </summary>
        public sealed class Round
        {
            public int             num;
            public QuestEnemy[]    enemies;
        }
    }
}
