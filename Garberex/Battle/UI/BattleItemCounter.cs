/*
 * A singleton that shows coin, mitama and item counts. Each increase method adds to the counts
 * kept in the battle scene's status and then rewrites the label from that status. The status holds
 * the real values, and restore re-reads all three of them into the labels.
 */
using UnityEngine;
using Garberex.Utility;
using Garberex.Scene;

namespace Garberex.Battle.UI {
	public class BattleItemCounter : SingletonMonoBehaviour<BattleItemCounter> {

		[SerializeField]
		public UILabel labelCoins;

		[SerializeField]
		public UILabel labelMitamas;

		[SerializeField]
		public UILabel labelItems;

		/// <summary>
		/// Sets only the labels to "0" and leaves the status counts as they are, so restore is
		/// needed to show existing totals.
		/// </summary>
		public override void Awake() {
			base.Awake();
			labelCoins.text = "0";
			labelMitamas.text = "0";
			labelItems.text = "0";
		}

		public void restore() {
			labelCoins.text = SceneRoot<BattleScene>.Instance.battleSceneStatus.numOfCoins.ToString();
			labelMitamas.text = SceneRoot<BattleScene>.Instance.battleSceneStatus.numOfDropMitamas.ToString();
			labelItems.text = SceneRoot<BattleScene>.Instance.battleSceneStatus.numOfDropItems.ToString();
		}

		/// <summary>
		/// Nothing is clamped, so a negative number lowers the count.
		/// </summary>
		public void increaseCoins(int number) {
			SceneRoot<BattleScene>.Instance.battleSceneStatus.numOfCoins += number;
			labelCoins.text = SceneRoot<BattleScene>.Instance.battleSceneStatus.numOfCoins.ToString();
		}

		public void increaseMitamas(int number = 1) {
			SceneRoot<BattleScene>.Instance.battleSceneStatus.numOfDropMitamas += number;
			labelMitamas.text = SceneRoot<BattleScene>.Instance.battleSceneStatus.numOfDropMitamas.ToString();
		}

		public void increaseItems(int number = 1) {
			SceneRoot<BattleScene>.Instance.battleSceneStatus.numOfDropItems += number;
			labelItems.text = SceneRoot<BattleScene>.Instance.battleSceneStatus.numOfDropItems.ToString();
		}
	}

}
