/*
 * Holds the book's mitama entries as a single BookMitama array.
 */
using Garberex.Connection;
using Garberex.Connection.Model.Common;
using UnityEngine;

namespace Garberex.Connection.Model {
	/***************************************************************/
	
    public class BookMitamaList {
        public BookMitama[] mitamas;
    }
	
	/***************************************************************/
}
