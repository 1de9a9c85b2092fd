/// <summary>
/// 端末側の環境情報
/// </summary>
public static class NativeEnvironment
{
	const string VERSION_NAME = "1.0.0";

	/// <summary>
	/// アプリのバージョン名
	/// </summary>
	public static string GetVersionName()
	{
		return VERSION_NAME;
	}
}
