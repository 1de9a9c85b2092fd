/*
 * Holds fixed battle data. It has enums for tutorial steps, move speed, tokugi IDs and Urawaza
 * effects, and a table from Urawaza ID to its effect and required pieces. It also has speed-level
 * thresholds with their time windows, and the names of voice, resume-data and attribute image
 * files. By the layout of the two speed tables, a party speed total of 100 is above 40 and 80 but
 * not above 120, giving level 2 and windows of 5 seconds for Excellent and 7 for Good. A total
 * over 160 gives level 4, the last of the five rows.
 */
using System.Collections.Generic;

namespace Garberex.Const
{
	/// <summary>
	/// バトルの定数
	/// </summary>
	public static class ConstBattle
	{
		/// <summary>
		/// チュートリアルの状態。All は Movement から順に全部、None は現在の状態のまま
		/// </summary>
		public enum TutorialState
		{
			/// <summary>
			/// None is 0, so it is also the default for an unset TutorialState.
			/// </summary>
			None,
			All,
			Movement,
			Nari,
			Kiki,
			Tsumi,
			Boss,
		}

		/// <summary>
		/// 指す速さ。BattleTimer の区間番号がそのまま値になる（0 が一番早い）
		/// </summary>
		public enum SpeedType
		{
			/// <summary>
			/// Excellent and Good, 0 and 1, match the column order of each SpeedTimeDefArray row;
			/// Normal, 2, has no column there.
			/// </summary>
			Excellent = 0,
			Good = 1,
			Normal = 2,
		}

		/// <summary>
		/// 特技 ID（Character.ability_id の数値）
		/// </summary>
		public enum TokugiId
		{
			/// <summary>
			/// The values follow ability_id numbers with gaps, so casting an ID such as 5 gives a
			/// value with no name here, which is not equal to None.
			/// </summary>
			None = 0,
			id01_みんなの力 = 1,
			id02_みんなの盾 = 2,
			id03_天賦の才 = 3,
			id04_勇気ある待った = 4,
			id06_守りの要 = 6,
			id08_見切りの心得 = 8,
			id14_腕力の使い方 = 14,
			id18_模範的肉体 = 18,
			id19_努力の底力 = 19,
			id20_ずるっこきんしれー = 20,
		}

		/// <summary>
		/// ウラ技の効果
		/// </summary>
		public enum UrawazaTypeId
		{
			/// <summary>
			/// Starts at 1 and counts up by one to 8; each UrawazaDefDic key equals the value of
			/// the effect it maps to, and 0 has no member, matching ID 0 meaning no Urawaza.
			/// </summary>
			HealSelf = 1,
			HealTeam,
			Critical100SelfOneTurn,
			Critical100TeamOneTurn,
			CriticalUp2SelfDuringCombo,
			CriticalUp10SelfDuringCombo,
			AttackUp10SelfDuringCombo,
			AttackUp5TeamDuringCombo,
		}

		/// <summary>
		/// ウラ技の定義：効果と、盤上に必要な駒（成った駒も数える）
		/// </summary>
		public class UrawazaDef
		{
			public UrawazaTypeId urawazaTypeId;
			public KomaType[] komaTypes;

			/// <summary>
			/// params lets a definition list its pieces inline; with none given, komaTypes is an
			/// empty array rather than null.
			/// </summary>
			public UrawazaDef(UrawazaTypeId urawazaTypeId, params KomaType[] komaTypes)
			{
				this.urawazaTypeId = urawazaTypeId;
				this.komaTypes = komaTypes;
			}
		}

