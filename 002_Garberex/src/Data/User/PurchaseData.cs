namespace Garberex.Data.User
{
	/// <summary>
	/// 課金処理の記録
	/// </summary>
	public class PurchaseData
	{
		public enum Status
		{
			Requested,	// 購入要求済み
			Completed,	// 購入完了
		}
	}
}
