/*
 * One gacha route with its id, magatama price and count value.
 */
namespace Garberex.Connection.Model.Common
{
    public class QuestGachaRoute
    {
        public int route_id;
        public int magatama_price;
        public int count;
    }
}
