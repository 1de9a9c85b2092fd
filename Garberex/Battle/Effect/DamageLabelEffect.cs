/*
 * Drives one pooled floating damage number. show sets its text, depth, size and colour and starts
 * the incoming position tween. onIncomingComplete then starts an alpha fade together with a second
 * position tween. onVanishingComplete hands the label back to the DamageLabelManager that was
 * stored by init, so init must run before the vanishing phase ends.
 */
using UnityEngine;

namespace Garberex.Battle.Effect {
    public class DamageLabelEffect : MonoBehaviour {
        [SerializeField]
        private UILabel damageLabel;
        [SerializeField]
        private TweenPosition incomingTween;
        [SerializeField]
        private TweenAlpha vanishingTween;
        [SerializeField]
        private TweenPosition vanishingTween2;

        private DamageLabelManager damageLabelManager;

        public void init(DamageLabelManager damageLabelManager) {
            this.damageLabelManager = damageLabelManager;
        }

        public void show(int num, int depth, bool isCritical, float attrMatchMultiplier) {
            damageLabel.text = num.ToString();
            damageLabel.depth = depth;
            // Position and alpha are reset because a pooled label keeps the state its last
            // vanishing tweens left it in.
            damageLabel.transform.localPosition = Vector3.zero;
            damageLabel.alpha = 1f;
            updateFont(isCritical, attrMatchMultiplier);
            gameObject.SetActive(true);
            incomingTween.ResetToBeginning();
            incomingTween.enabled = true;
        }

        /// <summary>
        /// A critical hit overrides attribute colouring and uses 60 pt green. Otherwise the size is
        /// 45, and the colour is red below 1, cyan above 1 and white at exactly 1; for example, a
        /// multiplier of 0.5 gives red.
        /// </summary>
        private void updateFont(bool isCritical, float attrMatchMultiplier) {
            if (isCritical) {
                damageLabel.fontSize = 60;
                damageLabel.color = new Color(0.156f, 1.000f, 0.414f);
            }
            else {
                damageLabel.fontSize = 45;
                if (attrMatchMultiplier < 1) {
                    damageLabel.color = new Color(1.000f, 0.000f, 0.000f);
                }
                else if (attrMatchMultiplier > 1) {
                    damageLabel.color = new Color(0.125f, 0.969f, 1.000f);
                }
                else {
                    damageLabel.color = new Color(1.000f, 1.000f, 1.000f);
                }
            }
        }

        /// <summary>
        /// Switches from the incoming phase to the vanishing phase. Both vanishing tweens are reset
        /// so a reused label replays them from the start.
        /// </summary>
        public void onIncomingComplete() {
            incomingTween.enabled = false;
            vanishingTween.ResetToBeginning();
            vanishingTween.enabled = true;
            vanishingTween2.ResetToBeginning();
            vanishingTween2.enabled = true;
        }
        public void onVanishingComplete() {
            vanishingTween.enabled = false;
            vanishingTween2.enabled = false;
            // Returns this label to the manager's pool, where a later showDamageLabel can reuse
            // it.
            damageLabelManager.release(this);
        }
    }
}
