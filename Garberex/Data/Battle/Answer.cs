/*
 * Holds one correct move of a puzzle as stored in kifu JSON.
 */
namespace Garberex.Data.Battle
{
	/// <summary>
	/// 正解の一手：動かす駒、行き先、成るかどうか、王手になる行き先の候補
	/// </summary>
	public class Answer
	{
		public int koma_id;
		public GridPosition position;
		public bool nari;
		public GridPosition[] choicePositions;
	}
}
