/*
 * Builds the movement rules of every piece type once, in Awake, and exposes them both by KomaType
 * and as an array indexed by its number. Step directions move a single cell, while straight
 * directions repeat until blocked. Both tables stay null until Awake has run, so callers should
 * check isReady before reading.
 */
using System.Collections.Generic;
using Garberex.Const;
using Garberex.Utility;

namespace Garberex.Data.Battle
{
	/// <summary>
	/// 駒ごとの動き方の表。VirtualBoard が共有して使う。
	/// Directions are stored for sente (forward is +y). GridPosition is a value type, so a board
	/// that flips a direction for gote flips its own copy and the table stays as it is.
	/// </summary>
	public class KomaMovementManager : SingletonMonoBehaviourAuto<KomaMovementManager>
	{
		public bool isReady { get; private set; }
		public Dictionary<KomaType, KomaMovement> komaMovementDic { get; private set; }
		/// <summary>
		/// (int)KomaType で引く
		/// </summary>
		public KomaMovement[] komaMovementArray { get; private set; }

		static readonly GridPosition[] None = new GridPosition[0];
		static readonly GridPosition[] Orthogonal = { new GridPosition(0, 1), new GridPosition(0, -1), new GridPosition(-1, 0), new GridPosition(1, 0) };
		static readonly GridPosition[] Diagonal = { new GridPosition(-1, 1), new GridPosition(1, 1), new GridPosition(-1, -1), new GridPosition(1, -1) };
		/// <summary>
		/// Gold moves: every neighbour except the two backward diagonals. The same array is shared
		/// by each promoted minor piece.
		/// </summary>
		static readonly GridPosition[] Kin = { new GridPosition(-1, 1), new GridPosition(0, 1), new GridPosition(1, 1), new GridPosition(-1, 0), new GridPosition(1, 0), new GridPosition(0, -1) };

		public override void Awake()
		{
			base.Awake();

			komaMovementDic = new Dictionary<KomaType, KomaMovement>
			{
				{ KomaType.NONE,     make(None, None) },
				{ KomaType.FU,       make(new[] { new GridPosition(0, 1) }, None) },
				{ KomaType.KYOUSYA,  make(None, new[] { new GridPosition(0, 1) }) },
				{ KomaType.KEIMA,    make(new[] { new GridPosition(-1, 2), new GridPosition(1, 2) }, None) },
				{ KomaType.GIN,      make(new[] { new GridPosition(-1, 1), new GridPosition(0, 1), new GridPosition(1, 1), new GridPosition(-1, -1), new GridPosition(1, -1) }, None) },
				{ KomaType.KIN,      make(Kin, None) },
				{ KomaType.KAKU,     make(None, Diagonal) },
				{ KomaType.HISYA,    make(None, Orthogonal) },
				{ KomaType.OU,       make(concat(Orthogonal, Diagonal), None) },
				{ KomaType.TOKIN,    make(Kin, None) },
				{ KomaType.NARIKYOU, make(Kin, None) },
				{ KomaType.NARIKEI,  make(Kin, None) },
				{ KomaType.NARIGIN,  make(Kin, None) },
				{ KomaType.UMA,      make(Orthogonal, Diagonal) },
				{ KomaType.RYU,      make(Diagonal, Orthogonal) },
			};

			// Sized by the entry count; keys run 0 to 14 with no gaps, so the 15 slots give each
			// key its own index. A new KomaType value needs its own entry here, or the array index
			// would fall past the end.
			komaMovementArray = new KomaMovement[komaMovementDic.Count];
			foreach (var pair in komaMovementDic)
			{
				komaMovementArray[(int)pair.Key] = pair.Value;
			}

			// Set last, so isReady is never true while the tables are still unfilled.
			isReady = true;
		}

		static KomaMovement make(GridPosition[] steps, GridPosition[] straights)
		{
			return new KomaMovement { step_directions = steps, straight_directions = straights };
		}

		/// <summary>
		/// Returns a new array holding a then b; here it gives OU its eight single-cell directions.
		/// </summary>
		static GridPosition[] concat(GridPosition[] a, GridPosition[] b)
		{
			var list = new List<GridPosition>(a);
			list.AddRange(b);
			return list.ToArray();
		}
	}
}