		/// <summary>
		/// ウラ技 ID → 定義。ID 0 はウラ技なし
		/// </summary>
		public static readonly Dictionary<int, UrawazaDef> UrawazaDefDic = new Dictionary<int, UrawazaDef>
		{
			{ 1, new UrawazaDef(UrawazaTypeId.HealSelf, KomaType.KIN) },
			{ 2, new UrawazaDef(UrawazaTypeId.HealTeam, KomaType.KIN, KomaType.GIN) },
			{ 3, new UrawazaDef(UrawazaTypeId.Critical100SelfOneTurn, KomaType.HISYA) },
			{ 4, new UrawazaDef(UrawazaTypeId.Critical100TeamOneTurn, KomaType.HISYA, KomaType.KAKU) },
			{ 5, new UrawazaDef(UrawazaTypeId.CriticalUp2SelfDuringCombo, KomaType.FU) },
			{ 6, new UrawazaDef(UrawazaTypeId.CriticalUp10SelfDuringCombo, KomaType.KEIMA) },
			{ 7, new UrawazaDef(UrawazaTypeId.AttackUp10SelfDuringCombo, KomaType.KYOUSYA) },
			{ 8, new UrawazaDef(UrawazaTypeId.AttackUp5TeamDuringCombo, KomaType.KAKU) },
		};

		/// <summary>
		/// すばやさレベルの境目（パーティのすばやさ合計がこの値以下ならそのレベル）。
		/// 全部を超えると配列の長さがレベルになる
		/// </summary>
		public static readonly int[] SpeedLevelDefArray = { 40, 80, 120, 160 };

		/// <summary>
		/// すばやさレベル別の [Excellent, Good] の秒数。行数は SpeedLevelDefArray の長さ + 1
		/// </summary>
		public static readonly float[,] SpeedTimeDefArray =
		{
			{ 3f, 5f },
			{ 4f, 6f },
			{ 5f, 7f },
			{ 6f, 8f },
			{ 7f, 9f },
		};

		/// <summary>会心の一撃のダメージ倍率</summary>
		public const float CRITICAL_MULTIPLIER = 1.5f;

		/// <summary>エフェクトの最大表示秒数</summary>
		public const float EFFECT_MAX_LIFE = 10f;

		/// <summary>駒が元の位置にもどる秒数</summary>
		public const float KOMA_RETURN_TIME = 0.2f;

		/// <summary>バトルボイスの再生前の待ち秒数</summary>
		public const float VOICE_DELAY_TIME = 0.1f;

		/// <summary>
		/// キャラクタ ID → バトルボイスのベース名（"&lt;ベース名&gt;_battle_&lt;種類&gt;"）。0 は使わない
		/// </summary>
		public static readonly string[] VOICE_FILENAME = { "", "0001", "0002", "0003", "0004", "0005", "0006" };

		/// <summary>バトル中断データ</summary>
		public const string RESUME_FILENAME = "battle_resume.dat";

		/// <summary>コンティニュー用に取っておく中断データ</summary>
		public const string RESUME_FILENAME_FOR_CONTINUE = "battle_resume_for_continue.dat";

		/// <summary>属性 → みたま枠の画像名</summary>
		public static readonly Dictionary<ConstCommon.AttrType, string> MitamaAttrFrameDic = new Dictionary<ConstCommon.AttrType, string>
		{
			{ ConstCommon.AttrType.None, "frame_mu" },
			{ ConstCommon.AttrType.Sin,  "frame_sin" },
			{ ConstCommon.AttrType.Gi,   "frame_gi" },
			{ ConstCommon.AttrType.Tai,  "frame_tai" },
			{ ConstCommon.AttrType.All,  "frame_zen" },
		};

		/// <summary>属性 → 属性アイコンの画像名</summary>
		public static readonly Dictionary<ConstCommon.AttrType, string> MitamaAttrIconDic = new Dictionary<ConstCommon.AttrType, string>
		{
			{ ConstCommon.AttrType.None, "icon_mu" },
			{ ConstCommon.AttrType.Sin,  "icon_sin" },
			{ ConstCommon.AttrType.Gi,   "icon_gi" },
			{ ConstCommon.AttrType.Tai,  "icon_tai" },
			{ ConstCommon.AttrType.All,  "icon_zen" },
		};
	}
}
