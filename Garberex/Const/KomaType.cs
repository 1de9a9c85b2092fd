namespace Garberex.Const
{
	/// <summary>
	/// 駒の種類
	/// The number of each value indexes KomaMovementManager.komaMovementArray and is what kifu
	/// JSON stores in koma_type. NONE is 0, the default of a new KomaInfo. The base pieces come
	/// first, the promoted ones after them in the same order.
	/// </summary>
	public enum KomaType
	{
		NONE = 0,
		FU,			// 歩
		KYOUSYA,	// 香車
		KEIMA,		// 桂馬
		GIN,		// 銀
		KIN,		// 金
		KAKU,		// 角
		HISYA,		// 飛車
		OU,			// 玉
		TOKIN,		// と金
		NARIKYOU,	// 成香
		NARIKEI,	// 成桂
		NARIGIN,	// 成銀
		UMA,		// 馬
		RYU,		// 龍
	}
}
