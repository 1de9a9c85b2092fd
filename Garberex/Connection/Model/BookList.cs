/*
 * Holds an array of MitamaBook entries under the books field.
 */
using Garberex.Connection;
using Garberex.Connection.Model.Common;
using UnityEngine;

namespace Garberex.Connection.Model {
	/***************************************************************/
	
    public class BookList {
        public MitamaBook[] books;
    }
	
	/***************************************************************/
}
