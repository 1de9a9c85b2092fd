/*
 * Dialog listing a unit's special skills. open locks board input, binds each SpecialSkillItem to
 * this dialog once, refreshes the items for the given unit, and pushes the dialog onto the battle
 * UI stack if it is not already showing. Tapping a skill's name shows its detail text; tapping its
 * activation runs the attack through the battle scene and closes the dialog. The close button also
 * resumes the battle timer. Closing pops the dialog, and doDisappear gives board input back.
 */
using Garberex.Audio;
using Garberex.Battle.Onboard;
using Garberex.Connection.Model.Common;
using Garberex.Scene;
using Garberex.Utility;
using Garberex.Utility.NotEditor;
using UnityEngine;
using Debug = Garberex.Utility.NotEditor.Debug;





namespace Garberex.Battle.UI {
	public class SpecialAttackDialog : BattleDialogBase {

		// ------------------------------------------------------------

		[SerializeField]
		private SpecialSkillItem[]	specialSkillItemArray;

		[SerializeField]
		private GameObject			detailWindowObject;
		[SerializeField]
		private UILabel				labelDetailTitle;
		[SerializeField]
		private UILabel				labelDetailText;

		// ------------------------------------------------------------

		private PlayerMitamaUnit	targetMitamaUnit;

		private bool				isInitted;


		// ================================================================
		// open / close
		// ================================================================

		public void open (PlayerMitamaUnit mitamaUnit) {

			// Board pieces stay untouchable while the dialog is up; doDisappear re-enables them.
			VirtualBoard.Instance.setKomaUserInteractionEnabled(false);

			// isInitted makes the per-slot binding run only on the first open, and the array index
			// i becomes each item's slotNo.
			if (isInitted == false) {

				for (int i = 0; i < specialSkillItemArray.Length; i++) {

					SpecialSkillItem specialSkillItem = specialSkillItemArray[i];
					specialSkillItem.initAtOnce(this, i);

					// カウンターが動かないように停止する対策.
					isDestroyOnPopEnabled = false;
				}
				isInitted = true;

				isDefaultBgMaskDisabled = true;

			}

			// Items are refreshed on every open, including when the dialog is already showing, so
			// a reopen with another unit redraws it.
			updateItems(mitamaUnit);

			// 表示がアクティブ出ないときは表示する.
			if (!isActive) {

				BattleUIManager.Instance.pushDialog(this);

				// *** チュートリアル ***
				if (SceneRoot<BattleScene>.Instance.isTutorial) {
					StartCoroutine(BattleTutorialManager.Instance.specialAttackDialogPresentation());
				}

			}
			// もし表示していれば違う音声を鳴らす.
			else {
				// When the dialog is already showing it is not pushed again; only this sound
				// plays.
				AudioManager.Instance.playSE("se04_dialog");
			}

		}

		// ------------------------------------------------------------

		public void close () {
			// The dialog leaves through the UI manager's stack, and that path ends in doDisappear
			// restoring board input.
			BattleUIManager.Instance.popDialog();
		}

		protected override void doDisappear () {
			base.doDisappear();

			VirtualBoard.Instance.setKomaUserInteractionEnabled(true);
		}

		// ================================================================
		// update item
		// ================================================================

		// ------------------------------------------------------------

		private void updateItems (PlayerMitamaUnit mitamaUnit) {

			targetMitamaUnit = mitamaUnit;

			// Detail labels are hidden first and shown again only by onClickSkillItemName.
			labelDetailTitle.gameObject.SetActive(false);
			labelDetailText.gameObject.SetActive(false);


			SpecialSkillItem activeSpecialSkillItem = null;
			int activeItemNum = 0;
			for (int i = 0; i < specialSkillItemArray.Length; i++) {
				SpecialSkillItem specialSkillItem = specialSkillItemArray[i];
				specialSkillItem.init(mitamaUnit);

				// An item counts as available when init left it active, meaning its slot has a
				// skill with a positive cool_turn. activeSpecialSkillItem ends up as the last such
				// item.
				if (specialSkillItem.gameObject.activeSelf) {
					activeItemNum += 1;
					activeSpecialSkillItem = specialSkillItem;
				}
			}

			// ひとつしかない場合は詳細を表示する.
			if (activeItemNum == 1) {
				onClickSkillItemName(activeSpecialSkillItem);
			}


		}

		// ================================================================
		// events
		// ================================================================

		public void onClickHandler () {

			// se03_cancel.mp3
			AudioManager.Instance.playSE("se03_cancel");

			string name = UIButton.current.name;

			Debug.Log(name);

			close();

			// Only this close path resumes the battle timer; activation closes without resuming it
			// here.
			BattleTimer.Instance.resume();
		}

		// ------------------------------------------------------------

		public void onClickSkillItemActivation (SpecialSkillItem specialSkillItem) {

			Debug.Log(GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);


			// se21_specialskill_invocation
			AudioManager.Instance.playSE("se21_specialskill_invocation");

			// ボイスを鳴らす.
			if (specialSkillItem.slotNo == 0) {
				// Slot 0 plays the first special voice; any other slot plays the second.
				BattleVoiceManager.Instance.play(SceneRoot<BattleScene>.Instance.leaderCharacterId, BattleVoiceManager.VoiceType.必殺技1);
			}
			else {
				BattleVoiceManager.Instance.play(SceneRoot<BattleScene>.Instance.leaderCharacterId, BattleVoiceManager.VoiceType.必殺技2);
			}

			SceneRoot<BattleScene>.Instance.onSpecialAttack(specialSkillItem.mitamaUnit, specialSkillItem.mitamaSkill);
			// The attack is handed to the scene first, and only then is the slot marked as used on
			// the unit.
			specialSkillItem.mitamaUnit.specialAttackActivated(specialSkillItem.slotNo);

			close();

		}

		// ------------------------------------------------------------

		public void onClickSkillItemName (SpecialSkillItem specialSkillItem) {

			labelDetailTitle.text = specialSkillItem.mitamaSkill.name;
			labelDetailText.text = specialSkillItem.mitamaSkill.description;

			labelDetailTitle.gameObject.SetActive(true);
			labelDetailText.gameObject.SetActive(true);

		}

		// ------------------------------------------------------------


	}

}
