namespace Garberex.Data.Battle
{
	/// <summary>
	/// 駒の動き方（先手の向き）。step は一マスずつ、straight はその向きにどこまでも
	/// </summary>
	public class KomaMovement
	{
		public GridPosition[] step_directions;
		public GridPosition[] straight_directions;
	}
}
