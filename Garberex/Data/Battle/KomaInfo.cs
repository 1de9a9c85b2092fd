using Garberex.Const;

namespace Garberex.Data.Battle
{
	/// <summary>
	/// 駒一つの情報（棋譜 JSON の komas の要素）
	/// </summary>
	public class KomaInfo
	{
		public int koma_id;
		public KomaType koma_type;
		public GridPosition position;
		public bool sente;
		public bool mochigoma;
		public bool canNari;
		public bool candidate;

		/// <summary>
		/// 駒の表示名。今の koma_type から引くので、成ると変わる
		/// </summary>
		public string koma_name
		{
			get
			{
				string name;
				return ConstKoma.KomaType2KanjiNameDic.TryGetValue(koma_type, out name) ? name : string.Empty;
			}
		}

		/// <summary>
		/// src の内容をすべて写す
		/// </summary>
		public void copy(KomaInfo src)
		{
			koma_id = src.koma_id;
			koma_type = src.koma_type;
			position = src.position;
			sente = src.sente;
			mochigoma = src.mochigoma;
			canNari = src.canNari;
			candidate = src.candidate;
		}
	}
}
