/*
 * Runs one unit's special attack as a Unity coroutine. It first clears both teams' received-attack
 * records, plays the opening sound and effect, and for player units loads a cut-in texture (cached
 * per asset id) and shows it. The skill's type id then selects one branch of a large switch, which
 * reads the skill's effect_x to effect_w values as amounts, percentages, turn counts, attribute
 * ids or buff kinds. Each branch attacks, heals, revives or adds buffs through the unit, its buff
 * manager or its team managers, and then calls a local completion delegate, either directly or
 * through the attack it starts. The coroutine polls that flag and applies any reflected damage or
 * recovery based on the damage dealt. Finally it confirms deaths on both teams, waits for a
 * possible counterattack and invokes the caller's callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Garberex.Battle.Effect;
using Garberex.Audio;
using DG.Tweening;
using Garberex.Utility;
using Garberex.Const;
using AttrType = Garberex.Const.ConstCommon.AttrType;
using VoidDelegate = Garberex.Utility.Delegate.VoidDelegate;
using MitamaSkill = Garberex.Connection.Model.Common.MitamaSkill;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Battle
{
	/// <summary>
	/// 必殺技の管理を行うクラス
	/// </summary>
	public class SpecialAttackManager : SingletonMonoBehaviour<SpecialAttackManager>
	{
		#region private variables

		/// <summary>
		/// Caches loaded cut-in textures by asset id. loadCutin adds an entry only after a texture
		/// has actually loaded, so an id that failed is tried again on its next use. Nothing in
		/// this class removes entries, so each texture stays referenced for the life of this
		/// component.
		/// </summary>
		private Dictionary<string, Texture> cutinTexureCacheDic = new Dictionary<string,Texture>();
		/// <summary>
		/// Filled in Start from the team singleton. specialAttackCR uses it at the end to confirm
		/// deaths, and the team-gauge branch uses it to reduce the special counter.
		/// </summary>
		private PlayerTeamManager			playerTeamManager;
		/// <summary>
		/// Filled in Start from the team singleton. specialAttackCR uses it only at the end, to
		/// confirm deaths on the enemy side.
		/// </summary>
		private EnemyTeamManager			enemyTeamManager;

		/// <summary>
		/// Effect manager cached in Start. specialAttackCR uses it without a null check for the
		/// opening effect and the cut-in, so a special attack must not start before Start has run
		/// on this component.
		/// </summary>
		private BattleEffectManager beManager;
		
		/// <summary>
		/// Handshake flag between loadCutin and specialAttackCR. loadCutin clears it as soon as it
		/// starts and sets it on every exit path, failures included. The attack coroutine polls it
		/// before it reads cutinTexture.
		/// </summary>
		private bool isReadyForCutinTexture			= false;	// カットイン用テクスチャが読み込み済みならtrue

		/// <summary>
		/// Result of the most recent loadCutin run. It is null when the bundle request or the
		/// texture load failed, and that null is still passed on to showCutin.
		/// </summary>
		private Texture cutinTexture;

		/// <summary>
		/// Set at the start of each specialAttackCR call and read only at its very end. A second
		/// call made while the first is still running replaces it, and both runs then read the
		/// newer callback.
		/// </summary>
		private OnSpecialAttackCompleteDelegate onSpecialAttackCompleteCallback;
		#endregion

		/// <summary>
		/// Signature of the callback given to specialAttackCR. It receives the unit that used the
		/// special attack, and it is called after all effects, death checks and any counterattack
		/// have finished.
		/// </summary>
		public delegate void OnSpecialAttackCompleteDelegate(BattleMitamaUnit specialMitamaUnit);
		
		
		/// <summary>
		/// Adds nothing beyond the base Awake. Any setup added here should still keep the base
		/// call, which the singleton base class receives through this override.
		/// </summary>
		public override void Awake()
		{
			base.Awake();
		}
		
		// Use this for initialization
		void Start ()
		{
			// Caches the three manager singletons once. These fields stay null until Start runs,
			// and specialAttackCR uses them without checking.
			playerTeamManager	= PlayerTeamManager.Instance;
			enemyTeamManager	= EnemyTeamManager.Instance;
			beManager			= BattleEffectManager.Instance;
		}

		/// <summary>
		/// Loads the cut-in texture for one asset id into cutinTexture and answers repeated ids
		/// from the cache. It reports completion only through isReadyForCutinTexture.
		/// specialAttackCR starts it without awaiting it, so the caller has to poll that flag
		/// instead of yielding on this coroutine.
		/// </summary>
		private IEnumerator loadCutin(string assetId)
		{
			// Cleared first because StartCoroutine runs this body up to its first yield
			// immediately. The caller therefore sees false at once rather than a true left over
			// from an earlier cut-in.
			isReadyForCutinTexture = false;
			
			// On a cache hit the texture is assigned and the flag raised within the same
			// StartCoroutine call. The caller's polling loop then passes without waiting a frame.
			if(this.cutinTexureCacheDic.ContainsKey(assetId))
			{
				this.cutinTexture = this.cutinTexureCacheDic[assetId];
				isReadyForCutinTexture = true;
				yield break;
			}

			// The bundle path embeds the asset id, and the asset inside the bundle is looked up
			// under that same id. For example, id "1234" gives the bundle
			// assets/bundle/mitama/cutin/1234.unity3d containing an asset named "1234".
			string bundleName 	= String.Format("assets/bundle/mitama/cutin/{0}.unity3d", assetId); 
			string assetName	= assetId;

			NotEditor.Debug.Log ("カットインテクスチャを読み込みます\n" + bundleName);
			
			// Requests an asynchronous load of a Texture from the bundle. A null result means the
			// operation could not be created at all, which is handled just below.
			AssetBundleLoadAssetOperation abRequest = AssetBundleManager.LoadAssetAsync (bundleName, assetName, typeof(Texture));
			
			// With a null request, readiness is still signalled with a null texture, so the
			// waiting special attack does not poll forever and shows an empty cut-in instead.
			if (abRequest == null)
			{
				NotEditor.Debug.LogError ("AssetBundleLoadAssetOperation is null: " + assetName);
				this.cutinTexture = null;
				isReadyForCutinTexture = true;
				yield break;
			}
			
			// The load operation runs as a nested coroutine, so this loader resumes only after the
			// bundle operation has finished.
			yield return StartCoroutine(abRequest);
			
			Texture texture = abRequest.GetAsset <Texture >();
			// A failed load is not put in the cache, so the next use of the same id goes to the
			// bundle again. The flag is raised anyway to release the waiter.
			if (texture == null)
			{
				NotEditor.Debug.LogWarning ("Texture を読み込めませんでした: " + assetName);
				this.cutinTexture = null;
				isReadyForCutinTexture = true;
				yield break;
			}
			// Only successful loads reach the cache. Later calls for this id return at the cache
			// check without touching the bundle.
			this.cutinTexureCacheDic.Add(assetId, texture);
			
			// Read back from the cache so that the shared field and the cached entry refer to the
			// same texture object.
			this.cutinTexture = this.cutinTexureCacheDic[assetId];
			
			// Raised only after cutinTexture is assigned, so a poller that sees true reads this
			// call's final texture.
			isReadyForCutinTexture = true;
			
			NotEditor.Debug.Log("カットインテクスチャ読み込み完了: " + assetId);
		}
		
		
		// 指定の必殺技をセットする
		public IEnumerator specialAttackCR(BattleMitamaUnit specialMitamaUnit, MitamaSkill mitamaSkill, OnSpecialAttackCompleteDelegate callback)
		{
			// Kept in a field rather than a local because it is invoked only after the whole
			// sequence has finished, including the awaited counterattack coroutine.
			this.onSpecialAttackCompleteCallback = callback;
				
			// 一度Set系音声が流れたら、もう流さない。ついでに再生完了したらボイスが途中で途切れないようにする。
			BattleVoiceManager.Instance.clearPlayedVoiceHistory ();
			// みたまの攻撃対象を全員に戻す
			specialMitamaUnit.teamManager.clearReceivedAttackInfo();
			// Both teams are cleared so the damage totals that doReflectionDamage and
			// doReflectionRecovery read later count only hits from this special attack.
			specialMitamaUnit.teamManager.opponentTeamManager.clearReceivedAttackInfo();
			
			// Living units on each side are captured once here. The multi-target damage branches
			// attack receiverUnitList as it stands at this moment, even though the intro waits
			// below take at least half a second.
			List<BattleMitamaUnit> attackerUnitList = specialMitamaUnit.teamManager.collectLivingMitamaUnitList(false);
			List<BattleMitamaUnit> receiverUnitList = specialMitamaUnit.teamManager.opponentTeamManager.collectLivingMitamaUnitList(false);
			// A null skill or an empty side skips the intro and every effect. Execution still
			// continues to the death checks, the counterattack check and the callback after the
			// else block, so the caller is always notified.
			if(mitamaSkill == null || attackerUnitList.Count == 0 || receiverUnitList.Count == 0)
			{
				NotEditor.Debug.LogError("必殺技が設定されてないか、みたまが全滅しています");
			}
			else
			{
			
			// 共通
			// 必殺技発動中の処理開始
			
			// サウンド
			AudioManager.Instance.playSE("se22_cutin", 0f);
			
			// 必殺技開始エフェクト
			GameObject effectObject	= this.beManager.createWithFilename("ef_deathbrow", EffectCategory.Normal);
			// The opening effect is placed at the user's position. It plays for both player and
			// enemy users, unlike the cut-in.
			effectObject.transform.position = specialMitamaUnit.transform.position;
			
			// 必殺技カットインテクスチャを読む

			string assetId = null;
			// Only player units get a cut-in. Enemy users skip the texture load, the cut-in and
			// its 1.5-second hold, so their effects begin after the half-second wait alone.
			if (specialMitamaUnit.isPlayer)
			{
				// プレイヤーならテクスチャを先に読み込んでおく
				assetId = ((PlayerMitamaUnit)specialMitamaUnit).info.mitama.mitama.asset_id;
				
				// A null or empty asset id is replaced by a fixed fallback id so that the load
				// still has a bundle to request.
				if (string.IsNullOrEmpty (assetId))
				{
					NotEditor.Debug.LogError ("みたまの asset_id が未設定のため 2001 を変わりに使います");
					assetId = "2001";
				}

				// 先に読み込んでおく
				StartCoroutine (loadCutin(assetId));
			}
			
			// The texture load started above runs during this half-second, so a cached or quick
			// load has usually finished by the time the wait ends.
			yield return new WaitForSeconds(0.5f);

			// The player test is repeated because loadCutin was started only for players, and
			// loadCutin is what resets and later raises the flag polled here.
			if(specialMitamaUnit.isPlayer)
			{
				// プレイヤーの場合はテクスチャ読み込み完了を待って変数から直接見る
				while (!isReadyForCutinTexture)
				{
					// Checks once per frame. loadCutin raises the flag on every exit path, so this
					// loop ends even when the texture could not be loaded.
					yield return null;
				}

				// cutinTexture may be null after a failed load. The skill name is shown together
				// with it.
				beManager.showCutin(this.cutinTexture, mitamaSkill.name);
				// Holds the sequence while the cut-in is on screen, before any effect applies.
				yield return new WaitForSeconds(1.5f);
			}
			
			// Chosen once for every skill type, including heal and buff branches that never read
			// it. All single-target damage branches and the delayed debuff rolls use this same
			// unit.
			BattleMitamaUnit targetSingleEnemyUnit	= specialMitamaUnit.teamManager.seekAttackTarget(specialMitamaUnit);

			// Set by onSpecialComplete and polled after the switch. Every branch must lead to a
			// call of that delegate, either directly or by passing it to an attack routine, or the
			// coroutine waits forever.
			bool isSpecialComplete = false;
			// The lambda captures the local variable, so a call made from an attack routine on a
			// later frame is still seen by the polling loop below.
			VoidDelegate onSpecialComplete = () =>
			{
				isSpecialComplete = true;
			};

			// Pause after the effects and any reflection, before deaths are confirmed and a
			// counterattack is checked.
			float waitTime						= 0.25f;

			//　反射ダメージ、反射回復はみたまの行動が行われた後、必殺技が当たった時の敵、味方の合計ダメージから計算するのでnullで初期化しない
			float reflectionDamagePercentage	= -1f;
			float reflectionRecoveryPercentage	= -1f;
			// Selects team-wide recovery instead of self recovery in doReflectionRecovery. Only
			// the two TeamRecovery branches set it to true.
			bool isTeamReflection				= false;

			// Stays None except in branches that map a stat id through converIntToLevelBuffType.
			// Several of those branches skip the buff when the mapping returns None.
			BuffType buffType = BuffType.None;
			int attackValue;
			AttrType attrType;
			int attackMultiplier;
			BattleAttackInfo attackInfo;
			float attackPercentage;
			List<BattleMitamaUnit> targetUnitList;
			int turnNum;
			float percentage1;
			int recoveryHp;
			float percentage2;
			// The skill's numeric type is cast to the enum. An id without a matching case goes to
			// default, which logs and completes without any effect.
			switch((Skill.SpecialAttackTypeId)mitamaSkill.type)
			{
				// effect_x is cast to int, which drops any fraction, so 1500.9 becomes 1500.
				// effect_y goes through the same int cast before it is read as an attribute.
				case Skill.SpecialAttackTypeId.SingleDamageWithArgs:			attackValue		= (int)mitamaSkill.effect_x;
																					attrType		= (AttrType)(int)mitamaSkill.effect_y;
																					
																					NotEditor.Debug.Log(String.Format("敵単体に、X({0})のY({1})属性ダメージを与える。",
																							                          attackValue, 
																					                                  attrType));
					
																					// The completion delegate is passed to the attack,
																					// so the wait after the switch lasts until the
																					// attack calls it back.
																					specialMitamaUnit.attackTarget(
																						targetSingleEnemyUnit,
					                              										onSpecialComplete, 
					                              										new BattleAttackInfo(specialMitamaUnit, attrType, attackValue,  false, mitamaSkill.prefab_name, mitamaSkill.se_name, true)
																					);
																					break;
					
				// The multiplier is truncated to an int before use, so effect_x 2.5 acts as 2.
				// With attack 400 and effect_x 3, the damage value is 400 * 3 = 1200.
				case Skill.SpecialAttackTypeId.SingleDamageAttackTimesAttrType:	attackMultiplier	= (int)mitamaSkill.effect_x;
																					attrType			= (AttrType)(int)mitamaSkill.effect_y;

																					NotEditor.Debug.Log(String.Format("敵単体に、こうげきX倍({0})のY({1})属性ダメージを与える。",
																							                          attackMultiplier, 
																					                                  attrType));
					
																					specialMitamaUnit.attackTarget(
																						targetSingleEnemyUnit,
					                               										onSpecialComplete, 
					                               										new BattleAttackInfo(specialMitamaUnit, attrType, specialMitamaUnit.attack * attackMultiplier,  false, mitamaSkill.prefab_name, mitamaSkill.se_name, true)
																					);
																					break;

				case Skill.SpecialAttackTypeId.SingleDamageMaxHpPercentage:			attackValue		= (int)mitamaSkill.effect_x;
																					
																					NotEditor.Debug.Log(String.Format("敵単体の最大たいりょくのX({0})%ダメージを与える。",
																							                          attackValue));
					
																					// This constructor takes no attribute or value. The
																					// damage type and attackValue are set afterwards,
																					// and here attackValue holds a percentage: effect_x
																					// 20 is passed as 20 with the MaxHpRate type.
																					attackInfo = new BattleAttackInfo(specialMitamaUnit, mitamaSkill.prefab_name, mitamaSkill.se_name, true);
																					attackInfo.damageType = BattleAttackInfo.DamageType.MaxHpRate;
																					attackInfo.attackValue = attackValue;

																					specialMitamaUnit.attackTarget(
																						targetSingleEnemyUnit,
					                              										onSpecialComplete, 
					                              										attackInfo
																					);
					
																					break;

				case Skill.SpecialAttackTypeId.SingleDamageCurrentHpPercentage:		attackValue		= (int)mitamaSkill.effect_x;
																					
																					NotEditor.Debug.Log(String.Format("敵単体の現在たいりょくのX({0})%ダメージを与える。",
																							                          attackValue));
																					
																					// Differs from the max-HP case only in the damage
																					// type, CurrentHpRate. attackValue again carries the
																					// truncated effect_x percentage.
																					attackInfo = new BattleAttackInfo(specialMitamaUnit, mitamaSkill.prefab_name, mitamaSkill.se_name, true);
																					attackInfo.damageType = BattleAttackInfo.DamageType.CurrentHpRate;
																					attackInfo.attackValue = attackValue;
																					
																					specialMitamaUnit.attackTarget(
																						targetSingleEnemyUnit,
																						onSpecialComplete, 
																						attackInfo
																						);
																					
																					break;
				
				// The fourth constructor argument is true here, while the plain multiplier case
				// passes false. In the attack info this flag is the only difference between the
				// two.
				case Skill.SpecialAttackTypeId.SingleDefenseZeroAttackTimesAttrType:attackMultiplier	= (int)mitamaSkill.effect_x;
																					attrType			= (AttrType)(int)mitamaSkill.effect_y;
					
																					NotEditor.Debug.Log(String.Format("敵単体のぼうぎょを0状態でこうげきX({0})倍のY({1})属性ダメージを与える。",
																							                          attackMultiplier, 
																					                                  attrType));
					
																					specialMitamaUnit.attackTarget(
																						targetSingleEnemyUnit,
					                              										onSpecialComplete, 
					                              										new BattleAttackInfo(specialMitamaUnit, attrType, specialMitamaUnit.attack * attackMultiplier, true, mitamaSkill.prefab_name, mitamaSkill.se_name, true)
																					);
					                              										break;
				
				case Skill.SpecialAttackTypeId.MultipleDamageWithArgs:			attackValue		= (int)mitamaSkill.effect_x;
					                                                                attrType		= (AttrType)(int)mitamaSkill.effect_y;

					                                                                NotEditor.Debug.Log(String.Format("敵全体に、X({0})のY({1})属性ダメージを与える。",
					                                                                                                  attackValue, 
					                                                                                                  attrType));
					
					                                                                // The multi-target routine is started without being
					                                                                // awaited. It receives onSpecialComplete, and the
					                                                                // polling loop after the switch is what waits for it
					                                                                // to finish.
					                                                                StartCoroutine(
						                                                                specialMitamaUnit.attackMultipleTargetsCR(
						                                                                    receiverUnitList,
					                                                    	                onSpecialComplete, 
					                                                    	                new BattleAttackInfo(specialMitamaUnit, attrType, attackValue, false, mitamaSkill.prefab_name, mitamaSkill.se_name, true)
						                                                                )
					                                                                );
					                                                                break;
					                                                                
				case Skill.SpecialAttackTypeId.MultipleDamageAttackTimesAttrType:	attackMultiplier	= (int)mitamaSkill.effect_x;
                                                                                    attrType			= (AttrType)(int)mitamaSkill.effect_y;

                                                                                    NotEditor.Debug.Log(String.Format("敵全体に、こうげきX({0})倍のY({1})属性ダメージを与える。",
                                                                                                                      attackMultiplier, 
                                                                                                                      attrType));
					
                                                                                    // Same as the fixed-value multi-target case but with
                                                                                    // attack times the truncated multiplier. Attack 300
                                                                                    // and effect_x 2 give a value of 600 for every
                                                                                    // target in the list.
                                                                                    StartCoroutine(
	                                                                                    specialMitamaUnit.attackMultipleTargetsCR(
	                                                                                        receiverUnitList,
                                                                                        onSpecialComplete, 
                                                                                        new BattleAttackInfo(specialMitamaUnit, attrType, specialMitamaUnit.attack * attackMultiplier, false, mitamaSkill.prefab_name, mitamaSkill.se_name, true)
	                                                                                    )
                                                                                    );
																					break;

				// AttrType.None is passed instead of an attribute from the skill data. This is the
				// only difference from the single multiplier case above.
				case Skill.SpecialAttackTypeId.SingleDamageAttackTimesIgnoreAttrType:attackMultiplier	= (int)mitamaSkill.effect_x;

	                                                                                NotEditor.Debug.Log(String.Format("敵単体に、こうげきのX({0})倍ダメージを、属性無視で与える。",
					                                                                                                  attackMultiplier));
					
	                                                                                specialMitamaUnit.attackTarget(
	                                                                                    targetSingleEnemyUnit,
                                                                                    	onSpecialComplete, 
                                                                                        new BattleAttackInfo(specialMitamaUnit, AttrType.None, specialMitamaUnit.attack * attackMultiplier, false, mitamaSkill.prefab_name, mitamaSkill.se_name, true)
	                                                                                );
                                                                                    break;
				
				case Skill.SpecialAttackTypeId.MultipleDamageAttackTimesIgnoreAttrType:attackMultiplier	= (int)mitamaSkill.effect_x;

	                                                                                NotEditor.Debug.Log(String.Format("敵全体に、こうげきのX({0})倍ダメージを、属性無視で与える。",
	                                                                                                                  attackMultiplier));
					
	                                                                                // Hits every living enemy captured at the start,
	                                                                                // each with attack times the truncated multiplier
	                                                                                // and no attribute.
	                                                                                StartCoroutine(
		                                                                                specialMitamaUnit.attackMultipleTargetsCR(
		                                                                                    receiverUnitList,
	                                                                                        onSpecialComplete, 
	                                                                                        new BattleAttackInfo(specialMitamaUnit, AttrType.None, specialMitamaUnit.attack * attackMultiplier, true, mitamaSkill.prefab_name, mitamaSkill.se_name, true)
		                                                                                )
	                                                                                );
                                                                                    break;

				
				// Combines the true fourth argument of the defense-zero case with AttrType.None.
				case Skill.SpecialAttackTypeId.SingleDamageDefenseZeroAttackTimesIgnoreAttrType:attackMultiplier	= (int)mitamaSkill.effect_x;

	                                                                                    NotEditor.Debug.Log(String.Format("敵単体のぼうぎょを0状態でこうげきのX({0})倍ダメージを、属性無視で与える。",
					                                                                                                      attackMultiplier));
					
	                                                                                    specialMitamaUnit.attackTarget(
	                                                                                        targetSingleEnemyUnit,
                                                                                        	onSpecialComplete, 
                                                                                        	new BattleAttackInfo(specialMitamaUnit, AttrType.None, specialMitamaUnit.attack * attackMultiplier, true, mitamaSkill.prefab_name, mitamaSkill.se_name, true)
	                                                                                    );
                                                                                        break;
				
				case Skill.SpecialAttackTypeId.SingleDamageAttackRateTimesWithArgs:
																					// 敵単体ぱんち
																					attackPercentage = mitamaSkill.effect_x;		// 攻撃倍率
																					// effect_y is truncated to the number of hits, so
																					// 3.7 gives 3.
																					int attackTimes = (int)mitamaSkill.effect_y;	// 攻撃回数（並列処理
																					attrType = (AttrType)mitamaSkill.effect_z;		// 属性

																					NotEditor.Debug.Log(String.Format("敵単体に、こうげきX({0})%でY({1})回、Z({2})属性攻撃を行う。", attackPercentage, attackTimes, attrType));
																					
																					// The hit value is a percentage of attack, floored.
																					// Attack 333 with effect_x 150 gives 333 * 150 *
																					// 0.01 = 499.5, stored as 499, and every hit uses
																					// this same value.
																					attackValue = Mathf.FloorToInt(specialMitamaUnit.attack * attackPercentage * 0.01f);
																					
																					// The same enemy is added once per hit. With
																					// effect_y 3 the list is [target, target, target],
																					// and the multi-target routine goes through each
																					// entry. effect_y 0 leaves the list empty.
																					targetUnitList = new List<BattleMitamaUnit>{Capacity = attackTimes};
																					for(int i = 0; i < attackTimes; i++)
																					{
															                            targetUnitList.Add(targetSingleEnemyUnit);
																					}
																					StartCoroutine(
																						specialMitamaUnit.attackMultipleTargetsCR(
																							targetUnitList,
					                              											onSpecialComplete, 
					                              											new BattleAttackInfo(specialMitamaUnit, attrType, attackValue, false, mitamaSkill.prefab_name, mitamaSkill.se_name, true)
																						)
																					);
					                              											break;

				
				case Skill.SpecialAttackTypeId.TurnBuffReflectDamageAttack:
																					// X手の間、敵の攻撃が発動した際に、Y%の確率で、敵こうげきのZ%で反撃
																					turnNum				= (int)mitamaSkill.effect_x;
                                                                                    percentage1			= mitamaSkill.effect_y;
                                                                                    attackPercentage	= mitamaSkill.effect_z;

                                                                                    NotEditor.Debug.Log(String.Format("X({0})手の間、敵の攻撃が発動した際にY({1})%の確率で、敵こうげきのZ({2})%で反撃を行う。", 
					                                                                                turnNum, 
					                                                                                percentage1, 
					                                                                                attackPercentage));
						
					                                                                // The counter buff goes through the team manager
					                                                                // with the user as source. percentage1 is the buff
					                                                                // value, attackPercentage goes in the extra float
					                                                                // argument, and null fills the slot where the
					                                                                // sacrifice buff passes a unit.
					                                                                specialMitamaUnit.teamManager.addTurnBuff(
						                                                                specialMitamaUnit,
					                                                                    BuffType.CounterAttack,
					                                                                    percentage1,
					                                                                    turnNum,
	                                                                                    mitamaSkill.prefab_name,
					                                                                    attackPercentage, 
	                                                                                    null
					                                                                );

					                                                                // Buff-only branches complete immediately, so the
					                                                                // polling loop after the switch ends at its first
					                                                                // check.
					                                                                onSpecialComplete();
					                                                                break;
				
				case Skill.SpecialAttackTypeId.TurnBuffReflectZeroDamageAttack:
				                                                                    // X手の間、敵の攻撃が発動した際に、Y%の確率で、被ダメージを0にし、敵こうげきのZ%で反撃
				                                                                    turnNum				= (int)mitamaSkill.effect_x;
				                                                                    percentage1			= mitamaSkill.effect_y;
				                                                                    attackPercentage	= mitamaSkill.effect_z;

				                                                                    NotEditor.Debug.Log(String.Format("X({0})手の間、敵の攻撃が発動した際にY({1})%の確率で、被ダメージを0にし、敵こうげきのZ({2})%で反撃を行う。", 
				                                                                                                turnNum, 
				                                                                                                percentage1, 
				                                                                                                attackPercentage));
						
				                                                                    // Same arguments as the plain counter buff except
				                                                                    // for the buff type, and the trailing null is left
				                                                                    // out.
				                                                                    specialMitamaUnit.teamManager.addTurnBuff(
				                                                                        specialMitamaUnit,
				                                                                        BuffType.CounterAttackWithNoReceiveDamage,
				                                                                        percentage1,
				                                                                        turnNum,
	                                                                                    mitamaSkill.prefab_name,
				                                                                        attackPercentage
		                                                                    );

				                                                                    onSpecialComplete();
				                                                                    break;

				case Skill.SpecialAttackTypeId.SingleReflectedWithArgs:				attackValue				= (int)mitamaSkill.effect_x;
	                                                                                attrType				= (AttrType)(int)mitamaSkill.effect_y;
	                                                                                // 反射ダメージ
		                                                                            reflectionDamagePercentage = mitamaSkill.effect_z;

	                                                                                NotEditor.Debug.Log(String.Format("敵単体に、X({0})のY({1})属性ダメージを与え、与えたダメージのZ({2})%のダメージを自身が受ける。",
					                                                                                              attackValue, 
					                                                                                              attrType, 
		                                                                                                          reflectionDamagePercentage));
					
				                                                                    specialMitamaUnit.attackTarget(
					                                                                    targetSingleEnemyUnit,
				                                                                        onSpecialComplete, 
				                                                                        new BattleAttackInfo(specialMitamaUnit, attrType, attackValue,  false, mitamaSkill.prefab_name, mitamaSkill.se_name, true)
					                                                                );		
		                                                                            break;
				case Skill.SpecialAttackTypeId.MultipleReflectedWithArgs:			attackValue				= (int)mitamaSkill.effect_x;
                                                                                    attrType				= (AttrType)(int)mitamaSkill.effect_y;
		                                                                            // 反射ダメージ
		                                                                            reflectionDamagePercentage = mitamaSkill.effect_z;

		                                                                            NotEditor.Debug.Log(String.Format("敵全体に、X({0})のY({1})属性ダメージを与え、与えたダメージのZ({2})%のダメージを自身が受ける。",
					                                                                                              attackValue, 
					                                                                                              attrType, 
		                                                                                                          reflectionDamagePercentage));
					
		                                                                            StartCoroutine(
			                                                                            specialMitamaUnit.attackMultipleTargetsCR(
			                                                                                receiverUnitList,
		                                                	                            onSpecialComplete, 
		                                                	                            new BattleAttackInfo(specialMitamaUnit, attrType, attackValue, false, mitamaSkill.prefab_name, mitamaSkill.se_name, true)
			                                                                            )
		                                                                            );
		                                                                            break;
				
								
				case Skill.SpecialAttackTypeId.TurnBuffReduceDamage:
                                                                                    // みたまの受けるダメージを減少
                                                                                    turnNum				= (int)mitamaSkill.effect_x;

                                                                                    NotEditor.Debug.Log(String.Format("X({0})手の間、自身が受けるダメージを半減する。",
				                                                                                        turnNum));

		                                                                            // The value is a fixed 50 whatever the skill data
		                                                                            // says. Going through the unit's own buffManager
		                                                                            // limits the buff to the user, while the team
		                                                                            // variant below passes the same value through the
		                                                                            // team manager.
		                                                                            specialMitamaUnit.buffManager.addTurnBuff(
			                                                                            specialMitamaUnit,
		                                                                                BuffType.ReduceDamage,
		                                                                                50f,
		                                                                                turnNum,
	                                                                                    mitamaSkill.prefab_name
		                                                                            );

				                                                                    onSpecialComplete();
				                                                                    break;
				
				case Skill.SpecialAttackTypeId.TurnBuffReduceDamageTeam:
				                                                                    // みたまの受けるダメージを減少
				                                                                    turnNum				= (int)mitamaSkill.effect_x;
				
				                                                                    NotEditor.Debug.Log(String.Format("X({0})手の間、味方が受けるダメージを半減する。",
				                                                                                                        turnNum));
				
				                                                                    // The same fixed 50 as the self version, but added
				                                                                    // through the team manager with the user as the
				                                                                    // source.
				                                                                    specialMitamaUnit.teamManager.addTurnBuff(
				                                                                        specialMitamaUnit,
				                                                                        BuffType.ReduceDamage,
				                                                                        50f,
				                                                                        turnNum,
	                                                                                    mitamaSkill.prefab_name
		                                                                                );
				
				                                                                    onSpecialComplete();
				                                                                    break;
				
				case Skill.SpecialAttackTypeId.TurnBuffNoDamage:
				                                                                    // みたまの受けるダメージを無効
				                                                                    turnNum				= (int)mitamaSkill.effect_x;
                                                                                    percentage1			= mitamaSkill.effect_y;
                                                                                
				                                                                    NotEditor.Debug.Log(String.Format("X({0})手の間、敵の攻撃が自身に発動した際にY({1})%の確率で、被ダメージを0にする。",
				                                                                                                        turnNum, 
				                                                                                                        percentage1));

				                                                                    // percentage1 is the buff value, and only the user's
				                                                                    // buffManager receives it.
				                                                                    specialMitamaUnit.buffManager.addTurnBuff(
					                                                                    specialMitamaUnit,
				                                                                        BuffType.NoDamage,
				                                                                        percentage1,
				                                                                        turnNum,
	                                                                                    mitamaSkill.prefab_name
		                                                                            );

				                                                                    onSpecialComplete();
				                                                                    break;
				
				case Skill.SpecialAttackTypeId.TurnBuffNoDamageTeam:
				                                                                    // みたまの受けるダメージを無効
				                                                                    turnNum				= (int)mitamaSkill.effect_x;
                                                                                    percentage1			= mitamaSkill.effect_y;
				
                                                                                    NotEditor.Debug.Log(String.Format("X({0})手の間、敵の攻撃が発動した際にY({1})%の確率で、被ダメージを0にする。",
				                                                                                                        turnNum, 
				                                                                                                        percentage1));
				
				                                                                    // The same NoDamage buff and value as the self
				                                                                    // version, added through the team manager.
				                                                                    specialMitamaUnit.teamManager.addTurnBuff(
				                                                                        specialMitamaUnit,
				                                                                        BuffType.NoDamage,
				                                                                        percentage1,
				                                                                        turnNum,
	                                                                                    mitamaSkill.prefab_name
		                                                                            );
				
				                                                                    onSpecialComplete();
				                                                                    break;
				
				case Skill.SpecialAttackTypeId.TurnBuffDamageSacrifice:
                                                                                    turnNum				= (int)mitamaSkill.effect_x;
                                                                                    percentage1			= mitamaSkill.effect_y;

                                                                                    NotEditor.Debug.Log(String.Format("X({0})手の間、敵の攻撃が自身以外に発動した際に、代わりに自身がY({1})%で受ける。",
				                                                                                        turnNum, 
				                                                                                        percentage1));

		                                                                            // The user is passed as the final argument, together
		                                                                            // with 0f for the unused extra value. percentage1 is
		                                                                            // the buff value.
		                                                                            specialMitamaUnit.teamManager.addTurnBuff(
			                                                                            specialMitamaUnit,
		                                                                                BuffType.SacrificeDamage,
		                                                                                percentage1,
		                                                                                turnNum,
	                                                                                    mitamaSkill.prefab_name,
		                                                                                0f,
		                                                                                specialMitamaUnit
		                                                                            );

				                                                                    onSpecialComplete();
				                                                                    break;
				case Skill.SpecialAttackTypeId.SingleMinHpRateHealWithArgs:
																					// 戦闘に参加しているみたまの中で、現在HPの割合が最も低いみたまのHPを回復する。
			
																					// effect_xは回復値
																					int recoveryValue = (int)mitamaSkill.effect_x;

																					// Only the user's own living units are candidates,
																					// so dead allies are never chosen here.
																					targetUnitList	= specialMitamaUnit.teamManager.collectLivingMitamaUnitList(false);
																					// Only index 0 of the sorted list is healed, so the
																					// list's first entry is the one that recovers.
																					targetUnitList	= specialMitamaUnit.teamManager.sortByLowHpRate(targetUnitList);

																					// With no candidate a warning is logged and nobody
																					// is healed, but the branch still completes.
																					if(targetUnitList.Count == 0)
																					{
																						NotEditor.Debug.LogWarning("回復対象を取得できませんでした");
																					}
																					else
																					{

																						NotEditor.Debug.Log(String.Format("味方みたまの中で、現在たいりょく割合の最も低いみたまのたいりょくを、X({0})回復する。", recoveryValue));

																						// The amount is the truncated effect_x as a flat
																						// number, not a rate.
																						targetUnitList[0].heal(recoveryValue);
																					}

																					onSpecialComplete();
					
																					break;

				case Skill.SpecialAttackTypeId.SingleMinHpRateHealByRate:
					// 戦闘に参加しているみたまの中で、現在HPの割合が最も低いみたまのHPを回復する。
					
					// effect_xは回復値
					
					targetUnitList	= specialMitamaUnit.teamManager.collectLivingMitamaUnitList(false);
					targetUnitList	= specialMitamaUnit.teamManager.sortByLowHpRate(targetUnitList);
					
					if(targetUnitList.Count == 0)
					{
						NotEditor.Debug.LogWarning("回復対象を取得できませんでした");
					}
					else
					{
						percentage1	= mitamaSkill.effect_x;
						
						NotEditor.Debug.Log(String.Format("味方みたまの中で、現在たいりょく割合の最も低いみたまのたいりょくを、最大たいりょくのX({0})%分回復する。", percentage1));
						
						
						// effect_x is passed unchanged as a percentage. The log text describes it
						// as a share of max HP recovered.
						targetUnitList[0].healByRate(percentage1);
					}
					
					onSpecialComplete();
					
					break;
					
				case Skill.SpecialAttackTypeId.SingleMinHpRateHealToRate:
					// 戦闘に参加しているみたまの中で、現在HPの割合が最も低いみたまのHPを回復する。
					
					// effect_xは回復値
					
					targetUnitList	= specialMitamaUnit.teamManager.collectLivingMitamaUnitList(false);
					targetUnitList	= specialMitamaUnit.teamManager.sortByLowHpRate(targetUnitList);
					
					if(targetUnitList.Count == 0)
					{
						NotEditor.Debug.LogWarning("回復対象を取得できませんでした");
					}
					else
					{
						percentage1	= mitamaSkill.effect_x;
						
						NotEditor.Debug.Log(String.Format("味方みたまの中で、現在たいりょく割合の最も低いみたまのたいりょくを、最大たいりょくのX({0})%まで回復する。", percentage1));
						
						
						// effect_x is passed unchanged to healToRate. The log text describes it as
						// the max-HP percentage to heal up to.
						targetUnitList[0].healToRate(percentage1);
					}
					
					onSpecialComplete();
					
					break;

				case Skill.SpecialAttackTypeId.TeamHealWithArgs:
																					// Each living ally receives the same flat amount,
																					// and dead allies are skipped because only living
																					// units are collected.
																					targetUnitList	= specialMitamaUnit.teamManager.collectLivingMitamaUnitList(false);

																					// effect_xは回復値
																					recoveryHp = (int)mitamaSkill.effect_x;

																					NotEditor.Debug.Log(String.Format("味方全体の、たいりょくをX({0})回復する。", recoveryHp));
					
																					foreach(BattleMitamaUnit mitamaUnit in targetUnitList)
																					{
						                                                                mitamaUnit.heal(recoveryHp);
																					}
					
																					onSpecialComplete();
																					break;

				case Skill.SpecialAttackTypeId.TeamHealByRate:
					targetUnitList	= specialMitamaUnit.teamManager.collectLivingMitamaUnitList(false);
					
					// effect_xは回復値
					percentage1 = mitamaSkill.effect_x;
					
					NotEditor.Debug.Log(String.Format("味方全体の、最大たいりょくのX({0})%を回復する。", percentage1));
					
					foreach(BattleMitamaUnit mitamaUnit in targetUnitList)
					{
						// Every living ally receives the same effect_x rate.
						mitamaUnit.healByRate(percentage1);
					}
					
					onSpecialComplete();
					break;
					
				case Skill.SpecialAttackTypeId.TeamHealToRate:
					targetUnitList	= specialMitamaUnit.teamManager.collectLivingMitamaUnitList(false);
					
					// effect_xは回復値
					percentage1 = mitamaSkill.effect_x;
					
					NotEditor.Debug.Log(String.Format("味方全体の、最大たいりょくのX({0})%まで回復する。", percentage1));
					
					foreach(BattleMitamaUnit mitamaUnit in targetUnitList)
					{
						// Every living ally is passed the same target percentage.
						mitamaUnit.healToRate(percentage1);
					}
					
					onSpecialComplete();
					break;

				case Skill.SpecialAttackTypeId.DeadSingleRevive:
					// たいりょく0の味方
					targetUnitList	= specialMitamaUnit.teamManager.collectDeadMitamaUnitList();
					
					// effect_xは回復値
					percentage1 = mitamaSkill.effect_x;
					
					NotEditor.Debug.Log(String.Format("たいりょくが0の味方を、たいりょくX({0})%で戦闘に復帰させる。", percentage1));
					
					// 対象となるユニットを探すときは、優先順に並んでいるはずなので、頭から取る
					if(targetUnitList.Count == 0)
					{
						NotEditor.Debug.LogWarning("復帰値対象がいません");
					}
					else
					{
						// The revive rate is effect_x unchanged.
						targetUnitList[0].revive(percentage1);
					}
					onSpecialComplete();

					break;

				case Skill.SpecialAttackTypeId.TeamGaugeFixValue:
					// 必殺技必要手数をX減少
					targetUnitList	= specialMitamaUnit.teamManager.collectLivingMitamaUnitList(false);
					
					// effect_xは減少値
					int reduceTurnNum 	= (int)mitamaSkill.effect_x;

					NotEditor.Debug.Log(String.Format("味方全体の、必殺技必要手数をX({0})減少させる。", reduceTurnNum));
					
					// The special counter is reduced through the player team field set in Start,
					// whichever side the user is on.
					playerTeamManager.decreaseSpecialCounter(reduceTurnNum);

					onSpecialComplete();
					
					break;

				case Skill.SpecialAttackTypeId.SingleCriticalBuff:
					// 会心率上昇
					// effect_xは発動ターン
					turnNum = (int)mitamaSkill.effect_x;
					percentage1 = mitamaSkill.effect_y;

					NotEditor.Debug.Log(String.Format("味方攻撃X({0})回の間、味方単体の、会心率をY({1})上昇させる。", turnNum, percentage1));

					// The crit buff goes only to the user, through its own buffManager, with
					// effect_y as the value.
					specialMitamaUnit.buffManager.addTurnBuff(
						specialMitamaUnit,
						BuffType.CriticalUp,
						percentage1,
						turnNum,
	                    mitamaSkill.prefab_name
					);

					onSpecialComplete();
					
					break;

				case Skill.SpecialAttackTypeId.TeamCriticalBuff:
					targetUnitList	= specialMitamaUnit.teamManager.collectLivingMitamaUnitList(false);
					
					// effect_xは発動ターン
					turnNum = (int)mitamaSkill.effect_x;
					percentage1 = mitamaSkill.effect_y;
					
					NotEditor.Debug.Log(String.Format("味方攻撃X({0})回の間、味方単体の、会心率をY({1})上昇させる。", turnNum, percentage1));
					
					// The team manager receives the same crit buff, again with the user passed as
					// its source.
					specialMitamaUnit.teamManager.addTurnBuff(
						specialMitamaUnit,
						BuffType.CriticalUp,
						percentage1,
						turnNum,
	                    mitamaSkill.prefab_name
					);
					
					onSpecialComplete();
					
					break;
					
				case Skill.SpecialAttackTypeId.SingleEvasionBuff:
					// 回避率上昇
					// effect_xは発動ターン
					turnNum = (int)mitamaSkill.effect_x;
					percentage1 = mitamaSkill.effect_y;

					NotEditor.Debug.Log(String.Format("敵攻撃X({0})回の間、味方単体の、回避率をY({1})上昇させる。", turnNum, percentage1));
					
					// The evasion buff goes only to the user, with effect_y as the value.
					specialMitamaUnit.buffManager.addTurnBuff(
						specialMitamaUnit,
						BuffType.EvasionUp,
						percentage1,
						turnNum,
	                    mitamaSkill.prefab_name
					);
					
					onSpecialComplete();
					
					break;
					
				case Skill.SpecialAttackTypeId.TeamEvasionBuff:
					// effect_xは発動ターン
					turnNum = (int)mitamaSkill.effect_x;
					percentage1 = mitamaSkill.effect_y;
					
					NotEditor.Debug.Log(String.Format("敵攻撃X({0})回の間、味方全体の、回避率をY({1})上昇させる。", turnNum, percentage1));
					
					// The team manager receives the same evasion buff.
					specialMitamaUnit.teamManager.addTurnBuff(
						specialMitamaUnit,
						BuffType.EvasionUp,
						percentage1,
						turnNum,
	                    mitamaSkill.prefab_name
					);
					
					onSpecialComplete();
					
					break;
					
				case Skill.SpecialAttackTypeId.EnemyTeamLevel1DownWithArgs:
					// 敵全体の、能力値を1段階減少する
					buffType = converIntToLevelBuffType((int)mitamaSkill.effect_x);
					turnNum = (int)mitamaSkill.effect_y;
					
					NotEditor.Debug.Log(String.Format("敵全体に、X({0})をY({1})手の間、1段階減少させる。", buffType, turnNum));
					
					if(buffType != BuffType.None)
					{
						// The opposing team gets -1, one stage down, with 100f as the last
						// argument. The team-up cases pass their chance in that position instead.
						specialMitamaUnit.teamManager.opponentTeamManager.addTurnBuff(
							specialMitamaUnit, 
							buffType, 
							-1,
							turnNum,
							mitamaSkill.prefab_name,
							0f, 
							null, 
							100f);
					}
					
					onSpecialComplete();
									
					break;
					
				case Skill.SpecialAttackTypeId.EnemyTeamLevel2DownWithArgs:
					// 敵全体の、能力値を2段階減少する
					buffType = converIntToLevelBuffType((int)mitamaSkill.effect_x);
					turnNum = (int)mitamaSkill.effect_y;
					
					NotEditor.Debug.Log(String.Format("敵全体に、X({0})をY({1})手の間、2段階減少させる。", buffType, turnNum));
					
					if(buffType != BuffType.None)
					{
						// Same as the one-stage version but with -2 as the value.
						specialMitamaUnit.teamManager.opponentTeamManager.addTurnBuff(
							specialMitamaUnit, 
							buffType, 
							-2,
							turnNum,
							mitamaSkill.prefab_name,
							0f, 
							null, 
							100f);
					}
					
					onSpecialComplete();
					
					break;
					
				case Skill.SpecialAttackTypeId.SingleLevel1UpWithProbability:
					// Y属性の、能力値を1段階上昇
					percentage1 = mitamaSkill.effect_x;
					buffType = converIntToLevelBuffType((int)mitamaSkill.effect_y);
					turnNum = (int)mitamaSkill.effect_z;
					
					NotEditor.Debug.Log(String.Format("X({0})%の確率で、自身のY({1})をZ({2})手の間、1段階上昇させる。", percentage1, buffType, turnNum));
					
					if(buffType != BuffType.None)
					{
						// The chance is rolled here, once, for the user. On failure a miss marker
						// appears at the user's position. When buffType is None, neither the buff
						// nor the marker appears.
						if(BattleUtil.CheckIfGotChance(percentage1))
						{
							specialMitamaUnit.buffManager.addTurnBuff(
								specialMitamaUnit,
								buffType,
								1,
								turnNum,
	                            mitamaSkill.prefab_name
							);
						}
						else
						{
							BattleEffectManager.Instance.showMiss(specialMitamaUnit.transform.position);
						}
					}

					onSpecialComplete();

					break;
					
				case Skill.SpecialAttackTypeId.SingleLevel2UpWithProbability:
					// Y属性の、能力値を2段階上昇
					percentage1 = mitamaSkill.effect_x;
					buffType = converIntToLevelBuffType((int)mitamaSkill.effect_y);
					turnNum = (int)mitamaSkill.effect_z;
					
					NotEditor.Debug.Log(String.Format("X({0})%の確率で、自身のY({1})をZ({2})手の間、2段階上昇させる。", percentage1, buffType, turnNum));
					
					if(buffType != BuffType.None)
					{
						if(BattleUtil.CheckIfGotChance(percentage1))
						{
							// Two stages up for the user only, after the same single roll as the
							// one-stage case.
							specialMitamaUnit.buffManager.addTurnBuff(
								specialMitamaUnit,
								buffType,
								2,
								turnNum,
	                            mitamaSkill.prefab_name
							);
						}
						else
						{
							BattleEffectManager.Instance.showMiss(specialMitamaUnit.transform.position);
						}
					}

					onSpecialComplete();

					break;
					
				case Skill.SpecialAttackTypeId.TeamLevel1UpWithProbability:
					percentage1 = mitamaSkill.effect_x;
					buffType = converIntToLevelBuffType((int)mitamaSkill.effect_y);
					turnNum = (int)mitamaSkill.effect_z;
					
					NotEditor.Debug.Log(String.Format("X({0})%の確率で、味方全体のY({1})をZ({2})手の間、1段階上昇させる。", percentage1, buffType, turnNum));
					
					if(buffType != BuffType.None)
					{
						// The chance is not rolled here. percentage1 goes to the team manager as
						// the last argument, next to 0f and null.
						specialMitamaUnit.teamManager.addTurnBuff(
							specialMitamaUnit,
							buffType,
							1,
							turnNum,
	                        mitamaSkill.prefab_name,
							0f,
							null,
							percentage1
						);
					}

					onSpecialComplete();

					break;

				case Skill.SpecialAttackTypeId.TeamLevel2UpWithProbability:
					percentage1 = mitamaSkill.effect_x;
					buffType = converIntToLevelBuffType((int)mitamaSkill.effect_y);
					turnNum = (int)mitamaSkill.effect_z;
					
					NotEditor.Debug.Log(String.Format("X({0})%の確率で、味方全体のY({1})をZ({2})手の間、2段階上昇させる。", percentage1, buffType, turnNum));
					
					if(buffType != BuffType.None)
					{
						specialMitamaUnit.teamManager.addTurnBuff(
							specialMitamaUnit,
							buffType,
							2,
							turnNum,
	                        mitamaSkill.prefab_name,
							0f,
							null,
							percentage1
						);
					}

					onSpecialComplete();

					break;

				case Skill.SpecialAttackTypeId.TeamAttrLevel1UpWithProbability:
					percentage1 = mitamaSkill.effect_x;
					attrType = (AttrType)(int)mitamaSkill.effect_y;
					buffType = converIntToLevelBuffType((int)mitamaSkill.effect_z);
					// This layout uses all four fields: effect_x is the chance, effect_y the
					// attribute, effect_z the stat id and effect_w the turn count.
					turnNum = (int)mitamaSkill.effect_w;
					
					NotEditor.Debug.Log(String.Format("X({0})%の確率で、味方Y({1})属性のZ({2})を、W({3})手の間、1段階上昇させる。", percentage1, attrType, buffType, turnNum));
					
					if(buffType != BuffType.None)
					{
						// The call carries the same arguments as the team one-stage case, and
						// attrType is not among them.
						specialMitamaUnit.teamManager.addTurnBuff(
							specialMitamaUnit,
							buffType,
							1,
							turnNum,
	                        mitamaSkill.prefab_name,
							0f,
							null,
							percentage1
						);
					}

					onSpecialComplete();

					break;
					
				case Skill.SpecialAttackTypeId.TeamAttrLevel2UpWithProbability:
					percentage1 = mitamaSkill.effect_x;
					attrType = (AttrType)(int)mitamaSkill.effect_y;
					buffType = converIntToLevelBuffType((int)mitamaSkill.effect_z);
					turnNum = (int)mitamaSkill.effect_w;
					
					NotEditor.Debug.Log(String.Format("X({0})%の確率で、味方Y({1})属性のZ({2})を、W({3})手の間、2段階上昇させる。", percentage1, attrType, buffType, turnNum));
					
					if(buffType != BuffType.None)
					{
						// Two stages, in the same argument layout as the one-stage attribute case.
						specialMitamaUnit.teamManager.addTurnBuff(
							specialMitamaUnit,
							buffType,
							2,
							turnNum,
	                       mitamaSkill.prefab_name,
							0f,
							null,
							percentage1
						);
					}

					onSpecialComplete();
					break;
					
				case Skill.SpecialAttackTypeId.SingleDamageReflectedRecovery:
					attackValue				= (int)mitamaSkill.effect_x;
					attrType				= (AttrType)(int)mitamaSkill.effect_y;
					// 回復ダメージ
					reflectionRecoveryPercentage = mitamaSkill.effect_z;

					NotEditor.Debug.Log(String.Format("敵単体に、X({0})のY({1})属性ダメージを与え、与えたダメージのZ({2})%分、自身を回復する。",
														attackValue, 
														attrType, 
														reflectionRecoveryPercentage));
					
					specialMitamaUnit.attackTarget(
						targetSingleEnemyUnit,
						onSpecialComplete, 
						new BattleAttackInfo(specialMitamaUnit, attrType, attackValue,  false, mitamaSkill.prefab_name, mitamaSkill.se_name, true)
					);		
					break;
					
				case Skill.SpecialAttackTypeId.SingleDamageAttackTimesReflectedRecovery:
					attackMultiplier		= (int)mitamaSkill.effect_x;
					attrType				= (AttrType)(int)mitamaSkill.effect_y;
					// 回復ダメージ
					reflectionRecoveryPercentage = mitamaSkill.effect_z;
					
					NotEditor.Debug.Log(String.Format("敵単体に、こうげきのX({0})倍のY({1})属性ダメージを与え、与えたダメージのZ({2})%分、自身を回復する。",
														attackMultiplier, 
														attrType, 
														reflectionRecoveryPercentage));
					
					specialMitamaUnit.attackTarget(
						targetSingleEnemyUnit,
						onSpecialComplete, 
						new BattleAttackInfo(specialMitamaUnit, attrType, specialMitamaUnit.attack * attackMultiplier,  false, mitamaSkill.prefab_name, mitamaSkill.se_name, true)
					);		
					break;

					
				case Skill.SpecialAttackTypeId.SingleDamageReflectedTeamRecovery:
					attackValue				= (int)mitamaSkill.effect_x;
					attrType				= (AttrType)(int)mitamaSkill.effect_y;
					// 回復ダメージ
					reflectionRecoveryPercentage = mitamaSkill.effect_z;
					// Makes doReflectionRecovery heal the whole team through the team manager
					// instead of the user alone.
					isTeamReflection = true;

					NotEditor.Debug.Log(String.Format("敵単体に、X({0})のY({1})属性ダメージを与え、与えたダメージのZ({2})%分、味方全体を回復する。",
														attackValue, 
														attrType, 
														reflectionRecoveryPercentage));
					
					specialMitamaUnit.attackTarget(
						targetSingleEnemyUnit,
						onSpecialComplete, 
						new BattleAttackInfo(specialMitamaUnit, attrType, attackValue,  false, mitamaSkill.prefab_name, mitamaSkill.se_name, true)
					);		
					break;
					
				case Skill.SpecialAttackTypeId.SingleDamageAttackTimesReflectedTeamRecovery:
					attackMultiplier		= (int)mitamaSkill.effect_x;
					attrType				= (AttrType)(int)mitamaSkill.effect_y;
					// 回復ダメージ
					reflectionRecoveryPercentage = mitamaSkill.effect_z;
					// Team recovery combined with a multiplier hit.
					isTeamReflection = true;
					
					NotEditor.Debug.Log(String.Format("敵単体に、こうげきのX({0})倍のY({1})属性ダメージを与え、与えたダメージのZ({2})%分、味方全体を回復する。",
														attackMultiplier, 
														attrType, 
														reflectionRecoveryPercentage));
					
					specialMitamaUnit.attackTarget(
						targetSingleEnemyUnit,
						onSpecialComplete, 
						new BattleAttackInfo(specialMitamaUnit, attrType, specialMitamaUnit.attack * attackMultiplier,  false, mitamaSkill.prefab_name, mitamaSkill.se_name, true)
					);		
					break;

				case Skill.SpecialAttackTypeId.SingleDamageAndSingleLevel1DownWithProbability:
					// 敵単体の、能力値を1段階減少する
					attackValue = (int)mitamaSkill.effect_x;
					// In these combo branches the damage never has an attribute, whatever the
					// skill data holds.
					attrType = AttrType.None;

					percentage1 = mitamaSkill.effect_y;
					buffType = converIntToLevelBuffType((int)mitamaSkill.effect_z);
					turnNum = (int)mitamaSkill.effect_w;
					
					NotEditor.Debug.Log(String.Format("敵単体に、X({0})ダメージ（無属性）を与え、Y({1})%の確率で、Z({2})をW({3})手の間1段階減少させる。", 
														 attackValue, percentage1, buffType, turnNum));

					// The completion callback is wrapped. After the attack finishes, the lambda
					// rolls percentage1 and, on success, lowers the target's stat by one stage.
					// Only then does it call onSpecialComplete, so the wait after the switch also
					// covers the debuff. The lambda reads percentage1, buffType and turnNum when
					// it runs, and during this call only this branch assigns them.
					specialMitamaUnit.attackTarget(
					
						targetSingleEnemyUnit,
					
					
									           new VoidDelegate(
					               					() =>
					               				    {
					                   				 		if(BattleUtil.CheckIfGotChance(percentage1))
							                            	{
							                            	    targetSingleEnemyUnit.buffManager.addTurnBuff(
							                            	        specialMitamaUnit,
							                                    	buffType,
																	-1,
							                                    	turnNum,
	                                                                mitamaSkill.prefab_name
							                                	);
							                            	}
							                             	else
							                            	{
							                                	// On a failed roll the miss marker is shown on the
							                                	// target, not on the user.
							                                	BattleEffectManager.Instance.showMiss(targetSingleEnemyUnit.transform.position);
							                            	}
					    
					                                    	onSpecialComplete();
					
					               				    }
					            			   ), 
												new BattleAttackInfo(specialMitamaUnit, attrType, attackValue,  false, mitamaSkill.prefab_name, mitamaSkill.se_name, true));
					break;

					
				case Skill.SpecialAttackTypeId.SingleDamageAndSingleLevel2DownWithProbability:
					// 敵単体の、能力値を2段階減少する
					attackValue = (int)mitamaSkill.effect_x;
					attrType = AttrType.None;
					
					percentage1 = mitamaSkill.effect_y;
					buffType = converIntToLevelBuffType((int)mitamaSkill.effect_z);
					turnNum = (int)mitamaSkill.effect_w;
					
					NotEditor.Debug.Log(String.Format("敵単体に、X({0})ダメージ（無属性）を与え、Y({1})%の確率で、Z({2})をW({3})手の間2段階減少させる。", 
					                                     attackValue, percentage1, buffType, turnNum));
					
					// Same wrapped pattern as the one-stage debuff, with -2 applied to the
					// target's buff manager.
					specialMitamaUnit.attackTarget(
						
						targetSingleEnemyUnit,
						
						
						new VoidDelegate(
							() =>
							{
								if(BattleUtil.CheckIfGotChance(percentage1))
								{
									targetSingleEnemyUnit.buffManager.addTurnBuff(
										specialMitamaUnit,
										buffType,
										-2,
										turnNum,
	                                    mitamaSkill.prefab_name
									);
								}
								else
								{
									BattleEffectManager.Instance.showMiss(targetSingleEnemyUnit.transform.position);
								}
								
								onSpecialComplete();
								
							}
						), new BattleAttackInfo(specialMitamaUnit, attrType, attackValue,  false, mitamaSkill.prefab_name, mitamaSkill.se_name, true));
					break;

					
				case Skill.SpecialAttackTypeId.SingleDamageAndSingleLevel1UpWithProbability:
					// 自身の、能力値を1段階上昇する
					attackValue = (int)mitamaSkill.effect_x;
					attrType = AttrType.None;
					
					percentage1 = mitamaSkill.effect_y;
					buffType = converIntToLevelBuffType((int)mitamaSkill.effect_z);
					turnNum = (int)mitamaSkill.effect_w;
					
					NotEditor.Debug.Log(String.Format("敵単体に、X({0})ダメージ（無属性）を与え、Y({1})%の確率で、Z({2})をW({3})手の間1段階上昇させる。", 
					                                     attackValue, percentage1, buffType, turnNum));
					
					// Same wrapped pattern, but a successful roll raises the user's own stat by
					// one stage and the miss marker appears on the user.
					specialMitamaUnit.attackTarget(
						
						targetSingleEnemyUnit,
						
						
						new VoidDelegate(
							() =>
							{
								if(BattleUtil.CheckIfGotChance(percentage1))
								{
									specialMitamaUnit.buffManager.addTurnBuff(
										specialMitamaUnit,
										buffType,
										1,
										turnNum,
	                                    mitamaSkill.prefab_name
									);
								}
								else
								{
									BattleEffectManager.Instance.showMiss(specialMitamaUnit.transform.position);
								}
								
								onSpecialComplete();
								
							}
						), new BattleAttackInfo(specialMitamaUnit, attrType, attackValue,  false, mitamaSkill.prefab_name, mitamaSkill.se_name, true));
					break;

					
				case Skill.SpecialAttackTypeId.SingleDamageAndSingleLevel2UpWithProbability:
					// 自身の、能力値を2段階上昇する
					attackValue = (int)mitamaSkill.effect_x;
					attrType = AttrType.None;
					
					percentage1 = mitamaSkill.effect_y;
					buffType = converIntToLevelBuffType((int)mitamaSkill.effect_z);
					turnNum = (int)mitamaSkill.effect_w;
					
					NotEditor.Debug.Log(String.Format("敵単体に、X({0})ダメージ（無属性）を与え、Y({1})%の確率で、Z({2})をW({3})手の間2段階上昇させる。", 
					                                     attackValue, percentage1, buffType, turnNum));
					
					// Two-stage version of the self buff after the hit.
					specialMitamaUnit.attackTarget(
						
						targetSingleEnemyUnit,
						
						
						new VoidDelegate(
							() =>
							{
								if(BattleUtil.CheckIfGotChance(percentage1))
								{
									specialMitamaUnit.buffManager.addTurnBuff(
										specialMitamaUnit,
										buffType,
										2,
										turnNum,
	                                    mitamaSkill.prefab_name
									);
								}
								else
								{
									BattleEffectManager.Instance.showMiss(specialMitamaUnit.transform.position);
								}
								
								onSpecialComplete();
								
							}
						), new BattleAttackInfo(specialMitamaUnit, attrType, attackValue, false, mitamaSkill.prefab_name, mitamaSkill.se_name, true));
					break;

				case Skill.SpecialAttackTypeId.SingleDamageAndTeamLevel1UpWithProbability:
					// 味方全体の能力値を1段階上昇
					attackValue = (int)mitamaSkill.effect_x;
					attrType = AttrType.None;
					
					percentage1 = mitamaSkill.effect_y;
					buffType = converIntToLevelBuffType((int)mitamaSkill.effect_z);
					turnNum = (int)mitamaSkill.effect_w;
					
					NotEditor.Debug.Log(String.Format("敵単体に、X({0})ダメージ（無属性）を与え、Y({1})%の確率で、味方全体のZ({2})をW({3})手の間1段階上昇させる。", 
					                                  attackValue, percentage1, buffType, turnNum)); 
					
					specialMitamaUnit.attackTarget(
						
						targetSingleEnemyUnit,
						
						
						new VoidDelegate(
							() =>
							{
								// Unlike the single-unit combos, the lambda does not roll a
								// chance. It passes percentage1 to the team manager as the last
								// argument, after the attack has called back.
								specialMitamaUnit.teamManager.addTurnBuff(
									specialMitamaUnit,
									buffType,
									1,
									turnNum,
	                                mitamaSkill.prefab_name,
									0f,
									null,
									percentage1
								);
								
								
								onSpecialComplete();
								
							}
						), new BattleAttackInfo(specialMitamaUnit, attrType, attackValue, false, mitamaSkill.prefab_name, mitamaSkill.se_name, true));
					break;

				case Skill.SpecialAttackTypeId.SingleDamageAndTeamLevel2UpWithProbability:
					// 味方全体の能力値を2段階上昇
					
					attackValue = (int)mitamaSkill.effect_x;
					attrType = AttrType.None;
					
					percentage1 = mitamaSkill.effect_y;
					buffType = converIntToLevelBuffType((int)mitamaSkill.effect_z);
					turnNum = (int)mitamaSkill.effect_w;
					
					NotEditor.Debug.Log(String.Format("敵単体に、X({0})ダメージ（無属性）を与え、Y({1})%の確率で、味方全体のZ({2})をW({3})手の間2段階上昇させる。", 
					                                  attackValue, percentage1, buffType, turnNum)); 
					
					specialMitamaUnit.attackTarget(
						
						targetSingleEnemyUnit,
						
						
						new VoidDelegate(
							() =>
							{
								// Two-stage team buff, added after the hit in the same way.
								specialMitamaUnit.teamManager.addTurnBuff(
									specialMitamaUnit,
									buffType,
									2,
									turnNum,
	                                mitamaSkill.prefab_name,
									0f,
									null,
									percentage1
								);
								
								
								onSpecialComplete();
								
							}
						), new BattleAttackInfo(specialMitamaUnit, attrType, attackValue, false, mitamaSkill.prefab_name, mitamaSkill.se_name, true));
					break;

				case Skill.SpecialAttackTypeId.SingleRepeatRecoveryAfterReceiveDamage:
					// X手の間、敵の攻撃が発動後に、Y%回復
					
					turnNum				= (int)mitamaSkill.effect_x;
					percentage1			= mitamaSkill.effect_y;
					
					NotEditor.Debug.Log(String.Format("敵攻撃X({0})回の間、敵の攻撃を受けた際に、敵こうげきのY({1})%分、自身を回復する。", 
					                                  turnNum, 
					                                  percentage1));

					
					// Added to the user only. percentage1 is the buff value, and effect_x the
					// number of turns.
					specialMitamaUnit.buffManager.addTurnBuff(
						specialMitamaUnit,
						BuffType.AfterRecoveryByEnemyAttackValue,
						percentage1,
						turnNum,
	                    mitamaSkill.prefab_name
					);
					
					onSpecialComplete();
					
					break;
					
				case Skill.SpecialAttackTypeId.SingleRepeatRecoveryBeforeReceiveDamage:
					// X手の間、敵の攻撃が発動前に、Y%回復する
					
					turnNum				= (int)mitamaSkill.effect_x;
					percentage1			= mitamaSkill.effect_y;
					
					NotEditor.Debug.Log(String.Format("敵攻撃X({0})回の間、敵の攻撃が発動した際に、攻撃を行う前に、敵こうげきのY({1})%分、自身を回復する。", 
					                                  turnNum, 
					                                  percentage1));
					
					
					// Same layout as the after-hit recovery, with the before-hit buff type.
					specialMitamaUnit.buffManager.addTurnBuff(
						specialMitamaUnit,
						BuffType.BeforeRecoveryByEnemyAttackValue,
						percentage1,
						turnNum,
	                    mitamaSkill.prefab_name
					);
					
					onSpecialComplete();
					
					break;

				case Skill.SpecialAttackTypeId.TeamRepeatRecoveryAfterReceiveDamage:
					// X手の間、敵の攻撃が発動後に、Y%回復
					
					turnNum				= (int)mitamaSkill.effect_x;
					percentage1			= mitamaSkill.effect_y;
					
					NotEditor.Debug.Log(String.Format("敵攻撃X({0})回の間、敵の攻撃を受けた際に、敵こうげきのY({1})%分、味方全体を回復する。", 
					                                  turnNum, 
					                                  percentage1));

					
					// Team version of the after-hit recovery, passing 100f as the last argument
					// like the enemy-down cases.
					specialMitamaUnit.teamManager.addTurnBuff(
						specialMitamaUnit,
						BuffType.AfterRecoveryAllByEnemyAttackValue,
						percentage1,
						turnNum,
						mitamaSkill.prefab_name,
						0f,
						null,
						100f);
					
					onSpecialComplete();
					
					break;
					
				case Skill.SpecialAttackTypeId.TeamRepeatRecoveryBeforeReceiveDamage:
					// X手の間、敵の攻撃が発動前に、Y%回復する
					
					turnNum				= (int)mitamaSkill.effect_x;
					percentage1			= mitamaSkill.effect_y;
					
					NotEditor.Debug.Log(String.Format("敵攻撃X({0})回の間、敵の攻撃が発動した際に、攻撃を行う前に、敵こうげきのY({1})%分、味方全体を回復する。", 
					                                  turnNum, 
					                                  percentage1));
					
					
					// This team-wide recovery type is added through the user's buffManager, with
					// the short argument list.
					specialMitamaUnit.buffManager.addTurnBuff(
						specialMitamaUnit,
						BuffType.BeforeRecoveryAllByEnemyAttackValue,
						percentage1,
						turnNum,
	                    mitamaSkill.prefab_name
					);
					
					onSpecialComplete();
					
					break;

				case Skill.SpecialAttackTypeId.ReviveAndRevive:
					// 発動後、この戦闘中、自分のHPが0になった際に、任意の割合でHPを回復して即座に復活する
					
					percentage1			= mitamaSkill.effect_x;
					
					NotEditor.Debug.Log(String.Format("発動後、この戦闘中、自身のたいりょくが0になった際に、たいりょくX({0})%で復活する。", 
					                                  percentage1));
					
					// A persistent buff takes no turn count, so nothing here sets its length.
					// percentage1 is the revive rate.
					specialMitamaUnit.buffManager.addPersistentBuff(
						specialMitamaUnit,
						BuffType.ReviveSelf,
						percentage1,
	                    mitamaSkill.prefab_name
					);
					
					onSpecialComplete();
					
					break;

				case Skill.SpecialAttackTypeId.SingleReduceHpToTeamHeal:
					// 自身HPを減少させて、味方全体のHPを回復する
					
					percentage1			= mitamaSkill.effect_x;			// 自身の回復減少率
					// effect_y is the team heal percentage. The self cost from effect_x is taken
					// from current HP, not max HP, in the raw-damage call below: 805 current HP at
					// 30 gives 241.5, floored to 241.
					percentage2			= mitamaSkill.effect_y;			// 味方全体の回復系数
					
					NotEditor.Debug.Log(String.Format("自身のたいりょくをX({0})%減少し、味方全体のたいりょくを最大のY({1})%回復する。", 
					                                  percentage1, 
					                                  percentage2));

					// 　自身HP減少を上で行うと、メッセージが不正、回復処理が効かないので注意！
					specialMitamaUnit.receiveRawDamage(Mathf.FloorToInt(specialMitamaUnit.currentHP * percentage1 * 0.01f), mitamaSkill.prefab_name);

	                // Runs after the self damage, with the user passed alongside the rate.
	                specialMitamaUnit.teamManager.healByRate(percentage2, specialMitamaUnit);
                                                                                    						
					onSpecialComplete();
					break;
					
				case Skill.SpecialAttackTypeId.SingleReduceHpToTeamHealAndLevelUp:
					// 自身HPを減少させて、味方全体のHPを回復し、能力値を上昇する
					
					percentage1			= mitamaSkill.effect_x;			// 自身の回復減少率
					percentage2			= mitamaSkill.effect_y;			// 味方全体の回復系数
					// effect_z names the stat and effect_w the number of turns for the buff at the
					// end of this branch.
					buffType			= converIntToLevelBuffType((int)mitamaSkill.effect_z);
					turnNum				= (int)mitamaSkill.effect_w;
					
					NotEditor.Debug.Log(String.Format("自身のたいりょくをX({0})%減少し、味方全体のたいりょくを最大のY({1})%回復し、Z({2})をW({3})手の間1段階上昇させる。", 
					                                  percentage1, 
					                                  percentage2, 
					                                  buffType, 
					                                  turnNum));

				    // 　自身HP減少を上で行うと、メッセージが不正、回復処理が効かないので注意！
				    specialMitamaUnit.receiveRawDamage(Mathf.FloorToInt(specialMitamaUnit.currentHP * percentage1 * 0.01f), null);

                    // Heals the team by percentage2 after the self damage has been applied, as in
                    // the previous case.
                    specialMitamaUnit.teamManager.healByRate(percentage2, specialMitamaUnit);

					// Only the user receives the one-stage buff, through its own buffManager, even
					// though the heal covered the whole team.
					specialMitamaUnit.buffManager.addTurnBuff(
						specialMitamaUnit,
						buffType,
						1,
						turnNum,
	                    mitamaSkill.prefab_name
					);						
						
					onSpecialComplete();

					break;
					
				case Skill.SpecialAttackTypeId.SingleReduceHpToTeamDeadRevive:
					// 自身HPを減少させて、味方全体の戦闘不能者を復活させる。
					
					percentage1			= mitamaSkill.effect_x;			// 自身の回復減少率
					// effect_y is the HP rate given to revived allies. The self cost again uses
					// current HP, floored.
					percentage2			= mitamaSkill.effect_y;
					
					NotEditor.Debug.Log(String.Format("自身のたいりょくをX({0})%減少し、たいりょく0の味方をたいりょくY({1})%で戦闘に復帰させる。", 
					                                  percentage1, 
					                                  percentage2));

				    // 　自身HP減少を上で行うと、メッセージが不正、回復処理が効かないので注意！
				    specialMitamaUnit.receiveRawDamage(Mathf.FloorToInt(specialMitamaUnit.currentHP * percentage1 * 0.01f), mitamaSkill.prefab_name);
				    
					// Revives allies through the team manager only after the self damage has been
					// applied.
					specialMitamaUnit.teamManager.reviveAll(percentage2);
				
                    onSpecialComplete();
					
					break;
				
				default: // あり得るかは別として
					NotEditor.Debug.LogError("指定の必殺技タイプの実装はありません: " + mitamaSkill.type);
					// Completing here keeps the polling loop below from waiting forever on an
					// unknown type.
					onSpecialComplete();
					break;
			}
			

			// Returns at once when the branch completed synchronously. Otherwise it checks once
			// per frame until the attack routine calls onSpecialComplete.
			while(!isSpecialComplete)
			{
				yield return null;
			}
				
			// 反射ダメージ、反射回復が必要なら行う
			if(reflectionDamagePercentage != -1f)
			{
				// Applied only after completion because the total it reads is filled in by the
				// attack's hits.
				this.doReflectionDamage(specialMitamaUnit, reflectionDamagePercentage);
			}
			
			if(reflectionRecoveryPercentage != -1f)
			{
				// Runs after any reflected damage, so a skill that set both values would first
				// damage and then heal.
				this.doReflectionRecovery(specialMitamaUnit, reflectionRecoveryPercentage, isTeamReflection);
			}
				
			// The closing pause happens only when the skill actually ran. The error branch skips
			// it.
			yield return new WaitForSeconds(waitTime);
		}

		
		// 戦闘不能になるユニットの確認
		this.playerTeamManager.confirmDead();
		this.enemyTeamManager.confirmDead();
		
		// 反撃であるかどうかをチェック
		yield return StartCoroutine(AttackManager.Instance.counterAttackIfAvailableCR(specialMitamaUnit.teamManager.opponentTeamManager));

		// A null callback is allowed. The field is read here, at the very end of the sequence.
		if(this.onSpecialAttackCompleteCallback != null)
		{
			this.onSpecialAttackCompleteCallback(specialMitamaUnit);
		}

	}
		
		
	/// <summary>
	/// Makes the user take a share of the total damage dealt during this skill. The total comes
	/// from the opponent team's records, which were cleared when the skill began. For example, 1234
	/// dealt at 10 percent gives 123.4, floored to 123 and applied as raw damage with no effect
	/// prefab.
	/// </summary>
	private void doReflectionDamage(BattleMitamaUnit reflectionTargetMiatama, float reflectionDamagePercentage)
	{
		int collectedDamage = reflectionTargetMiatama.teamManager.opponentTeamManager.collectDealtDamage();
		int damage = Mathf.FloorToInt(collectedDamage * reflectionDamagePercentage * 0.01f);
		NotEditor.Debug.Log(String.Format("与えたダメージ: {0}, 反射ダメージ: {1}", collectedDamage, damage));
		reflectionTargetMiatama.receiveRawDamage(damage, null);
	}
	
	/// <summary>
	/// Uses the same total as doReflectionDamage but turns it into healing. For example, 1234 at 25
	/// percent gives 308.5, floored to 308. The amount goes to the whole team through its manager
	/// when isTeam is true, otherwise to the user alone.
	/// </summary>
	private void doReflectionRecovery(BattleMitamaUnit reflectionTargetMitama, float reflectionRecoveryPercentage, bool isTeam)
	{
		int collectedDamage = reflectionTargetMitama.teamManager.opponentTeamManager.collectDealtDamage();
		int recoveryHp = Mathf.FloorToInt(collectedDamage * reflectionRecoveryPercentage * 0.01f);
		NotEditor.Debug.Log(String.Format("与えたダメージ: {0}, HP回復: {1}", collectedDamage, recoveryHp));
		if(isTeam)
		{
			reflectionTargetMitama.teamManager.heal(recoveryHp);
		}
		else
		{
			reflectionTargetMitama.heal(recoveryHp);
		}
	}

	
	/// <summary>
	/// Maps a stat id from the skill data, through ConstCommon.EffectBuffLevelType, to the matching
	/// stage-change BuffType. Any other value logs an error and returns BuffType.None, which
	/// several callers treat as a reason to skip the buff.
	/// </summary>
	private BuffType converIntToLevelBuffType(int intBuffType)
	{
		BuffType result;
		switch((ConstCommon.EffectBuffLevelType) intBuffType)
		{
			// Listing default first does not matter, because C# matches switch labels by value,
			// not by position.
			default:					NotEditor.Debug.LogError("未実装の能力変動です: " + intBuffType);
										result = BuffType.None;
										break;
			case ConstCommon.EffectBuffLevelType.Attack:					result = BuffType.AttackLevel;			break;			
			case ConstCommon.EffectBuffLevelType.Defence:					result = BuffType.DefenseLevel;			break;			
			case ConstCommon.EffectBuffLevelType.Critical:					result = BuffType.CriticalLevel;		break;			
			case ConstCommon.EffectBuffLevelType.Evasion:					result = BuffType.EvasionLevel;			break;			
			case ConstCommon.EffectBuffLevelType.Speed:					    result = BuffType.SpeedLevel;		 	break;			
		}

		return result;
	}

}
}
