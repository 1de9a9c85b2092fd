/*
 * Counts down a battle time limit on unscaled time and shows it as four digit labels and stacked
 * progress gauges, one per SpeedType period. reset adds the bonus times to the limit, splits it
 * into consecutive periods from ConstBattle.SpeedTimeDefArray and redraws the display. start, stop
 * and resume then run the clock, with paused spans subtracted. Update recomputes elapsed time each
 * frame; at the limit it stops, calls the time-up callback and sets isTimeUp. getSpeedType maps
 * elapsed time to the current period, which also picks the digit colour, and switchBuffIcon swaps
 * gauge sprites while the player team has a time-bonus buff.
 */
using UnityEngine;
using Garberex.Utility;
using DG.Tweening;
using Debug = Garberex.Utility.NotEditor.Debug;
using Garberex.Const;
using System;
using System.Collections.Generic;
using Garberex.Utility.Delegate;
using SpeedType = Garberex.Const.ConstBattle.SpeedType;

namespace Garberex.Battle
{
	public class BattleTimer : SingletonMonoBehaviour<BattleTimer>
	{
		/// <summary>
		/// switchBuffIcon indexes both name arrays by gauge, so there can be no more gauges than
		/// the three buff sprite names.
		/// </summary>
		private string[] gaugeNormalSpriteNames;
		private string[] gaugeBuffSpriteNames = new string[] { "speedbuff_b", "speedbuff_y", "speedbuff_r" };
		private UISprite[] gaugeSpriteArray;

		[SerializeField]
		private GameObject timerBuffObject;

		public bool isRunning { get; private set; }
		public bool isTimeUp { get; private set; }
		[SerializeField]
		private UILabel counterLabel;
		[SerializeField]
		private UILabel counterLabel2;
		[SerializeField]
		private UILabel counterLabelAfterInt;
		[SerializeField]
		private UILabel counterLabelAfterInt2;
		private UILabel[] counterLabels;
		[SerializeField]
		private UIProgressBar[] progressGaugeArray;
		[SerializeField]
		private UIProgressBar buffGlowGauge;
		[SerializeField]
		private UIWidget counterAndGaugeContainer;

		/// <summary>
		/// 馬力レベルの数だけ。
		/// </summary>
		private int numOfLimitPeriods = Enum.GetNames(typeof(SpeedType)).Length;

		/// <summary>
		/// All times are unscaled seconds; progress is now minus startTime minus pausingTime, so
		/// game time scale does not affect it.
		/// </summary>
		private float limitTime;
		private float startTime;
		private float stopTime;
		private float progressTime;
		private float pausingTime; // ポーズしていた時間。

		private int mitamaSpeedLevel;

		private float[] periodTimeArray; // 各馬力期間の残り時間を表す配列。
		private float[] periodLifeTimeArray; // 各馬力期間の終了タイミングを表す配列。

		private float additionalExcellentTime;
		private float additionalGoodTime;

		private readonly Dictionary<SpeedType, Color> speedTypeColorDic = new Dictionary<SpeedType, Color>() {
			{ SpeedType.Excellent, new Color(148 / 255f, 253 / 255f, 251 / 255f) },
			{ SpeedType.Good, new Color(250 / 255f, 252 / 255f, 64 / 255f) },
			{ SpeedType.Normal, new Color(235 / 255f, 64 / 255f, 77 / 255f) }
		};

		private TweenAlpha tweenAlphaForTutorial;
		private VoidDelegate onTimeUpCallback;

		/// <summary>
		/// The four digit labels are gathered so that updateCounterLabelColor can tint them
		/// together.
		/// </summary>
		public override void Awake() {
			base.Awake();
			counterLabels = new UILabel[] { counterLabel, counterLabel2, counterLabelAfterInt, counterLabelAfterInt2 };
		}

