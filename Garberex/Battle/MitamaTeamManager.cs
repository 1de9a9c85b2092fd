/*
 * Manages one side's array of battle units and holds a reference to the opposing team. It filters
 * units by life or attribute, spreads buffs, heals and revives over them, sums the damage they
 * received, and orders lists for targeting. Buff icon refreshes are requested with buffUpdated and
 * carried out at most once per frame in Update. Subclasses must supply seekAttackTarget, and
 * MitamaTeamManagerGeneric gives each subclass type one static Instance, set in Awake and cleared
 * in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using Garberex.Audio;
using Garberex.Battle;
using Garberex.Battle.Effect;
using Garberex.Const;
using Garberex.Utility.NotEditor;
using UnityEngine;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Battle
{
public abstract class MitamaTeamManager : MonoBehaviour
{
  public MitamaTeamManager opponentTeamManager;

  public BuffManager buffManager;
  private bool isBuffUpdated;   // フレームごとの処理に回しています

  /// <summary>
  /// A subclass must set this before the collection, buff and heal members are called; only
  /// getMitamaWithIndex checks it for null.
  /// </summary>
  public BattleMitamaUnit[] mitamaUnitArray { get; protected set; }

  public BattleMitamaUnit getMitamaWithIndex(int index)
  {
    if (this.mitamaUnitArray == null)
    {
      Debug.Log("mitamaUnitArray はまだ初期化されていません");
      return null;
    }

    if (index < 0 || index >= this.mitamaUnitArray.Length)
    {
      Debug.LogWarning("index の値が不正です: " + index);
      return null;
    }

    return this.mitamaUnitArray[index];
  }

  public void buffUpdated()
  {
    this.isBuffUpdated = true;
  }

  private void Update()
  {
    // Many buffUpdated calls within one frame collapse into a single icon refresh.
    if (this.isBuffUpdated)
    {
      this.updateBuffIcons();
      this.isBuffUpdated = false;
    }
  }

  protected virtual void updateBuffIcons()
  {
    Debug.Log("バフアイコンを更新します");
    foreach (var mitama in this.mitamaUnitArray)
    {
      mitama.buffIconsCtrl.showActiveIcons();
    }
    // The second pass starts only after every unit has shown its active icons.
    foreach (var mitama in this.mitamaUnitArray)
    {
      mitama.buffIconsCtrl.showScapegoatDamageIconIfActive();
      mitama.buffIconsCtrl.alignIcons();
    }
  }

  // 攻撃が終了したら、その攻撃の中でこのチームが受けたダメージ情報を消してください
  public void clearReceivedAttackInfo()
  {
    foreach (var mitama in this.mitamaUnitArray)
    {
      mitama.clearReceivedAttackInfo();
    }
  }

  /// <summary>
  /// Sums dealtDamage over every unit's received attack records, dead units included, so the total
  /// covers everything recorded since the last clearReceivedAttackInfo.
  /// </summary>
  public int collectDealtDamage()
  {
    int sumDealtDamage = 0;
    foreach (var mitama in this.mitamaUnitArray)
    {
      foreach (var attackInfo in mitama.receivedAttackInfoList)
      {
        sumDealtDamage += attackInfo.dealtDamage;
      }
    }

    return sumDealtDamage;
  }

  public void updateBuff(bool isDuringCombo = false)
  {
    // Team-wide buffs expire first, then each unit's own buffs, dead units included.
    this.buffManager.updateExpire(isDuringCombo);

    foreach (var mitama in this.mitamaUnitArray)
    {
      mitama.buffManager.updateExpire(isDuringCombo);
    }
  }

  public List<BattleMitamaUnit> collectLivingMitamaUnitList(bool isCheckHpEnabled = false)
  {
    if (isCheckHpEnabled)
    {
      // Filters by currentHP > 0 instead of by the isDead flag, so the two modes return different
      // units whenever the flag and the HP disagree.
      return this.mitamaUnitArray.Where(mitamaUnit => mitamaUnit.currentHP > 0).ToList();
    }
    else
    {
      return this.mitamaUnitArray.Where(mitamaUnit => !mitamaUnit.isDead).ToList();
    }
  }

  public List<BattleMitamaUnit> collectDeadMitamaUnitList()
  {
    return this.mitamaUnitArray.Where(mitamaUnit => mitamaUnit.isDead == true).ToList();
  }

  public List<BattleMitamaUnit> collectSpecificAttrMitamaUnitList(ConstCommon.AttrType attrType)
  {
    // All returns every living unit regardless of attribute.
    if (attrType == ConstCommon.AttrType.All)
    {
      return this.collectLivingMitamaUnitList();
    }

    return this.mitamaUnitArray.Where(mitamaUnit => !mitamaUnit.isDead && mitamaUnit.attr == attrType).ToList();
  }

  public void addTurnBuff(BattleMitamaUnit sourceMitamaUnit, BuffType buffType, float buffValue1, int turnNum, string effectPrefabName, float buffValue2 = 0, BattleMitamaUnit exceptionMitamaUnit = null, float probabilityPercentage = 100.0f)
  {
    var mitamaUnitList = this.collectLivingMitamaUnitList();
    foreach (var mitamaUnit in mitamaUnitList)
    {
      if (mitamaUnit == exceptionMitamaUnit)
      {
        continue;
      }

      // Each target rolls separately. With the default of 100, every living unit except the
      // excluded one gets the buff, and a failed roll shows a miss at that unit.
      var ret = BattleUtil.CheckIfGotChance(probabilityPercentage);
      if (ret)
      {
        mitamaUnit.buffManager.addTurnBuff(sourceMitamaUnit, buffType, buffValue1, turnNum, effectPrefabName, buffValue2);
      }
      else
      {
        BattleEffectManager.Instance.showMiss(mitamaUnit.transform.position);
      }
    }
  }

  public void addComboBuff(BattleMitamaUnit sourceMitamaUnit, BuffType buffType, float buffValue1, string effectPrefabName, float buffValue2 = 0)
  {
    var mitamaUnitList = this.collectLivingMitamaUnitList();
    foreach (var mitamaUnit in mitamaUnitList)
    {
      mitamaUnit.buffManager.addComboBuff(sourceMitamaUnit, buffType, buffValue1, effectPrefabName, buffValue2);
    }
  }

  public void addTokugiBuff(BattleMitamaUnit sourceMitamaUnit, BuffType buffType, float buffValue1, int turnNum = 0, float buffValue2 = 0)
  {
    // Unlike the turn and combo buffs, this goes to every unit, dead ones included, with no chance
    // roll.
    foreach (var mitama in this.mitamaUnitArray)
    {
      mitama.buffManager.addTokugiBuff(sourceMitamaUnit, buffType, buffValue1, turnNum, buffValue2);
    }
  }

  public Dictionary<BattleMitamaUnit, float> collectMitamaWithSpecificBuffDic(BuffType buffType)
  {
    var retDic = new Dictionary<BattleMitamaUnit, float>();

    var livingMitamaList = this.collectLivingMitamaUnitList();
    foreach (var mitama in livingMitamaList)
    {
      float totMitamaPowerRate = mitama.buffManager.calcSummedBuffValue(buffType);
      // Units whose buffs of this type sum to zero are left out, so an empty dictionary means no
      // living unit carries a net value.
      if (totMitamaPowerRate != 0.0f)
      {
        retDic.Add(mitama, totMitamaPowerRate);
      }
    }

    return retDic;
  }

  public void heal(int value, BattleMitamaUnit exceptionalMitamaUnit = null)
  {
    var livingMitamaList = this.collectLivingMitamaUnitList();
    foreach (var mitama in livingMitamaList)
    {
      if (mitama == exceptionalMitamaUnit)
      {
        continue;
      }

      mitama.heal(value);
    }
  }

  public void healByRate(float percentage, BattleMitamaUnit exceptionalMitamaUnit = null)
  {
    var livingMitamaList = this.collectLivingMitamaUnitList();
    foreach (var mitama in livingMitamaList)
    {
      if (mitama == exceptionalMitamaUnit)
      {
        continue;
      }

      mitama.healByRate(percentage);
    }
  }

  /// <summary>
  /// Every unit is touched: dead ones go through revive with 1.0, and living ones go through
  /// healByRate with 5.0.
  /// </summary>
  public void healForRoundClear()
  {
    foreach (var mitama in mitamaUnitArray)
    {
      if (mitama.isDead)
      {
        mitama.revive(1.0f);
      }
      else
      {
        mitama.healByRate(5.0f);
      }
    }
  }

  public void reviveAll(float hpPercentage = 100)
  {
    foreach (var mitama in this.mitamaUnitArray)
    {
      if (mitama.isDead)
      {
        mitama.revive(hpPercentage);
      }
    }
  }

  public virtual void confirmDead()
  {
    var mitamaList = this.collectLivingMitamaUnitList();

    bool isJingSoundPlayed = false;

    foreach (var mitama in mitamaList)
    {
      // The OR keeps the flag true once any unit reports true, so the sound below plays once no
      // matter how many units report it.
      isJingSoundPlayed |= mitama.confirmDeadAndRecovery();
    }

    if (isJingSoundPlayed)
    {
      AudioManager.Instance.playSE("se24_enemy_break", 0f);
    }
  }

  /// <summary>
  /// Sorts ascending by hpRate, with ties broken by ascending currentHP. Rates of 0.3 and 0.5 put
  /// the 0.3 unit first, and two units at 0.5 with 40 and 90 HP put the 40 HP unit first.
  /// </summary>
  private static int CompareByLowHpRate(BattleMitamaUnit a, BattleMitamaUnit b)
  {
    if (a.hpRate > b.hpRate)
    {
      return 1;
    }
    else if (a.hpRate < b.hpRate)
    {
      return -1;
    }

    if (a.currentHP > b.currentHP)
    {
      return 1;
    }
    else if (a.currentHP < b.currentHP)
    {
      return -1;
    }

    return 0;
  }

  /// <summary>
  /// Sorts ascending by defense, with ties broken by ascending hpRate.
  /// </summary>
  private static int CompareByDefenseAscLowHpRate(BattleMitamaUnit a, BattleMitamaUnit b)
  {
    if (a.defense > b.defense)
    {
      return 1;
    }
    else if (a.defense < b.defense)
    {
      return -1;
    }

    if (a.hpRate > b.hpRate)
    {
      return 1;
    }
    else if (a.hpRate < b.hpRate)
    {
      return -1;
    }

    return 0;
  }

  // 「強い属性でHP割合(高)」でソートしなくてはいけない。
  private static int CompareByAttrEvalAscHighHpRate(BattleMitamaUnit a, BattleMitamaUnit b)
  {
    // 属性
    if (a.attrEval > b.attrEval)
    {
      return 1;
    }
    else if (a.attrEval < b.attrEval)
    {
      return -1;
    }

    // HP割合
    if (a.hpRate > b.hpRate)
    {
      // Within the same attrEval the higher hpRate comes first, the reverse of the low-HP
      // comparator below.
      return -1;
    }
    else if (a.hpRate < b.hpRate)
    {
      return 1;
    }

    return 0;
  }

  // 「強い属性でHP割合(低)」でソートしなくてはいけない。
  private static int CompareByAttrEvalAscLowHpRate(BattleMitamaUnit a, BattleMitamaUnit b)
  {
    // 属性
    if (a.attrEval > b.attrEval)
    {
      return 1;
    }
    else if (a.attrEval < b.attrEval)
    {
      return -1;
    }

    // HP割合
    if (a.hpRate > b.hpRate)
    {
      // Ties on attrEval fall back to ascending hpRate.
      return 1;
    }
    else if (a.hpRate < b.hpRate)
    {
      return -1;
    }

    return 0;
  }

  public List<BattleMitamaUnit> sortByLowHpRate(List<BattleMitamaUnit> mitamaUnitList)
  {
    // List.Sort works in place and is not stable, so the caller's own list is reordered and equal
    // units may swap places.
    mitamaUnitList.Sort(CompareByLowHpRate);
    return mitamaUnitList;
  }

  public List<BattleMitamaUnit> sortByLowDefense(List<BattleMitamaUnit> mitamaUnitList)
  {
    mitamaUnitList.Sort(CompareByDefenseAscLowHpRate);
    return mitamaUnitList;
  }

  protected List<BattleMitamaUnit> evalStrongAttr(List<BattleMitamaUnit> mitamaUnitList, ConstCommon.AttrType attrType)
  {
    // Writes attrEval onto each unit: 1 when its attribute is the StrongAttrType entry for
    // attrType, 3 when it is the WeakAttrType entry, and 2 otherwise. The value stays on the unit
    // after sorting.
    foreach (var mitamaUnit in mitamaUnitList)
    {
      if (ConstCommon.StrongAttrType.ContainsKey(attrType) && ConstCommon.StrongAttrType[attrType] == mitamaUnit.attr)
      {
        mitamaUnit.attrEval = 1;
      }
      else if (ConstCommon.WeakAttrType.ContainsKey(attrType) && ConstCommon.WeakAttrType[attrType] == mitamaUnit.attr)
      {
        mitamaUnit.attrEval = 3;
      }
      else
      {
        mitamaUnit.attrEval = 2;
      }
    }

    return mitamaUnitList;
  }


  public List<BattleMitamaUnit> sortByStrongAttrHighHpRate(List<BattleMitamaUnit> mitamaUnitList, ConstCommon.AttrType attrType)
  {
    mitamaUnitList = this.evalStrongAttr(mitamaUnitList, attrType);
    // Ascending attrEval puts units rated 1 first, and each group is ordered by descending hpRate.
    mitamaUnitList.Sort(CompareByAttrEvalAscHighHpRate);

    return mitamaUnitList;
  }

  public List<BattleMitamaUnit> sortByStrongAttrLowHpRate(List<BattleMitamaUnit> mitamaUnitList, ConstCommon.AttrType attrType)
  {
    mitamaUnitList = this.evalStrongAttr(mitamaUnitList, attrType);
    // Uses the same grouping, but each attrEval group is ordered by ascending hpRate.
    mitamaUnitList.Sort(CompareByAttrEvalAscLowHpRate);

    return mitamaUnitList;
  }

  // このクラスではインスタンス生成ができないので、継承してもらう必要があります
  public abstract BattleMitamaUnit seekAttackTarget(BattleMitamaUnit attackerUnit);
}

public abstract class MitamaTeamManagerGeneric<T> : MitamaTeamManager where T : MitamaTeamManager
{
  /// <summary>
  /// Each closed generic type has its own static field, so each T gets its own instance slot.
  /// </summary>
  private static T _instance;
  public static T Instance
  {
    get
    {
      return MitamaTeamManagerGeneric<T>._instance;
    }
  }

  public virtual void Awake()
  {
    if (MitamaTeamManagerGeneric<T>._instance != null)
    {
      // A second Awake only logs an error, and the assignment below still replaces the earlier
      // instance.
      Debug.LogError("MitamaTeamManager がすでに一つある状態で Awake がきました");
    }

    // The cast goes through object because this is not statically a T, and it throws if the
    // subclass is not T.
    MitamaTeamManagerGeneric<T>._instance = (T)(object)this;
  }

  public virtual void OnDestroy()
  {
    Debug.Log(typeof(T).FullName + ".OnDestroy()");
    // The slot is cleared unconditionally, even if this object is not the one stored.
    MitamaTeamManagerGeneric<T>._instance = null;
  }
}
}
