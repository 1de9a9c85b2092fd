/*
 * Animates a drop icon toward the item or mitama counter, then counts it. play picks the target
 * label from category, resets the scale and starts three tweens after a 0.25 second delay: a
 * shrink to 0.25 and moves in X and Y, each lasting 0.5 seconds. When the Y move ends,
 * onTweenComplete adds one to the matching counter, stops the tweens and releases the effect.
 */
using Garberex.Battle.UI;
using UnityEngine;
using DG.Tweening;
using Garberex.Utility;
using Garberex.Utility.NotEditor;

namespace Garberex.Battle.Effect {

public class BattleEffectDropCtrl : BattleEffectCtrlBase {

    private const float duration = 0.5f;

    public BattleEffectDropCtrl() {
    }

    public override void play() {
        base.play();

        GameObject targetLabelGameObject;

        // 種類に応じて、移動先を変える
        switch(category) {
            // アイテム枠の座標へ移動させる
            case EffectCategory.ItemDrop:
                targetLabelGameObject = SingletonMonoBehaviour<BattleItemCounter>.Instance.labelItems.gameObject;
                break;

            // 御霊の枠の座標へ移動させる
            case EffectCategory.MitamaDrop:
                targetLabelGameObject = SingletonMonoBehaviour<BattleItemCounter>.Instance.labelMitamas.gameObject;
                break;

            default:
                Garberex.Utility.NotEditor.Debug.LogError($"ドロップエフェクトの移動先が未定義です: {category}");
                // An unknown category logs an error and still flies to the item label.
                targetLabelGameObject = SingletonMonoBehaviour<BattleItemCounter>.Instance.labelItems.gameObject;
                break;
        }

        Vector3 targetLabelPos = targetLabelGameObject.transform.position;

        // 自分の大きさを、元の大きさにリセットしておく
        this.transform.localScale = Vector3.one;

        // 縮小しながら、X 方向へ移動する
        this.transform.DOScale(0.25f, 0.5f)
            .SetDelay(0.25f)
            .SetEase(Ease.InQuad);

        this.transform.DOMoveX(targetLabelPos.x, 0.5f)
            .SetDelay(0.25f)
            .SetEase(Ease.InQuad);

        // Y 方向へ移動する。終わったら自分を消去する
        this.transform.DOMoveY(targetLabelPos.y, 0.5f)
            .SetDelay(0.25f)
            .SetEase(Ease.OutQuad)
            .OnComplete(onTweenComplete);
    }

    private void onTweenComplete() {

        // カウントアップする
        switch(category) {
            // アイテム数を増やす
            case EffectCategory.ItemDrop:
                SingletonMonoBehaviour<BattleItemCounter>.Instance.increaseItems(1);
                break;

            // 御霊の数を増やす
            case EffectCategory.MitamaDrop:
                SingletonMonoBehaviour<BattleItemCounter>.Instance.increaseMitamas(1);
                break;

            default:
                Garberex.Utility.NotEditor.Debug.LogError($"ドロップエフェクトの移動先が未定義です: {category}");
                break;
        }

        // Stops any tween still running on this transform before the object is released and
        // deactivated.
        this.transform.DOKill();
        this.release();
    }
}
}
