/*
 * Limit, magatama price and step size for raising the expendition maximum.
 */
namespace Garberex.Connection.Model
{
    /// <summary>
    /// 派遣最大数増加情報
    /// </summary>
    public class ExpenditionIncreaseMaxInfo
    {
        public int limited_max;
        public int magatama_price;
        public int increase_unit;
    }
}
