/*
 * Holds only the book's evolution item entries, as a BookItem array.
 */
using Garberex.Connection.Model.Common;


namespace Garberex.Connection.Model {
	/***************************************************************/
	
    public class BookEvolutionList {
        public BookItem[] evolution_items ;
    }
	
	/***************************************************************/
}
