/*
 * Holds an array of Expendition entries listed as destinations.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class ExpenditionDestination
    {
        public Expendition[] expenditions;
    }
}
