/*
 * Carries the attacker, attribute, attack value, effect names and damage multipliers for one
 * attack between the methods that perform and receive it. Both constructors start the two
 * multipliers at 1.0; only the first one sets the attribute, value and damage type.
 */
using UnityEngine;
using Garberex.Const;

namespace Garberex.Battle
{
	/// <summary>
	/// 「攻撃」に関わる処理に対して受け渡すユーティリティクラス
	/// </summary>
	public class BattleAttackInfo
	{
		public BattleMitamaUnit attackerUnit;
		public ConstCommon.AttrType attackerAttr;
		public int attackValue;
		public bool isSpecial;
		public bool isDefenseIgnored;
		public bool isSacrificeDamage;

		public DamageType damageType;
		public string effectPrefabName;
		public string seName;

		public float speedDamageMultiplier;
		public float blockingDamageMultiplier;

		/// <summary>
		/// Neither constructor sets this, so it starts at 0.
		/// </summary>
		public int dealtDamage;

		public enum DamageType
		{
			Normal,
			CurrentHpRate,
			MaxHpRate,
		}

		public BattleAttackInfo(
			BattleMitamaUnit attackerUnit,
			ConstCommon.AttrType attackerAttr,
			int attackValue = 0,
			bool isDefenseIgnored = false,
			string effectPrefabName = null,
			string seName = null,
			bool isSpecial = false)
		{
			this.attackerUnit = attackerUnit;
			this.attackerAttr = attackerAttr;
			this.attackValue = attackValue;
			this.isDefenseIgnored = isDefenseIgnored;
			this.effectPrefabName = effectPrefabName;
			this.seName = seName;
			this.isSpecial = isSpecial;
			this.damageType = DamageType.Normal;
			this.speedDamageMultiplier = 1.0f;
			this.blockingDamageMultiplier = 1.0f;
		}

		/// <summary>
		/// Leaves attackerAttr, attackValue and isDefenseIgnored at their defaults; damageType
		/// still reads Normal because Normal is the enum's first member.
		/// </summary>
		public BattleAttackInfo(
			BattleMitamaUnit attackerUnit,
			string effectPrefabName = null,
			string seName= null,
			bool isSpecial = false)
		{
			this.attackerUnit = attackerUnit;
			this.effectPrefabName = effectPrefabName;
			this.seName = seName;
			this.isSpecial = isSpecial;
			this.speedDamageMultiplier = 1.0f;
			this.blockingDamageMultiplier = 1.0f;
		}

	}

}
