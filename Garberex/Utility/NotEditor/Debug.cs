namespace Garberex.Utility.NotEditor
{
	/// <summary>
	/// ログ出力 (エディタ以外でも UnityEngine.Debug に出力する)
	/// </summary>
	public static class Debug
	{
		public static void Log(object message)
		{
			UnityEngine.Debug.Log(message);
		}

		public static void LogWarning(object message)
		{
			UnityEngine.Debug.LogWarning(message);
		}

		public static void LogError(object message)
		{
			UnityEngine.Debug.LogError(message);
		}

		/// <summary>
		/// 条件が偽ならエラーログを出す (処理は止めない)
		/// </summary>
		public static void Assert(bool condition)
		{
			if (!condition)
			{
				UnityEngine.Debug.LogError("Assertion failed");
			}
		}

		/// <summary>
		/// エディタの一時停止 (エディタ以外では何もしない)
		/// </summary>
		public static void Break()
		{
		}
	}
}
