/*
 * Holds one bool result from the NG word check.
 */
namespace Garberex.Connection.Model
{
    public class SystemNGWord
    {
        public bool result;
    }
}
