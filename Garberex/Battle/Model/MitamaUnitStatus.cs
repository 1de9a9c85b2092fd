/*
 * A plain per-unit record of hit points, buffs and two special counters.
 */
using System.Collections.Generic;
using Garberex.Battle;

namespace Garberex.Battle.Model
{
public class MitamaUnitStatus
{
  public int currentHP;
  public int maxHP;
  public List<BuffEntity> buffList;
  public int currentSpecialCounter1;
  public int currentSpecialCounter2;
}
}
