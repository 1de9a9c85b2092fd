namespace Garberex.Const
{
	/// <summary>
	/// 接続先などの設定
	/// </summary>
	public static class ConstConfig
	{
		/// <summary>
		/// APIサーバーのURL (このマシンのサーバー; テストから書き換え可)
		/// </summary>
		public static string API_SERVER_BASE_URL = "http://127.0.0.1:18080";

		/// <summary>
		/// 申請バージョンの時にステージ環境へ強制的に接続する
		/// </summary>
		public static bool isForceToStageEnabled = false;
	}
}
