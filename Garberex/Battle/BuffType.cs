/*
 * Names each kind of buff; the sections separate kinds whose values are added, ability levels,
 * multiplied factors, turn effects and tokugi effects.
 */
namespace Garberex.Battle
{
	/// <summary>
	/// バフの種類
	/// </summary>
	public enum BuffType
	{
		/// <summary>
		/// None is 0, the default value of any BuffType field left unset.
		/// </summary>
		None,

		// 上昇値（合計して使う）
		AttackUp,
		CriticalUp,
		EvasionUp,
		NoCriticalEvasionUp,
		ReduceDamage,
		ReduceSpecialCounter,
		AddGoodTime,
		AddExcellentTime,

		// 能力レベル（-2 〜 +2）
		AttackLevel,
		DefenseLevel,
		CriticalLevel,
		EvasionLevel,
		SpeedLevel,

		// 倍率（掛けて使う）
		AttackMutiplier,
		DefenseMultiplier,
		SpecialDamageMultiplier,
		BuffMultiplier,

		// ターン効果
		NoDamage,
		CounterAttack,
		CounterAttackWithNoReceiveDamage,
		SacrificeDamage,
		ReviveSelf,
		AfterRecoveryByEnemyAttackValue,
		AfterRecoveryAllByEnemyAttackValue,
		BeforeRecoveryByEnemyAttackValue,
		BeforeRecoveryAllByEnemyAttackValue,

		// 特技
		Retry,
		HighHpTarget,
		VoidBuff,
	}
}
