/*
 * Holds the book's union item entries as a single BookItem array.
 */
using Garberex.Connection;
using Garberex.Connection.Model.Common;
using UnityEngine;

namespace Garberex.Connection.Model {
	/***************************************************************/
	
    public class BookUnionList {
		public BookItem[]		union_items;
    }
	
	/***************************************************************/
}
