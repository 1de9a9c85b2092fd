/*
 * Finds which living player units have their hidden technique condition met by the pieces on the
 * board, then plays each technique in turn. seekAvailableUrawaza checks every unit's technique
 * definition against the player's pieces and returns one ActiveUrawazaInfo per qualifying unit,
 * holding the matched pieces. doUrawazaIfAvailableCR runs that search, plays the leader's voice
 * once, then runs doUrawazaCR for each result one after another. Each run shows effects on the
 * matched pieces and applies the heal or buff chosen by the technique type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Garberex.Audio;
using Garberex.Battle.Effect;
using Garberex.Battle.Onboard;
using Garberex.Const;
using Garberex.Scene;
using Garberex.Utility;
using Garberex.Utility.NotEditor;
using UnityEngine;
using Debug = Garberex.Utility.NotEditor.Debug;



namespace Garberex.Battle {
	// ------------------------------------------------------------

	public class UrawazaManager : SingletonMonoBehaviour<UrawazaManager> {

		public override void Awake () {
			base.Awake();
		}

		// ================================================================
		// URAWAZA (発動条件を満たしているかを調査する)
		// ================================================================

		public List<ActiveUrawazaInfo> seekAvailableUrawaza () {
			// The result holds at most one entry per unit, in the order of the living unit list;
			// each element of that list is cast to PlayerMitamaUnit by the foreach.
			List<ActiveUrawazaInfo> result = new List<ActiveUrawazaInfo>(8);

			// 盤面上にある駒を取得する.
			Koma[] playerKomaArray = VirtualBoard.Instance.collectPlayerKomas();

			// 自分のみたまリストから生存中のリストを作成する.
			List<BattleMitamaUnit> livingMitamaUnitList = PlayerTeamManager.Instance.collectLivingMitamaUnitList();


			// みたまを１件ずつループして条件を満たしているか調査する.
			foreach (PlayerMitamaUnit mitamaUnit in livingMitamaUnitList) {

				// ウラ技ID 0 はウラ技が付与されていない.
				if (mitamaUnit.urawazaId == 0) {
					continue;
				}

				// 効果と条件を取得する.
				ConstBattle.UrawazaDef urawazaDef;
				// An id missing from UrawazaDefDic is logged and that unit is skipped, rather than
				// failing the whole search.
				if (!ConstBattle.UrawazaDefDic.TryGetValue(mitamaUnit.urawazaId, out urawazaDef)) {
					Debug.LogError("不明なウラ技 ID です: " + mitamaUnit.urawazaId);
					continue;
				}


				// コマ条件が満たされているか確認する.
				List<Koma> targetKomaList = new List<Koma>(8);
				
				// done is set when one required piece type has no match on the board, which
				// disqualifies the unit.
				bool done = false;
				// Every listed type must be matched. An empty komaTypes list qualifies the unit
				// with an empty piece array.
				foreach (KomaType komaType in urawazaDef.komaTypes) {
					
					// 条件とするコマのタイプを準備する. nari の条件は成っているものも加える.
					List<KomaType> targetKomaTypeList = new List<KomaType>(2);
					targetKomaTypeList.Add(komaType);
					// A type that has a promoted form also matches that form, so a promoted piece
					// on the board satisfies the requirement for its base type.
					if (ConstKoma.KomaNariDic.ContainsKey(komaType)) {
						targetKomaTypeList.Add(ConstKoma.KomaNariDic[komaType]);
					}

					// 条件を満たすコマを抜きだしてカウントする.
					var targetQuery = playerKomaArray.Where( playerKoma => targetKomaTypeList.Contains(playerKoma.info.koma_type));

					// Count and AddRange each evaluate the query, and matches for every required
					// type are appended. Two required types with one and two pieces give three; a
					// type listed twice adds its pieces twice.
					if (targetQuery.Count() == 0) {
						done = true;
						break;
					}

					// リストを合成する.
					targetKomaList.AddRange(targetQuery);

				}


				if (done) {
					continue;
				}
				
				// 結果に該当のウラ技を追加する.
				result.Add(new ActiveUrawazaInfo(mitamaUnit, targetKomaList.ToArray(), urawazaDef));
			}
			
			return result;
		}

		public IEnumerator doUrawazaIfAvailableCR () {

			List<ActiveUrawazaInfo> activeUrawazaInfoList = seekAvailableUrawaza();
			// With nothing to run, the coroutine ends at once, with no wait and no voice.
			if (activeUrawazaInfoList.Count == 0) {
				Debug.Log("発動できるウラ技無し");
				yield break;
			}

			// 音声: ウラ技を鳴らす.
			yield return new WaitForSeconds(0.5f);
			// The voice plays once for the whole batch, not once per technique.
			BattleVoiceManager.Instance.play(SceneRoot<BattleScene>.Instance.leaderCharacterId, BattleVoiceManager.VoiceType.ウラ技);

			// 発動!!
			foreach (ActiveUrawazaInfo urawazaKoma in activeUrawazaInfoList) {
				// Techniques run one after another, and each adds at least 0.75 seconds of waits,
				// so two take 1.5 seconds after the first 0.5.
				yield return StartCoroutine(doUrawazaCR(urawazaKoma));
			}
		}

		private IEnumerator doUrawazaCR (ActiveUrawazaInfo activeUrawazaInfo) {
			Debug.Log("発動するウラ技 TypeID: " + activeUrawazaInfo.urawazaDef.urawazaTypeId);

			AudioManager.Instance.playSE("se23_trickskill_invocation");

			// 発動したコマにエフェクトを発生させる.
			foreach (Koma koma in activeUrawazaInfo.komaArray) {
				// One effect is created per matched piece, at that piece's position.
				BattleEffectManager.Instance.createWithFilenameAt("ef_urawaza", koma.transform.position, EffectCategory.Normal);
			}

			// 少しウエイトしてから.
			yield return new WaitForSeconds(0.25f);


			BattleMitamaUnit	mitamaUnit = activeUrawazaInfo.mitamaUnit;



			// ウラ技の種類によって挙動が違う.
			switch(activeUrawazaInfo.urawazaDef.urawazaTypeId) {

				// Self effects act on the unit or its buffManager; team effects go through its
				// teamManager.
				case ConstBattle.UrawazaTypeId.HealSelf:
					Debug.Log("自身のたいりょくを最大の10%回復する");
					mitamaUnit.healByRate(10f);
					break;


				case ConstBattle.UrawazaTypeId.HealTeam:
					Debug.Log("味方全体のたいりょくを最大の5%回復する");
					mitamaUnit.teamManager.healByRate(5f);
					break;


				case ConstBattle.UrawazaTypeId.Critical100SelfOneTurn:
					Debug.Log("自身の今回の攻撃が会心になる");
					// Turn buffs pass a count of 1, while the combo buffs below take no count.
					mitamaUnit.buffManager.addTurnBuff(mitamaUnit, BuffType.CriticalUp, 100f, 1, "ef_status_up");
					break;


				case ConstBattle.UrawazaTypeId.Critical100TeamOneTurn:
					Debug.Log("味方全体の今回の攻撃が会心になる");
					mitamaUnit.teamManager.addTurnBuff(mitamaUnit, BuffType.CriticalUp, 100f, 1, "ef_status_up", 0f, null, 100f);
					break;

				case ConstBattle.UrawazaTypeId.CriticalUp2SelfDuringCombo:
					Debug.Log("自身の会心率を2%上昇させる");
					mitamaUnit.buffManager.addComboBuff(mitamaUnit, BuffType.CriticalUp, 2f, "ef_status_up");
					break;

				case ConstBattle.UrawazaTypeId.CriticalUp10SelfDuringCombo:
					Debug.Log("自身の会心率を10%上昇させる");
					mitamaUnit.buffManager.addComboBuff(mitamaUnit, BuffType.CriticalUp, 10f, "ef_status_up");
					break;


				case ConstBattle.UrawazaTypeId.AttackUp10SelfDuringCombo:
					Debug.Log("自身のこうげきを10%上昇させる");
					mitamaUnit.buffManager.addComboBuff(mitamaUnit, BuffType.AttackUp, 10f, "ef_status_up");
					break;


				case ConstBattle.UrawazaTypeId.AttackUp5TeamDuringCombo:
					Debug.Log("味方全体のこうげきを5%上昇させる");
					mitamaUnit.teamManager.addComboBuff(mitamaUnit, BuffType.AttackUp, 5f, "ef_status_up");
					break;


				// An unknown type id is logged, but the effects and both waits around the switch
				// still run.
				default:
					Debug.LogError("未定義のウラ技 TypeID です: " + activeUrawazaInfo.urawazaDef.urawazaTypeId);
					break;

			}


			// ウエイトして終わる.
			yield return new WaitForSeconds(0.5f);
		}
		
		// ------------------------------------------------------------

		public class ActiveUrawazaInfo {

			/// <summary>
			/// Setters are private, so only this constructor sets the unit, the matched pieces and
			/// the definition.
			/// </summary>
			public ActiveUrawazaInfo (PlayerMitamaUnit mitamaUnit, Koma[] komaArray, ConstBattle.UrawazaDef urawazaDef) {
				this.mitamaUnit = mitamaUnit;
				this.komaArray = komaArray;
				this.urawazaDef = urawazaDef;
			}
			
			public PlayerMitamaUnit		mitamaUnit			{ get; private set; }
			public Koma[]				komaArray			{ get; private set; }
			public ConstBattle.UrawazaDef urawazaDef		{ get; private set; }
			
		}

		// ------------------------------------------------------------

	}

	// ------------------------------------------------------------

}
