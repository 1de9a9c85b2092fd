/*
 * Maps a tokugi id to the buffs it grants and passes each buff to a team manager, together with
 * the unit that owns the tokugi. applyTokugiBuff is a single switch. Every case except id20 adds
 * buffs only when isPlayerTeam is true and does nothing for the enemy side. Some cases call the
 * team manager's addTokugiBuff and others call its buffManager directly. None logs a message, and
 * any id without a case logs an error and adds nothing.
 */
using UnityEngine;
using Garberex.Const;

namespace Garberex.Battle
{
    public class TokugiManager
    {
        /// <summary>
        /// Both managers are fixed at construction; only id20 uses the enemy one.
        /// </summary>
        private MitamaTeamManager playerTeamManager;
        private MitamaTeamManager enemyTeamManager;

        public TokugiManager(MitamaTeamManager playerTeamManager, MitamaTeamManager enemyTeamManager)
        {
            this.playerTeamManager = playerTeamManager;
            this.enemyTeamManager = enemyTeamManager;
        }

        /// <summary>
        /// sourceMitama is passed unchanged to every buff, and isPlayerTeam chooses the side.
        /// </summary>
        public void applyTokugiBuff(ConstBattle.TokugiId tokugiId, bool isPlayerTeam, BattleMitamaUnit sourceMitama)
        {
            switch (tokugiId)
            {
                case ConstBattle.TokugiId.None:
                    Debug.Log("特技の指定はありません");
                    break;
                case ConstBattle.TokugiId.id01_みんなの力:
                    if (isPlayerTeam)
                    {
                        // Two separate buffs, each given 1.2 as its third argument, so the attack
                        // and defence entries are added independently.
                        playerTeamManager.addTokugiBuff(sourceMitama, BuffType.AttackMutiplier, 1.2f, 0, 0);
                        playerTeamManager.addTokugiBuff(sourceMitama, BuffType.DefenseMultiplier, 1.2f, 0, 0);
                    }
                    break;
                case ConstBattle.TokugiId.id02_みんなの盾:
                    if (isPlayerTeam)
                    {
                        playerTeamManager.addTokugiBuff(sourceMitama, BuffType.DefenseMultiplier, 1.3f, 0, 0);
                    }
                    break;
                case ConstBattle.TokugiId.id03_天賦の才:
                    if (isPlayerTeam)
                    {
                        playerTeamManager.addTokugiBuff(sourceMitama, BuffType.ReduceSpecialCounter, 1.0f, 0, 0);
                    }
                    break;
                case ConstBattle.TokugiId.id04_勇気ある待った:
                    if (isPlayerTeam)
                    {
                        // Unlike the multiplier cases, the third argument here is 0 and 5 goes in
                        // the fourth argument.
                        playerTeamManager.buffManager.addTokugiBuff(sourceMitama, BuffType.Retry, 0, 5, 0);
                    }
                    break;
                case ConstBattle.TokugiId.id06_守りの要:
                    if (isPlayerTeam)
                    {
                        // Both buffs, 8.0 and 2.0, go to buffManager rather than through the team
                        // manager's own addTokugiBuff.
                        playerTeamManager.buffManager.addTokugiBuff(sourceMitama, BuffType.AddGoodTime, 8.0f, 0, 0);
                        playerTeamManager.buffManager.addTokugiBuff(sourceMitama, BuffType.AddExcellentTime, 2.0f, 0, 0);
                    }
                    break;
                case ConstBattle.TokugiId.id08_見切りの心得:
                    if (isPlayerTeam)
                    {
                        playerTeamManager.addTokugiBuff(sourceMitama, BuffType.NoCriticalEvasionUp, 5, 0, 0);
                    }
                    break;
                case ConstBattle.TokugiId.id14_腕力の使い方:
                    if (isPlayerTeam)
                    {
                        playerTeamManager.addTokugiBuff(sourceMitama, BuffType.SpecialDamageMultiplier, 1.5f, 0, 0);
                    }
                    break;
                case ConstBattle.TokugiId.id18_模範的肉体:
                    if (isPlayerTeam)
                    {
                        // This buff carries no values; all three numeric arguments are 0.
                        playerTeamManager.buffManager.addTokugiBuff(sourceMitama, BuffType.HighHpTarget, 0, 0, 0);
                    }
                    break;
                case ConstBattle.TokugiId.id19_努力の底力:
                    if (isPlayerTeam)
                    {
                        playerTeamManager.addTokugiBuff(sourceMitama, BuffType.BuffMultiplier, 1.4f, 0, 0);
                    }
                    break;
                case ConstBattle.TokugiId.id20_ずるっこきんしれー:
                    if (isPlayerTeam)
                    {
                        // The only case with an enemy branch: VoidBuff goes to whichever side is
                        // named.
                        playerTeamManager.addTokugiBuff(sourceMitama, BuffType.VoidBuff, 0, 0, 0);
                    }
                    else
                    {
                        enemyTeamManager.addTokugiBuff(sourceMitama, BuffType.VoidBuff, 0, 0, 0);
                    }
                    break;
                default:
                    // Any id without a case lands here, so an enum value added without a case
                    // applies nothing.
                    Debug.LogError("未実装の特技です: " + tokugiId);
                    break;
            }
        }
    }
}
