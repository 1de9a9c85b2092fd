using System.Collections.Generic;
using Garberex.Connection.Model;
using Garberex.Data.Battle;

namespace Garberex.Data
{
	/// <summary>
	/// バトルチュートリアル用データ（tutorial.unity3d の battle_tutorial.json）
	/// </summary>
	public class BattleTutorialData
	{
		/// <summary>チュートリアル戦闘の相手とパーティ</summary>
		public QuestStart questStart;

		/// <summary>チュートリアル戦闘で順に出す棋譜（no で演出が決まる）</summary>
		public Kifu[] kifus;

		/// <summary>「駒の動き」の最初に繰り返す、駒を取る見本（komas の id 2 が id 1 を取る）</summary>
		public Kifu[] intro_demo_kifus;

		/// <summary>解説のサブステート名 → 盤面</summary>
		public Dictionary<string, Kifu> learning_kifu_dic;
	}
}
