/*
 * Quest end result: user, gained exp and coin, quest and party before and after, helper, reward,
 * drops, new item ids, additional drops, achievements, messages, a quest gacha and a score.
 */
using System.Collections.Generic;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    /// <summary>
    /// クエストエンド
    /// </summary>
    public class QuestEnd
    {
        public User                         user;
        public int                          exp;
        public int                          coin;
        public Quest                        before_quest;
        public Quest                        quest;
        public Party                        before_party;
        public Party                        after_party;
        public Friend                       helper;
        public Item                         reward;
        public List<Item>                   drops;
        public int[]                        new_acquired_items;
        /// <summary>
        /// Uses Common.AdditionalDrop, not the AdditionalDrop declared beside QuestGachaEnd in this
        /// namespace.
        /// </summary>
        public List<Common.AdditionalDrop>  additional_drop;
        public List<Achievement>            achievements;
        public List<string>                 messages;
        public QuestGacha                   quest_gacha;
        public ScoreInfo                    score;

        public class ScoreInfo_int
        {
            public int                          value;
            public int                          result;
        }

        public class ScoreInfo_float
        {
            public float                        value;
            public int                          result;
        }

        /// <summary>
        /// Mirrors Quest.Rating, with an int incorrect_count and a float correct_rate. avg_time is
        /// float here, while Quest.Rating.avg_time uses the int RatingInfo.
        /// </summary>
        public class ScoreInfo
        {
            public ScoreInfo_int incorrect_count;
            public ScoreInfo_float correct_rate;
            public ScoreInfo_float avg_time;
        }
    }
}
