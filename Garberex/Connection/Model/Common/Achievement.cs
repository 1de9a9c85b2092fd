/*
 * Serializable achievement record with an id, name and description, a rarity and a status number;
 * nothing here interprets the status values.
 */
using System;
using Garberex.Connection;
using Garberex.Const;

namespace Garberex.Connection.Model.Common {
	
	/***************************************************************/
	
    // ------------------------------------------------------------
    [Serializable]
    public class Achievement {
        public int id;
        public string name;
        public string description;
        public int rarity;
        public int status;

    }
    // ------------------------------------------------------------
	/***************************************************************/
}
