/*
 * Draws one special-move cooldown gauge for one slot of a player unit. updateGauge reads that
 * slot's max and current counters from the owning unit and hides the gauge when the max is not
 * positive. It then turns the elapsed part of the cooldown into a fill rate and tweens the sprite
 * toward it. When a tween ends, the sprite shows the full image if the latest target rate is
 * exactly 1.
 */
using UnityEngine;
using DG.Tweening;

using Garberex.Const;
using Debug = Garberex.Utility.NotEditor.Debug; // Debugログ出すのに

namespace Garberex.Battle
{
	/// <summary>
	/// プレイヤーのパーティのみたまの必殺技ゲージ.
	/// </summary>
	public class PlayerMitamaSpecialGauge : MonoBehaviour
	{
		private const string SPRITE_NAME_NORMAL = "gauge_skill";
		private const string SPRITE_NAME_FULL = "gauge_skill_full";

		[SerializeField] private UISprite gauge;

		[SerializeField] private PlayerMitamaUnit mitamaUnit; // 親から参照させて貰う
		/// <summary>
		/// Slot index passed to the unit's counter getters, which accept only 0 and 1.
		/// </summary>
		public int slotNo; // [0/1]
		/// <summary>
		/// Target rate of the most recent tween; new rates are compared with it to skip unchanged
		/// updates.
		/// </summary>
		private float prevRate;

		void Awake()
		{
			// Starting empty matches prevRate's initial 0, so the first tween grows from what is
			// drawn.
			this.gauge.fillAmount = 0;
		}

		public void updateGauge()
		{
			int maxCounter = mitamaUnit.getMaxSpecialCounter(this.slotNo);
			int currentCounter = mitamaUnit.getCurrentSpecialCounter(this.slotNo);

			if(maxCounter <= 0)
			{
				// Gaugeを非表示にする
				if(this.gameObject.activeSelf)
				{
					this.gameObject.SetActive(false);
				}
			}
			else
			{
				if(!this.gameObject.activeSelf)
				{
					this.gameObject.SetActive(true);
				}
			}

			// Counters count down to 0, so the fill is the elapsed fraction: max 4 and current 1
			// give (4 - 1) / 4 = 0.75, and current 0 gives 1, which is full.
			float updatedFillRate = (float)(maxCounter - currentCounter) / (float)maxCounter;
			if(updatedFillRate > 1f || updatedFillRate < 0f)
			{
				Debug.LogError(string.Format("必殺技カウンターの値がおかしい current: {0}, max: {1}", currentCounter, maxCounter));
				updatedFillRate = 0f;
			}

			if(this.prevRate == updatedFillRate)
			{
				// 何も変わってない
				return;
			}

			DG.Tweening.DOTween.To(
				onTweenProgress,
				this.prevRate,
				updatedFillRate,
				0.25f
			).SetEase(
				DG.Tweening.Ease.OutQuad
			)
			.OnComplete(
				onTweenComplete
			);
			

			// Stored right after the tween starts, so onTweenComplete reads the target of the
			// latest call even when tweens overlap.
			this.prevRate = updatedFillRate;
		}

		/// <summary>
		/// ゲージアニメの進行.
		/// DOTween.To() のセッターで使われているデリゲートの中身です.
		/// </summary>
		private void onTweenProgress(float rate)
		{
			this.gauge.fillAmount = rate;
		}

		/// <summary>
		/// ゲージアニメの完了.
		/// DOTween.To() の onComplete で使われているデリゲートの中身です.
		/// </summary>
		private void onTweenComplete()
		{
			if(this.prevRate == 1f)
			{
				// ゲージが満タン
				this.gauge.spriteName = SPRITE_NAME_FULL;
			}
			else
			{
				this.gauge.spriteName = SPRITE_NAME_NORMAL;
			}
		}
	}
}
