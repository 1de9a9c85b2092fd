/*
 * Turns an enemy strength number into display text, clamping it into the table's range.
 */
namespace Garberex.Const
{
	/// <summary>
	/// 遠征の定数
	/// </summary>
	public static class ConstExpendition
	{
		static readonly string[] StrengthTexts = { "", "よわい", "ふつう", "つよい", "とてもつよい" };

		/// <summary>
		/// 敵の強さの表示名。範囲外は最後の表示名になる
		/// </summary>
		public static string GetStrengthText(int strength)
		{
			if (strength < 0) strength = 0;
			// Example: a strength of 7 clamps to 4, the last entry.
			if (strength >= StrengthTexts.Length) strength = StrengthTexts.Length - 1;
			return StrengthTexts[strength];
		}
	}
}
