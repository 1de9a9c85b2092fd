/*
 * A map stage holding quests, coordinates and expendition data, with a selectability check and a
 * Unity position.
 */
using UnityEngine;

namespace Garberex.Connection.Model.Common
{
    public class QuestStage
    {
        public int    id;
        public string name;
        public string description;
        public int    symbol_id;
        public bool   is_open;
        public bool   is_event;
        public float  x;
        public float  y;
        public float  z;
        public Quest[] quests;
        public QuestExpendition expendition;

        /// <summary>
        /// Requires is_open and at least one open quest; a null or empty quests array, or all
        /// quests closed, gives false.
        /// </summary>
        public bool isEnableSelect {
            get {
                if (is_open && quests != null) {
                    foreach (var quest in quests) {
                        if (quest.is_open) {
                            return true;
                        }
                    }
                }
                
                return false;
            }
        }

        /// <summary>
        /// Builds a new Vector3 from x, y and z on every access.
        /// </summary>
        public Vector3 Position
            => new Vector3(this.x, this.y, this.z);
    }
}
