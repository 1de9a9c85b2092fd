/*
 * A mail entry with an id, two timestamp strings, a message and one attached item.
 */
namespace Garberex.Connection.Model.Common
{
    public class Mail
    {
        public int    id;
        public string delivered_at;
        public string limited_atl;
        public string message;
        public Item   item;
    }
}
