/*
 * Limit, magatama price, step size and current count for raising the mitama maximum.
 */
namespace Garberex.Connection.Model
{
    /// <summary>
    /// 最大御霊数増加情報
    /// </summary>
    public class MitamaIncreaseMaxInfo
    {
        public int limited_max;
        public int magatama_price;
        public int increase_unit;
        public int current_mitama_count;
    }
}
