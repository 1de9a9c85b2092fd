namespace Garberex.Const
{
	/// <summary>
	/// フレンド申請の結果コード (response.result と比較する)
	/// </summary>
	public static class ErrorType
	{
		public const int OK = 0;
		public const int NotFound = 1;							// このユーザーは存在しません
		public const int AlreadPending = 2;						// すでに申請済み
		public const int AlreadyExists = 3;						// 相手から申請されている
		public const int Known = 4;								// すでにフレンド
		public const int ThereIsNoVacancyOnFriendlist_Target = 5;	// 相手のフレンド数が上限
		public const int ThereIsNoVacancyOnFriendlist_Self = 6;	// 自分のフレンド数が上限
	}
}
