using UnityEngine;

namespace Garberex.Battle.Onboard
{
	/// <summary>
	/// おうインジケータ
	/// 玉を付け狙っている、表示される側との相対位置が変わる時にゆったりふわっと表示するのに使う
	/// </summary>
	public class OuteIndicator : MonoBehaviour
	{
		[SerializeField]
		private TweenAlpha fadeInTween = null;	// ふわっと表示
		[SerializeField]
		private TweenAlpha fadeOutTween = null;	// ふわっと非表示
		[SerializeField]
		private TweenRotation rotationTween = null;	// 回転継続

		private GameObjectPool<OuteIndicator> objectPool = null;
		private PlayerMitamaUnit mitamaUnit = null;

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="objectPool">使い終わったら戻しに行く先のObjectPool</param>
		/// <param name="mitamaUnit">追いかける対象</param>
		public void init( GameObjectPool<OuteIndicator> objectPool, PlayerMitamaUnit mitamaUnit)
		{
			// The pool and target are kept for release and touchMitama; calling either before init
			// leaves them null.
			this.objectPool = objectPool;
			this.mitamaUnit = mitamaUnit;

			// すべて止めておく
			fadeInTween.enabled = false;
			fadeOutTween.enabled = false;
			rotationTween.enabled = false;
		}

		/// <summary>
		/// 表示
		/// </summary>
		public void show()
		{
			// Each show restarts the fade from its start value, so repeated calls replay it and do
			// not resume it.
			fadeInTween.ResetToBeginning();
			fadeInTween.enabled = true;
		}

		/// <summary>
		/// 非表示
		/// </summary>
		public void hide()
		{
			fadeOutTween.ResetToBeginning();
			fadeOutTween.enabled = true;
		}

		/// <summary>
		/// 回転を開始する
		/// </summary>
		public void remain()
		{
			rotationTween.ResetToBeginning();
			rotationTween.enabled = true;
		}

		/// <summary>
		/// poolに戻し、未使用品にする
		/// </summary>
		public void release()
		{
			// Returns this object to the pool given in init; after this call the object should not
			// be used until it is set up again.
			objectPool.release( this);
		}

		/// <summary>
		/// 対象をジャンプさせてpoolに戻す
		/// </summary>
		public void touchMitama()
		{
			// The jump is started before the release, so the target reacts even though this
			// indicator goes back to the pool at once.
			mitamaUnit.jump( 0.1f);
			release();
		}
	}
}