		/// <summary>
		/// reset uses these arrays, so it must not run before Start.
		/// </summary>
		private void Start() {
			periodTimeArray = new float[numOfLimitPeriods];
			periodLifeTimeArray = new float[numOfLimitPeriods];
			initForBuff();
		}

		/// <summary>
		/// Records each gauge's original sprite name so switchBuffIcon can restore it when the buff
		/// ends.
		/// </summary>
		private void initForBuff() {
			gaugeNormalSpriteNames = new string[progressGaugeArray.Length];
			gaugeSpriteArray = new UISprite[progressGaugeArray.Length];
			for (int i = 0, n = gaugeNormalSpriteNames.Length; i < n; i++) {
				UISprite gaugeSprite = progressGaugeArray[i].gameObject.GetComponent<UISprite>();
				gaugeNormalSpriteNames[i] = gaugeSprite.spriteName;
				gaugeSpriteArray[i] = gaugeSprite;
			}
		}

		public void hide() {
			counterAndGaugeContainer.gameObject.SetActive(false);
		}

		public void show() {
			counterAndGaugeContainer.gameObject.SetActive(true);
		}

		/// <summary>
		/// Adds a fade that loops from alpha 1 to 0 every 0.75 s with ease-out.
		/// </summary>
		public void startEmphasizeForTutorial() {
			tweenAlphaForTutorial = counterAndGaugeContainer.gameObject.AddComponent<TweenAlpha>();
			tweenAlphaForTutorial.method = UITweener.Method.EaseOut;
			tweenAlphaForTutorial.duration = 0.75f;
			tweenAlphaForTutorial.from = 1f;
			tweenAlphaForTutorial.to = 0f;
			tweenAlphaForTutorial.style = UITweener.Style.Loop;
		}

		/// <summary>
		/// Uses the tween stored by startEmphasizeForTutorial, so that must run first; alpha is
		/// reset to 1 so the display does not stay faded.
		/// </summary>
		public void stopEmphasizeForTutorial() {
			tweenAlphaForTutorial.enabled = false;
			counterAndGaugeContainer.alpha = 1f;
		}

		/// <summary>
		/// Example: limit 60, good bonus 5 and excellent bonus 3 give limitTime 68; clearing
		/// pausingTime here is what lets a new run start cleanly.
		/// </summary>
		public void reset(float limitTime, int mitamaSpeedLevel, float additionalGoodTime, float additionalExcellentTime) {
			this.limitTime = limitTime + additionalGoodTime + additionalExcellentTime;
			this.mitamaSpeedLevel = mitamaSpeedLevel;
			this.additionalGoodTime = additionalGoodTime;
			this.additionalExcellentTime = additionalExcellentTime;
			progressTime = 0;
			pausingTime = 0;
			isRunning = false;
			isTimeUp = false;
			getReadyForGauges();
			updateDisplay();
			switchBuffIcon();
		}

		/// <summary>
		/// Only startTime is set here; progress and pause time come from the last reset.
		/// </summary>
		public void start(VoidDelegate callback) {
			if (isRunning) {
				Debug.LogWarning("既にタイマーは動作中です");
				return;
			}
			onTimeUpCallback = callback;
			startTime = Time.unscaledTime;
			isRunning = true;
			switchBuffIcon();
		}

		/// <summary>
		/// Records stopTime so that resume can add the paused span.
		/// </summary>
		public void stop() {
			if (!isRunning) {
				Debug.Log("既にタイマーは停止中です");
				return;
			}
			stopTime = Time.unscaledTime;
			isRunning = false;
			updateDisplay();
		}

		public void resume() {
			if (isRunning) {
				Debug.LogWarning("既にタイマーは動作中なのでレジュームは無効です");
				return;
			}
			if (isTimeUp) {
				Debug.Log("タイムアップしているのでレジュームしません");
				return;
			}
			// Example: stopped at 30 s and resumed at 34 s adds 4 to pausingTime, so progress
			// continues from where it stopped.
			pausingTime += Time.unscaledTime - stopTime;
			Debug.Log("ポーズ中の経過時間: " + pausingTime);
			isRunning = true;
			switchBuffIcon();
		}

