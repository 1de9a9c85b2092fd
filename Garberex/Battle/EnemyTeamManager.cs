/*
 * Builds, places and tears down the enemy units of a round from a pool, and holds the team-level
 * state: the enemy the player has marked as target, the team's buffs, and the cache of enemy model
 * prefabs. loadAllEnemySspjsCR has to finish, as shown by isReadyForSspj, before createEnemies
 * runs, because each unit's init takes its model from that cache. Turn logic runs the whole team
 * through here: decreaseAttackWait and collectAttackableEnemyUnitList decide who attacks,
 * seekMitamaAttackingTarget picks the enemy a player unit hits, confirmDead starts one shared
 * vanishing effect, and checkIfEnemyIdle and checkIfEnemyDefeated report when the battle can move
 * on.
 */
using UnityEngine;
using Garberex.Battle.UI;
using System.Collections;
using System.Collections.Generic;
using Garberex.Utility;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Model;
using Garberex.Battle.Effect;
using Garberex.Scene;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Battle
{
    /// <summary>
    /// 敵チームを管理するマネージャー
    /// </summary>
    public class EnemyTeamManager : MitamaTeamManagerGeneric<EnemyTeamManager>
    {
        /// <summary>
        /// 敵ユニットのプレハブ
        /// </summary>
        [SerializeField]
        private GameObject prefabEnemyUnit = null;
        /// <summary>
        /// Parent transform for every unit taken from the pool.
        /// </summary>
        [SerializeField]
        private EnemyContainer enemyContainer = null;

        /// <summary>
        /// 敵ユニットプール
        /// </summary>
        private GameObjectPool<EnemyMitamaUnit> enemyPool;

        /// <summary>
        /// Enemy marked by the player through changeTarget; seekMitamaAttackingTarget prefers it
        /// while its HP is above 0, and clearEnemies drops it.
        /// </summary>
        private EnemyMitamaUnit cursorTarget;

        #region 管理クラス
        public override void Awake()
        {
            base.Awake();

            enemyPool = new GameObjectPool<EnemyMitamaUnit>(prefabEnemyUnit, 4);

            // The team's buff manager belongs to no single unit, so its owner is null.
            buffManager = new BuffManager(null);
        }
        #endregion

        #region 敵を作成
        public void createEnemies(QuestEnemy[] enemies)
        {
            // Null or empty input logs an error and leaves the current units in place.
            if (enemies == null || enemies.Length == 0)
            {
                NotEditor.Debug.LogError("敵の情報が空です");
                return;
            }
            
            // Units from a previous round go back to the pool before the new array is built.
            if (mitamaUnitArray != null)
            {
                clearEnemies();
            }
            mitamaUnitArray = new EnemyMitamaUnit[enemies.Length];
            for (int i = 0, len = enemies.Length; i < len; i++)
            {
                EnemyMitamaUnit unit = enemyPool.createObject();
                unit.transform.parent = enemyContainer.transform;
                unit.transform.localScale = Vector3.one;
                unit.transform.localPosition = Vector3.zero;
                
                mitamaUnitArray[i] = unit;

                // The array index becomes posNum, so slot order follows the order of the enemy
                // list.
                unit.init(enemies[i], this, i);

                // 配列の初期化で一旦初期結果を取得して、配置を調整する必要がある、というややこしい状態であるのを理解していただきたい
                Vector3 newPos = unit.sspj.transform.localPosition;
                // x is the centre of slot i, worked out by calcEnemyPosX.
                newPos.x = calcEnemyPosX(i, len);
                // Depth depends on the count. With two enemies both get z plus 0.2; with three
                // only the outer two do and the middle one keeps its z; four or more log an error
                // but still get their x.
                switch (len)
                {
                case 1:
                    break; // 何もしない

                case 2:
                    newPos.z += 0.2f;
                    break;

                case 3:
                    if (i == 0 || i == 2)
                    {
                        newPos.z += 0.2f;
                    }
                    break;

                default:
                    NotEditor.Debug.LogError("敵の数がおかしい");
                    break;
                }
                // Written back after init, which had put the model at the placeholder's origin.
                unit.sspj.transform.localPosition = newPos;
            }
        }
        #endregion

        #region 敵を削除
        public void clearEnemies()
        {
            // Each model is destroyed before its unit returns to the pool; the array must be
            // non-null, which createEnemies checks before calling.
            foreach (EnemyMitamaUnit unit in mitamaUnitArray)
            {
                unit.clear();
                enemyPool.release(unit);
            }
            mitamaUnitArray = null;

            cursorTarget = null;

            // バフ削除
            buffManager.clear();
        }
        #endregion


        /// <summary>
        /// NGUI用ポジションを計算
        /// </summary>
        /// <param name="targetNum">配置番号</param>
        /// <param name="maxNum"></param>
        /// <returns></returns>
        private int calcEnemyPosX_old(int targetNum, int maxNum)
        {
            // Older layout in NGUI pixels across a width of 1080 centred on 0: for 2 enemies the
            // cells are 540 wide, giving -270 and 270.
            float cellWidth = 1080f / maxNum;
            float halfCellWidth = cellWidth / 2;

            return Mathf.RoundToInt(halfCellWidth + (cellWidth * targetNum) - 540f);   // ひとまず生の座標
        }

        /// <summary>
        /// Same cell-centre layout in stage units across 0.68, narrowed to 0.6 for two enemies. One
        /// enemy sits at 0, two at -0.15 and 0.15, three at about -0.227, 0 and 0.227.
        /// </summary>
        private float calcEnemyPosX(int targetNum, int maxNum)
        {
            float sspjFieldWidth = 0.68f;
            if (maxNum == 2)
            {
                sspjFieldWidth = 0.6f;
            }
            float cellWidth = sspjFieldWidth / maxNum;
            float halfCellWidth = cellWidth / 2;

            float globalPosX = halfCellWidth + (cellWidth * targetNum) - (sspjFieldWidth / 2);

            return globalPosX;
        }

        /// <summary>
        /// UI のボタンから Event で呼ばれることを想定しているので
        /// クリック後の対象を変える操作はこのメソッドで行うと良い
        /// </summary>
        public void changeTarget(EnemyMitamaUnit selectedEnemyUnit)
        {
            // Dead enemies cannot be marked.
            if (selectedEnemyUnit.isDead)
            {
                return;
            }


            // Clicking the marked enemy again unmarks it, which leaves the choice to the ordering
            // in seekMitamaAttackingTarget.
            if (selectedEnemyUnit == cursorTarget)
            {
                cursorTarget.cursorEnabled(false);
                cursorTarget = null;
                return;
            }

            if (cursorTarget != null)
            {
                cursorTarget.cursorEnabled(false);
            }

            selectedEnemyUnit.cursorEnabled(true);
            cursorTarget = selectedEnemyUnit;
        }
        

        public void getReadyForBattle(bool isWaitCounterEnabled = true)
        {
            // These team-wide calls iterate mitamaUnitArray, so createEnemies must have run first.
            foreach (EnemyMitamaUnit unit in mitamaUnitArray)
            {
                unit.getReadyForBattle(isWaitCounterEnabled);
            }
        }
        
        public void enableWaitLabe(bool enable)
        {
            foreach (EnemyMitamaUnit unit in mitamaUnitArray)
            {
                unit.enableWaitLabel(enable);
            }
        }

        /// <summary>
        ///  チュートリアル用　攻撃されるまでカウントを進めないデータ
        /// </summary>
        /// <param name="displayString"></param>
        /// <param name="count"></param>
        public void updateInitialWaitCountForTutorial(string displayString,int count)
        {
            foreach (EnemyMitamaUnit unit in mitamaUnitArray)
            {
                unit.updateInitialWaitCountForTutorial(displayString,count);
            }
        }


        /// <summary>
        /// チュートリアル用　表示文字を変える。
        /// </summary>
        /// <param name="displayString"></param>
        /// <param name="count"></param>
        public void updateWaitCountForTutorial(string displayString, int count)
        {
            foreach (EnemyMitamaUnit unit in mitamaUnitArray)
            {
                unit.updateWaitCountForTutorial(displayString,count);
            }
        }

        /// <summary>
        /// チュートリアルで読み込む、waitカウンの座標を取得
        /// チュートリアルでは座標取得も１敵だけ。
        /// </summary>
        /// <returns></returns>
        public Vector2 getWaitCounterWorldPos()
        {   
            // Needs at least one enemy and reads only the first.
            return ((EnemyMitamaUnit)mitamaUnitArray[0]).getWaitCounterWorldPos();
        }



        /// <summary>
        /// 敵チームの戦闘終了確認
        /// </summary>
        public bool checkIfEnemyDefeated()
        {
            // An empty array counts as defeated.
            foreach (EnemyMitamaUnit unit in mitamaUnitArray)
            {
                if(unit.isDead == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 敵チームの行動中確認
        /// </summary>
        public bool checkIfEnemyIdle()
        {
            // Any unit that is still attacking or vanishing keeps the team busy.
            foreach (EnemyMitamaUnit unit in mitamaUnitArray)
            {
                if(unit.isMoving)
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// 攻撃可能な敵の一覧を返します
        /// (HP>0 and Wait==0)
        /// </summary>
        /// <returns></returns>
        public List<EnemyMitamaUnit> collectAttackableEnemyUnitList()
        {
            List<EnemyMitamaUnit> list = new List<EnemyMitamaUnit>() { Capacity = 4 };

            foreach (EnemyMitamaUnit unit in mitamaUnitArray)
            {
                // Needs a wait of exactly 0; dead units are left out even when their count is 0.
                if (unit.isDead == false && unit.currentWait == 0)
                {
                    list.Add(unit);
                }
            }

            return list;
        }


        /// <summary>
        /// みたまが攻撃を仕掛ける時の敵ターゲットを探すメソッド
        /// </summary>
        /// <returns></returns>
        public EnemyMitamaUnit seekMitamaAttackingTarget(BattleMitamaUnit attackingMitamaUnit)
        {
            // A marked enemy that is still alive wins over the ordering below.
            if (cursorTarget != null && cursorTarget.currentHP > 0) // 0以下ならば対象が消えている
            {
                return cursorTarget;
            }

            // 1. 現在残っているものを集める
            List<BattleMitamaUnit> defaultList = collectLivingMitamaUnitList(true);
            
            if (defaultList.Count == 0)
            {
                return null;
            }

            // 2. 攻撃に適した順に並べる
            defaultList.Sort(CompareForPlayerAttack);

            // 3. 一番適したものを返す
            return (EnemyMitamaUnit)defaultList[0];
        }
        
        /// <summary>
        /// Ascending by attrEval, then defense, then hpRate; returns 0 only when all three tie.
        /// </summary>
        private static int CompareByAttrEvalAscLowDefence(BattleMitamaUnit a, BattleMitamaUnit b)
        {
            // 属性有利かどうか判定
            if (a.attrEval > b.attrEval)
            {
                return 1;
            }
            if (a.attrEval < b.attrEval)
            {
                return -1;
            }

            // 守備力低い順
            if (a.defense > b.defense)
            {
                return 1;
            }
            if (a.defense < b.defense)
            {
                return -1;
            }

            // 残りHP低い順
            if (a.hpRate > b.hpRate)
            {
                return 1;
            }
            if (a.hpRate < b.hpRate)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Orders candidates for a player attack: lowest hpRate first, then lowest defense, then
        /// lowest maxHP, then shortest currentWait. Of two enemies at half HP with defense 10 and
        /// 20, the one with defense 10 comes first.
        /// </summary>
        private static int CompareForPlayerAttack(BattleMitamaUnit a, BattleMitamaUnit b)
        {
            // HP残量少ない順
            if (a.hpRate < b.hpRate)
            {
                return -1;
            }
            if (a.hpRate > b.hpRate)
            {
                return 1;
            }

            // 守備力低い順
            if (a.defense < b.defense)
            {
                return -1;
            }
            if (a.defense > b.defense)
            {
                return 1;
            }

            // 最大HP小さい順
            if (a.maxHP < b.maxHP)
            {
                return -1;
            }
            if (a.maxHP > b.maxHP)
            {
                return 1;
            }
            
            // The wait tie-break needs EnemyMitamaUnit; a failed cast is logged and the pair
            // counts as equal.
            try
            {
                EnemyMitamaUnit me = (EnemyMitamaUnit)a;
                EnemyMitamaUnit other = (EnemyMitamaUnit)b;
                // 攻撃可能まで残りwait短い順
                if (me.currentWait < other.currentWait)
                {
                    return -1;
                }
                if (me.currentWait > other.currentWait)
                {
                    return 1;
                }
            }
            catch (System.Exception e)
            {
                NotEditor.Debug.LogError(e);
            }

            return 0;
        }

        #region 攻撃waitカウント調整
        /// <summary>
        /// 敵の攻撃待機時間を1減らす
        /// 攻撃待機時間が0になったものがあった場合、trueを返す
        /// </summary>
        public bool decreaseAttackWait(int decreaseLimit = 0)
        {
            // The |= below does not short-circuit, so every living unit is decremented even after
            // one has reached 0; the result is true if any unit is at 0, including one that
            // already was.
            bool atLeastOneDecreased = false;

            List<BattleMitamaUnit> list = collectLivingMitamaUnitList(false);
            foreach (EnemyMitamaUnit unit in list)
            {
                atLeastOneDecreased |= unit.decreaseAttackWait(decreaseLimit);
            }
            
            return atLeastOneDecreased;
        }


        public void setAttackWaitZero()
        {
            List<BattleMitamaUnit> list = collectLivingMitamaUnitList(false);
            foreach (EnemyMitamaUnit unit in list)
            {
                // setAttackWaitZero defaults isUpdateEnabled to true, so each living unit's label
                // is refreshed too.
                unit.setAttackWaitZero();
            }
        }

        public void resetAttackWaitIfZero()
        {
            List<BattleMitamaUnit> list = collectLivingMitamaUnitList(false);
            foreach (EnemyMitamaUnit unit in list)
            {
                unit.resetAttackWaitIfZero();
            }
        }
        #endregion

        #region MitamaTeamManagerGeneric のオーバーライド対象メソッド
        public override BattleMitamaUnit seekAttackTarget(BattleMitamaUnit attackerUnit)
        {
            // Each enemy unit picks its own player target according to its attack pattern.
            return ((EnemyMitamaUnit)attackerUnit).seekAttackTarget();
        }
        #endregion

        /// <summary>
        /// common
        /// </summary>
        public override void confirmDead()
        {
            // Only units still counted as living are checked; each one that is now dead is frozen
            // and moved to the vanishing layer.
            List<BattleMitamaUnit> list = collectLivingMitamaUnitList(false);
            bool deadUnitExists = false;
            foreach(EnemyMitamaUnit unit in list)
            {
                if (unit.confirmDeadAndRecovery())
                {
                    deadUnitExists = true;
                    unit.getReadyToVanish();
                }
            }

            // All enemies found dead in this check share one vanishing effect, which also takes
            // the scene's boss flag.
            if (deadUnitExists)
            {
                NotEditor.Debug.Log("敵死亡演出スタート");
                StartCoroutine(SingletonMonoBehaviour<ShaderEffectPlane>.Instance.startVanishingCR(
                    SceneRoot<BattleScene>.Instance.battleStageCamera.vanishingCameraObject, 
                    SceneRoot<BattleScene>.Instance.isBoss));
            }
        }



        /// <summary>
        /// Becomes true once every load started by loadAllEnemySspjsCR has finished, whether or not
        /// it succeeded.
        /// </summary>
        public bool isReadyForSspj
        {
            get;
            private set;
        }

        public IEnumerator loadAllEnemySspjsCR(QuestStart.Round[] rounds)
        {
            // データキャッシュ
            List<string> assetIdList = new List<string>() { Capacity = 16 };	// 現在 敵キャラ最大数 は 4, Capacity を余裕を持って 16 にしています
            foreach (QuestStart.Round round in rounds)
            {
                foreach (QuestEnemy enemy in round.enemies)
                {
                    // Empty ids are skipped and each id is kept once across all rounds, so a model
                    // used in several rounds loads once and the cache never gets a duplicate key.
                    if (string.IsNullOrEmpty(enemy.asset_id) || assetIdList.Contains(enemy.asset_id))
                    {
                        continue;
                    }

                    assetIdList.Add(enemy.asset_id);
                }
            }

            // With no usable id at all, a fixed id is loaded so units still have a fallback model.
            if (assetIdList.Count == 0)
            {
                NotEditor.Debug.LogError("みたまの asset_id が一つも設定されていませんでした。 2001 を利用します。");
                assetIdList.Add("2001");
            }

            // ロード
            sspjMaxLoadCount = assetIdList.Count;
            foreach(string assetId in assetIdList)
            {
                // The loads run side by side; this loop only yields one frame between starts and
                // can return before they finish, so callers wait on isReadyForSspj.
                StartCoroutine(loadSspjCR(assetId));
                yield return null;
            }
        }

        private IEnumerator loadSspjCR(string assetId)
        {
            // For id 123 the asset is unit123, and the bundle path is
            // assets/bundle/sspj/unit/unit123/prefab/unit123.unity3d.
            string assetName = "unit" + assetId;
            string bundleName = string.Format("assets/bundle/sspj/unit/{0}/prefab/{0}.unity3d", assetName);

            AssetBundleLoadAssetOperation abRequest = AssetBundleManager.LoadAssetAsync(bundleName, assetName, typeof(GameObject));
            if (abRequest == null)
            {
                NotEditor.Debug.LogError("AssetBundleLoadAssetOperation is null");
                // A missing request still counts toward completion, like a failed load.
                countSspjLoad();
                yield break;
            }

            yield return StartCoroutine(abRequest);

            GameObject sspjPrefab = abRequest.GetAsset<GameObject>();
            // A failed load leaves the id out of the cache; getMitamaSspj then returns null and
            // the unit falls back to getFirstMitamaSspj.
            if (sspjPrefab == null)
            {
                NotEditor.Debug.LogError("SSPJ prefab を読み込めませんでした: " + assetName);
            }
            else
            {
                NotEditor.Debug.Log("SSPJ prefab 読み込み完了: " + assetName);

                sspjCacheDic.Add(assetId, sspjPrefab);
            }
            
            // ロード完了処理
            countSspjLoad();
        }

        private void countSspjLoad()
        {
            // Successes and failures count alike; readiness is reached when the count equals the
            // total.
            sspjLoadCounter++;
            if (sspjLoadCounter == sspjMaxLoadCount)
            {
                isReadyForSspj = true;
                NotEditor.Debug.Log("全 SSPJ 読み込み完了");
            }
        }


        private Dictionary<string, GameObject> sspjCacheDic = new Dictionary<string, GameObject>();
        private int sspjMaxLoadCount;
        private int sspjLoadCounter;

        /// <summary>
        /// Returns null for an empty id or an id that is not in the cache.
        /// </summary>
        public GameObject getMitamaSspj(string assetId)
        {
            if (string.IsNullOrEmpty(assetId))
            {
                return null;
            }

            if (sspjCacheDic.ContainsKey(assetId))
            {
                return sspjCacheDic[assetId];
            }

            return null;
        }

        public GameObject getFirstMitamaSspj()
        {
            // Returns whichever prefab the dictionary enumerates first, an order Dictionary does
            // not define; logs an error and returns null when nothing was loaded.
            foreach(GameObject go in sspjCacheDic.Values)
            {
                return go;
            }

            NotEditor.Debug.LogError("SSPJ 読み込みキャッシュが空です");
            return null;
        }
    }
}
