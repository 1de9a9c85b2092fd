/*
 * Groups the whole book in one object: mitama entries, plus union and evolution items, each kept
 * as a BookItem array.
 */
using Garberex.Connection;
using Garberex.Connection.Model.Common;
using UnityEngine;

namespace Garberex.Connection.Model {
	/***************************************************************/
	
    public class BookAll {
        public BookMitama[]		mitamas;
        public BookItem[]		union_items;
        public BookItem[]		evolution_items;
    }
	
	/***************************************************************/
}
