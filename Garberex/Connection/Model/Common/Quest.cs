/*
 * A quest with difficulty, type, reward, open and cleared flags, event points, asset and BGM
 * names, and a rating made of three scored measures.
 */
using UnityEngine;

namespace Garberex.Connection.Model.Common
{
    public class Quest
    {
        public int       id;
        public string    name;
        public string    description;
        public int       difficulty;
        public int       type;
        public int       adventure_id;
        public Item      reward;
        public bool      is_cleared;
        public bool      is_open;
        public int       event_point;
        public string    asset_id;
        public string    normal_bgm;
        public string    boss_bgm;
        public Rating    rating;
        
        /// <summary>
        /// Integer goal and best values for one measure, plus a status code.
        /// </summary>
        public class RatingInfo
        {
            public int    goal;
            public int    best;
            public int    status;
        }

        /// <summary>
        /// Same shape as RatingInfo but with float goal and best; Rating uses it for correct_rate.
        /// </summary>
        public class CorrectRatingInfo
        {
            public float  goal;
            public float  best;
            public int    status;
        }

        public class Rating
        {
            public RatingInfo incorrect_count;
            public CorrectRatingInfo   correct_rate;
            public RatingInfo avg_time;
        }
    }
}
