/*
 * A half-open rectangle of board cells used for containment tests.
 */
namespace Garberex.Data.Battle
{
	/// <summary>
	/// 盤面の矩形範囲。x, y を含み xMax, yMax を含まない
	/// </summary>
	public struct GridRect
	{
		public int x;
		public int y;
		public int width;
		public int height;

		public GridRect(int x, int y, int width, int height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public int xMax { get { return x + width; } }
		public int yMax { get { return y + height; } }

		public bool contains(int px, int py)
		{
			// Example: with x 0 and width 5, columns 0 to 4 match and 5 does not; a zero or
			// negative width or height contains nothing.
			return px >= x && px < xMax && py >= y && py < yMax;
		}

		public bool contains(GridPosition pos)
		{
			return contains(pos.x, pos.y);
		}
	}
}
