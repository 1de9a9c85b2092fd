/*
 * Records one in-app purchase with its store data and a status marking it as only requested or
 * completed.
 */
namespace Garberex.Data.User
{
	/// <summary>
	/// 課金処理の記録
	/// </summary>
	[System.Serializable]
	public class PurchaseData
	{
		public enum Status
		{
			Requested,	// 購入要求済み
			Completed,	// 購入完了
		}

		public Status status;
		public string product_id;
		public string signature;
		public string purchase_data;
		public int price;
		public string order_id;
		public string message;
	}
}
