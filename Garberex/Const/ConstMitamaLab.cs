/*
 * Collects the enums and layout values that the mitama lab screens share: which lab function is
 * open, the list tab and mode, why an item cannot be picked, and which variant of several dialogs
 * is shown. It also maps a speed total to gauge segment lengths. Find the first SpeedRank entry
 * the total does not exceed, then read MitamaSpeedTable at that same index. The Vector3 fields are
 * fixed local positions for parts of the item detail window and the sell dialog.
 */
using UnityEngine;

namespace Garberex.Const
{
	/// <summary>
	/// みたま研究所（一覧・編成・合体・進化・図鑑）の定数
	/// </summary>
	public static class ConstMitamaLab
	{
		/// <summary>研究所の機能</summary>
		public enum LabFunctionType
		{
			LIST,
			PARTY,
			UNION,
			EVOL,
			BOOK,
		}

		/// <summary>一覧のタブ（素材の種類）</summary>
		public enum MaterialType
		{
			NONE,
			MITAMA,
			UNION,
			EVOL,
		}

		/// <summary>一覧のモード</summary>
		public enum ModeType
		{
			BROWSE,
			SELECT,
		}

		/// <summary>選べない理由</summary>
		public enum MitamaItemState
		{
			/// <summary>
			/// none means the item can be picked; each other member names the reason it cannot.
			/// </summary>
			none,
			Organization,
			expedition,
			notEvolution,
			notLevle,
		}

		/// <summary>所持上限を増やすダイアログの表示</summary>
		public enum IncreaseMaxDialogType
		{
			CONFIRM,
			NOT_ENOUGH,
			LIMIT,
			FINAL,
			COMPLETE,
		}

		/// <summary>アイテム詳細ウィンドウの表示</summary>
		public enum ItmeDetailWindowType
		{
			INFO_ONLY,
			DISPLAY_NUMBER,
			DISPLAY_SELL,
			CONFIRM_SELL,
			RESULT_SELL,
			SHOP,
		}

		/// <summary>売却ダイアログの表示</summary>
		public enum MitamaSellDialogType
		{
			CONFIRM,
			RESULT,
		}

		/// <summary>合体ダイアログの表示</summary>
		public enum UnionDialogType
		{
			CONFIRM,
			COIN_SHORTAGE,
			UNION_SKILL,
			CHANGE_SKILL,
		}

		/// <summary>合体の成功度。名前がそのまま画像名になる</summary>
		public enum UnionSuccess
		{
			none,
			/// <summary>
			/// Member names double as image names, so renaming one changes which image is looked
			/// up.
			/// </summary>
			txt_success_00,
			txt_success_01,
			txt_success_02,
		}

		/// <summary>
		/// すばやさゲージの区間秒数（30 秒中）。master が一番早い区間
		/// </summary>
		public class MitamaSpeedType
		{
			/// <summary>
			/// Every row of MitamaSpeedTable sums normal, good and master to 30, for example 22 + 5
			/// + 3 in the first row.
			/// </summary>
			public int normal;
			/// <summary>
			/// Example: a speed total of 100 is above 40 and 80 and within 120, so index 2 gives
			/// master 5, good 7 and normal 18. int.MaxValue as the last bound catches every larger
			/// total.
			/// </summary>
			public int good;
			public int master;
		}

		/// <summary>
		/// すばやさ合計の境目。この値以下なら同じ番号の MitamaSpeedTable になる
		/// </summary>
		public static readonly int[] SpeedRank = { 40, 80, 120, 160, int.MaxValue };

		/// <summary>
		/// SpeedRank 番号 → ゲージ区間。ConstBattle.SpeedTimeDefArray と同じ秒数
		/// </summary>
		public static readonly MitamaSpeedType[] MitamaSpeedTable =
		{
			new MitamaSpeedType { master = 3, good = 5, normal = 22 },
			new MitamaSpeedType { master = 4, good = 6, normal = 20 },
			new MitamaSpeedType { master = 5, good = 7, normal = 18 },
			new MitamaSpeedType { master = 6, good = 8, normal = 16 },
			new MitamaSpeedType { master = 7, good = 9, normal = 14 },
		};

		// アイテム詳細ウィンドウの配置
		public static readonly Vector3 itemNamePosType_1 = new Vector3(0f, 250f, 0f);
		public static readonly Vector3 itemNamePosType_2 = new Vector3(0f, 300f, 0f);
		public static readonly Vector3 itemIconPosType_1 = new Vector3(0f, 110f, 0f);
		public static readonly Vector3 itemIconPosType_2 = new Vector3(0f, 160f, 0f);
		public static readonly Vector3 itemIconPosType_3 = new Vector3(-250f, 160f, 0f);
		public static readonly Vector3 itemIconPosType_4 = new Vector3(-250f, 200f, 0f);
		public static readonly Vector3 infoPosType_1 = new Vector3(0f, -40f, 0f);
		public static readonly Vector3 infoPosType_4 = new Vector3(0f, 20f, 0f);
		public static readonly Vector3 closeButtonPosType_1 = new Vector3(0f, -250f, 0f);
		public static readonly Vector3 closeButtonPosType_3 = new Vector3(-150f, -300f, 0f);
		public static readonly Vector3 closeButtonPosType_4 = new Vector3(0f, -300f, 0f);
		public static readonly Vector3 closeButtonPosType_5 = new Vector3(0f, -330f, 0f);

		// みたま売却ダイアログの配置
		public static readonly Vector3 mitamaSellKobanPos_1 = new Vector3(-120f, -120f, 0f);
		public static readonly Vector3 mitamaSellKobanPos_2 = new Vector3(-120f, -60f, 0f);
		public static readonly Vector3 mitamaSellLabelPos_1 = new Vector3(-220f, -120f, 0f);
		public static readonly Vector3 mitamaSellLabelPos_2 = new Vector3(-220f, -60f, 0f);
		public static readonly Vector3 mitamaSellPricePos_1 = new Vector3(120f, -120f, 0f);
		public static readonly Vector3 mitamaSellPricePos_2 = new Vector3(120f, -60f, 0f);
		public static readonly Vector3 mitamaSellOkPos_2 = new Vector3(0f, -250f, 0f);
	}
}