		private void updateDisplay() {
			updateAllGauges();
			updateCounterLabel();
			buffGlowGauge.value = 1f - progressTime / limitTime;
		}

		/// <summary>
		/// Splits the remaining seconds into tens, ones, tenths and hundredths. Example: 23.456
		/// gives ones "3.", tens "2" and fraction 45, shown as "4" and "5"; 100 s or more puts
		/// several digits in the tens label.
		/// </summary>
		private void updateCounterLabel() {
			float remainingTime = limitTime - progressTime;
			int digit = Mathf.FloorToInt(remainingTime) % 10;
			counterLabel.text = digit.ToString() + ".";
			digit = Mathf.FloorToInt(remainingTime / 10f);
			counterLabel2.text = digit.ToString();
			int fraction = Mathf.FloorToInt(remainingTime * 100f) % 100;
			digit = fraction / 10;
			counterLabelAfterInt.text = digit.ToString();
			digit = fraction % 10;
			counterLabelAfterInt2.text = digit.ToString();
			changeCounterLabelColor();
		}

		private void changeCounterLabelColor() {
			Color color;
			if (!speedTypeColorDic.TryGetValue(getSpeedType(), out color)) {
				Debug.LogError("不明な SpeedType です: " + getSpeedType());
				color = Color.white;
			}
			updateCounterLabelColor(color);
		}

		private void updateCounterLabelColor(Color color) {
			foreach (UILabel label in counterLabels) {
				label.color = color;
			}
		}

		private void updateAllGauges() {
			for (int i = 0, n = progressGaugeArray.Length; i < n; i++) {
				updateGauge(i);
			}
		}

		/// <summary>
		/// Gauges are stacked. Gauge i shows 1 minus the previous period's end over the limit until
		/// that period ends, then drains with progress, and hides once its own period ends or if it
		/// has no time. Example with limit 60 and ends 20, 40, 60: at 10 s the gauges show 0.83,
		/// 0.67 and 0.33.
		/// </summary>
		private void updateGauge(int gaugeIndex) {
			UIProgressBar gauge = progressGaugeArray[gaugeIndex];
			float periodTime = periodTimeArray[gaugeIndex];
			if (periodTime <= 0) {
				if (gauge.gameObject.activeSelf) {
					gauge.gameObject.SetActive(false);
				}
				return;
			}
			if (progressTime > periodLifeTimeArray[gaugeIndex]) {
				if (gauge.gameObject.activeSelf) {
					gauge.gameObject.SetActive(false);
				}
				return;
			}
			if (gaugeIndex == 0) {
				gauge.value = 1f - progressTime / limitTime;
			} else if (progressTime > periodLifeTimeArray[gaugeIndex - 1]) {
				gauge.value = 1f - progressTime / limitTime;
			} else {
				gauge.value = 1f - periodLifeTimeArray[gaugeIndex - 1] / limitTime;
			}
			if (!gauge.gameObject.activeSelf) {
				gauge.gameObject.SetActive(true);
			}
		}

		private void Update() {
			if (!isRunning) return;
			// While hidden nothing updates, but progress is derived from the clock, so hidden time
			// still counts and the display catches up once shown.
			if (!counterAndGaugeContainer.gameObject.activeSelf) return;

			progressTime = Time.unscaledTime - startTime - pausingTime;
			// Progress is clamped and stop redraws the display at zero before the callback runs;
			// isTimeUp becomes true only after the callback returns.
			if (progressTime >= limitTime) {
				progressTime = limitTime;
				stop();
				if (onTimeUpCallback != null) {
					onTimeUpCallback();
				}
				isTimeUp = true;
				return;
			}
			updateDisplay();
		}

