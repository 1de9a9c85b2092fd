/*
 * Serializable friend entry with an id, a name, a friendship flag, the displayed achievement and a
 * last-login string, plus a Leader holding the friend's lead character and mitama.
 */
using System;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using Garberex.Utility;
using UnityEngine;


namespace Garberex.Connection.Model.Common {
	/***************************************************************/
	
    // ------------------------------------------------------------
    [Serializable]
    public class Friend {
        public int id;
        public string name;
        public bool is_friend;
        public Achievement achievement;
        /// <summary>
        /// Kept as the raw string; nothing here parses it.
        /// </summary>
        public string last_logged_in;

        public class Leader {
            public UserCharacter character;
            public UserMitama mitama;
        }

        public Leader leader;
    }
	
    // ------------------------------------------------------------
	/***************************************************************/
}
