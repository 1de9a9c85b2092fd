/*
 * Holds lookup tables for shogi pieces keyed by KomaType: promotion pairs in both directions,
 * image name suffixes and kanji names. The reverse promotion table is built from the forward one
 * when the class is initialized, so adding a pair to KomaNariDic fills both. A duplicate promoted
 * value would make ToDictionary throw during that initialization. An image name is a sente or gote
 * prefix followed by the suffix from KomaImageNameDic.
 */
using System.Collections.Generic;
using System.Linq;

namespace Garberex.Const
{
	/// <summary>
	/// 駒の定数
	/// </summary>
	public static class ConstKoma
	{
		/// <summary>
		/// 成る前 → 成った後。キーにない駒は成れない
		/// </summary>
		public static readonly Dictionary<KomaType, KomaType> KomaNariDic = new Dictionary<KomaType, KomaType>
		{
			{ KomaType.FU,      KomaType.TOKIN },
			{ KomaType.KYOUSYA, KomaType.NARIKYOU },
			{ KomaType.KEIMA,   KomaType.NARIKEI },
			{ KomaType.GIN,     KomaType.NARIGIN },
			{ KomaType.KAKU,    KomaType.UMA },
			{ KomaType.HISYA,   KomaType.RYU },
		};

		/// <summary>
		/// 成った後 → 成る前。キーにある駒が成駒
		/// </summary>
		public static readonly Dictionary<KomaType, KomaType> KomaNariReverseDic = KomaNariDic.ToDictionary(pair => pair.Value, pair => pair.Key);

		/// <summary>
		/// 駒画像名（先手・後手の接頭辞の後ろにつく）
		/// </summary>
		public static readonly Dictionary<KomaType, string> KomaImageNameDic = new Dictionary<KomaType, string>
		{
			{ KomaType.FU,       "fu" },
			{ KomaType.KYOUSYA,  "kyousya" },
			{ KomaType.KEIMA,    "keima" },
			{ KomaType.GIN,      "gin" },
			{ KomaType.KIN,      "kin" },
			{ KomaType.KAKU,     "kaku" },
			{ KomaType.HISYA,    "hisya" },
			{ KomaType.OU,       "ou" },
			{ KomaType.TOKIN,    "tokin" },
			{ KomaType.NARIKYOU, "narikyou" },
			{ KomaType.NARIKEI,  "narikei" },
			{ KomaType.NARIGIN,  "narigin" },
			{ KomaType.UMA,      "uma" },
			{ KomaType.RYU,      "ryu" },
		};
		/// <summary>
		/// Example: a gote RYU uses koma_gote_ followed by ryu, giving koma_gote_ryu.
		/// </summary>
		public const string KomaImageNameSentePrefix = "koma_sente_";
		public const string KomaImageNameGotePrefix = "koma_gote_";

		/// <summary>
		/// 駒の漢字名
		/// </summary>
		public static readonly Dictionary<KomaType, string> KomaType2KanjiNameDic = new Dictionary<KomaType, string>
		{
			{ KomaType.FU,       "歩" },
			{ KomaType.KYOUSYA,  "香" },
			{ KomaType.KEIMA,    "桂" },
			{ KomaType.GIN,      "銀" },
			{ KomaType.KIN,      "金" },
			{ KomaType.KAKU,     "角" },
			{ KomaType.HISYA,    "飛" },
			{ KomaType.OU,       "玉" },
			{ KomaType.TOKIN,    "と" },
			{ KomaType.NARIKYOU, "成香" },
			{ KomaType.NARIKEI,  "成桂" },
			{ KomaType.NARIGIN,  "成銀" },
			{ KomaType.UMA,      "馬" },
			{ KomaType.RYU,      "龍" },
		};
	}
}
