namespace Garberex.Data.Battle
{
	/// <summary>
	/// 盤面の座標（マス）。x は筋、y は段で、先手は y の大きい方へ進む。
	/// A value type: assigning copies it, and == compares the coordinates. A direction taken out
	/// of a movement table can be flipped for gote without changing the table.
	/// </summary>
	public struct GridPosition
	{
		public int x;
		public int y;

		public GridPosition(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// 向きを反転する（先手の向き → 後手の向き）
		/// </summary>
		public void flip()
		{
			x = -x;
			y = -y;
		}

		public static GridPosition operator +(GridPosition a, GridPosition b)
		{
			return new GridPosition(a.x + b.x, a.y + b.y);
		}

		public static bool operator ==(GridPosition a, GridPosition b)
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(GridPosition a, GridPosition b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is GridPosition && this == (GridPosition)obj;
		}

		public override int GetHashCode()
		{
			return x * 16 + y;
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", x, y);
		}
	}
}
