/*
 * Represents one player party member during battle. It serves stats and HP from the member info
 * and the shared status object, and keeps two special-move cooldown counters in that status. It
 * pushes their state to two gauge components and runs the tap, ready pulse, damage shake, attack
 * lunge and turn-end pop animations. init must run before Update or any counter method, because
 * they read info, status and buffManager set there. The team manager lowers counters each turn
 * through decreaseCounter, and specialAttackActivated puts a slot back to its full cooldown.
 */
using System.Collections;
using System.Collections.Generic; // List<T>
using UnityEngine;

using Garberex.Audio;
using Garberex.Const;
using static Garberex.Connection.Model.Common.Party;
using Garberex.Scene;
using Garberex.Utility;
using Debug = Garberex.Utility.NotEditor.Debug;
using DG.Tweening;

namespace Garberex.Battle
{
	/// <summary>
	/// プレイヤーのパーティのみたま.
	/// バトル中のキャラだけね.
	/// </summary>
	public class PlayerMitamaUnit : BattleMitamaUnit
	{
		[SerializeField] private UISprite mitamaFrame;
		[SerializeField] private UISprite attrIcon;
		[SerializeField] private UITexture mitamaFace;
		[SerializeField] private UIProgressBar lifeBar;
		[SerializeField] public PlayerMitamaSpecialGauge specialGauge1;
		[SerializeField] public PlayerMitamaSpecialGauge specialGauge2;

		[SerializeField] private UISprite kizetuMask;

		[SerializeField] private TweenScale tweenScale;

		[SerializeField]
		private Garberex.Battle.UI.SpecialAttackDialog specialAttackDialog;

		public Member info; // MitamaTeamInfoのMember
		/// <summary>
		/// Shared status object: HP, counters and buffs written here stay in it, which is what lets
		/// init with isResume keep earlier values.
		/// </summary>
		public Model.MitamaUnitStatus status;
		private bool isSpecialButtonEnabled;
		
		/// <summary>
		/// 突撃からの帰還中なら真.
		/// </summary>
		private bool isReturning;

		/// <summary>
		/// Marks slots used since the last counted decreaseCounter; while a flag is set, the ready
		/// pulse ignores that slot even if its counter is 0.
		/// </summary>
		public bool[] activatedSpecialSlotArray = new bool[2];
		/// <summary>
		/// When false, decreaseCounter changes nothing and returns false.
		/// </summary>
		private bool isSpecialCounterEnabled = true;
		
		/// <summary>
		/// みたま名前.
		/// </summary>
		public override string mitamaName
		{
			get
			{
				return this.info.mitama.mitama.name;
			}
		}

		/// <summary>
		/// 現在のHP.
		/// </summary>
		public override int currentHP
		{
			get
			{
				return this.status.currentHP;
			}
			protected set
			{
				this.status.currentHP = value;
			}
		}

		/// <summary>
		/// 最大HP.
		/// </summary>
		public override int maxHP
		{
			get
			{
				return this.status.maxHP;
			}
			protected set
			{
				this.status.maxHP = value;
			}
		}

		/// <summary>
		/// 素の攻撃力. <see cref="Model.Battle.Mitama"/>の ATTACK.
		/// </summary>
		public override int rawAttack
		{
			get
			{
				return this.info.mitama.status.attack;
			}
		}

		/// <summary>
		/// 素の防御力. <see cref="Model.Battle.Mitama"/>の DEFENSE.
		/// </summary>
		public override int rawDefense
		{
			get
			{
				return this.info.mitama.status.defense;
			}
		}

		/// <summary>
		/// 素の回避率. <see cref="Model.Battle.Mitama"/>の EVASION.
		/// </summary>
		public override float rawEvasion
		{
			get
			{
				return this.info.mitama.status.evasion;
			}
		}

		/// <summary>
		/// 素のクリティカル率. <see cref="Model.Battle.Mitama"/>の CRITICAL.
		/// </summary>
		public override float rawCritical
		{
			get
			{
				return this.info.mitama.status.critical;
			}
		}

		/// <summary>
		/// 素のスピード. <see cref="Model.Battle.Mitama"/>の SPEED.
		/// </summary>
		public override int rawSpeed
		{
			get
			{
				return this.info.mitama.status.speed;
			}
		}		

		/// <summary>
		/// 属性.
		/// </summary>
		public override ConstCommon.AttrType attr
		{
			get
			{
				return this.info.mitama.mitama.attr;
			}
		}

		/// <summary>
		/// うらわざID. 0の未設定もあり得る.
		/// </summary>
		public int urawazaId
		{
			get
			{
				return this.info.mitama.mitama.side_skill_id;
			}
		}

