namespace Garberex.Connection.Service
{
	// 認証ヘッダの種類
	public enum AuthType
	{
		APP,	// APIアクセス用
		LOGIN,	// ログイン認証用
		USER,	// ユーザー認証用
	}
}
