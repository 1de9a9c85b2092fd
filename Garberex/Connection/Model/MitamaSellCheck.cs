/*
 * Holds the price figure from a mitama sale check.
 */
namespace Garberex.Connection.Model
{
    public class MitamaSellCheck
    {
        public int price;
    }
}
