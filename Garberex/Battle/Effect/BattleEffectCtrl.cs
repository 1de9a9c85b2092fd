/*
 * Each frame while showing, adds the frame time to currentTime and releases the effect once it
 * reaches ConstBattle.EFFECT_MAX_LIFE, so no effect stays on screen longer.
 */
using UnityEngine;
using Garberex.Const;
using Garberex.Utility.NotEditor;

namespace Garberex.Battle.Effect {
/// <summary>
/// 戦闘エフェクトのコントローラークラス
/// </summary>
public class BattleEffectCtrl : BattleEffectCtrlBase {

    public BattleEffectCtrl() {
    }

    public void Update() {
        if(isShowing == false) {
            return;
        }

        currentTime += Time.deltaTime;

        // 表示時間が上限を超えたら、強制的に release しておく
        if(currentTime >= ConstBattle.EFFECT_MAX_LIFE) {
            this.release();
        }
    }
}
}
