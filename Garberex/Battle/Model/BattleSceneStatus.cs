/*
 * Holds the battle scene's state as plain fields, with two derived queries.
 */
using System.Collections.Generic;
using Garberex.Battle;
using Garberex.Connection.Model;
using static Garberex.Connection.Model.Common.Party;
using Garberex.Connection.Service;

namespace Garberex.Battle.Model
{
public class BattleSceneStatus
{
  public QuestStart questStart;
  public int currentRound;
  public MitamaUnitStatus[] mitamaUnitStatusArray;
  public int rawComboCounter;
  public List<BuffEntity> playerTeamBuffList;
  public Member[] partyMemberArray;
  public List<QuestEndService.QuestAction> questActionList;
  public int numOfDropItems;
  public int numOfDropMitamas;
  public int numOfCoins;  // 勝利時にもらったコインの合計

  public int getCurrentCombo()
  {
    // The raw counter runs one ahead of the combo shown: 3 gives 2, and 1 or less gives 0.
    if (this.rawComboCounter > 1)
    {
      return this.rawComboCounter - 1;
    }

    return 0;
  }

  public bool hasAttackBoost()
  {
    // A missing quest start or boost list counts as no boost; otherwise any boost of type 1
    // returns true at once.
    if (this.questStart == null || this.questStart.boosts == null)
    {
      return false;
    }

    foreach (var boost in this.questStart.boosts)
    {
      if (boost.type == 1)
      {
        return true;
      }
    }

    return false;
  }
}
}
