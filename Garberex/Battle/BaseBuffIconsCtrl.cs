/*
 * Turns a battle unit's current buff list into visible buff icons and lays them out in a row. init
 * stores the unit and hides every child sprite. showActiveIcons rebuilds activeIconList by hiding
 * everything again and mapping each buff entry to one serialized sprite, skipping duplicates. A
 * scapegoat buff on this unit only raises a flag on the source unit's controller, and that
 * controller shows its scapegoat damage icon later through showScapegoatDamageIconIfActive.
 * alignIcons places the icons in list order and shrinks the container when they overflow, so it
 * should run after both show calls; calling showActiveIcons after the scapegoat call clears that
 * icon again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Garberex.Const;
using Garberex.Data.Battle;
using Garberex.Utility;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Battle {
    /// <summary>
    /// ぷれまた相手のみたまのアイコン画面を制御します。
    /// このコンポーネントを使用するオブジェクトにはインスペクタでアイコンを登録しておく必要があります。
    /// </summary>
    public abstract class BaseBuffIconsCtrl : MonoBehaviour {

        /// <summary>
        /// Each icon takes 48 units across and the row holds 192 units, so up to four icons (4 × 48
        /// = 192) stay at full scale before alignIcons shrinks the container.
        /// </summary>
        private const float ICON_WIDTH = 48;
        private const float ICON_TOTAL_WIDTH = 192;

        /// <summary>
        /// Only its localScale is changed, by alignIcons, to fit rows with more icons than the row
        /// width allows.
        /// </summary>
        [SerializeField]
        protected UIWidget buffIconContainer;

        // このコンポーネントを使用するオブジェクトにはインスペクタでアイコンを登録しておく必要があります。
        [SerializeField]
        protected UISprite buffIconRessurection;

        /// <summary>
        /// For each stat, enableIcon picks among the Up1, Up2, Down1 and Down2 sprites from the
        /// buff's value1 truncated to an int: 1 and 2 pick Up1 and Up2, -1 and -2 pick Down1 and
        /// Down2.
        /// </summary>
        [SerializeField]
        protected UISprite buffIconDefenseUp1;
        [SerializeField]
        protected UISprite buffIconDefenseUp2;
        [SerializeField]
        protected UISprite buffIconDefenseDown1;
        [SerializeField]
        protected UISprite buffIconDefenseDown2;

        [SerializeField]
        protected UISprite buffIconEvasionUp1;
        [SerializeField]
        protected UISprite buffIconEvasionUp2;
        [SerializeField]
        protected UISprite buffIconEvasionDown1;
        [SerializeField]
        protected UISprite buffIconEvasionDown2;

        [SerializeField]
        protected UISprite buffIconAttackUp1;
        [SerializeField]
        protected UISprite buffIconAttackUp2;
        [SerializeField]
        protected UISprite buffIconAttackDown1;
        [SerializeField]
        protected UISprite buffIconAttackDown2;

        [SerializeField]
        protected UISprite buffIconCriticalUp1;
        [SerializeField]
        protected UISprite buffIconCriticalUp2;
        [SerializeField]
        protected UISprite buffIconCriticalDown1;
        [SerializeField]
        protected UISprite buffIconCriticalDown2;

        /// <summary>
        /// Not set by enableIcon; it is shown only through showScapegoatDamageIconIfActive.
        /// </summary>
        [SerializeField]
        protected UISprite buffIconScapegoatDamage;

        [SerializeField]
        protected UISprite buffIconScapeGoatNoDamage;

        [SerializeField]
        protected UISprite buffIconGuard;

        /// <summary>
        /// Raised by another unit's controller when its enableIcon handles a scapegoat buff whose
        /// source is this unit; cleared when the damage icon is shown, so one raise yields at most
        /// one showing.
        /// </summary>
        protected bool isScapegoatDamageEnabled;
        /// <summary>
        /// Must be assigned through init before showActiveIcons; a null unit or buff manager throws
        /// inside the try block there and is only logged.
        /// </summary>
        protected BattleMitamaUnit mitamaUnit;

        /// <summary>
        /// Visible icons in display order; alignIcons positions each icon by its index here.
        /// Capacity 8 is only a starting size, and the list grows past it.
        /// </summary>
        protected List<UISprite> activeIconList = new List<UISprite>() { Capacity = 8 };

        /// <summary>
        /// このバトルアイコンで雪だるま身代わりダメージを有効化する。
        /// </summary>
        public void enableScapegoatDamage() {
            // Called on the controller of the unit that caused the scapegoat buff, not on the
            // controller of the unit carrying it.
            this.isScapegoatDamageEnabled = true;
        }

        public void init(BattleMitamaUnit mitamaUnit) {
            this.mitamaUnit = mitamaUnit;
            // Starts with every child sprite disabled; activeIconList keeps whatever it held
            // before.
            this.hideAllIconSprites();
        }

        /// <summary>
        /// 有効なバフアイコンを表示する。
        /// </summary>
        public void showActiveIcons() {
            // The scapegoat damage icon is left out here and needs a separate
            // showScapegoatDamageIconIfActive call.
            this.showActiveIconsWithoutScapegoatDamage();
        }

        /// <summary>
        /// 全てのアイコンスプライトを非表示にします。
        /// </summary>
        protected void hideAllIconSprites() {

            // Walks only the direct children of this object; deeper descendants keep their enabled
            // state.
            foreach(Transform child in this.transform) {
                var spriteCom = child.gameObject.GetComponent<UISprite>();
                if (spriteCom == null) {
                    // A child without a UISprite is reported on every call and skipped, so other
                    // objects can sit among the icons.
                    Debug.LogWarning("バフアイコンの階層に UISprite コンポーネントを持たないオブジェクトがあります: " + child.gameObject.name);
                    continue;
                } else {
                    // Only the component is disabled; the GameObject stays active and keeps its
                    // position.
                    spriteCom.enabled = false;
                }
            }
        }

        /// <summary>
        /// 有効なバフアイコンを表示する。
        /// ※雪だるま身代わりダメージは除く。
        /// 雪だるまのダメージは実際にみたまが受けた直後に表示しなければいけないため。
        /// </summary>
        protected void showActiveIconsWithoutScapegoatDamage() {

            // Hiding first and clearing the list makes each call a full rebuild, so icons of buffs
            // that have ended disappear.
            this.hideAllIconSprites();
            this.activeIconList.Clear();

            // An exception from any buff entry is logged and ends the loop: icons enabled so far
            // stay visible and later entries get none.
            try {
                foreach (var buffEntry in this.mitamaUnit.buffManager.currentBuffList) {
                    this.enableIcon(buffEntry);
                }
            } catch (Exception e) {
                Debug.LogError(e);
            }
        }

        private void enableIcon(BuffEntity buffEntity) {

            // Picks at most one sprite per buff entry; a type with no case here only logs and
            // shows nothing.
            BuffType buffType = buffEntity.type;

            UISprite enableTarget = null;

            switch (buffType) {
                // Damage-reduction and no-damage buffs share the guard sprite, and the duplicate
                // check at the end shows it once.
                case BuffType.ReduceDamage:
                case BuffType.NoDamage:
                    //無敵
                    enableTarget = this.buffIconGuard;
                    break;
                case BuffType.CounterAttackWithNoReceiveDamage:
                case BuffType.SacrificeDamage:
                    //雪だるま身代わり（ダメージを受けない方のアイコン）
                    enableTarget = this.buffIconScapeGoatNoDamage;
                    //雪だるまのダメージは実際にみたまが受けた直後に表示しなければいけないため、
                    //ここでは表示せず、有効にするだけ。
                    // このバフの持ち主ではなく、雪だるま身代わりを発動させたみたまのアイコンを表示します。
                    buffEntity.getSourceMitamaUnit().buffIconsCtrl.enableScapegoatDamage();
                    break;
                case BuffType.AttackLevel:
                    //こうげき
                    switch ((int)buffEntity.value1) {
                        case 2:
                            enableTarget = this.buffIconAttackUp2;
                            break;
                        case 1:
                            enableTarget = this.buffIconAttackUp1;
                            break;
                        case -1:
                            enableTarget = this.buffIconAttackDown1;
                            break;
                        case -2:
                            enableTarget = this.buffIconAttackDown2;
                            break;
                        default:
                            Debug.LogError("こうげきの能力変動値がおかしい: " + buffEntity.value1);
                            break;
                    }
                    break;
                case BuffType.DefenseLevel:
                    //ぼうぎょ
                    switch ((int)buffEntity.value1) {
                        case 2:
                            enableTarget = this.buffIconDefenseUp2;
                            break;
                        case 1:
                            enableTarget = this.buffIconDefenseUp1;
                            break;
                        case -1:
                            enableTarget = this.buffIconDefenseDown1;
                            break;
                        case -2:
                            enableTarget = this.buffIconDefenseDown2;
                            break;
                        default:
                            Debug.LogError("ぼうぎょの能力変動値がおかしい: " + buffEntity.value1);
                            break;
                    }
                    break;
                case BuffType.CriticalLevel:
                    //クリティカル
                    switch ((int)buffEntity.value1) {
                        case 2:
                            enableTarget = this.buffIconCriticalUp2;
                            break;
                        case 1:
                            enableTarget = this.buffIconCriticalUp1;
                            break;
                        case -1:
                            enableTarget = this.buffIconCriticalDown1;
                            break;
                        case -2:
                            enableTarget = this.buffIconCriticalDown2;
                            break;
                        default:
                            Debug.LogError("クリティカルの能力変動値がおかしい: " + buffEntity.value1);
                            break;
                    }
                    break;
                case BuffType.EvasionLevel:
                    //回避
                    switch ((int)buffEntity.value1) {
                        case 2:
                            enableTarget = this.buffIconEvasionUp2;
                            break;
                        case 1:
                            enableTarget = this.buffIconEvasionUp1;
                            break;
                        case -1:
                            enableTarget = this.buffIconEvasionDown1;
                            break;
                        case -2:
                            enableTarget = this.buffIconEvasionDown2;
                            break;
                        default:
                            Debug.LogError("回避の能力変動値がおかしい: " + buffEntity.value1);
                            break;
                    }
                    break;
                case BuffType.ReviveSelf:
                    //復活
                    enableTarget = this.buffIconRessurection;
                    break;
                default:
                    // Logged at normal level, unlike the bad stat values above, and no icon is
                    // enabled.
                    Debug.Log("このバフに対応したアイコンはありません: " + buffType);
                    break;
            }
            // Two attack +1 buffs enable Up1 only once, so each sprite appears at most once in the
            // list and gets a single slot in alignIcons.
            if (enableTarget != null && !this.activeIconList.Contains(enableTarget)) {
                enableTarget.enabled = true;
                this.activeIconList.Add(enableTarget);
            }
        }

        /// <summary>
        /// 雪だるまの身代わりが有効かをチェックし、有効だったら、対応するバフアイコンを表示する。
        /// </summary>
        public void showScapegoatDamageIconIfActive() {

            // Without the flag raised since the last showing, this call does nothing.
            if (this.isScapegoatDamageEnabled) {
                this.buffIconScapegoatDamage.enabled = true;
                this.isScapegoatDamageEnabled = false; // フラグオフ
                // Added without a duplicate check after all the buff icons, so alignIcons puts it
                // last in the row.
                this.activeIconList.Add(this.buffIconScapegoatDamage);
            }
        }

        /// <summary>
        /// バフアイコンを整列します。
        /// </summary>
        public void alignIcons() {

            // An empty list leaves icon positions and the container scale as they were.
            if (this.activeIconList.Count == 0)
                return;

            for(int i=0, size = this.activeIconList.Count; i<size; i++) {
                UISprite eachIcon = this.activeIconList[i];
                // Icons go left to right at x = 0, 48, 96 and so on; y is 0, and the conversion
                // from Vector2 sets z to 0.
                eachIcon.transform.localPosition = new Vector2(i * ICON_WIDTH, 0);
            }

            float totalWidth = ICON_WIDTH * this.activeIconList.Count;
            // Example: six icons give 288 / 192 = 1.5, so fitScale is 1 / 1.5 ≈ 0.667 and the row
            // shrinks back to 192 units wide; four or fewer icons give a scale of 1 or less and
            // full size.
            float scale = totalWidth / ICON_TOTAL_WIDTH;
            if (scale > 1f) {
                float fitScale = 1f / scale;
                this.buffIconContainer.transform.localScale = new Vector3(fitScale, fitScale, 1);
            } else {
                // Restores full size when a later call has fewer icons than an earlier, shrunk
                // one.
                this.buffIconContainer.transform.localScale = Vector3.one;
            }
        }
    }
}