		/// <summary>
		/// 必殺技1のMAXクールダウン.
		/// </summary>
		private int maxSpecialCounter1
		{
			get
			{
				// A missing skill or non-positive cool_turn yields -1. updateGauge hides the gauge
				// for any max of 0 or below, and decreaseCounter never lowers a counter that is
				// not above 0.
				if(this.info.mitama.skill1 == null || this.info.mitama.skill1.cool_turn <= 0)
				{
					return -1; // ゲージ非表示用
				}

				int defaultClearDown = this.info.mitama.skill1.cool_turn;
				// Reduction buffs are summed, rounded and subtracted, with a floor of 1: cool_turn
				// 5 with a summed buff of 2.4 gives 5 - 2 = 3, and a buff of 6 gives max(1, -1) =
				// 1.
				int clearDown = Mathf.Max(
					1,
					defaultClearDown - Mathf.RoundToInt(this.buffManager.calcSummedBuffValue(BuffType.ReduceSpecialCounter))
				);
				
				Debug.Log(
				string.Format("必殺技クールダウン1 元: {0}, 変化後: {1}", defaultClearDown, clearDown)
				);

				return clearDown;
			}
		}

		/// <summary>
		/// 必殺技2のMAXクールダウン.
		/// </summary>
		private int maxSpecialCounter2
		{
			get
			{
				if(this.info.mitama.skill2 == null || this.info.mitama.skill2.cool_turn <= 0)
				{
					return -1;
				}

				int defaultClearDown = this.info.mitama.skill2.cool_turn;
				// Same reduction and floor as slot 1, applied to skill2.
				int clearDown = Mathf.Max(
					1,
					defaultClearDown - Mathf.RoundToInt(this.buffManager.calcSummedBuffValue(BuffType.ReduceSpecialCounter))
				);
				
				Debug.Log(
				string.Format("必殺技クールダウン2 元: {0}, 変化後: {1}", defaultClearDown, clearDown)
				);

				return clearDown;
			}
		}
		
		/// <summary>
		/// 現在の必殺技カウンター.
		/// </summary>
		public int getCurrentSpecialCounter(int num)
		{
			// A counter of 0 means the slot is ready; slot numbers other than 0 and 1 log an error
			// and get 99.
			switch(num)
			{
				case 0:
					return this.status.currentSpecialCounter1;
		
				case 1:
					return this.status.currentSpecialCounter2;
			}
			
			Debug.LogError("不明な必殺技選択番号です: " + num);
			return 99;
		}

		/// <summary>
		/// MAXの必殺技カウンター.
		/// </summary>
		public int getMaxSpecialCounter(int num)
		{
			switch(num)
			{
				case 0:
					return this.maxSpecialCounter1;
		
				case 1:
					return this.maxSpecialCounter2;
			}
			
			Debug.LogError("不明な必殺技選択番号です: " + num);
			return 99;
		}

		private void Awake()
		{
			// World position captured before any attack moves; returnToOriginalPos uses it as the
			// target.
			this.originalGlobalPos = this.transform.position;
		}

		/// <summary>
		/// NOTE: リザルト演出で使われるとは想便していない.
		/// </summary>
		public void init(Member memberInfo, Model.MitamaUnitStatus mitamaUnitStatus, int posNum, bool isResume, float attackBoostMultiplier)
		{
			this.info = memberInfo;
			this.status = mitamaUnitStatus;
			// A new BuffManager's list is stored back into status so a later resume passes it in
			// again. buffManager must exist before the max counter getters below run, since they
			// read it.
			if(this.status.buffList == null){
				this.buffManager = new BuffManager(this, null);
				this.status.buffList = this.buffManager.currentBuffList;
			}else{
				this.buffManager = new BuffManager(this, this.status.buffList);
			}
			this.posNum = posNum;
			this.attackBoostMultiplier = attackBoostMultiplier;
			
			// On resume, the HP and counters already in status are kept. Otherwise HP is filled
			// from base stats and each counter starts at its full cooldown, or -1 for a slot
			// without a usable skill.
			if(!isResume)
			{
				this.status.maxHP = this.status.currentHP = this.info.mitama.status.hp;

				// 開始時は MAX状態 から始める
				this.status.currentSpecialCounter1 = this.getMaxSpecialCounter(0);
				this.status.currentSpecialCounter2 = this.getMaxSpecialCounter(1);
			}

			this.updateSpecialCounterGauge();
			
			this.isPlayer = true;
			this.isDead = false;

			this.teamManager = PlayerTeamManager.Instance;

			this.updateFrame();
			this.kizetuMask.gameObject.SetActive(false);
			
			this.buffIconsCtrl.init(this);
		}

