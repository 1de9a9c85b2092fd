/*
 * Serializable extra drop offer pairing a cost number with the list of Items it gives.
 */
using System;
using System.Collections.Generic;

namespace Garberex.Connection.Model.Common {
	
	/***************************************************************/
	
    // ------------------------------------------------------------
    [Serializable]
    public class AdditionalDrop {
        public int cost;
        public List<Item> items;
    }
    // ------------------------------------------------------------
	/***************************************************************/
}
