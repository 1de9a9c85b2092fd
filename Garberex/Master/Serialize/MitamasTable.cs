/*
 * Holds growth rows per mitama from the master JSON and finds the row for a given level or for a
 * total experience.
 */
using System;
using System.Collections.Generic;

namespace Master.Serialize
{
	/// <summary>
	/// みたまのマスターデータ (レベルごとの必要経験値)
	/// </summary>
	[Serializable]
	public class MitamasTable
	{
		/// <summary>
		/// そのレベルになるのに必要な累計経験値
		/// </summary>
		[Serializable]
		public class MitamaGrowth
		{
			public int level;
			public int exp;
		}

		[Serializable]
		public class Mitama
		{
			public int item_id;

			/// <summary>
			/// レベルの昇順
			/// </summary>
			public List<MitamaGrowth> growths = new List<MitamaGrowth>();

			/// <summary>
			/// レベルの行を返します。最大レベルより上は最大レベルの行、最小より下は最初の行
			/// </summary>
			public MitamaGrowth FindGrowth(int level)
			{
				// Starts from the first row, so a level below every row still gets one; an empty
				// list returns null.
				MitamaGrowth found = growths.Count > 0 ? growths[0] : null;
				foreach (var growth in growths)
				{
					// Keeps the last row that qualifies, which relies on ascending order. Example:
					// with levels 1, 5 and 10, level 7 returns the row for 5.
					if (growth.level <= level) found = growth;
				}
				return found;
			}

			/// <summary>
			/// 累計経験値で到達しているレベルの行を返します
			/// </summary>
			public MitamaGrowth FindGrowthByExp(int exp)
			{
				MitamaGrowth found = growths.Count > 0 ? growths[0] : null;
				foreach (var growth in growths)
				{
					if (growth.exp <= exp) found = growth;
				}
				return found;
			}
		}

		public List<Mitama> mitamas = new List<Mitama>();

		/// <summary>
		/// みたまを item_id で探します。無ければ null
		/// </summary>
		public Mitama FindMitamaWith(int item_id)
		{
			return mitamas.Find(mitama => mitama.item_id == item_id);
		}

		/// <summary>
		/// Lets callers write if (table) as a null check.
		/// </summary>
		public static implicit operator bool(MitamasTable table)
		{
			return !ReferenceEquals(table, null);
		}
	}
}
