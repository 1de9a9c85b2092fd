/*
 * Runs the battle's attack phases as Unity coroutines. Start loads the attribute table, caches the
 * scene singletons and builds a pool of nine check indicators, so it must run before any coroutine
 * here starts. The player and enemy attack coroutines let each attacker act in turn, wait until
 * every attack has reported completion, settle deaths on the defending side, then run that side's
 * counter attacks before invoking the stored callback. The check presentation matches each
 * response's destination against the 3x3 area around the king, marks squares as open or blocked,
 * and reports the number of blocked squares to its callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garberex.Utility;
using Garberex.Battle.Effect;
using Garberex.Data.Battle;
using Garberex.Const;
using Garberex.Battle.Onboard;
using Garberex.Connection;
using Garberex.Audio;
using Garberex.Utility.Delegate;
using DG.Tweening;
using Garberex.Utility.NotEditor;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Battle
{
	public class AttackManager : SingletonMonoBehaviour<AttackManager>
	{
		private const string ef_player_attack = "ef_player_attack";

		/// <summary>
		/// Nine offsets, including (0,0), so a destination on the king's own square counts as
		/// inside the 3x3 area and marks the centre cell.
		/// </summary>
		private readonly GridPosition[] aroundOffsetPosArray =
									new GridPosition[]
							{
				new GridPosition( -1,-1), new GridPosition( -1, 0), new GridPosition( -1, 1)
				, new GridPosition(  0,-1), new GridPosition(  0, 0), new GridPosition(  0, 1)
				, new GridPosition(  1,-1), new GridPosition(  1, 0), new GridPosition(  1, 1)
							};

		#region マネージャー参照
		[SerializeField]
		private SpecialAttackManager specialAttackManager;
		#endregion

		#region 応手表演用
		[SerializeField]
		private OuteIndicator outeIndicatorTemplate;
		private Transform outeIndicatorParent;
		private GameObjectPool<OuteIndicator> outeIndicatorPool;
		#endregion

		#region シーンインスタンス参照
		private BattleEffectManager beManager;
		private PlayerTeamManager playerTeamManager;
		private EnemyTeamManager enemyTeamManager;
		private VirtualBoard virtualBoard;
		private AudioManager audioManager;
		#endregion

		#region 属性相性
		private float[,] attriMatchMatrix;
		private const float ATTR_MATCH_GOOD = 1.3f;
		private const float ATTR_MATCH_BAD = 0.7f;
		private const float ATTR_MATCH_NONE = 1.0f;
		#endregion

		#region コールバック
		private VoidDelegate onPlayerAttackCompleteCallback;
		private VoidDelegate onEnemyAttackCompleteCallback;
		#endregion

		#region MonoBehaviourメソッド
		void Start()
		{
			initAttrMatchMatrix();

			beManager = SingletonMonoBehaviour<BattleEffectManager>.Instance;
			playerTeamManager = MitamaTeamManagerGeneric<PlayerTeamManager>.Instance;
			enemyTeamManager = MitamaTeamManagerGeneric<EnemyTeamManager>.Instance;
			virtualBoard = SingletonMonoBehaviour<VirtualBoard>.Instance;
			audioManager = SingletonMonoBehaviour<AudioManager>.Instance;

			// Nine pooled indicators, one per cell of the 3x3 grid drawn by the check
			// presentation.
			outeIndicatorPool = new GameObjectPool<OuteIndicator>(outeIndicatorTemplate.gameObject, 9);
			outeIndicatorParent = outeIndicatorTemplate.transform.parent;
			// The template only serves as the clone source and supplies the parent transform; it
			// stays hidden.
			outeIndicatorTemplate.gameObject.SetActive(false);
		}

		/// <summary>
		/// 属性相性行列を初期化
		/// </summary>
		private void initAttrMatchMatrix()
		{
			// Rows are the attacker's attribute and columns the defender's. Row 0 and column 0 are
			// all 1.0, and attributes 1→2, 2→3 and 3→1 get 1.3 while the reverse pairings get 0.7.
			attriMatchMatrix = new float[,]{
				{ ATTR_MATCH_NONE,ATTR_MATCH_NONE,ATTR_MATCH_NONE,ATTR_MATCH_NONE,},
				{ ATTR_MATCH_NONE,ATTR_MATCH_NONE,ATTR_MATCH_GOOD,ATTR_MATCH_BAD,},
				{ ATTR_MATCH_NONE,ATTR_MATCH_BAD, ATTR_MATCH_NONE,ATTR_MATCH_GOOD,},
				{ ATTR_MATCH_NONE,ATTR_MATCH_GOOD,ATTR_MATCH_BAD, ATTR_MATCH_NONE,},
			};
		}

		#endregion

		#region 計算処理
		/// <summary>
		/// 属性補正倍率をを取得する。
		/// </summary>
		/// <returns>The multiplier.</returns>
		/// <param name="attackerType">Attacker type.</param>
		/// <param name="defenderType">Defender type.</param>
		public float getAttrDamageMultiplier(ConstCommon.AttrType attackerType, ConstCommon.AttrType defenderType)
		{
			int t1 = (int)attackerType;
			int t2 = (int)defenderType;
			if (attackerType == ConstCommon.AttrType.NONE)
			{
				Debug.Log("攻撃者は無属性のため相性無しとなります");
			}
			// Attacker values 0 to 3 and defender values 1 to 3 are accepted; any other pair falls
			// back to 1. For example attacker 1 against defender 2 reads [1,2] and returns 1.3.
			if (t1 < 0 || t1 > 3 || t2 < 1 || t2 > 3)
			{
				Debug.LogError(string.Format("属性が不正です。 攻撃者属性: {0}, 被攻撃者属性: {1} （チュートリアル中であれば問題ありません）", attackerType, defenderType));
				return 1;
			}
			return attriMatchMatrix[t1, t2];
		}

		#endregion

		#region 通常攻撃
		/// <summary>
		/// プレイヤー側の攻撃コルーチン( スピード倍率付き )
		/// </summary>
		/// <param name="playerKomaArray">Player koma array.</param>
		/// <param name="speedDamageMultiplier">Speed damage multiplier.</param>
		/// <param name="callback">Callback.</param>
		public IEnumerator playerAttackCR(Koma[] playerKomaArray, float speedDamageMultiplier, int blockingNum, VoidDelegate callback)
		{

			onPlayerAttackCompleteCallback = callback;

			//リセット
			enemyTeamManager.clearReceivedAttackInfo();

			List<BattleMitamaUnit> mitamaUnitList = MitamaTeamManagerGeneric<PlayerTeamManager>.Instance.collectLivingMitamaUnitList(false);
			// Fewer than nine blocked squares give 0.1 per square plus 0.1, so 5 gives 0.6 and 8
			// gives 0.9; nine or more jump to 3.0.
			float blockingDamageMultiplier = 3f;
			if (blockingNum < 9)
			{
				blockingDamageMultiplier = 0.1f * blockingNum;
				blockingDamageMultiplier += 0.1f;
			}
			Debug.Log("閉塞係数: " + blockingNum);
			int attackingCompleteCounter = 0;
			foreach (PlayerMitamaUnit mitamaUnit in mitamaUnitList)
			{
				EnemyMitamaUnit targetEnemyUnit = enemyTeamManager.seekMitamaAttackingTarget(mitamaUnit);
				// A unit without a target is counted as finished at once; otherwise the final wait
				// would never reach the list count.
				if (targetEnemyUnit == null)
				{
					attackingCompleteCounter++;
					continue;
				}
				VoidDelegate onAttackComplete = delegate()
				{
					attackingCompleteCounter++;
				};

				mitamaUnit.attackTarget(targetEnemyUnit, onAttackComplete, null, speedDamageMultiplier, blockingDamageMultiplier);

				// Attackers act one after another, because the loop waits for each unit's
				// isAttacking to clear before starting the next.
				while (mitamaUnit.isAttacking)
				{
					yield return null;
				}
			}

			// Completion callbacks may arrive after isAttacking clears, so this waits until every
			// unit, targeted or not, has reported.
			while (attackingCompleteCounter != mitamaUnitList.Count)
			{
				yield return null;
			}

			yield return new WaitForSeconds(0.5f);

			// Deaths are settled before counter attacks, so only surviving enemies can strike
			// back.
			enemyTeamManager.confirmDead();

			yield return this.StartCoroutine(counterAttackIfAvailableCR(enemyTeamManager));

			if (onPlayerAttackCompleteCallback != null)
			{
				onPlayerAttackCompleteCallback();
			}
		}

		/// <summary>
		/// 敵側の攻撃コルーチン
		/// </summary>
		public IEnumerator enemyAttackCR(VoidDelegate callback)
		{
			onEnemyAttackCompleteCallback = callback;

			//リセット
			playerTeamManager.clearReceivedAttackInfo();

			int completeCounter = 0;


			List<EnemyMitamaUnit> enemyUnitList = enemyTeamManager.collectAttackableEnemyUnitList();

			foreach (EnemyMitamaUnit enemyUnit in enemyUnitList)
			{
				BattleMitamaUnit targetUnit = enemyUnit.seekAttackTarget();

				VoidDelegate onAttackComplete = delegate()
				{
					completeCounter++;
				};


				//敵のスキル判定
				var skillInfo = enemyUnit.info.skill;
				if (skillInfo != null && BattleUtil.CheckIfGotChance(skillInfo.rate))
				{
					// The special attack gets no completion callback, so the counter is raised by
					// hand once its coroutine finishes.
					yield return this.StartCoroutine(SingletonMonoBehaviour<SpecialAttackManager>.Instance.specialAttackCR(enemyUnit, skillInfo, null));
					completeCounter++;
				}
				else
				{
					enemyUnit.attackTarget(targetUnit, onAttackComplete);
				}

				while (enemyUnit.isAttacking)
				{
					yield return null;
				}
			}


			// The loop ends once all enemies have reported or once the enemy team reports idle,
			// whichever comes first.
			while (completeCounter != enemyUnitList.Count && !enemyTeamManager.checkIfEnemyIdle() )
			{
				yield return null;
			}

			// The player side is settled and then counters, mirroring the end of the player's
			// phase.
			MitamaTeamManagerGeneric<PlayerTeamManager>.Instance.confirmDead();

			yield return this.StartCoroutine(counterAttackIfAvailableCR(playerTeamManager));

			if (onEnemyAttackCompleteCallback != null)
			{
				onEnemyAttackCompleteCallback();
			}
		}


		/// <summary>
		/// 反撃( 相手チームから喰らった攻撃で、NL確率が伴うもの )があれば適用するコルーチン。
		/// </summary>
		/// <param name="teamManager">Team manager.</param>
		public IEnumerator counterAttackIfAvailableCR(MitamaTeamManager teamManager)
		{
			bool isCounterAttackComplete;
			// Called with the team that was just attacked; each living unit replays the counter
			// entries collected while it was being hit.
			foreach (BattleMitamaUnit mitamaUnit in teamManager.collectLivingMitamaUnitList(false))
			{
				foreach (BattleMitamaUnit.CounterInfo counterInfo in mitamaUnit.activatedCounterBuffList)
				{
					BattleAttackInfo receivedAttackInfo = counterInfo.attackInfo;
					BuffEntity counterBuff = counterInfo.buffEntity;

					BattleMitamaUnit sourceMitamaUnit = counterBuff.getSourceMitamaUnit();
					// A counter is skipped when the unit owning the buff or the original attacker
					// has died.
					if (sourceMitamaUnit.isDead)
					{
						Debug.LogWarning("カウンターを行うキャラが死んでます");
						continue;
					}
					if (receivedAttackInfo.attackerUnit.isDead)
					{
						Debug.Log("反撃対象が死んでます");
						continue;
					}

					// value2 is a percentage of the received attack, so 200 at value2 50 gives
					// floor(100.0) = 100.
					int attackValue = Mathf.FloorToInt(receivedAttackInfo.attackValue * counterBuff.value2 * 0.01f);
					BattleAttackInfo attackInfo = new BattleAttackInfo(sourceMitamaUnit, sourceMitamaUnit.attr, attackValue);

					// One shared flag is reset before every counter, and the loop waits for it, so
					// counters resolve strictly one at a time.
					isCounterAttackComplete = false;
					VoidDelegate onCounterAttackComplete = delegate()
					{
						//カウンター用のcallback
						isCounterAttackComplete = true;
					};
					sourceMitamaUnit.attackTarget(receivedAttackInfo.attackerUnit, onCounterAttackComplete, attackInfo);

					while (!isCounterAttackComplete)
					{
						yield return null;
					}
				}
			}
		}
		#endregion

		#region 応手表演
		/// <summary>
		/// 応手表演コルーチン
		/// </summary>
		/// <returns>The presentation.</returns>
		public IEnumerator startOutePresentationCR(
			List<List<HistoryManager.History>> listForHistoryList,
			IntDelegate callback)
		{
			yield return null;

			bool[,] ouEscapeMatrix = new bool[3, 3];
			GridPosition ouPos = virtualBoard.ou.info.position;
			int inMatrixPosNum = 0;
			int outMatrixPosNum = 0;

			foreach (List<HistoryManager.History> historyList in listForHistoryList)
			{
				Debug.Log(historyList[0]);
				//入力ステータスによって使う要素が変わる
				int historyIndex = 0;
				// A response whose first step is neither a move nor a drop is judged by its second
				// step; the try block only logs when that step is absent, and the later read still
				// indexes it.
				if (historyList[0].actionType == HistoryManager.ActionType.MOVE ||
					historyList[0].actionType == HistoryManager.ActionType.DROP)
				{
					//通常の応手
				}
				else
				{
					Debug.Log("履歴の最初のステップが移動またはドロップではないため次のステップを利用します");
					//相手飛車でドロップせずに盤内で止まった応手（メモ：盤外で止まった応手は除外しない）
					try
					{
						Debug.Log(historyList[1]);
					}
					catch (System.Exception e)
					{
						Debug.Log(e);
						Debug.Break();
					}

					historyIndex = 1;
				}

				bool isContainedMatrix = false;
				foreach (GridPosition aroundOffsetPos in aroundOffsetPosArray)
				{
					GridPosition ouAroundPos = ouPos + aroundOffsetPos;
					if (historyList[historyIndex].destPosition == ouAroundPos)
					{
						// The offset maps onto the grid by adding 1, so (-1,-1) marks [0,0] and
						// (1,1) marks [2,2].
						ouEscapeMatrix[aroundOffsetPos.x + 1, aroundOffsetPos.y + 1] = true;
						isContainedMatrix = true;
						break;
					}
				}

				if (isContainedMatrix)
				{
					inMatrixPosNum++;
				}
				else
				{
					outMatrixPosNum++;
				}
			}

			Debug.Log(string.Format("総応手数: {0}, 王と隣接する目的地の応手数: {1}, 王と隣接しない目的地の応手数: {2}",
				listForHistoryList.Count, inMatrixPosNum, outMatrixPosNum));

			//内外どちらか一つでも指定されていれば、マトリックス外もOKとしておく。（外のみの場合は一応ちゃんと判定される）
			if (outMatrixPosNum > 0)
			{
				// The centre cell also stands for every destination outside the 3x3 area, so that
				// square is shown as open.
				ouEscapeMatrix[1, 1] = true;
			}


			//---------------------------------------------------
			// 内容を反映
			//---------------------------------------------------
			GridPosition indicatorBasePos = ouPos + new GridPosition(-1, -1);
			OuteIndicator[,] outeIndicatorArray = new OuteIndicator[3, 3];

			for (int y = 0; y < 3; y++)
			{
				for (int x = 0; x < 3; x++)
				{
					// Indicator [x,y] is placed at the king's position plus (x-1, y-1), the same
					// layout the escape grid uses.
					GridPosition indicatorPos = indicatorBasePos;
					indicatorPos.x += x;
					indicatorPos.y += y;

					OuteIndicator outeIndicator = outeIndicatorPool.createObject();
					outeIndicator.transform.parent = outeIndicatorParent;
					outeIndicator.transform.localScale = Vector3.one;
					outeIndicator.transform.localPosition = BattleUtil.CalcKomaDrawPosition(indicatorPos);
					outeIndicatorArray[x, y] = outeIndicator;
				}
			}


			//---------------------------------------------------
			// 演出
			//---------------------------------------------------
			int blockingNum = 0;
			int numOfHeisokuSuccessively = 0;
			// Cells are shown row by row, 0.1 seconds each, so the whole grid takes about 0.9
			// seconds.
			for (int y = 0; y < 3; y++)
			{
				for (int x = 0; x < 3; x++)
				{
					OuteIndicator outeIndicator = outeIndicatorArray[x, y];

					if (ouEscapeMatrix[x, y])
					{
						GameObject incorrectEffectObject = beManager.createWithFilename("ef_incorrect");
						incorrectEffectObject.transform.position = outeIndicator.transform.position;
						// An open square resets the streak, so the blocked-square sound numbers
						// restart at 1 after each one.
						numOfHeisokuSuccessively = 0;
						audioManager.playSE("se006_heisoku_NG");
					}
					else
					{
						blockingNum++;
						outeIndicator.hide();

						GameObject correctEffectObject = beManager.createWithFilename("ef_correct");
						correctEffectObject.transform.position = outeIndicator.transform.position;
						numOfHeisokuSuccessively++;
						// The streak picks the clip, so three blocked squares in a row play
						// se005_heisoku1, se005_heisoku2 and se005_heisoku3.
						audioManager.playSE(string.Format("se005_heisoku{0}",numOfHeisokuSuccessively));
					}

					yield return new WaitForSeconds(0.1f);
				}
			}

			foreach (OuteIndicator outeIndicator in outeIndicatorArray)
			{
				// All nine indicators go back to the pool, including the hidden ones, so the next
				// presentation can reuse them.
				outeIndicatorPool.release(outeIndicator);
			}

			if (callback != null)
			{
				// blockingNum counts unmarked cells and so lies between 0 and 9.
				callback(blockingNum);
			}
		}

		/// <summary>
		/// フライングエフェクト
		/// </summary>
		/// <returns>The flying effect.</returns>
		/// <param name="mitamaUnit">Mitama unit.</param>
		/// <param name="duration">Duration.</param>
		private void moveFlyingEffect(
			Vector3 startGlobalPos,
			PlayerMitamaUnit mitamaUnit,
			float duration)
		{

			GameObject flyingEffectObject = beManager.createWithFilename("ef_correct");
			flyingEffectObject.transform.position = startGlobalPos;

			// The effect moves to the unit's position with an InBack ease; when it arrives the
			// unit jumps and the effect object is destroyed.
			flyingEffectObject.transform.DOMove(mitamaUnit.gameObject.transform.position, duration)
				.SetEase(Ease.InBack)
					.OnComplete(() =>
					{
						mitamaUnit.jump(0.1f);
						Object.Destroy(flyingEffectObject);
					});
		}

		#endregion
	}

}
