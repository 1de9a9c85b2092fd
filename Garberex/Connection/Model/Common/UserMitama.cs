/*
 * A user's copy of a mitama with its current status, skills, exp and level progress, proficiency,
 * flags and creation time; CreatedAt turns created_at into a cached DateTime.
 */
using System;
using UnityEngine;

namespace Garberex.Connection.Model.Common
{
    /// <summary>
    /// ユーザー御霊
    /// </summary>
    public class UserMitama
    {
        public int           id;
        public int           user_id;
        public int           mitama_id;
        public Mitama        mitama;
        public MitamaStatus  status;
        public MitamaSkill   skill1;
        public MitamaSkill   skill2;
        public int           exp;
        public int           next_level_exp;
        public float         next_level_exp_percent;
        public int           level;
        public int           proficiency;
        public float         proficiency_percent;
        public bool          is_favorite;
        public bool          is_party_member;
        public bool          is_during_expendition;
        public string        created_at;

        /// <summary>
        /// Set only by a successful parse, so once it is filled, later changes to created_at are
        /// not seen.
        /// </summary>
        private DateTime?     _created_at;
        
        public DateTime CreatedAt()
        {
            if (!_created_at.HasValue) {
                try {
                    _created_at = DateTime.Parse(this.created_at);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }

            // Falls back to DateTime.Now after logging, so a bad string gives a different value on
            // each call and is parsed again each time.
            return _created_at.HasValue ? _created_at.Value : DateTime.Now;
        }
    }
}
