/*
 * Describes a mitama: identity, rank string, attribute, level and proficiency caps, two skills, a
 * side skill, and initial and maximum status blocks. RankToInt turns the rank letter into an
 * ordinal number.
 */
using System.Collections.Generic;
using Garberex.Const;

namespace Garberex.Connection.Model.Common
{
    public class Mitama
    {
        public int                    id;
        public int                    item_id;
        public string                 name;
        public string                 rank;
        public ConstCommon.AttrType   attr;
        public int                    max_level;
        public int                    max_proficiency;
        public MitamaSkill            skill1;
        public MitamaSkill            skill2;
        public int                    side_skill_id;
        public MitamaSideSkill        side_skill;
        public MitamaStatus           init_status;
        public MitamaStatus           max_status;
        public bool                   open_side_skill;
        public string                 asset_id;
        public int                    book_number;

        /// <summary>
        /// Holds the last value RankToInt produced; it starts at 0 and is returned unchanged when
        /// rank matches no case.
        /// </summary>
        private int _rankToInt = 0;
        /// <summary>
        /// Maps C→1, B→2, A→3, S→4 and SS→5, so a higher rank gives a larger number; for example,
        /// rank "SS" returns 5. A null or unlisted rank returns 0 on the first call, or whatever an
        /// earlier call stored.
        /// </summary>
        public int RankToInt()
        {
            switch (this.rank) {
                case "C":
                    this._rankToInt = 1;
                    break;
                case "B":
                    this._rankToInt = 2;
                    break;
                case "A":
                    this._rankToInt = 3;
                    break;
                case "S":
                    this._rankToInt = 4;
                    break;
                case "SS":
                    this._rankToInt = 5;
                    break;
            }
            return this._rankToInt;
        }
        
        static Dictionary<string, int> rankValues;
    }
}
