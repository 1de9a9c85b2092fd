namespace Garberex.Data.Battle
{
	/// <summary>
	/// 詰め将棋一問（棋譜 JSON）。focus は表示範囲（5x4）の右上のマス
	/// </summary>
	public class Kifu
	{
		public int no;
		public int seed;
		public int step;
		public GridPosition focus;
		public KomaInfo[] komas;
		public Answer[] answers;
	}
}
