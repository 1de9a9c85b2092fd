/*
 * Drives one enemy in battle. init copies a QuestEnemy's stats into the HP and wait counters,
 * instantiates the enemy's sprite-studio model (sspj) from the team manager's cache and parents it
 * under the stage camera, while this object carries the NGUI HP bar, wait counter, name, level and
 * target cursor. Each turn decreaseAttackWait lowers the wait counter; at zero, seekAttackTarget
 * picks a player unit and startAttack runs a coroutine chain that lunges the model, waits for the
 * target's receiveAttackCR, tweens back and fires onAttackCompletedCallback. On death,
 * getReadyToVanish and vanish hide the UI, pay out coins or drops, and keep isMoving true until
 * the shared vanishing effect ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Garberex.Scene;

using Garberex.Utility;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Model;
using Garberex.Battle.UI;
using Garberex.Const;
using Garberex.Battle.Effect;
using Garberex.Audio;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Battle
{
    public class EnemyMitamaUnit : BattleMitamaUnit
    {
        /// <summary>
        /// Effect file name spawned at the unit's position during the 0.25 s charge before each
        /// attack.
        /// </summary>
        const string ef_enemy_attack = "ef_enemy_attack";
        
        /// <summary>
        /// ライフバー。オオコウモリ等、攻撃を受けたら減る迷魂
        /// </summary>
        [SerializeField]
        private UIProgressBar hpBarProgress = null;
        
        /// <summary>
        /// 対象選択の目標カーソル
        /// </summary>
        [SerializeField]
        private GameObject cursor = null;
        
        /// <summary>
        /// 攻撃カウンター
        /// </summary>
        [SerializeField]
        private EnemyWaitLabel waitLabel = null;

        /// <summary>
        /// Parent of the name and level labels; init and vanish hide it and getReadyForBattle shows
        /// it.
        /// </summary>
        [SerializeField]
        private UIWidget nameContainer = null;
        
        /// <summary>
        /// 名前表示用ラベル
        /// </summary>
        [SerializeField]
        private UILabel labelName = null;
        
        /// <summary>
        /// Lv表示ラベル
        /// </summary>
        [SerializeField]
        private UILabel labelLevel = null;

        /// <summary>
        /// 属性に応じた枠のスプライト
        /// </summary>
        [SerializeField]
        private UISprite spriteAttrFrame = null;

        /// <summary>
        /// Enemy record from the server; name, stats, attribute, attack pattern, coin and drop type
        /// are all read from it on demand, so init must set it before any of those members are
        /// used.
        /// </summary>
        public QuestEnemy info;
        
        /// <summary>
        /// 現在の攻撃待機時間。
        /// </summary>
        public int currentWait;
        /// <summary>
        /// Wait value from the enemy record; resetAttackWait copies it back into currentWait.
        /// </summary>
        public int maxWait;

        /// <summary>
        /// Local position of the model captured just before the lunge, so returnToOriginalPos knows
        /// where to tween back to.
        /// </summary>
        private Vector3 sspjOriginalPos;

        /// <summary>
        /// init calls buffManager.clear(), so the buff manager has to exist before init runs.
        /// </summary>
        void Awake()
        {
            buffManager = new BuffManager(this);
        }
        
        public override string mitamaName
        {
            get
            {
                // Returns the raw record name, even when init showed the placeholder label because
                // the name was empty.
                return info.name;
            }
        }

        #region BattleMitamaUnit overrides
        /// <summary>
        /// Both HP values start at the record's hp in init.
        /// </summary>
        public override int currentHP
        {
            get;
            protected set;
        }

        public override int maxHP
        {
            get;
            protected set;
        }

        public override int rawAttack
        {
            get
            {
                return info.attack;
            }
        }

        public override int rawDefense
        {
            get
            {
                return info.defense;
            }
        }

        public override float rawEvasion
        {
            get
            {
                return info.evasion;
            }
        }

        public override float rawCritical
        {
            get
            {
                return info.critical;
            }
        }

        public override int rawSpeed
        {
            get
            {
                // Enemies have no speed stat, so any read logs a warning and yields 0.
                NotEditor.Debug.LogWarning("敵みたまにすばやさのパラメータは無いはずなのにアクセスされています");
                return 0;
            }
        }

        public override ConstCommon.AttrType attr
        {
            get
            {
                return info.attr;
            }
        }
        #endregion


        public override void doDamageShake()
        {
            // Shakes only the model, not the UI: 0.2 s along x with a strength of 0.0512, vibrato
            // 100 and randomness 90, without snapping.
            sspj.transform.DOShakePosition(0.2f, new Vector3(0.0512f, 0, 0), 100, 90, false);
        }
        
        /// <summary>
        /// Casts the base teamManager assigned in init, so it is only valid after init has run.
        /// </summary>
        public EnemyTeamManager enemyManager
        {
            get
            {
                return (EnemyTeamManager)teamManager;
            }
        }

        /// <summary>
        /// Cached in Start; seekAttackTarget uses it to list and sort the living player units and
        /// to read the player team's buffs.
        /// </summary>
        private PlayerTeamManager playerTeamManager;

        /// <summary>
        /// みたまの背景部分。
        /// 分かりやすいように、以降背景と呼称します
        /// </summary>
        public GameObject sspj
        {
            get;
            private set;
        }

        /// <summary>
        /// Sprite-studio root of the instantiated model; when the prefab lacks it, init logs an
        /// error and skips the animation setup.
        /// </summary>
        public Script_SpriteStudio_PartsRoot sspjPartsRoot
        {
            get;
            private set;
        }

        /// <summary>
        /// posNum 引数で指定された配置にみたまを初期化
        /// パーティ人数によって初期位置が違う個所に注意
        /// </summary>
        /// <param name="enemyInfo">表示対象とするみたま基本情報</param>
        /// <param name="enemyManager">使用する EnemyManager</param>
        /// <param name="posNum">パーティ人数による配置計画の番号を渡す</param>
        public void init(QuestEnemy enemyInfo, EnemyTeamManager enemyManager, int posNum)
        {
            info = enemyInfo;
            teamManager = enemyManager;
            this.posNum = posNum;

            // Both counters start full: an enemy with hp 120 and wait 3 begins at 120 of 120 HP
            // with 3 turns to wait.
            currentHP = maxHP = enemyInfo.hp;
            currentWait = maxWait = enemyInfo.wait;
            attackBoostMultiplier = 1f;
            buffManager.clear();

            isDead = false;

            // The bar and counter stay hidden until getReadyForBattle, so units can be placed
            // before anything shows.
            hpBarProgress.gameObject.SetActive(false);
            waitLabel.init(currentWait);
            waitLabel.gameObject.SetActive(false);

            updateFrame(info.attr);

            #region UI表示更新
            if (string.IsNullOrEmpty(info.name))
            {
                labelName.text = "名前を設定して下さい";
            }
            else
            {
                labelName.text = info.name;
            }

            labelLevel.text = info.level.ToString();

            nameContainer.gameObject.SetActive(false);

            cursorEnabled(false);
            #endregion


            buffIconsCtrl.init(this);


            
            #region sspjの読み込み
            // The prefab comes from the cache filled by EnemyTeamManager.loadAllEnemySspjsCR; if
            // this asset_id was empty or failed to load, another cached prefab is used so the
            // enemy still has a model.
            GameObject sspjPrefab = enemyManager.getMitamaSspj(enemyInfo.asset_id);
            if (sspjPrefab == null)
            {
                NotEditor.Debug.LogError("asset_id に対応した sspj prefab を取得出来なかったのでキャッシュ先頭のデータを使います");
                sspj = (GameObject)GameObject.Instantiate(enemyManager.getFirstMitamaSspj());
            }
            else
            {
                sspj = (GameObject)GameObject.Instantiate(sspjPrefab);
            }

            // Every model starts at the origin of the stage camera's placeholder; the manager sets
            // x and z per slot after init returns.
            sspj.transform.parent = SceneRoot<BattleScene>.Instance.battleStageCamera.sspjPlaceHolder.transform;
            sspj.transform.localPosition = Vector3.zero;
            // Shrinks the model to stage size and leaves the z scale at 1.
            sspj.transform.localScale = new Vector3(0.0005f, 0.0005f, 1);
            SceneRoot<BattleScene>.Instance.battleStageCamera.changeLayerForStageEnemy(sspj.transform);

            sspjPartsRoot = sspj.GetComponent<Script_SpriteStudio_PartsRoot>();
            if (sspjPartsRoot == null)
            {
                NotEditor.Debug.LogError("SSPJ の PartsRoot を取得できませんでした");
            }
            else
            {
                // initialize
                sspjPartsRoot.AnimationGetIndexNo("anime_1");

                // Plays the first entry of ListInformationPlay from a random frame offset between
                // 0 and its frame span, so several copies of the same model do not start on the
                // same frame.
                if (sspjPartsRoot.ListInformationPlay != null && sspjPartsRoot.ListInformationPlay[0] != null)
                {
                    Library_SpriteStudio.AnimationInformationPlay animation = sspjPartsRoot.ListInformationPlay[0];
                    sspjPartsRoot.AnimationPlay(
                        sspjPartsRoot.AnimationGetIndexNo(animation.Name),
                        -1,
                        Random.Range(animation.FrameStart, animation.FrameEnd) - animation.FrameStart,
                        0f,
                        Script_SpriteStudio_PartsRoot.PlayStyle.NO_CHANGE,
                        string.Empty,
                        int.MinValue,
                        string.Empty,
                        int.MaxValue);
                }
            }
            #endregion
        }

        public void clear()
        {
            // Destroys only the model instance; EnemyTeamManager.clearEnemies returns the unit
            // object itself to the pool.
            Destroy(sspj);
            sspj = null;
        }

        public void cursorEnabled(bool enabled)
        {
            cursor.SetActive(enabled);
        }

        public void onClick()
        {
            // Routed through the manager so that at most one enemy carries the cursor and a second
            // click on the same enemy clears it.
            enemyManager.changeTarget(this);
        }
        
        void Start() 
        {
            // Until Start has run, playerTeamManager is unset and seekAttackTarget cannot be used.
            playerTeamManager = PlayerTeamManager.Instance;            
        }


        void Update ()
        {
            // Polled every frame rather than on damage, so any change to currentHP shows on the
            // next frame.
            updateLifebar();
        }


        void updateLifebar()
        {
            // Avoids dividing by zero while maxHP is still 0 before init; with 30 of 120 HP the
            // bar value is 0.25.
            if (maxHP <= 0)
            {
                return;
            }
            hpBarProgress.value = (float)currentHP / (float)maxHP;
        }
        private void updateFrame(ConstCommon.AttrType attr)
        {
            // Picks the frame sprite by attribute. Any other value logs an error and leaves the
            // previous sprite in place, which may come from an earlier enemy, since units are
            // reused from the pool.
            switch (attr)
            {
            case ConstCommon.AttrType.Sin:
                spriteAttrFrame.spriteName = "flame_e_y";
                break;
            case ConstCommon.AttrType.Gi:
                spriteAttrFrame.spriteName = "flame_e_g";
                break;
            case ConstCommon.AttrType.Tai:
                spriteAttrFrame.spriteName = "flame_e_r";
                break;
            default:
                NotEditor.Debug.LogError("属性が心技体のいずれかでもありません: " + attr);
                break;
            }
        }
        /// <summary>
        /// With isWaitCounterEnabled false the counter stays hidden, but its value is still
        /// refreshed, so it is correct when enableWaitLabel shows it later.
        /// </summary>
        public void getReadyForBattle(bool isWaitCounterEnabled = true)
        {
            hpBarProgress.gameObject.SetActive(true);
            
            if (isWaitCounterEnabled)
            {
                waitLabel.gameObject.SetActive(true);
            }
            else
            {
                waitLabel.gameObject.SetActive(false);
            }

            waitLabel.updateInitialWaitCount(currentWait);
            nameContainer.gameObject.SetActive(true);

            // updatePosition reads the model's final position, so this must run after the manager
            // has placed the model.
            updatePosition();
        }

        public void enableWaitLabel(bool enable)
        {
            waitLabel.gameObject.SetActive(enable);
        }

        /// <summary>
        /// チュートリアル用　攻撃されるまでカウントを進めないデータ
        /// </summary>
        /// <param name="displayString"></param>
        /// <param name="count"></param>
        public void updateInitialWaitCountForTutorial(string displayString,int count)
        {
            // Both tutorial setters overwrite currentWait as well as the label, so
            // decreaseAttackWait and the manager's attack checks work on the forced count.
            currentWait = count;
            waitLabel.updateInitialWaitCountForTutorial(displayString,count);
        }
        /// <summary>
        /// チュートリアル用　攻撃されるまでカウントを進めないデータ
        /// </summary>
        /// <param name="displayString"></param>
        /// <param name="count"></param>
        public void updateWaitCountForTutorial(string displayString, int count)
        {
            currentWait = count;
            waitLabel.updateWaitCountForTutorial(displayString,count);
        }
        /// <summary>
        /// 攻撃カウンタのグローバル座標を返します
        /// </summary>
        /// <returns></returns>
        public Vector2 getWaitCounterWorldPos()
        {
            // The Vector3 to Vector2 conversion drops z.
            return this.waitLabel.transform.position;
        }


        public void getReadyToVanish()
        {
            // Freezes the model and moves it to the vanishing layer before the manager starts the
            // shared vanishing effect.
            sspjPartsRoot.AnimationPause(true);
            SceneRoot<BattleScene>.Instance.battleStageCamera.moveSspjToVanishingLayer(sspj);

            sspjPartsRoot.ViewSet(null);
        }

        /// <summary>
        /// 攻撃するプレーヤー側ユニットを突き止める
        /// </summary>
        /// <returns></returns>
        public PlayerMitamaUnit seekAttackTarget()
        {
            List<BattleMitamaUnit> candidateList = playerTeamManager.collectLivingMitamaUnitList(false);
            
            // An empty candidate list returns null before the switch, so every case below can
            // index the list.
            if (candidateList.Count == 0)
            {
                return null;
            }

            BattleMitamaUnit target;

            // The player team's HighHpTarget buff overrides the enemy's own pattern for every
            // enemy.
            int realPattern = info.pattern;
            if (playerTeamManager.buffManager.hasBuff(BuffType.HighHpTarget))
            {
                realPattern = -1;
            }
            
            
            switch (realPattern)
            {
            case -1:    // 現在HP割合の高い相手へ
                candidateList = playerTeamManager.sortByLowHpRate(candidateList);
                // Takes the last element of the list ordered by sortByLowHpRate, which is the unit
                // with the highest current HP rate.
                target = candidateList[candidateList.Count-1];
                break;
            
            case 1:     // 全体にランダム
                // Unity's integer Random.Range excludes the upper bound, so the index stays inside
                // the list.
                target = candidateList[Random.Range(0, candidateList.Count)];
                break;

            case 2:     // 属性に強い相手に対して HP割合の高い順
                candidateList = playerTeamManager.sortByStrongAttrHighHpRate(candidateList, info.attr);
                target = candidateList[0];
                break;

            case 3:     // 守備力の低い順
                candidateList = playerTeamManager.sortByLowDefense(candidateList);
                target = candidateList[0];
                break;

            case 4:     // 常に属性不利の条件で相手の 現在HP割合の低い順
                candidateList = playerTeamManager.sortByStrongAttrLowHpRate(candidateList, info.attr);
                target = candidateList[0];
                break;

            case 5:     // 20%の確率で攻撃しない
                // When CheckIfGotChance succeeds, target stays null and attackMitamaCR ends the
                // turn without an attack.
                target = BattleUtil.CheckIfGotChance(20f)
                         ? null
                         : candidateList[Random.Range(0, candidateList.Count)];
                break;

            case 6: // 60%の確率で攻撃しない
                target = BattleUtil.CheckIfGotChance(60f)
                         ? null
                         : candidateList[Random.Range(0, candidateList.Count)];
                break;

            case 7: // 80%の確率で攻撃しない
                target = BattleUtil.CheckIfGotChance(80f)
                         ? null
                         : candidateList[Random.Range(0, candidateList.Count)];
                break;

            case 8:     // バフ・デバフ持ち用
                // Never picks a player unit, so attackMitamaCR completes at once.
                target = null;
                break;

            default:
                NotEditor.Debug.LogError("不明な敵行動パターンです: " + info.pattern);
                // Unknown patterns fall back to the first living unit instead of skipping the
                // attack.
                target = candidateList[0];
                break;
            }

            // A null target casts to null, which callers treat as no attack.
            return (PlayerMitamaUnit)target;
        }


        protected override void startAttack()
        {
            // originalGlobalPos records this object's position; the lunge itself moves only the
            // model, not this transform.
            originalGlobalPos = transform.position;
            StartCoroutine(attackMitamaCR());
        }




        public IEnumerator attackMitamaCR()
        {
            // Without a target, for example from a skipping pattern, the attack flag is cleared
            // and completion is reported with no animation, so the turn goes on.
            if (targetUnit == null)
            {
                isAttacking = false;
                onAttackCompleted();
                yield break;
            }


            #region 攻撃前の溜め
            // 攻撃前溜め開始SE
            SingletonMonoBehaviour<AudioManager>.Instance.playSE("se18_enemy_preparation");

            // 攻撃前溜めエフェクト
            GameObject effectObject = SingletonMonoBehaviour<BattleEffectManager>.Instance.createWithFilename(ef_enemy_attack, EffectCategory.Normal);
            effectObject.transform.position = transform.position;

            // 0.25f 溜め
            yield return new WaitForSeconds(0.25f);
            #endregion
            

            // Must be stored before the lunge tween starts, because returnToOriginalPos tweens
            // back to it.
            sspjOriginalPos = sspj.transform.localPosition;
            // Always lays out four player slots; the lunge stops in front of the target's slot.
            Vector3 sspjAttackPos = calcAttackRelativePos(targetUnit.posNum, 4);
            // hitMitama runs when the 0.25 s InBack tween ends, so the hit lands at the far end of
            // the lunge.
            sspj.transform.DOLocalMove(sspjAttackPos, 0.25f).SetEase(Ease.InBack).OnComplete( hitMitama);
        }


        /// <summary>
        /// Splits a field 0.62 wide into maxNum cells and returns the centre of cell unitNum at z
        /// -0.3. With 4 cells each is 0.155 wide, so slot 0 is at x -0.2325 and slot 3 at x 0.2325.
        /// </summary>
        private Vector3 calcAttackRelativePos(int unitNum, int maxNum)
        {
            float sspjFieldWidth = 0.62f;
            float attackDistZ = -0.3f;
            float cellWidth = sspjFieldWidth / maxNum;
            float halfCellWidth = cellWidth / 2;

            float globalPosX = halfCellWidth + (cellWidth * unitNum) - (sspjFieldWidth / 2);
            
            return new Vector3(globalPosX, 0, attackDistZ);
        }

        private void hitMitama()
        {
            StartCoroutine(hitMitamaCR());
        }


        private IEnumerator hitMitamaCR()
        {
            // The return tween starts first, so it runs while the target plays its reaction.
            returnToOriginalPos();

            // Waits until the target has fully handled attackInfo.
            yield return StartCoroutine(targetUnit.receiveAttackCR(attackInfo));
            
            isAttacking = false;
            // Completion is held until the return tween's OnComplete clears isReturning, so the
            // next action never starts while the model is still out of place.
            while(isReturning)
            {
                yield return null;
            }

            onAttackCompleted();
        }



        private bool isReturning = false;
        private void returnToOriginalPos()
        {
            isReturning = true;
            sspj.transform.DOLocalMove(sspjOriginalPos, 0.25f).SetEase(Ease.OutCubic).OnComplete(() => isReturning = false);
        }

        private void onAttackCompleted()
        {
            // isMoving is what the manager's checkIfEnemyIdle reads; the callback is optional.
            isMoving = false;

            if (onAttackCompletedCallback != null)
            {
                onAttackCompletedCallback();
            }
        }


        protected override void vanish()
        {
            // isMoving stays true until waitForVanishing sees the effect end, so the manager does
            // not report the team idle in the meantime.
            isMoving = true;
            cursorEnabled(false);
            hpBarProgress.gameObject.SetActive(false);
            waitLabel.gameObject.SetActive(false);
            nameContainer.gameObject.SetActive(false);
            StartCoroutine(waitForVanishing());

            dropItemIfAvailable();
        }

        private void dropItemIfAvailable()
        {
            // Coins are added for every defeated enemy; only drop_type 1 and 2 spawn an icon, and
            // any other value gives coins alone.
            SingletonMonoBehaviour<BattleItemCounter>.Instance.increaseCoins(info.coin);

            GameObject dropObject = null;
            switch (info.drop_type)
            {
            case 1: // 迷魂
                dropObject = SingletonMonoBehaviour<BattleEffectManager>.Instance.createWithFilenameAt("icon_mitama", this.transform.position, EffectCategory.MitamaDrop);
                break;
            case 2: // アイテム
                dropObject = SingletonMonoBehaviour<BattleEffectManager>.Instance.createWithFilenameAt("icon_chest", this.transform.position, EffectCategory.ItemDrop);
                break;
            }
            
            if (dropObject == null)
            {
                return;
            }

            BattleEffectDropCtrl ctrl = dropObject.GetComponent<BattleEffectDropCtrl>();
            // Without the drop controller the icon is left as spawned and never plays.
            if (ctrl == null)
            {
                NotEditor.Debug.LogError("BattleEffectDropCtrl を取得できませんでした");
                return;
            }
            
            ctrl.play();
        }

        protected override void didRevive()
        {
            // Enemies are not expected to revive, so this only logs an error.
            NotEditor.Debug.LogError("敵の復活後処理が呼ばれました");
        }

        private IEnumerator waitForVanishing()
        {
            // Waits at least one frame, then as long as the shared ShaderEffectPlane reports
            // vanishing.
            yield return null;
            while(SingletonMonoBehaviour<ShaderEffectPlane>.Instance.isVanishing)
            {
                yield return null;
            }

            // The model is only hidden, not destroyed; clear destroys it when the manager tears
            // the team down.
            sspj.SetActive(false);
            isMoving = false;
        }


        /// <summary>
        /// 敵の攻撃待機時間を1減らし、0ならtrueを返します
        /// 既に0ならば、Warningがでます
        /// </summary>
        /// <returns></returns>
        public bool decreaseAttackWait(int decreaseLimit = 0)
        {
            // Already at zero: warns and reports true without touching the label.
            if (currentWait <= 0)
            {
                NotEditor.Debug.LogWarning("攻撃waitカウントは既に 0 です");
                return true;
            }

            bool isZero = false;
            // decreaseLimit acts as a floor, and the count only drops while it is above it. With
            // limit 0, a count of 1 becomes 0 and the method returns true; with limit 2, a count
            // of 2 stays 2 and it returns false.
            if (currentWait > decreaseLimit)
            {
                currentWait--;                
            }
            // Also clamps any negative value to 0.
            if (currentWait <= 0)
            {
                currentWait = 0;

                isZero = true;
            }
            
            waitLabel.updateWaitCount(currentWait);

            return isZero;
        }

        /// <summary>
        /// With isUpdateEnabled false, the label keeps the old count while currentWait is already
        /// 0.
        /// </summary>
        public void setAttackWaitZero(bool isUpdateEnabled = true)
        {
            currentWait = 0;
            if (isUpdateEnabled)
            {
                waitLabel.updateInitialWaitCount(currentWait);
            }
        }

        public void resetAttackWait()
        {
            currentWait = maxWait;
            waitLabel.updateInitialWaitCount(currentWait);
        }

        public void resetAttackWaitIfZero()
        {
            // Only units whose count reached zero restart from maxWait; units still counting keep
            // their value.
            if (currentWait <= 0)
            {
                resetAttackWait();
            }
        }
        
        /// <summary>
        /// カメラの移動などに応位置を補正する
        /// 動的に動くようなui表示ではないので、イベント・カメラ移動後の一回だけ呼ばれる
        /// </summary>
        private void updatePosition()
        {
            // Projects the model's world position through the stage camera into viewport space,
            // then back out through the NGUI camera, so the UI lines up with the model on screen.
            Vector3 viewportPos = SceneRoot<BattleScene>.Instance.battleStageCamera.stageCamera.WorldToViewportPoint(sspj.transform.position);
            Vector3 relativeUIPos = SceneRoot<BattleScene>.Instance.nguiCameraObject.ViewportToWorldPoint(viewportPos);

            Vector3 newEnemyPos = transform.position;
            // Only x is taken; this object's y and z keep their layout values.
            newEnemyPos.x = relativeUIPos.x;

            transform.position = newEnemyPos;
        }
    }

}
