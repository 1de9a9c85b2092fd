/*
 * Serializable ad setting made of an enable flag and the Item attached to it.
 */
using System;
using Garberex.Connection;
using Garberex.Const;

namespace Garberex.Connection.Model.Common {
	/***************************************************************/
	
    // ------------------------------------------------------------
    [Serializable]
    public class AdMob {
        
        public  bool                enable;
        public  Item				item;
    }
	
    // ------------------------------------------------------------
	/***************************************************************/
}
