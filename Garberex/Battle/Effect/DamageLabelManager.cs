/*
 * Shows damage numbers by taking DamageLabelEffect instances from a pool built in Awake and
 * placing them under targetLayer at a slightly jittered world position. Each shown label receives
 * its manager through init, so it can return itself through release when its tweens finish.
 */
using UnityEngine;

namespace Garberex.Battle.Effect {
    /// <summary>
    /// 数値エフェクトの表示を管理するマネージャクラスです 
    /// </summary>
    public class DamageLabelManager : Garberex.Utility.SingletonMonoBehaviour<Garberex.Battle.Effect.DamageLabelManager> {
        private const int EFFECT_BASE_DEPTH = 0;

        [SerializeField]
        private GameObject targetLayer;
        [SerializeField]
        private GameObject damageLabelEffectPrefab;
        private int effectDepth;

        private GameObjectPool<DamageLabelEffect> effectPool;

        public override void Awake() {
            // The pool must exist before the first showDamageLabel, so it is built here from the
            // prefab.
            effectPool = new GameObjectPool<DamageLabelEffect>(damageLabelEffectPrefab, 8);
        }

        /// <summary> 数値エフェクトを表示する </summary>
        /// <param name="damageNum">ダメージ数値 </param>
        /// <param name="globalPos">ワールド座標</param>
        public void showDamageLabel(int damageNum, Vector3 globalPos, bool isCritical, float attrMatchMultiplier) {
            // The depth restarts at 0 when the pool reports no retained labels, and otherwise it
            // rises by one per label so newer numbers draw above older ones. For example, three
            // quick hits get depths 0, 1 and 2.
            if (effectPool.retainedCount == 0) {
                effectDepth = 0;
            }
            else {
                effectDepth++;
            }
            var effect = effectPool.createObject();
            effect.transform.parent = targetLayer.transform;
            effect.transform.localScale = Vector3.one;
            effect.init(this);

            // ばらけさせる
            globalPos += (Vector3)Random.insideUnitCircle * 0.2f;
            // The random offset of up to 0.2 units in x and y keeps simultaneous hits on one spot
            // from overlapping exactly.
            effect.transform.position = globalPos;

            effect.show(damageNum, effectDepth, isCritical, attrMatchMultiplier);
        }

        public void release(DamageLabelEffect effect) {
            effectPool.release(effect);
        }
    }
}