		/// <summary>
		/// ミリ秒単位で表した進行時間を得る。
		/// </summary>
		public int progressTimeByMilliseconds {
			// Example: 1.2346 s gives 1235.
			get {
				// per sec. to per millisec.
				return Mathf.RoundToInt(progressTime * 1000f);
			}
		}

		/// <summary>
		/// Returns the first period whose end is at or after the progress; with ends 20, 40, 60,
		/// progress 20 gives index 0 and 20.1 gives index 1.
		/// </summary>
		public SpeedType getSpeedType() {
			// 進行が終了していた場合は、normal が返るように。
			if (progressTime >= limitTime) {
				return SpeedType.Normal;
			}
			for (int i = 0, n = periodLifeTimeArray.Length; i < n; i++) {
				if (progressTime > periodLifeTimeArray[i]) continue;

				return (SpeedType)i;
			}
			Debug.LogError("SpeedType を正常に取得できませんでした");

			return SpeedType.Normal;
		}

		/// <summary>
		/// Fills every period except the last from the row for mitamaSpeedLevel, adding the
		/// excellent bonus to period 0 and the good bonus to period 1. The last period gets what is
		/// left of limitTime, but not below 0. If the table lookup throws, those periods are set to
		/// 20 s each.
		/// </summary>
		private void getReadyForGauges() {
			float restTime = limitTime;
			try {
				for (int i = 0, n = periodTimeArray.Length - 1; i < n; i++) {
					float additionalTime = 0;
					if (i == 0) {
						additionalTime = additionalExcellentTime;
					} else if (i == 1) {
						additionalTime = additionalGoodTime;
					}
					periodTimeArray[i] = ConstBattle.SpeedTimeDefArray[mitamaSpeedLevel, i] + additionalTime;
					restTime -= periodTimeArray[i];
				}
			} catch (Exception e) {
				Debug.LogError(e);
				Debug.LogError("すばやさレベルの設定がおかしい mitamaSpeedLevel: " + mitamaSpeedLevel);
				for (int i = 0, n = periodTimeArray.Length - 1; i < n; i++) {
					periodTimeArray[i] = 20f;
					restTime -= periodTimeArray[i];
				}
			}
			if (restTime < 0) {
				restTime = 0;
			}
			periodTimeArray[periodTimeArray.Length - 1] = restTime;

			// Builds cumulative end times and trims any period that would pass the limit. Example:
			// limit 30 with periods 20, 15, 0 gives ends 20, 30, 30, with period 1 cut to 10.
			float lifeTime = 0;
			for (int i = 0, n = periodTimeArray.Length; i < n; i++) {
				lifeTime += periodTimeArray[i];
				if (lifeTime > limitTime) {
					periodTimeArray[i] -= lifeTime - limitTime;
					lifeTime = limitTime;
				}
				periodLifeTimeArray[i] = lifeTime;
			}
		}

		/// <summary>
		/// Shows the buff icon and glow gauge, and swaps the gauge sprites, while the player team
		/// has either time-bonus buff; it returns early when the icon already matches.
		/// </summary>
		public void switchBuffIcon() {
			bool hasTimeBuff = MitamaTeamManagerGeneric<PlayerTeamManager>.Instance.buffManager.hasBuff(BuffType.AddGoodTime)
				|| MitamaTeamManagerGeneric<PlayerTeamManager>.Instance.buffManager.hasBuff(BuffType.AddExcellentTime);
			if (hasTimeBuff == timerBuffObject.activeSelf) return;

			timerBuffObject.SetActive(hasTimeBuff);
			buffGlowGauge.gameObject.SetActive(hasTimeBuff);
			string[] spriteNames = hasTimeBuff ? gaugeBuffSpriteNames : gaugeNormalSpriteNames;
			for (int i = 0, n = gaugeSpriteArray.Length; i < n; i++) {
				gaugeSpriteArray[i].spriteName = spriteNames[i];
			}
		}
	}
}
