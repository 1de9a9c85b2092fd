namespace Garberex.Data.Battle
{
	/// <summary>
	/// 棋譜インデックス（kifu_index.json）
	/// </summary>
	public class KifuIndex
	{
		public KifuRecord[] kifuRecordArray;
	}
}