		/// <summary>
		/// フレーム画像の更新
		/// </summary>
		private void updateFrame()
		{
			if(ConstBattle.MitamaAttrFrameDic.ContainsKey(this.info.mitama.mitama.attr))
			{
				this.mitamaFrame.spriteName = ConstBattle.MitamaAttrFrameDic[this.info.mitama.mitama.attr];
			}
			else
			{
				Debug.LogError("不明な属性です: " + this.info.mitama.mitama.attr);
			}

			this.updateAttrIcon();
		}

		private void updateAttrIcon()
		{
			if(ConstBattle.MitamaAttrIconDic.ContainsKey(this.info.mitama.mitama.attr))
			{
				string name = ConstBattle.MitamaAttrIconDic[this.info.mitama.mitama.attr];
				// Width and height are copied from the atlas sprite only when the name changes.
				if(this.attrIcon.spriteName != name)
				{
					this.attrIcon.spriteName = name;
					var data = this.attrIcon.atlas.GetSprite(name);
					this.attrIcon.width = data.width;
					this.attrIcon.height = data.height;
				}

				this.attrIcon.gameObject.SetActive(true);
			}
			else
			{
				Debug.LogError("不明な属性です: " + this.info.mitama.mitama.attr);
				this.attrIcon.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// バトル開始時の顔デカ立ち絵表示の際に使われる情報なんだけども.
		/// </summary>
		public void setFaceTexture(Texture texture)
		{
			this.mitamaFace.mainTexture = texture;
		}

		private void Update()
		{
			if(this.status == null)
			{
				return;
			}

			this.updateLifebar();
		}

		/// <summary>
		/// プレイヤーユニットが必ず持っている ライフバー更新処理.
		/// </summary>
		private void updateLifebar()
		{
			// Skipped when max HP is 0 or less, so the bar never gets a ratio with a zero or
			// negative divisor.
			if(this.status.maxHP <= 0)
			{
				return;
			}

			// For example, currentHP 30 and maxHP 120 give 0.25.
			this.lifeBar.value = (float)this.status.currentHP / (float)this.status.maxHP;
		}

		/// <summary>
		/// 必殺技を発動した.
		/// </summary>
		public void specialAttackActivated(int slotNo)
		{
			// Setting the flag keeps startSpecialPresentationIfAvailable from pulsing for this
			// slot until the next counted decreaseCounter clears it; putting the counter back to
			// max restarts the cooldown.
			this.activatedSpecialSlotArray[slotNo] = true;
			switch(slotNo)
			{
				case 0:
					// クールダウンは必殺技まで進める
					this.status.currentSpecialCounter1 = this.getMaxSpecialCounter(slotNo);
					break;
				
				case 1:
					// クールダウンは必殺技まで進める
					this.status.currentSpecialCounter2 = this.getMaxSpecialCounter(slotNo);
					break;
				
				default:
					Debug.LogError("不明な必殺技スロット番号です: " + slotNo);
					break;
			}

			this.updateSpecialCounterGauge();
		}

		/// <summary>
		/// 必殺技MaxのCDが変更された際.
		/// </summary>
		public void updateSpecilCounterForAfterBuff()
		{
			// CDを短くするならMAX値に近づける
			this.status.currentSpecialCounter1 = Mathf.Min(
				this.status.currentSpecialCounter1,
				this.getMaxSpecialCounter(0)
			);
			// Clamping only lowers a counter: current 4 with a new max of 3 becomes 3, while a
			// larger new max leaves it unchanged. A slot whose max is -1 is clamped to at most -1,
			// so its gauge stays hidden.
			this.status.currentSpecialCounter2 = Mathf.Min(
				this.status.currentSpecialCounter2,
				this.getMaxSpecialCounter(1)
			);

			this.updateSpecialCounterGauge();
		}
		
		/// <summary>
		/// 必殺技ゲージの更新.
		/// NOTE: ゲージは, <see cref="updateSpecialCounterGauge"/> によって表示状態が決まります.
		/// </summary>
		public void updateSpecialCounterGauge()
		{
			// 2つの必殺技カウンターの値を参照してゲージの表示を変える
			this.specialGauge1.updateGauge();
			// Each gauge reads its values back from this unit through getMaxSpecialCounter and
			// getCurrentSpecialCounter.
			this.specialGauge2.updateGauge();
		}
		
		/// <summary>
		/// 必殺技カウンターの有効化.
		/// </summary>
		/// <remarks>
		/// オート中は必殺技は使えないはず.
		/// </remarks>
		public void enableSpecialCounter(bool enable, int decreaseNum = 0) // 有効状態にするタイミングならカウンターを減らす
		{
			// The flag is set before decreaseCounter runs, so enabling is not blocked by the
			// earlier disabled state. With the default decreaseNum of 0 the counters keep their
			// values, but activation flags are cleared and updateGauge shows every gauge whose max
			// is positive again.
			this.isSpecialCounterEnabled = enable;

			if(enable)
			{
				this.decreaseCounter(decreaseNum);
			}
			else if(!enable)
			{
				// Hidden gauges reappear on the next updateGauge call that finds a positive max.
				this.specialGauge1.gameObject.SetActive(false);
				this.specialGauge2.gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// 必殺技カウンターを減らす.
		/// </summary>
		public bool decreaseCounter(int decreaseNum = 1)
		{
			// このキャラのカウンターを1減らす
			if(!this.isSpecialCounterEnabled)
			{
				return false; // オート中とか？
			}

			bool isChanged = false; // クールタイム状態になったら真
			
			// Only counters above 0 are lowered, so a ready slot at 0 or a missing slot at -1 is
			// left alone. Overshoot is clamped: 2 minus 3 gives -1, which is stored as 0, and the
			// call returns true because that slot reached 0 in this call.
			if(this.status.currentSpecialCounter1 > 0)
			{
				this.status.currentSpecialCounter1 -= decreaseNum;
				if(this.status.currentSpecialCounter1 <= 0)
				{
					this.status.currentSpecialCounter1 = 0;
					isChanged = true |  isChanged; // trueで上書き
				}
			}

			if(this.status.currentSpecialCounter2 > 0)
			{
				this.status.currentSpecialCounter2 -= decreaseNum;
				if(this.status.currentSpecialCounter2 <= 0)
				{
					this.status.currentSpecialCounter2 = 0;
					isChanged = true |  isChanged;
				}
			}
			
			// 必殺技が発動したならフラグを元に戻しておく
			for (int i = 0, l = this.activatedSpecialSlotArray.Length; i < l; i++)
			{
				// Every slot's flag is cleared on each counted decrease, so a slot used earlier
				// can pulse again once its counter is back at 0.
				if (this.activatedSpecialSlotArray[i])
				{
					this.activatedSpecialSlotArray[i] = false;
				}
			}

			this.updateSpecialCounterGauge();

			return isChanged;
		}

		/// <summary>
		/// みたまタグ押された.
		/// 他のキャラは、みたまの情報表示.
		/// 自分なら、次のターンの必殺技出す.
		/// </summary>
		public void onClickHandler()
		{
			// Any drag in progress is cancelled first, even when the tap then does nothing.
			Garberex.Battle.Onboard.Koma.CancelIfDragging();
			if(this.isDead)
			{
				Debug.Log("死んでます");
				return; // 死んでる時何も出来ない
			}

			if(this.info.mitama.skill1 == null && this.info.mitama.skill2 == null)
			{
				Debug.Log("必殺技持ってないです");
				return; // 持ってないのなら、ダメです
			}
			
			// 試しに、メニューボタンUIを出してみる
			if(this.isSpecialButtonEnabled)
			{
				// The dialog opens only while special buttons are enabled. The tutorial indicator
				// below is hidden either way, once the unit is alive and has a skill.
				this.specialAttackDialog.open(this);
			}
			if(BattleScene.Instance.isTutorial)
			{
				BattleTutorialManager.Instance.hideIndicatorForSpecial();
			}
		}

		/// <summary>
		/// UIロック中とかならUIボタン用の演出出さないとか.
		/// ロックするならフレーム演出止める.
		/// </summary>
		public void setSpecialButtonEnabled(bool enabled)
		{
			if(enabled)
			{
				startSpecialPresentationIfAvailable();
			}
			else
			{
				stopSpecialPresentation();
			}

			// Stored after the presentation change; onClickHandler reads it to decide whether to
			// open the dialog.
			this.isSpecialButtonEnabled = enabled;
		}

		public void startSpecialPresentationIfAvailable()
		{
			// Pulses when the unit is alive and at least one slot is at 0 without having been used
			// since the last counted decrease; otherwise any pulse is stopped.
			if(!this.isDead && ((this.status.currentSpecialCounter1 == 0 && !this.activatedSpecialSlotArray[0]) || (this.status.currentSpecialCounter2 == 0 && !this.activatedSpecialSlotArray[1])))
			{
				this.tweenScale.enabled = true;
				this.tweenScale.PlayForward();
				this.tweenScale.ResetToBeginning();
			}
			else
			{
				this.stopSpecialPresentation();
			}
		}

		public void stopSpecialPresentation()
		{
			this.tweenScale.enabled = false;
			// Disabling the tween leaves the scale wherever it stopped, so it is set back to 1
			// here.
			this.gameObject.transform.localScale = Vector3.one;
		}

		/// <summary>
		/// 揺れる.
		/// <see cref="BattleMitamaUnit.receiveAttackCR(AttackInfo PlayerTeamManager defenserTeam)"/>から呼ばれます.
		/// </summary>
		/// <remarks>
		/// みたま画像が縦揺れするのは困るので、みたまフレーム画像を使ってる.
		/// </remarks>
		public override void doDamageShake()
		{
			// Only the x strength is non-zero, so the frame shakes sideways: 0.2 seconds, 64
			// units, vibrato 100.
			this.mitamaFrame.transform.DOShakePosition(
				0.2f, /* duration */
				new Vector3(64, 0, 0),
				100,
				90f, /* randomness */
				false /* snapping */
			);
		}

		protected override void startAttack()
		{
			Vector3 to =
				this.targetUnit.transform.position -
				this.transform.position;
			// Lunges 20% of the way toward the target. From (0, 0) toward a target at (100, 50)
			// the unit moves to (20, 10) in 0.25 seconds, then hitEnemy runs.
			Vector3 gotta = this.transform.position + (to * 0.2f);

			this.transform.DOMove(gotta, 0.25f).SetEase(Ease.InBack).OnComplete(hitEnemy);
		}

		private void hitEnemy()
		{
			this.StartCoroutine(this.hitEnemyCR());
		}

		/// <summary>
		/// 突撃から敵にダメージ与えるまでの処理と帰還.
		/// </summary>
		private IEnumerator hitEnemyCR()
		{
			// The return tween starts before the target's damage coroutine, so both run at the
			// same time.
			this.returnToOriginalPos();
			yield return this.StartCoroutine(targetUnit.receiveAttackCR(attackInfo, null));

			this.isAttacking = false; // com: チーム戦で同時演出する時に、この人が担当者じゃなくなるお
			
			// Completion waits until the return tween clears isReturning, so the callback fires
			// only after both the damage and the return are done.
			while(this.isReturning)
			{
				yield return null;
			}				
			this.onAttackCompleted();
		}

		/// <summary>
		/// 元の位置まで帰る.
		/// </summary>
		private void returnToOriginalPos()
		{
			this.isReturning = true; // 次の人に移る前に待ってもらいたいので、ボス位置に戻ったタイミングで次の人にいって欲しい
			// Goes back to the world position captured in Awake, over the same 0.25 seconds as the
			// lunge.
			this.transform.DOMove(
				this.originalGlobalPos, 0.25f // 直線距離で同じなら同じ時間
			)
			.SetEase(Ease.OutCubic)
			.OnComplete(() => { this.isReturning = false; })
			;
		}

		/// <summary>
		/// 攻撃完了時の処理.
		/// </summary>
		private void onAttackCompleted()
		{
			// isMoving is cleared before the callback runs, so the callback sees the unit as idle.
			this.isMoving = false;
			if(this.onAttackCompletedCallback != null)
			{
				this.onAttackCompletedCallback();
			}
		}
		
		/// <summary>
		/// Death shows the faint mask and stops the ready pulse; didRevive only hides the mask and
		/// leaves the pulse to the next startSpecialPresentationIfAvailable call.
		/// </summary>
		protected override void vanish()
		{
			// 死にマークだすよ
			this.kizetuMask.gameObject.SetActive(true);
			this.stopSpecialPresentation(); // 必殺技みせない
		}

		protected override void didRevive()
		{
			this.kizetuMask.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// ターン終了的な.
		/// </summary>
		public void jump(float duration)
		{
			// A jump still in progress is only logged, and the new one runs anyway.
			if (this.isMoving)
			{
				Debug.Log("アニメーション中なのでスキップします");
			}

			this.isMoving = true;
			// 置いとかないと、次押した時に重なってた処理が全てスキップされて
			// 元の位置に戻ってから変な動きをする
			this.mitamaFrame.transform.DOComplete();
			// The frame pops to 1.1 and eases back to 1 over duration, and isMoving is cleared
			// when it finishes.
			const float jumpScale = 1.1f;
			this.mitamaFrame.transform.localScale = new Vector3(jumpScale, jumpScale, jumpScale);
			this.mitamaFrame.transform.DOScale(1f, duration).SetEase(Ease.OutCubic).OnComplete(
			() =>
			{
				// アニメーション完了フラグ立てて完了
				this.isMoving = false;
			});
		}
	}
}
