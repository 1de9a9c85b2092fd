namespace Garberex.Data.Battle
{
	/// <summary>
	/// 敵の攻撃待ちカウントを減らすときの下限
	/// </summary>
	public static class EnemyWaitCountDecreaseParam
	{
		/// <summary>通常：0 まで減らす</summary>
		public const int Common = 0;
	}
}
