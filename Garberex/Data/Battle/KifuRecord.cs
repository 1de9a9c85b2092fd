namespace Garberex.Data.Battle
{
	/// <summary>
	/// 棋譜インデックスの一件。id は kifu_%05d の番号
	/// </summary>
	public class KifuRecord
	{
		public int id;
		public int choices;
		public int playerTotal;
		public int enemyTotal;
		public int mochigoma;
		public int komaTotal;
	}
}
