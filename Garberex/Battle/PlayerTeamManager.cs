/*
 * Runs the four player units as one team. It slides the whole panel in and out of view,
 * initialises each unit and the team buff list, and loads face textures. It forwards turn-level
 * operations to every unit: counter decrease, cooldown clamping, readiness and UI enabling. It
 * also answers team-wide questions such as whether all units are down, the summed speed, the speed
 * level and which units are dead. Awake copies the serialized player units into the base
 * mitamaUnitArray, which most of these methods iterate.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Garberex.Audio;
using Garberex.Const;
using Garberex.Scene;
using Garberex.Utility;
using Debug = Garberex.Utility.NotEditor.Debug; // Debug
using DG.Tweening;
using Model = Garberex.Battle.Model;
using Connection = Garberex.Connection;
using static Garberex.Connection.Model.Common.Party;

namespace Garberex.Battle
{
	/// <summary>
	/// プレイヤー4チーム方.
	/// </summary>
	public class PlayerTeamManager : MitamaTeamManagerGeneric<PlayerTeamManager>
	{
		[SerializeField] private PlayerMitamaUnit[] playerMitamaUnitArray; // プレイヤーみたま

		// Lean想定: PlayerのPositionはIncomingのアニメーションで動かしたまま再利用されずに
		// 別のシーンにいきます.
		private Vector3 originalPos;
		private Vector3 incomingPos;

		public override void Awake()
		{
			base.Awake();
			// The off-screen position is the original plus 1080 on x. resetPosToIncoming, incoming
			// and outgoing move the panel between these two points.
			this.originalPos = this.transform.localPosition;
			this.incomingPos = this.originalPos;

			// HACK: シーンを行き来する時にローカルポジションの変更を残さないように、...
			this.incomingPos.x += 1080; // 引いて Canvasの外まで

			// このメソッド呼ぶ前に, PlayerMitamaUnitに originalPositionの値入れないから,
			// この中でやろうとしたらダメでした.
			// アタッカーに入ってきた時の & PlayerMitamaUnit の最初の位置を1080引いてましょ
			this.mitamaUnitArray = this.playerMitamaUnitArray;
		}

		public void resetPosToIncoming()
		{
			this.transform.localPosition = this.incomingPos;
			// Stays inactive until incoming turns the object back on.
			this.gameObject.SetActive(false);
		}

		public void incoming(float duration)
		{
			this.gameObject.SetActive(true);
			// The third argument turns on snapping, so the slide lands on whole-unit positions.
			this.transform.DOLocalMove(
				this.originalPos, duration, true
			).SetEase(
				Ease.OutCubic
			);
		}

		public void outgoing(float duration)
		{
			this.transform.DOLocalMove(
				this.incomingPos, duration, true
			).SetEase(
				Ease.OutCubic
			)
			.OnComplete(
				() => { this.gameObject.SetActive(false); }
			);
		}

		/// <summary>
		/// 使われるかもねのやつ... # hush
		/// </summary>
		/// <param name="memberInfoArray">Member info.</param>
		public void init(Member[] memberInfoArray, Model.MitamaUnitStatus[] mitamaUnitStatusArray, bool isResume, float attackBoostMultiplier)
		{
			// A count other than 4 is only logged. The loop still runs over memberInfoArray, so
			// playerMitamaUnitArray and mitamaUnitStatusArray must be at least that long.
			if (memberInfoArray.Length != 4)
			{
				Debug.LogError("パーティ情報が4人分ありません: " + memberInfoArray.Length);
			}

			for (int i = 0, l = memberInfoArray.Length; i < l; i++)
			{
				// The array index becomes the unit's position number.
				this.playerMitamaUnitArray[i].init(memberInfoArray[i], mitamaUnitStatusArray[i], i, isResume, attackBoostMultiplier);
			}

			/* 新規登録 */
			this.buffManager = new BuffManager(null, SceneRoot<BattleScene>.Instance.battleSceneStatus.playerTeamBuffList);
			// When the scene status has no team buff list, the new manager's list is stored there
			// so later inits pass it in.
			if(SceneRoot<BattleScene>.Instance.battleSceneStatus.playerTeamBuffList == null){
				SceneRoot<BattleScene>.Instance.battleSceneStatus.playerTeamBuffList = this.buffManager.currentBuffList;
			}
		}
		
		/// <summary>
		/// プレイヤーみたまは顔デカ立ち絵を画像から読み込んでます（2018/01/17現在）
		/// </summary>
		public IEnumerator loadMitamaIconTextures()
		{
			// Collects distinct, non-empty asset ids: ids A, A, B and an empty one give [A, B]. If
			// none remain, the fixed id 2001 is requested instead.
			List<string> assetIdList = new List<string>(4);
			foreach (PlayerMitamaUnit mitamaUnit in this.playerMitamaUnitArray)
			{
				string assetId = mitamaUnit.info.mitama.mitama.asset_id;
				if (string.IsNullOrEmpty(assetId))
				{
					Debug.LogError("プレイヤーみたまの asset_id が設定されていません: " + mitamaUnit.info.mitama.mitama.name);
					continue;
				}

				if (assetIdList.Contains(assetId) == false)
				{
					assetIdList.Add(assetId); // 重複追加はダメなので
				}
			}

			if (assetIdList.Count == 0)
			{
				Debug.LogError(
					"プレイヤーみたまの asset_id が一つも設定されていないので 2001 を読んでおきます"
				);
				assetIdList.Add("2001");
			}

			Dictionary<string, Texture> iconTextureDic = new Dictionary<string, Texture>();
			yield return StartCoroutine(
				AssetBundleManager.Instance.loadAssetsCR<Texture>(
					"mitama/battle.unity3d",
					assetIdList.ToArray(),
					iconTextureDic
				)
			);

			// If nothing loaded, the loop is skipped and no face texture is set.
			if (iconTextureDic.Count == 0)
			{
				Debug.LogError("プレイヤーみたまアイコンを読み込めませんでした");
				yield break;
			}

			foreach (PlayerMitamaUnit mitamaUnit in this.playerMitamaUnitArray)
			{
				string assetId = mitamaUnit.info.mitama.mitama.asset_id;
				Texture texture = null;
				// Units with no matching texture fall back to the first dictionary entry.
				if (string.IsNullOrEmpty(assetId) || !iconTextureDic.ContainsKey(assetId))
				{
					Debug.LogWarning("対応するみたまアイコンが無いため先頭要素を使います");
					texture = iconTextureDic.First().Value;
				}
				else
				{
					texture = iconTextureDic[assetId];
				}

				mitamaUnit.setFaceTexture(texture);
			}
		}

		/// <summary>
		/// 全滅したかどうか返す.
		/// </summary>
		/// <returns><c>true</c>, if mitamas defeated was checked, <c>false</c> otherwise.</returns>
		public bool checkIfMitamasDefeated()
		{
			// True only if every unit has 0 HP or less; an empty array also yields true.
			foreach (PlayerMitamaUnit mitamaUnit in this.mitamaUnitArray)
			{
				// 戦闘不能でないみたまがいたら、全滅はしていない
				if (mitamaUnit.status.currentHP > 0)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// 必殺技カウンターの有効化.
		/// </summary>
		/// <remarks>
		/// オート中は必殺技は使えないはず.
		/// </remarks>
		public void enableSpecialCounter(bool enable, int descreaseNum = 0) // 有効状態にするタイミングならカウンターを減らす
		{
			foreach (PlayerMitamaUnit unit in this.mitamaUnitArray)
			{
				unit.enableSpecialCounter(enable, descreaseNum);
			}
		}

		/// <summary>
		/// 必殺技カウンターを減らすメソッド.
		/// </summary>
		/// <remarks>クールタイム状態になるみたまがいたらSE出す </remarks>
		public void decreaseSpecialCounter(int decreaseNum = 1)
		{
			bool isChanged = false;
			foreach (PlayerMitamaUnit unit in this.mitamaUnitArray)
			{
				// The unit call comes first so every unit is lowered. With isChanged first, ||
				// would skip the remaining units once one returned true. The sound plays once for
				// the whole team.
				isChanged =	unit.decreaseCounter(decreaseNum) || isChanged;
			}

			if(isChanged)
			{
				AudioManager.Instance.playSE("se20_deathclowskill_suggestion");
			}
		}

		public void updateSpecialCounterForAfterBuff()
		{
			foreach (PlayerMitamaUnit unit in this.mitamaUnitArray)
			{
				unit.updateSpecilCounterForAfterBuff();
			}
		}

		/// <summary>
		/// プレイヤーパーティの全ての必殺技を撃てる状態にする.
		/// </summary>
		public void maximizeSpecialCounter()
		{
			foreach (PlayerMitamaUnit unit in this.mitamaUnitArray)
			{
				// Only slots with a positive max are set to 0, the ready state. Slots without a
				// skill keep -1, so their gauges stay hidden.
				if(unit.getMaxSpecialCounter(0) > 0)
				{
					unit.status.currentSpecialCounter1 = 0;
				}
				if(unit.getMaxSpecialCounter(1) > 0)
				{
					unit.status.currentSpecialCounter2 = 0;
				}

				unit.updateSpecialCounterGauge();
			}
		}

		/// <summary>
		/// 各みたまのすばやさを合計.
		/// </summary>
		public int sumUpSpeed()
		{
			int sum = 0;
			foreach (PlayerMitamaUnit unit in this.mitamaUnitArray)
			{
				sum += unit.speed;
			}
			return sum;
		}

		/// <summary>
		/// すばやさレベルを計算.
		/// </summary>
		public int calcSpeedLevel()
		{
			int sum = this.sumUpSpeed();
			int speedLevel = 0;
			// The level is the first index whose threshold is at least the sum, or the array
			// length if the sum exceeds them all. With thresholds 100, 200 and 300, a sum of 150
			// gives 1 and a sum of 350 gives 3.
			for(;speedLevel<ConstBattle.SpeedLevelDefArray.Length;speedLevel++)
			{
				if(sum <= ConstBattle.SpeedLevelDefArray[speedLevel])
				{
					break; // 合計すばやさが基準以下の時
				}
			}
			if(speedLevel < 0)
			{
				Debug.LogError("すばやさレベルがおかしい: " + speedLevel);
				speedLevel = 0;
			}
			Debug.Log("すばやさレベル: " + speedLevel);
			return speedLevel;
		}
	
		/// <summary>
		/// UIのロック.
		/// </summary>
		/// <remarks>
		/// バトル切り上げと、必殺技とのダイアログ.
		/// </remarks>
		public void setUiEnabled(bool enabled)
		{
			foreach (PlayerMitamaUnit unit in this.mitamaUnitArray)
			{
				unit.setSpecialButtonEnabled(enabled);
			}
		}

		/// <summary>
		/// 攻撃対象探しメソッド.
		/// </summary>
		public override BattleMitamaUnit seekAttackTarget(BattleMitamaUnit attackerUnit)
		{
			// Target selection is handed to the opponent, which is cast to EnemyTeamManager.
			return ((EnemyTeamManager)this.opponentTeamManager).seekMitamaAttackingTarget(attackerUnit);
		}

		/// <summary>
		/// やられたみたまの id を集める.
		/// </summary>
		public int[] collectDeadMitamaIdArray()
		{
			List<int> deadMitamaIdList = new List<int>();
			List<BattleMitamaUnit> deadMitamaUnitList = this.collectDeadMitamaUnitList();

			// Each dead unit is cast to PlayerMitamaUnit, and its member's mitama id is collected.
			foreach (PlayerMitamaUnit playerMitamaUnit in deadMitamaUnitList)
			{
				deadMitamaIdList.Add(playerMitamaUnit.info.mitama.id);
			}

			return deadMitamaIdList.ToArray();
		}
	}
}
