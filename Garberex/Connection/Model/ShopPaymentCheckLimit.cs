namespace Garberex.Connection.Model
{
    public class ShopPaymentCheckLimit
    {
        /// <summary>
        /// ステータス
        /// 1: 購入可.  2: 年齢制限による制限中.  3: 課金上限額による制限中.
        /// </summary>
        public int status;

        /// <summary>
        /// 後何円購入可能か（年齢制限/課金上限額）
        /// </summary>
        public int limited;
    }
}
