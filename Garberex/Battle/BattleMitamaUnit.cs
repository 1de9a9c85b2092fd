/*
 * Provides the abstract Unity component for one battle unit. Its effective stats are built from
 * abstract raw values that subclasses supply, adjusted by the shared BuffManager. attackTarget
 * builds the outgoing attack info, applies heals on the opponent side, then hands off to the
 * subclass through startAttack, and attackMultipleTargetsCR chains these attacks one target at a
 * time. receiveAttackCR turns one incoming attack into redirection, counter, shield, dodge or
 * damage, then updates HP and voices and appends to receivedAttackInfoList. confirmDeadAndRecovery
 * later reads that list for after-attack heals, and clearReceivedAttackInfo empties it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Garberex.Scene;
using Garberex.Utility;
using Garberex.Utility.Delegate;
using Garberex.Audio;

using Garberex.Battle.Effect;
using Garberex.Battle.Onboard;

using Garberex.Const;

using Debug = Garberex.Utility.NotEditor.Debug;
using AttrType = Garberex.Const.ConstCommon.AttrType;

namespace Garberex.Battle {
  public abstract class BattleMitamaUnit : MonoBehaviour {
    [SerializeField]
    public BaseBuffIconsCtrl buffIconsCtrl;
    /// <summary>
    /// Every derived stat getter and every damage step reads this, so it must be assigned before
    /// any of them run.
    /// </summary>
    public BuffManager buffManager;
    public int attrEval;

    public abstract string mitamaName { get; }

    public abstract int currentHP { get; protected set; }

    public abstract int maxHP { get; protected set; }

    public abstract AttrType attr { get; }

    public abstract int rawAttack { get; }
    public abstract int rawDefense { get; }
    public abstract float rawEvasion { get; }
    public abstract float rawCritical { get; }

    public abstract int rawSpeed { get; }

    /// <summary>
    /// Multiplied into attack together with the buff multipliers, so the default of 1 leaves the
    /// raw attack unchanged.
    /// </summary>
    public float attackBoostMultiplier = 1.0f;

    /// <summary>
    /// receiveAttackCR appends each incoming attack before the dodge and shield checks, so misses
    /// are recorded too. confirmDeadAndRecovery sums their attackValue, and clearReceivedAttackInfo
    /// empties the list. The Capacity of 4 is only an initial size.
    /// </summary>
    public List<BattleAttackInfo> receivedAttackInfoList = new List<BattleAttackInfo>() { Capacity = 4 };

    /// <summary>
    /// Holds one entry per counter buff whose chance roll succeeded on an incoming attack. It is
    /// cleared with receivedAttackInfoList.
    /// </summary>
    public    List<CounterInfo> activatedCounterBuffList = new List<CounterInfo>() { Capacity = 4 };

    /// <summary>
    /// Multiplicative buffs are applied first, then AttackUp adds a percentage of that product.
    /// Example: rawAttack 100 × 1 × 1.2 × 1 = 120, and AttackUp 10 adds 12, giving 132 after the
    /// floor.
    /// </summary>
    public     int attack {
      get {
        // 倍率バフの計算は面倒なので最初に計算する
        var attack = (float) rawAttack * attackBoostMultiplier * buffManager.calcMultipliedBuffValue(BuffType.AttackMutiplier) * buffManager.getParameterLevelMultiplier(BuffType.AttackLevel);

        // 加算バフの計算は上に足す
        attack += buffManager.calcSummedBuffValue(BuffType.AttackUp) * attack * 0.01f;

        Debug.Log(string.Format("name: {0}, rawAttack: {1}, attack: {2}", this.mitamaName, this.rawAttack, attack));

        return (int) Mathf.Floor(attack);
      }
    }
    /// <summary>
    /// Example: rawDefense 50 × multiplier 1.2 × level 1 = 60, floored to an int.
    /// </summary>
    public     int defense {
      get {
        // 現段階では倍率バフの計算だけ
        var defense = (float) rawDefense * buffManager.calcMultipliedBuffValue(BuffType.DefenseMultiplier) * buffManager.getParameterLevelMultiplier(BuffType.DefenseLevel);
        Debug.Log(string.Format("name: {0}, rawDefense: {1}, defense: {2}", this.mitamaName, this.rawDefense, defense));

        return (int) Mathf.Floor(defense);
      }
    }
    /// <summary>
    /// Not floored, because the float is passed straight to BattleUtil.CheckIfGotChance when an
    /// attack is received. Example: (5 + EvasionUp 10 + 0) × level 1.5 = 22.5.
    /// </summary>
    public     float evasion  {
      get {
        // 常にかわし率アップ + いくらか回避 を加算していって計算するので、
        // 最後に足し切ってかける
        float evasion = (rawEvasion + buffManager.calcSummedBuffValue(BuffType.EvasionUp) + buffManager.calcSummedBuffValue(BuffType.NoCriticalEvasionUp)) * buffManager.getParameterLevelMultiplier(BuffType.EvasionLevel);
        Debug.Log(string.Format("name: {0}, rawEvasion: {1}, evasion: {2}", this.mitamaName, this.rawEvasion, evasion));

        return evasion;
      }
    }
    /// <summary>
    /// NoCriticalEvasionUp forces critical to 0 while it is present. The same buff adds evasion in
    /// the evasion getter.
    /// </summary>
    public     float critical {
      get {
        float critical = 0;
        if (!buffManager.hasBuff(BuffType.NoCriticalEvasionUp)) {
          critical = (rawCritical + buffManager.calcSummedBuffValue(BuffType.CriticalUp)) * buffManager.getParameterLevelMultiplier(BuffType.CriticalLevel);
        }

        Debug.Log(string.Format("name: {0}, rawCritical: {1}, critical: {2}", this.mitamaName, this.rawCritical, critical));

        return critical;
      }
    }

    /// <summary>
    /// Only the level multiplier applies here. Example: rawSpeed 30 × 1.5 = 45.
    /// </summary>
    public     int speed {
      get {
        var speed = rawSpeed * buffManager.getParameterLevelMultiplier(BuffType.SpeedLevel);

        return (int) Mathf.Floor(speed);
      }
    }

    public float hpRate {
      get {
        // Guards against dividing by zero when maxHP is not yet set. For HP within range the
        // result is between 0 and 1.
        if (maxHP <= 0) return 0;
        return (float) currentHP / maxHP;
      }
    }

    public bool isMoving { get; protected set; }
    public bool isAttacking { get; protected set; }
    public MitamaTeamManager teamManager { get; protected set; }

    public bool isPlayer { get; protected set; }
    public bool isDead { get; protected set; }

    public int posNum { get; protected set; }

    /// <summary>
    /// attackTarget sets this field and the callback just before startAttack, so subclass attack
    /// code can read them.
    /// </summary>
    protected BattleMitamaUnit targetUnit;
    protected Vector3 originalGlobalPos;
    protected VoidDelegate onAttackCompletedCallback;

    /// <summary>
    /// Called by confirmDeadAndRecovery on the call that marks the unit dead.
    /// </summary>
    protected abstract void vanish();

    /// <summary>
    /// Returns true only on the call where the unit newly dies. A dead unit returns false at once.
    /// A unit at 0 HP that has a ReviveSelf buff heals value1 percent of maxHP from the first such
    /// buff, consumes that buff and goes on to the after-attack heals. Example: maxHP 500 and
    /// value1 30 heal 150.
    /// </summary>
    public bool confirmDeadAndRecovery() {
      if (isDead) {
        // すでに死んでいたら、その前提なので何もしない
        return false;
      }

      if (currentHP <= 0) {
        var reviveSelfBuffEntities = buffManager.collectBuff(BuffType.ReviveSelf);
        if (reviveSelfBuffEntities.Length > 0) {
          heal(Mathf.FloorToInt(maxHP * reviveSelfBuffEntities[0].value1 * 0.01f));
          buffManager.removeBuff(reviveSelfBuffEntities[0]);
        }
        else {
          isDead = true;

          // Buffs are cleared before vanish, so a dead unit carries no buffs into later checks.
          buffManager.clear();

          vanish();
          return true;
        }
      }

      // Heals this unit by the summed buff percentage of all attack values received since the last
      // clear. Example: attacks of 80 and 120 with a buff of 25 heal floor(200 × 0.25) = 50.
      var temp = buffManager.calcSummedBuffValue(BuffType.AfterRecoveryByEnemyAttackValue);
      if (temp > 0 && receivedAttackInfoList.Count > 0) {
        var sum = 0;
        foreach (var attackInfo in receivedAttackInfoList) {
          sum += attackInfo.attackValue;
        }

        if (sum > 0) {
          heal(Mathf.FloorToInt(sum * temp * 0.01f));
        }
      }

      // Same sum as above, but the heal goes to the whole team through teamManager.
      temp = buffManager.calcSummedBuffValue(BuffType.AfterRecoveryAllByEnemyAttackValue);
      if (temp > 0 && receivedAttackInfoList.Count > 0) {
        var sum = 0;
        foreach (var attackInfo in receivedAttackInfoList) {
          sum += attackInfo.attackValue;
        }
        if (sum > 0) {
          teamManager.heal(Mathf.FloorToInt(sum * temp * 0.01f));
        }
      }

      return false;
    }

    public BattleAttackInfo attackInfo { get; private set; }

    /// <summary>
    /// If this is not called between turns, the lists keep growing and confirmDeadAndRecovery sums
    /// earlier attacks again.
    /// </summary>
    public void clearReceivedAttackInfo() {
      this.receivedAttackInfoList.Clear();
      this.activatedCounterBuffList.Clear();
    }

    /// <summary>
    /// Must run as a coroutine. Each attack waits until attackTarget's callback sets the flag,
    /// which is then reset before the next target, so a callback that never fires stalls the loop.
    /// An empty list fires callback at once. The same specificAttackInfo instance is reused for
    /// every target.
    /// </summary>
    public IEnumerator attackMultipleTargetsCR(List<BattleMitamaUnit> targetUnitList, VoidDelegate callback, BattleAttackInfo specificAttackInfo = null, float speedDamageMultiplier = 0, float blockingDamageMultiplier = 0) {
      var isSingleAttackComplete = false;
      VoidDelegate onEachAttackComplete = () => { isSingleAttackComplete = true; };

      foreach (var targetUnit in targetUnitList) {
        this.attackTarget(
          targetUnit,
          onEachAttackComplete,
          specificAttackInfo, speedDamageMultiplier, blockingDamageMultiplier
          );

        // 1体ずつ処理する
        while (!isSingleAttackComplete) yield return null;
        isSingleAttackComplete = false;
      }

      if (callback != null) {
        callback();
      }
    }

    /// <summary>
    /// Only warns when the unit is already moving, then overwrites the state anyway. When no
    /// specificAttackInfo is given, the attack info is built from the current attack stat.
    /// </summary>
    public void attackTarget(BattleMitamaUnit targetUnit, VoidDelegate callback, BattleAttackInfo specificAttackInfo = null, float speedDamageMultiplier = 0, float blockingDamageMultiplier = 0) {
      if (isMoving) {
        Debug.LogWarning("みたまユニットは既に行動中ですが攻撃を行います");
      }
      isMoving = true;
      isAttacking = true;

      if (specificAttackInfo == null) {
        attackInfo = new BattleAttackInfo(this, attr, this.attack);
      } else {
        attackInfo = specificAttackInfo;
      }

      // Zero means "not supplied", so these parameters can never set a multiplier of 0.
      if (speedDamageMultiplier != 0) {
        attackInfo.speedDamageMultiplier = speedDamageMultiplier;
      }

      if (blockingDamageMultiplier != 0) {
        attackInfo.blockingDamageMultiplier = blockingDamageMultiplier;
      }

      // 攻撃する
      this.targetUnit = targetUnit;
      onAttackCompletedCallback = callback;

      // 敵のこうげき前に回復するバフ
      var recoveryMitamaDic = teamManager.opponentTeamManager.collectMitamaWithSpecificBuffDic(BuffType.BeforeRecoveryByEnemyAttackValue);
      foreach (var pair in recoveryMitamaDic) {
        pair.Key.heal(Mathf.FloorToInt(attackInfo.attackValue * pair.Value * 0.01f));
      }

      recoveryMitamaDic = teamManager.opponentTeamManager.collectMitamaWithSpecificBuffDic(BuffType.BeforeRecoveryAllByEnemyAttackValue);
      foreach (var pair in recoveryMitamaDic) {
        pair.Key.teamManager.heal(Mathf.FloorToInt(attackInfo.attackValue * pair.Value * 0.01f));
      }

      // The subclass performs the attack from here, using targetUnit and
      // onAttackCompletedCallback.
      startAttack();
    }

    public IEnumerator receiveNormalAttackCR(BattleMitamaUnit attackerUnit, ReceiveAttackComplete callback = null) {
      // An attackValue of 0 makes receiveAttackCR fill in the attacker's attack stat as it stands
      // when the attack resolves.
      var attackInfo = new BattleAttackInfo(attackerUnit, attackerUnit.attr, 0, false);

      yield return StartCoroutine(receiveAttackCR(attackInfo, callback));
    }

    /// <summary>
    /// Uses the given attribute instead of the attacker's own.
    /// </summary>
    public IEnumerator receiveAttackWithAttrCR(BattleMitamaUnit attackerUnit, AttrType attackAttr = AttrType.ん, ReceiveAttackComplete callback = null) {
      var attackInfo = new BattleAttackInfo(attackerUnit, attackAttr);
      yield return StartCoroutine(receiveAttackCR(attackInfo, callback));
    }

    public IEnumerator receiveAttackCR(BattleAttackInfo attackInfo, ReceiveAttackComplete callback = null) {
      // 身代わりによるダメージ肩代わり
      if (!attackInfo.isSacrificeDamage) {
        var sacrificeDamageBuffArray = buffManager.collectBuff(BuffType.SacrificeDamage);
        // Redirection happens only when exactly one such buff is present. With more than one, it
        // only logs a warning and goes on.
        if (sacrificeDamageBuffArray.Length == 1) {
          var sacrificeDamageBuffEntity = sacrificeDamageBuffArray[0];

          if (BattleUtil.CheckIfGotChance(sacrificeDamageBuffEntity.value1)) {
            attackInfo.isSacrificeDamage = true;
            yield return StartCoroutine(sacrificeDamageBuffEntity.getSourceMitamaUnit().receiveAttackCR(attackInfo, callback));
            yield break;
          }
        } else if (sacrificeDamageBuffArray.Length > 1) {
          Debug.LogWarning("身代わりダメージのバフが複数かかっています。2個目以上は上書きされるので一つだけになるはず");
        }
      }

      // Effect and sound play with a 0.25 s wait before any damage. Nothing happens and there is
      // no wait when no prefab name is set.
      yield return StartCoroutine(this.showSpecificEffectCR(attackInfo.effectPrefabName, attackInfo.seName, 0.25f));

      receivedAttackInfoList.Add(attackInfo);

      // A zero value is taken to mean "use the attacker's current attack stat".
      if (attackInfo.attackValue == 0) {
        attackInfo.attackValue = attackInfo.attackerUnit.attack;
      }

      if (attackInfo.attackValue < 0) {
        Debug.LogWarning("こうげきの値がマイナスです");
        attackInfo.attackValue = 0;
      }

      var isNoDamage = false;

      //カウンターアタックさせるフラグの取得
      var counterBuffArray = buffManager.collectBuff(new BuffType[]{ BuffType.CounterAttack, BuffType.CounterAttackWithNoReceiveDamage });
      // Each counter buff is rolled on its own, so several can activate at once. Only the
      // no-damage kind also sets the shield.
      foreach (var counterBuff in counterBuffArray) {
        if (BattleUtil.CheckIfGotChance(counterBuff.value1)) {
          Debug.Log("反撃が有効になりました。");

          var counterInfo = new CounterInfo();
          counterInfo.attackInfo = attackInfo;
          counterInfo.buffEntity = counterBuff;
          activatedCounterBuffList.Add(counterInfo);

          if (counterBuff.type == BuffType.CounterAttackWithNoReceiveDamage) {
            Debug.Log("必殺技タイプ 13 による被ダメージ 0 が有効になりました");
            isNoDamage = true;
          }
        }
      }

      // 身代わり攻撃は被ダメージ 0 を無効化する
      if (!attackInfo.isSacrificeDamage) {
        // 自分みたまが被ダメージを 0 にする効果確認
        var noDamageBuffArray = buffManager.collectBuff(BuffType.NoDamage);
        foreach (var noDamageBuff in noDamageBuffArray) {
          if (BattleUtil.CheckIfGotChance(noDamageBuff.value1)) {
            Debug.Log("必殺技タイプ 18, 19 による被ダメージ 0 が有効になりました");

            isNoDamage = true;
          }
        }
      }

      var isDodge = BattleUtil.CheckIfGotChance(evasion);
      var isCritical = BattleUtil.CheckIfGotChance(attackInfo.attackerUnit.critical);

      // A critical cancels a dodge, but the shield branch below is checked first, so a shield
      // still blocks a critical.
      if (isCritical) {
        // クリティカルが発生した場合はミス回避できない
        isDodge = false;
      }

      if (isNoDamage) {
        BattleEffectManager.Instance.createWithFilenameAt("ef_shield", transform.position);
      } else if (isDodge) {
        BattleEffectManager.Instance.showMiss(transform.position);
      } else {
        // In the tutorial the speed multiplier is reset to 1 unless kifu.no is 9.
        if (SceneRoot<BattleScene>.Instance.isTutorial && VirtualBoard.Instance.kifu.no != 9) {
          attackInfo.speedDamageMultiplier = 1.0f;
        }

        float attrMatchMultiplier = 1.0f;
        float rawDamage = 0;

        switch (attackInfo.damageType) {
          // Percentage damage skips defense, attributes and criticals, but the minimum and random
          // rules below still apply. Example: attackValue 25 against 400 current HP gives 100.
          case BattleAttackInfo.DamageType.CurrentHpRate: {
              rawDamage = attackInfo.attackValue * currentHP * 0.01f;
              break;
            }
          case BattleAttackInfo.DamageType.MaxHpRate: {
              rawDamage = attackInfo.attackValue * maxHP * 0.01f;
              break;
            }
          default: {
              var criticalDamageMultiplier = isCritical ? Const.ConstBattle.CRITICAL_MULTIPLIER : 1.0f;
              // A critical ignores defense and also multiplies damage by CRITICAL_MULTIPLIER.
              var calcedDefense = (attackInfo.isDefenseIgnored || isCritical) ? 0 : defense; // 防御力無視する、またはクリティカルの場合は 0（独自 basic-balance-rule より）
              attrMatchMultiplier = AttackManager.Instance.getAttrDamageMultiplier(attackInfo.attackerAttr, attr);

              var defenseLevelMultiplier = 1.0f;
              var defenseLevelEntityArray = buffManager.collectBuff(BuffType.DefenseLevel);
              if (defenseLevelEntityArray.Length > 0) {
                if (defenseLevelEntityArray.Length != 1) {
                  Debug.LogWarning("ぼうぎょの能力変動が複数適用されています: " + defenseLevelEntityArray.Length);
                }

                // value1 is cast to int and mapped to a damage factor. Any other value logs an
                // error and keeps 1.0. The same buff type also feeds the defense getter's level
                // multiplier.
                switch ((int) defenseLevelEntityArray[0].value1) {
                  case 2:
                  defenseLevelMultiplier = 0.5f;
                  break;
                  case 1:
                  defenseLevelMultiplier = 0.75f;
                  break;
                  case -1:
                  defenseLevelMultiplier = 1.35f;
                  break;
                  case -2:
                  defenseLevelMultiplier = 1.7f;
                  break;
                  default:
                  Debug.LogError("ぼうぎょの能力変動値がおかしい: " + defenseLevelEntityArray[0].value1);
                  break;
                }
              }

              // Example: attackValue 100 with every multiplier at 1 and defense 40 gives (100 −
              // 20) × 0.75 = 60, which is then scaled by the config multiplier.
              rawDamage = ((attackInfo.attackValue * criticalDamageMultiplier * attrMatchMultiplier * attackInfo.speedDamageMultiplier * attackInfo.blockingDamageMultiplier) - (calcedDefense / 2.0f)) * defenseLevelMultiplier;
              rawDamage *= BattleConfig.Instance.enemyAttackDamageMultiplier;
              break;
            }
        }

        Debug.Log("生ダメージ: " + rawDamage);
        if (attackInfo.isSpecial) {
          // The attacker's buffs supply this multiplier, not the target's.
          var specialDamageMultiplier = attackInfo.attackerUnit.buffManager.calcMultipliedBuffValue(BuffType.SpecialDamageMultiplier);
          if (specialDamageMultiplier != 1.0f) {
            rawDamage *= specialDamageMultiplier;
            Debug.Log("必殺技ダメージアップ効果後のダメージ: " + rawDamage);
          }
        }

        if (buffManager.hasBuff(BuffType.ReduceDamage)) {
          var reduceDamagePercentage = buffManager.calcSummedBuffValue(BuffType.ReduceDamage);

          // The summed value is the percentage of damage that is kept. Example: a sum of 70 turns
          // 60 into 42.
          rawDamage = ((rawDamage * reduceDamagePercentage) * 0.01f);
          Debug.Log("ダメージ削減効果後のダメージ: " + rawDamage);
        }


        // Example: with attackValue 120, a rawDamage of 5 is below 12 and becomes a random value
        // in [0, 10). Otherwise 100 becomes a value between 84 and 116.
        if (rawDamage < attackInfo.attackValue * 0.1f) {
          // basic-balance-rule
          rawDamage = Random.Range(0f, attackInfo.attackValue / 12f);
          Debug.Log("ダメージ(乱数を含まず)が個人こうげきの10%未満の場合なので調整後のダメージ: " + rawDamage);
        } else {
          // 適用値：ダメージから ±16％以内でランダム（小数点以下切り捨て）
          rawDamage += Random.Range(-(rawDamage / 100 * 16), (rawDamage / 100 * 16));
          Debug.Log("乱数調整後: " + rawDamage);
        }

        // ダメージが負の値になることはない
        if (rawDamage < 0) {
          Debug.Log("ダメージがマイナスなので 0 にします");
          attackInfo.dealtDamage = 0;
        } else {
          attackInfo.dealtDamage = Mathf.CeilToInt(rawDamage);
        }

        Debug.Log("被ダメージ: " + attackInfo.dealtDamage);

        BattleEffectManager.Instance.showAttackEffect(!isPlayer, attackInfo.attackerUnit.attr, isCritical, this.transform.position);

        // Waits one frame between the hit effect and the damage label.
        yield return null;

        DamageLabelManager.Instance.showDamageLabel(attackInfo.dealtDamage, transform.position, isCritical, attrMatchMultiplier);
        doDamageShake();

        if (SceneRoot<BattleScene>.Instance.isTutorial) {
          if (isPlayer) {
            // チュートリアル中にプレイヤーみたまは HP が減ることはない
            Debug.Log("チュートリアル中なのでプレイヤーみたまの HP は減りません");
          } else if (VirtualBoard.Instance.kifu.no == 10) {
            // チュートリアル最後の敵へのこうげきは即死させる
            Debug.Log("チュートリアル最後の敵への攻撃なので即死させます");
            currentHP = 0;
          } else if (!SceneRoot<BattleScene>.Instance.isLastDropCorret) {
            Debug.Log("不正解の場合のプレイヤーの攻撃で実際の敵 HP は減りません");
          } else {
            currentHP -= attackInfo.dealtDamage;

            // Only a negative result is lifted to 20 % of maxHP. Example: maxHP 300 gives 60.
            if (currentHP < 0) {
              // チュートリアル中は負になる場合に初期 HP の 20 % 残す
              currentHP = Mathf.CeilToInt(maxHP * 0.2f);
            }
          }
        } else {
          currentHP -= attackInfo.dealtDamage;
        }

        // HP is clamped only when negative. HP of exactly 0 takes the else branch and plays the
        // normal-damage voice.
        if (currentHP < 0) {
          currentHP = 0;
          if (isPlayer) {
            BattleVoiceManager.Instance.play(
              SceneRoot<BattleScene>.Instance.leaderCharacterId,
              BattleVoiceManager.VoiceType.プレイヤーみたま気絶
              );
          }
        } else {
          if (isPlayer) {
            // attrMatchMultiplier stays 1 for percentage damage types, so only criticals pick the
            // critical voice there.
            if (isCritical || attrMatchMultiplier > 1) {
              BattleVoiceManager.Instance.play(
                SceneRoot<BattleScene>.Instance.leaderCharacterId,
                BattleVoiceManager.VoiceType.プレイヤーみたま被クリティカルダメージ
                );
            } else {
              BattleVoiceManager.Instance.play(
                SceneRoot<BattleScene>.Instance.leaderCharacterId,
                BattleVoiceManager.VoiceType.プレイヤーみたま被通常ダメージ
                );
            }
            
          }
        }
      }

      // On a dodge or shield, dealtDamage is left as it was in the info passed to the callback.
      if (callback != null) {
        callback(attackInfo);
      }

      yield break;
    }

    /// <summary>
    /// ダメージ計算に影響を与えないダメージ.
    /// ふきだしの炎, 毒 など.
    /// </summary>
    public void receiveRawDamage(int damageValue, string effectPrefabName = null) {
      // Skips buffs, defense, evasion and the received-attack list. Death is not handled here and
      // is left to confirmDeadAndRecovery.
      DamageLabelManager.Instance.showDamageLabel(damageValue, transform.position, false, 1f);

      if (!string.IsNullOrEmpty(effectPrefabName)) {
        BattleEffectManager.Instance.createWithFilenameAt(effectPrefabName, transform.position);
      }

      doDamageShake();

      currentHP -= damageValue;

      if (currentHP < 0) {
        currentHP = 0;
      }
    }

    /// <summary>
    /// With no prefab name it returns at once, with no sound and no wait.
    /// </summary>
    private IEnumerator showSpecificEffectCR(string effectPrefabName, string seName, float waitSec) {
      if (string.IsNullOrEmpty(effectPrefabName)) {
        yield break;
      }

      BattleEffectManager.Instance.createWithFilenameAt(effectPrefabName, transform.position);

      if (!string.IsNullOrEmpty(seName)) {
        AudioManager.Instance.playSE(seName);
      }

      yield return new WaitForSeconds(waitSec);
    }

    /// <summary>
    /// Only zeroes HP. Death and any ReviveSelf buff are processed by the next
    /// confirmDeadAndRecovery.
    /// </summary>
    public void instantDeath() {
      Debug.Log("即死します");
      currentHP = 0;
    }

    /// <summary>
    /// The result is capped at maxHP. The heal effect is shown even when nothing is restored.
    /// </summary>
    public void heal(int value) {
      currentHP += value;
      currentHP = Mathf.Min(currentHP, maxHP);

      BattleEffectManager.Instance.createWithFilenameAt("ef_heal_s", transform.position);
    }

    /// <summary>
    /// Raises HP to a floor instead of adding to it. Example: maxHP 300 at 50 % gives 150, so HP
    /// 100 heals 50 and HP 200 heals nothing.
    /// </summary>
    public void healToRate(float percentage) {
      var healValue = Mathf.CeilToInt(this.maxHP * percentage  * 0.01f);

      if (this.currentHP < healValue) {
        this.heal(healValue - this.currentHP);
      } else {
        // follow basic-balance-rule 満タン未満でないとヒールしない
      }
    }

    /// <summary>
    /// Adds a percentage of maxHP. Example: maxHP 300 at 10 % adds 30, capped by heal.
    /// </summary>
    public void healByRate(float percentage) {
      var healValue = Mathf.CeilToInt(this.maxHP * percentage * 0.01f);

      heal(healValue);
    }

    protected abstract void startAttack();
    public abstract void doDamageShake();

    /// <summary>
    /// Sets HP instead of adding to it. A non-positive percentage is logged and replaced by 1.
    /// Example: maxHP 500 at 30 gives 150. didRevive runs last so the subclass sees the restored
    /// state.
    /// </summary>
    public void revive(float hpPercentage = 100) {
      if (hpPercentage <= 0) {
        Debug.LogError("回復時の HP 割合設定がおかしい: " + hpPercentage);
        hpPercentage = 1;
      }

      isDead = false;

      currentHP = Mathf.CeilToInt(maxHP * hpPercentage * 0.01f);

      BattleEffectManager.Instance.createWithFilenameAt("ef_heal_s", transform.position);

      didRevive();
    }

    protected abstract void didRevive();


    /// <summary>
    /// Receives the attack info after resolution, with dealtDamage set on the damage path.
    /// </summary>
    public delegate void ReceiveAttackComplete(BattleAttackInfo BattleAttackInfo);

    /// <summary>
    /// Pairs each activated counter buff with the attack that triggered it.
    /// </summary>
    public class CounterInfo {
      public BattleAttackInfo attackInfo;
      public BuffEntity buffEntity;
    }
  }
}
