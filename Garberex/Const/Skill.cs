/*
 * Defines SpecialAttackTypeId, whose values match the numeric MitamaSkill.type starting at 1, so
 * each member's position in the list fixes its number.
 */
namespace Garberex.Const
{
	/// <summary>
	/// スキルの定数
	/// </summary>
	public static class Skill
	{
		/// <summary>
		/// 必殺技の種類。MitamaSkill.type の数値がそのまま入る（1 から）
		/// </summary>
		public enum SpecialAttackTypeId
		{
			/// <summary>
			/// Later members take consecutive numbers from here. Inserting, removing or reordering
			/// any member shifts every value after it and breaks the match with stored type
			/// numbers.
			/// </summary>
			SingleDamageWithArgs = 1,
			/// <summary>
			/// Example: this member is 2, one past SingleDamageWithArgs.
			/// </summary>
			SingleDamageAttackTimesAttrType,
			SingleDamageMaxHpPercentage,
			SingleDamageCurrentHpPercentage,
			SingleDefenseZeroAttackTimesAttrType,
			MultipleDamageWithArgs,
			MultipleDamageAttackTimesAttrType,
			SingleDamageAttackTimesIgnoreAttrType,
			MultipleDamageAttackTimesIgnoreAttrType,
			SingleDamageDefenseZeroAttackTimesIgnoreAttrType,
			SingleDamageAttackRateTimesWithArgs,
			TurnBuffReflectDamageAttack,
			TurnBuffReflectZeroDamageAttack,
			SingleReflectedWithArgs,
			MultipleReflectedWithArgs,
			TurnBuffReduceDamage,
			TurnBuffReduceDamageTeam,
			TurnBuffNoDamage,
			TurnBuffNoDamageTeam,
			TurnBuffDamageSacrifice,
			SingleMinHpRateHealWithArgs,
			SingleMinHpRateHealByRate,
			SingleMinHpRateHealToRate,
			TeamHealWithArgs,
			TeamHealByRate,
			TeamHealToRate,
			DeadSingleRevive,
			TeamGaugeFixValue,
			SingleCriticalBuff,
			TeamCriticalBuff,
			SingleEvasionBuff,
			TeamEvasionBuff,
			EnemyTeamLevel1DownWithArgs,
			EnemyTeamLevel2DownWithArgs,
			SingleLevel1UpWithProbability,
			SingleLevel2UpWithProbability,
			TeamLevel1UpWithProbability,
			TeamLevel2UpWithProbability,
			TeamAttrLevel1UpWithProbability,
			TeamAttrLevel2UpWithProbability,
			SingleDamageReflectedRecovery,
			SingleDamageAttackTimesReflectedRecovery,
			SingleDamageReflectedTeamRecovery,
			SingleDamageAttackTimesReflectedTeamRecovery,
			SingleDamageAndSingleLevel1DownWithProbability,
			SingleDamageAndSingleLevel2DownWithProbability,
			SingleDamageAndSingleLevel1UpWithProbability,
			SingleDamageAndSingleLevel2UpWithProbability,
			SingleDamageAndTeamLevel1UpWithProbability,
			SingleDamageAndTeamLevel2UpWithProbability,
			SingleRepeatRecoveryAfterReceiveDamage,
			SingleRepeatRecoveryBeforeReceiveDamage,
			TeamRepeatRecoveryAfterReceiveDamage,
			TeamRepeatRecoveryBeforeReceiveDamage,
			ReviveAndRevive,
			SingleReduceHpToTeamHeal,
			SingleReduceHpToTeamHealAndLevelUp,
			/// <summary>
			/// Last member, numbered 58; a type number above 58 or below 1 has no name in this
			/// enum.
			/// </summary>
			SingleReduceHpToTeamDeadRevive,
		}
	}
}
