/*
 * Holds the buffs and debuffs on one battle unit in currentBuffList and answers queries about
 * them. Every addition goes through addBuffWithBuffEntity, which either appends a new entry or
 * merges it into a matching one, then drops zero-level parameter buffs and tells the team through
 * buffUpdated; the addXXXBuff helpers only build the entity with its expiring type. updateExpire
 * ages the entries and removes those that have run out. The calc methods and
 * getParameterLevelMultiplier turn stored values into numbers and scale increases by the product
 * of the BuffMultiplier entries. clear also strips this unit's scapegoat buffs from the whole
 * team.
 */
using System.Collections.Generic;
using System.Linq;

using Garberex.Battle.Effect;
using Garberex.Utility.NotEditor;
using Garberex.Utility;


namespace Garberex.Battle {


/// <summary>
/// 強化・弱体化を管理するクラス。
/// </summary>
public class BuffManager {

    /// <summary>
    /// The five types whose value1 is a level from -2 to 2 rather than an amount;
    /// getParameterLevelMultiplier maps the level to a multiplier, and addBuffWithBuffEntity adds
    /// levels together instead of overwriting them.
    /// </summary>
    private BuffType[] parameterLevelBuffs = new BuffType[]{
        BuffType.AttackLevel,
        BuffType.DefenseLevel,
        BuffType.CriticalLevel,
        BuffType.EvasionLevel,
        BuffType.SpeedLevel,
    };

    /// <summary>
    /// Types that never stack: when a matching entry already exists, addBuffWithBuffEntity returns
    /// without changing anything.
    /// </summary>
    private BuffType[] exclusiveTokugiBuffs = new BuffType[]{
        BuffType.AttackMutiplier,
        BuffType.DefenseMultiplier,
    };

    // 身代わりのために登録するバフタイプ
    private BuffType[] scapeGoatBuffs = new BuffType[]{
        BuffType.SacrificeDamage,
        BuffType.CounterAttackWithNoReceiveDamage,
    };

    /// <summary>
    /// A supplied list is kept by reference, so the caller and this manager share one list; null
    /// gives a new empty list.
    /// </summary>
    public BuffManager (BattleMitamaUnit mitamaUnit, List<BuffEntity> buffList = null) {
        this.mitamaUnit = mitamaUnit;
        if (buffList == null) {
            currentBuffList = new List<BuffEntity>();
        }
        else {
            currentBuffList = buffList;
        }
    }

    public BattleMitamaUnit mitamaUnit {
        get;
        private set;
    }

    public List<BuffEntity> currentBuffList {
        get;
        private set;
    }


    /// <summary>
    /// Empties the own list and notifies the team, then goes over every non-null team slot, this
    /// unit included, and removes the SacrificeDamage and CounterAttackWithNoReceiveDamage entries
    /// whose source is this unit. Without a unit only the own list is cleared.
    /// </summary>
    public void clear() {
        currentBuffList.Clear();

        if (mitamaUnit != null) {
            mitamaUnit.teamManager.buffUpdated();

            // 身代わりのカテゴリに属するバフのうち、このキャラがソースのものをチーム全員から削除
            foreach (BattleMitamaUnit mu in mitamaUnit.teamManager.mitamaUnitArray) {
                if(mu == null) {
                    continue;
                }
                mu.buffManager.removeBuffWithTypeAndSource(scapeGoatBuffs, mitamaUnit);
            }
        }
    }

