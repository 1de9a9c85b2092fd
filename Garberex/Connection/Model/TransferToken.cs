/*
 * Declares no members, so an instance holds no data at all.
 */
namespace Garberex.Connection.Model
{
    public class TransferToken
    {       
    }
}
