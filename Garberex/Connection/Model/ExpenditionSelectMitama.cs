/*
 * Candidate user mitama, with two int arrays for those in parties and those during expenditions.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class ExpenditionSelectMitama
    {
        public UserMitama[]  user_mitamas;
        public int[]         in_parties;
        public int[]         during_expenditions;
    }
}