    public bool isParameterLevelBuff(BuffType buffType) {
        if(parameterLevelBuffs.Contains(buffType)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns 1 for types outside parameterLevelBuffs, when no entry exists, or when the level
    /// lies outside -2..2; with several entries only the first counts.
    /// </summary>
    public float getParameterLevelMultiplier(BuffType buffType) {

        float result = 1f;

        if(isParameterLevelBuff(buffType) == false) {
            Garberex.Utility.NotEditor.Debug.Log($"能力変動ではありません: {buffType}");
            return result;
        }

        BuffEntity[] _results = currentBuffList.Where(buff => buff.type == buffType).ToArray();
        if(_results.Length == 0) {
            return result;
        }
        else if(_results.Length > 1) {
            Garberex.Utility.NotEditor.Debug.LogError("同じ能力変動が重複して登録されています。バグ。");
        }
        BuffEntity levelBuff = _results[0];
        if(levelBuff.value1 < -2f || levelBuff.value1 > 2f) {
            Garberex.Utility.NotEditor.Debug.LogError($"能力変動の段階が -2 から 2 の範囲ではありません。バグ。: {levelBuff.value1}");
            return result;
        }

        switch(buffType) {
            case BuffType.AttackLevel:
            case BuffType.DefenseLevel:
            case BuffType.CriticalLevel:
            case BuffType.EvasionLevel:
                // The (int) cast truncates toward zero, so a value1 of 1.5 reads as level 1; level
                // 0 falls to default and leaves 1.
                switch((int)levelBuff.value1) {
                    case -2:
                        result = 0.5f;
                        break;
                    case -1:
                        result = 0.75f;
                        break;
                    case 1:
                        result = 1.5f;
                        break;
                    case 2:
                        result = 2f;
                        break;
                    default:
                        Garberex.Utility.NotEditor.Debug.LogError($"能力変動の段階の値がおかしいです: {levelBuff.value1}");
                        break;
                }
                break;
            // speed だけは上昇補正率が異なる
            case BuffType.SpeedLevel:
                switch((int)levelBuff.value1) {
                    case -2:
                        result = 0.5f;
                        break;
                    case -1:
                        result = 0.75f;
                        break;
                    case 1:
                        result = 1.25f;
                        break;
                    case 2:
                        result = 1.5f;
                        break;
                    default:
                        Garberex.Utility.NotEditor.Debug.LogError($"能力変動の段階の値がおかしいです: {levelBuff.value1}");
                        break;
                }
                break;
            default:
                Garberex.Utility.NotEditor.Debug.LogError($"未実装の能力変動です: {buffType}");
                break;
        }

        // 上昇する場合は、バフ効力増の補正をいれる
        if(result > 1f) {
            // Only increases are scaled: level +1 (1.5) with BuffMultiplier entries whose product
            // is 1.2 gives 1.8, while a decrease such as 0.75 stays as it is.
            result *= buffMultiplier;
        }
        return result;
    }

    ////////////////////////////
    /// バフの追加
    ////////////////////////////
    /// <summary>
    /// 有効にするバフを追加する
    /// </summary>
    /// <param name="buffEntity"></param>
    public void addBuffWithBuffEntity(BuffEntity buffEntity, string effectPrefabName) {

        // バフ無効の状態になっていれば、新規追加することはできない
        if(hasBuff(BuffType.VoidBuff)) {
            Garberex.Utility.NotEditor.Debug.Log($"バフ無効にされているので適用しません");
            if(mitamaUnit != null) {
                // The list and the team are left untouched; only a miss effect appears at the
                // unit's position.
                BattleEffectManager.Instance.showMiss(mitamaUnit.transform.position);
            }
            return;
        }


        // 入力したバフと同じ種類のバフを探す
        // ただし、期限の種別 (expiringType) が異なれば、無関係なバフとする（能力変動は期限の種別によらず同じ種類とする）
        BuffEntity[] results = currentBuffList.Where(x =>
            x.type == buffEntity.type && 
            (x.expiringType == buffEntity.expiringType || isParameterLevelBuff(buffEntity.type))
        ).ToArray();

        BuffEntity foundBuff = null;
        // Candidates share the type and either the expiringType or a level type, so a TurnNum and
        // a Persistent entry of one non-level type live side by side, while level buffs always
        // merge into one entry.
        if (results.Length > 0) {
            switch(buffEntity.type) {
                case BuffType.CounterAttack:
                case BuffType.CounterAttackWithNoReceiveDamage:
                    // 複数ソースのバフを受け付ける仕様なので、2つ以上見つかることはありうる
                    // その場合は、同一ソース同士の重ね掛けだけにする
                    results = results.Where(x => {
                        // Entries from other sources are dropped, so a counter buff from a new
                        // source finds no match and is appended as its own entry.
                        return x.getSourceMitamaUnit() == buffEntity.getSourceMitamaUnit();
                    }).ToArray();
                    // ソースが同じバフが複数重複する不正な状態の可能性があれば、警告を出しておく
                    if(results.Length > 0) {
                        if(results.Length > 1) {
                            Garberex.Utility.NotEditor.Debug.LogError("同じソースキャラの BuffType.CounterAttack が2つ以上登録されています");
                        }
                        foundBuff = results[0];
                    }
                    break;
                default:
                    if(results.Length > 1) {
                        Garberex.Utility.NotEditor.Debug.LogError($"バグ。同じ種類、同じ期限タイプのバフが複数記録されている");
                    }
                    // attack multi, defense multi は重ね掛け不可能
                    if(exclusiveTokugiBuffs.Contains(buffEntity.type)) {
                        // 消えない特技バフだった場合は、ログだけを出力しスキップする
                        if(buffEntity.expiringType == BuffExpiringType.TokugiPermanent) {
                            Garberex.Utility.NotEditor.Debug.Log($"重ね掛け NG のためスキップします: {buffEntity.type}");
                        }
                        // それ以外は警告
                        else {
                            Garberex.Utility.NotEditor.Debug.LogError($"特技では無いのに重ね掛け NG 指定のバフが指定されています: {buffEntity}");
                        }
                        // Returning here also skips the effect, the zero-level cleanup and the
                        // team notification; a first add of these types with no existing entry
                        // still goes through.
                        return;
                    }

                    foundBuff = results[0];
                    break;
            }
        }


        // 入力したバフと同じ種類のバフが見つからなかった
        // なので、新規でリストに追加する
        if(foundBuff == null) {

            Garberex.Utility.NotEditor.Debug.Log("BuffEntity 追加");
            Garberex.Utility.NotEditor.Debug.Log(buffEntity.ToString());

            currentBuffList.Add(buffEntity);
        }
        // 同じ種類のバフが見つかった
        // この場合は、その種類のバフだけは複数持てないので、見つかったモノを重ね掛け、あるいは上書きする
        else {

            // 能力変動の場合は、2段階までしか適用できない
            if (isParameterLevelBuff(buffEntity.type)) {
                // Levels add up and are capped: existing +1 plus new +2 gives 3, clamped to 2;
                // existing +1 plus new -1 gives 0, which removeZeroParameterLevel then removes.
                // The incoming entity's value1 is overwritten with this sum.
                buffEntity.value1 += foundBuff.value1;
                buffEntity.value1 = UnityEngine.Mathf.Clamp(buffEntity.value1, -2f, 2f);
                // The merged level adopts the newer buff's expiring type, since level buffs match
                // whatever their expiring type is.
                foundBuff.expiringType = buffEntity.expiringType;
            }

            Garberex.Utility.NotEditor.Debug.Log("BuffEntity 更新");
            Garberex.Utility.NotEditor.Debug.Log($"before -> {foundBuff.ToString()}");
            // Other types are overwritten, not summed: value1, value2 and expiringValue take the
            // new values, while type and source stay those of the existing entry.
            foundBuff.value1 = buffEntity.value1;
            foundBuff.value2 = buffEntity.value2;
            foundBuff.expiringValue = buffEntity.expiringValue;
            Garberex.Utility.NotEditor.Debug.Log($"after -> {foundBuff.ToString()}");
        }

        
        // エフェクトを作る
        if(!string.IsNullOrEmpty(effectPrefabName)) {
            // addTokugiBuff passes null here, so tokugi buffs create no effect.
            if(mitamaUnit != null) {
                BattleEffectManager.Instance.createWithFilenameAt(effectPrefabName, mitamaUnit.transform.position);
            }
        }

        // 段階が 0 になったものは、0 であることは無意味であるので取り除く
        removeZeroParameterLevel();

        ////// バフの値を更新したことをチームに通知する
        if(mitamaUnit != null) {
            mitamaUnit.teamManager.buffUpdated();
        }
    }

    // 以下の addXXXBuff は、アセットの記述方法をなるべく簡潔にするために用意したメソッド。

    ////////////////////////////
    /// 各期限切れタイプにあわせて、バフを追加するメソッド
    ////////////////////////////
    private void addBuff(BuffExpiringType expiringType, BattleMitamaUnit sourceMitamaUnit, BuffType buffType, float buffValue1, string effectPrefabName, int turnNum = 0, float buffValue2 = 0) {
        // turnNum becomes expiringValue, which updateExpire only counts down for TurnNum and
        // TokugiTurn entries.
        BuffEntity buffEntity = new BuffEntity();
        buffEntity.setSourceMitamaUnit(sourceMitamaUnit);
        buffEntity.type = buffType;
        buffEntity.value1 = buffValue1;
        buffEntity.expiringType = expiringType;
        buffEntity.expiringValue = turnNum;
        buffEntity.value2 = buffValue2;

        addBuffWithBuffEntity(buffEntity, effectPrefabName);
    }

    public void addTurnBuff(BattleMitamaUnit sourceMitamaUnit, BuffType buffType, float buffValue1, int turnNum, string effectPrefabName, float buffValue2 = 0) {
        // Example: turnNum 3 survives two updateExpire calls and is removed on the third.
        addBuff(BuffExpiringType.TurnNum, sourceMitamaUnit, buffType, buffValue1, effectPrefabName, turnNum, buffValue2);
    }

    public void addComboBuff(BattleMitamaUnit sourceMitamaUnit, BuffType buffType, float buffValue1, string effectPrefabName, float buffValue2 = 0) {
        // Removed by the first updateExpire call made with isDuringCombo false.
        addBuff(BuffExpiringType.DuringCombo, sourceMitamaUnit, buffType, buffValue1, effectPrefabName, 0, buffValue2);
    }

    public void addPersistentBuff(BattleMitamaUnit sourceMitamaUnit, BuffType buffType, float buffValue1, string effectPrefabName, float buffValue2 = 0) {
        // Never aged or removed by updateExpire; only clear or the remove methods take it out.
        addBuff(BuffExpiringType.Persistent, sourceMitamaUnit, buffType, buffValue1, effectPrefabName, 0, buffValue2);
    }

    /// <summary>
    /// 消えない特技バフの追加
    /// </summary>
    /// <param name="sourceMitamaUnit"></param>
    /// <param name="buffType"></param>
    /// <param name="buffValue1"></param>
    public void addTokugiBuff(BattleMitamaUnit sourceMitamaUnit, BuffType buffType, float buffValue1 = 0, int turnNum = 0, float buffValue2 = 0) {
        // turnNum 0 gives a TokugiPermanent buff that is never aged. turnNum 3 gives a TokugiTurn
        // buff with value2 3 and expiringValue 0, so findActiveTokugiTurnBuff returns it at once;
        // after resetTokugiTurn sets expiringValue back to 3, it becomes active again after three
        // updateExpire calls.
        BuffExpiringType expireType = BuffExpiringType.TokugiPermanent;
        // 消えない特技バフではなく、ターン制の特技制御だった場合は、expire タイプを更新する
        if(turnNum > 0) {
            Garberex.Utility.NotEditor.Debug.Log($"ターン制の特技バフを追加します: {buffType}");
            // value2 に、ターンの初期値を記録しておく。リセット機能で使用する。
            expireType = BuffExpiringType.TokugiTurn;
            buffValue2 = turnNum;
            turnNum = 0; // 追加直後は 0 で、すぐに有効な状態にする。
        }
        addBuff(expireType, sourceMitamaUnit, buffType, buffValue1, null, turnNum, buffValue2);
    }


    //////////////////////////////
    /// 期限切れバフを有効リストから取り除くメソッド
    //////////////////////////////
    /// <summary>
    /// ターン経過などによって切れたバフを除外する
    /// </summary>
    public void updateExpire(bool isDuringCombo = false) {

        // The index only moves on when the current entry stays, because RemoveAt shifts later
        // entries down one place; advancing after a removal would skip an entry.
        int counter = 0;

        while (counter < currentBuffList.Count) {

            // checkIfExpired also counts down TurnNum and TokugiTurn entries, so each updateExpire
            // call uses up one turn of each.
            if (checkIfExpired(currentBuffList[counter], isDuringCombo)) {
                Garberex.Utility.NotEditor.Debug.Log($"BuffEntity 期限切れ");
                Garberex.Utility.NotEditor.Debug.Log(currentBuffList[counter].ToString());
                currentBuffList.RemoveAt(counter);
            }
            else {
                counter++;
            }
        }

        ////// バフの値を更新したことをチームに通知する
        if(mitamaUnit != null) {
            mitamaUnit.teamManager.buffUpdated();
        }
    }


    /// <summary>
    /// 0 になった能力変動を取り除く
    /// </summary>
    private void removeZeroParameterLevel() {
        // Uses the same removal loop as updateExpire; only level types whose value1 is exactly 0
        // are taken out.
        int counter = 0;
        while(counter < currentBuffList.Count) {
            BuffEntity buff = currentBuffList[counter];
            if(isParameterLevelBuff(buff.type) && buff.value1 == 0) {
                Garberex.Utility.NotEditor.Debug.Log($"BuffEntity 能力変動の段階が 0 になっている");
                Garberex.Utility.NotEditor.Debug.Log(currentBuffList[counter].ToString());
                currentBuffList.RemoveAt(counter);
            }
            else {
                counter++;
            }
        }
    }

    private bool checkIfExpired(BuffEntity buffEntity, bool isDuringCombo) {

        // ターンが経過して期限切れになり、有効なバフでは無くなっていればtrueを返す
        bool result = false;

        // 保存されている期限タイプは、バフ効果ごとに持っており、
        // ターン制や、コンボ持続、行動があるまで一切経過しないなどの違いがある。期限切れになって取り除くタイミングも、期限タイプにあわせる。

        switch (buffEntity.expiringType) {

            case BuffExpiringType.DuringCombo:
                // コンボの間だけは有効なので、isDuringCombo が非アクティブになると、期限切れと判定する
                if(isDuringCombo) {
                    result = false;
                }
                else {
                    result = true;
                }
                break;

            case BuffExpiringType.TurnNum:
                buffEntity.expiringValue--;
                // The decrement comes first, so an entry holding expiringValue 1, or 0 or less, is
                // removed by the very next call.
                if(buffEntity.expiringValue > 0) {
                    result = false;
                }
                else {
                    result = true;
                }
                break;

            case BuffExpiringType.Persistent:
                // このタイプは、経過することも、切れることも無い。
                break;

            case BuffExpiringType.TokugiPermanent:
                // この特技バフは、何ターンを経過しても消えない
                break;

            case BuffExpiringType.TokugiTurn:
                // TokugiTurn entries are never removed here; the counter stops at 0, the state
                // findActiveTokugiTurnBuff looks for.
                buffEntity.expiringValue--;
                // 0 で持続される。0 以下にはしない。
                if(buffEntity.expiringValue < 0) {
                    buffEntity.expiringValue = 0;
                }
                break;

            default:
                Garberex.Utility.NotEditor.Debug.Log($"不明な期限タイプです: {buffEntity.expiringType}");
                // An unknown expiring type counts as expired, so such an entry is removed on this
                // update.
                result = true;
                break;
        }

        return result;
    }


    /// <summary>
    /// ターン制特技バフの経過値をリセットする。
    /// </summary>
    /// <param name="buffEntity"></param>
    public void resetTokugiTurn(BuffEntity buffEntity) {
        if(buffEntity.expiringType == BuffExpiringType.TokugiTurn) {
            // value2 holds the turn count stored by addTokugiBuff; RoundToInt turns it back into
            // an int, e.g. 3f gives 3.
            buffEntity.expiringValue = UnityEngine.Mathf.RoundToInt(buffEntity.value2);
        }
        else {
            Garberex.Utility.NotEditor.Debug.LogError($"ターン制の特技バフではありません\n{buffEntity}");
        }
    }



    #region バフ計算メソッド

    /// <summary>
    /// The product of value1 over all BuffMultiplier entries, or 1 when there are none.
    /// </summary>
    private float buffMultiplier {
        get {
            // 能力強化を強化する効果
            return calcMultipliedBuffValue(BuffType.BuffMultiplier);
        }
    }

    /// <summary>
    /// 指定した種類のバフを全て足す
    /// </summary>
    public float calcSummedBuffValue(BuffType buffType) {
        // Sums value1 of the matching entries, then scales by buffMultiplier whatever the sign:
        // entries 10 and 5 with a multiplier of 1.2 give 18; no entries give 0.
        float result = 0;
        foreach (BuffEntity buffEntity in currentBuffList) {
            if (buffType == buffEntity.type) {
                result += buffEntity.value1;
            }
        }
        result *= buffMultiplier;
        return result;
    }


    /// <summary>
    /// 指定した種類のバフを全て掛ける
    /// </summary>
    public float calcMultipliedBuffValue(BuffType buffType) {
        float result = 1;
        foreach (BuffEntity buffEntity in currentBuffList) {
            if (buffType == buffEntity.type) {
                result *= buffEntity.value1;
            }
        }
        // Only products above 1 are scaled: 1.2 times 1.5 gives 1.8, then a buffMultiplier of 1.5
        // gives 2.7; no matching entries give 1.
        if(result > 1f) {
            // バフ効力増 自体が バフ効力増 を乗せる必要がない
            if(buffType != BuffType.BuffMultiplier) {
                // The type check also keeps buffMultiplier from calling itself without end, since
                // its getter comes back here with BuffMultiplier.
                result *= buffMultiplier;
            }
        }
        return result;
    }

    /// <summary>
    /// 指定したバフの種類に一致するものを有効リストから探して返す
    /// </summary>
    public BuffEntity[] collectBuff(BuffType buffType) {
        return currentBuffList.Where(x => x.type == buffType).ToArray();
    }

    /// <summary>
    /// バフの有無で判定する場合
    /// </summary>
    public bool hasBuff(BuffType buffType) {
        return currentBuffList.Where(x => x.type == buffType).Count() > 0;
    }

    /// <summary>
    /// 指定したバフの種類の配列に一致するものを有効リストから探して返す
    /// </summary>
    public BuffEntity[] collectBuff(BuffType[] buffTypeArray) {
        return currentBuffList.Where(x => buffTypeArray.Contains(x.type)).ToArray();
    }

    /// <summary>
    /// 有効な、ターン制特技バフの中から、種類を絞って1つ見つけて返す
    /// </summary>
    public BuffEntity findActiveTokugiTurnBuff(BuffType buffType) {
        BuffEntity[] buffs = collectBuff(buffType);
        foreach (BuffEntity buff in buffs) {
            // expiringValue 0 marks a TokugiTurn buff as usable; a nonzero value means it is still
            // counting down after a reset.
            if(buff.expiringType == BuffExpiringType.TokugiTurn && buff.expiringValue == 0) {
                return buff;
            }
        }
        return null;
    }

    /// <summary>
    /// ターン制特技バフを有効リストから探し、見つかればリセット処理、見つからない場合は何もせず false を返す。
    /// </summary>
    public bool findActiveTokugiTurnBuffAndReset(BuffType buffType) {
        BuffEntity buff = findActiveTokugiTurnBuff(buffType);

        if(buff == null) {
            return false;
        }

        // The buff must have a source unit here; resetTokugiTurn only changes the entry, which is
        // the same object held in this list.
        buff.getSourceMitamaUnit().buffManager.resetTokugiTurn(buff);
        return true;
    }



    #endregion バフ計算メソッド



    #region バフ削除

    /// <summary>
    /// バフの削除
    /// </summary>
    /// <param name="buffEntity"></param>
    public bool removeBuff(BuffEntity buffEntity) {
        return currentBuffList.Remove(buffEntity);
    }

    public void removeBuffWithTypeAndSource(BuffType[] buffTypes, BattleMitamaUnit sourceUnit) {
        // Matches are gathered first and removed afterwards, since removing from a List while a
        // foreach walks it throws InvalidOperationException.
        List<BuffEntity> removeTargetList = new List<BuffEntity>(2);
        foreach (BuffEntity buffEntity in currentBuffList) {
            if(buffEntity.getSourceMitamaUnit() == sourceUnit) {
                if(buffTypes.Contains(buffEntity.type)) {
                    removeTargetList.Add(buffEntity);
                }
            }
        }

        foreach (var removeTarget in removeTargetList) {
            this.removeBuff(removeTarget);
        }
    }

    #endregion バフ削除


}
}
