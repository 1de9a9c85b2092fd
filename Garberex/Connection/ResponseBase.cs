/*
 * A base class with a crc string; nothing here computes or checks it.
 */
namespace Garberex.Connection
{
    public class ResponseBase
    {
        public string crc;
    }
}
