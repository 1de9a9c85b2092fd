/*
 * One row of the special attack dialog, for a single skill slot. initAtOnce binds the row to the
 * dialog and a slot number and caches the activation button's collider. init must come after it:
 * it picks the unit's skill for that slot and hides the row when there is none or its cool_turn is
 * zero or less. Otherwise the row shows the skill name and sets the button to used, ready or
 * counting down. Taps are passed back to the dialog together with this item.
 */
using Garberex.Battle.Onboard;
using Garberex.Connection.Model.Common;
using Garberex.Const;
using Garberex.Scene;
using Garberex.Utility;
using Garberex.Utility.NotEditor;
using UnityEngine;
using Debug = Garberex.Utility.NotEditor.Debug;




namespace Garberex.Battle.UI {
	public class SpecialSkillItem : MonoBehaviour {


		[SerializeField]
		private UILabel				labelSkillName;

		[SerializeField]
		private UILabel				labelRemainingTurn;


		// ------------------------------------------------------------

		[SerializeField]
		private UIButton			buttonActivation;
		private BoxCollider			colliderActivationButton;

		// ***********************************************

		public	 int				slotNo				{ get; private set; }
		public   PlayerMitamaUnit	mitamaUnit			{ get; private set; }
		public   MitamaSkill		mitamaSkill			{ get; private set; }

		// ------------------------------------------------------------

		private SpecialAttackDialog	specialAttackDialog;

		public void initAtOnce (SpecialAttackDialog specialAttackDialog, int slotNo) {
			this.specialAttackDialog = specialAttackDialog;
			this.slotNo = slotNo;

			// The collider is cached here because updateRemainingTurnLabel toggles it on every
			// refresh.
			colliderActivationButton = buttonActivation.GetComponent<BoxCollider>();
		}

		public void init (PlayerMitamaUnit mitamaUnit) {
			this.mitamaUnit = mitamaUnit;
			updateItem();
		}

		private void updateItem () {

			// Slot 0 maps to skill1 and slot 1 to skill2. Any other slot logs an error and gets no
			// skill, which hides the row.
			switch(slotNo) {
				case 0:
					mitamaSkill = mitamaUnit.info.mitama.skill1;
					break;
					
				case 1:
					mitamaSkill = mitamaUnit.info.mitama.skill2;
					break;

				default:
					Debug.LogError("不明なスロット番号です");
					mitamaSkill = null;
					break;
			}

			if (mitamaSkill == null || mitamaSkill.cool_turn <= 0) {
				gameObject.SetActive(false);
				return;
			}
			else {
				gameObject.SetActive(true);
			}

			// スキル名.
			labelSkillName.text = mitamaSkill.name;

			updateRemainingTurnLabel();
		}

		// ------------------------------------------------------------

		private void updateRemainingTurnLabel () {
			
			// 発動済み.
			if (mitamaUnit.activatedSpecialSlotArray[slotNo]) {
				// A used slot is disabled twice over: turning off the collider blocks taps, and
				// setting the button to Disabled changes its look.
				labelRemainingTurn.gameObject.SetActive(false);

				colliderActivationButton.enabled = false;
				buttonActivation.SetState(UIButtonColor.State.Disabled, true);

			}
			// 発動可能なとき.
			else if (mitamaUnit.getCurrentSpecialCounter(slotNo) == 0) {
				// A counter of 0 means the skill can be used now, so there is no countdown label
				// and the button is live.
				labelRemainingTurn.gameObject.SetActive(false);

				colliderActivationButton.enabled = true;
				buttonActivation.SetState(UIButtonColor.State.Normal, true);

			} 
			// 残りカウンターがカウントダウン中のとき.
			else {
				labelRemainingTurn.gameObject.SetActive(true);
				// Any non-zero counter is shown as is, for example 3 gives 残3手, with the button
				// disabled.
				labelRemainingTurn.text = string.Format("残{0}手", mitamaUnit.getCurrentSpecialCounter(slotNo));

				colliderActivationButton.enabled = false;
				buttonActivation.SetState(UIButtonColor.State.Disabled, true);

			}



		}

		// ================================================================
		// events
		// ================================================================

		public void onClickActivation () {
			// Taps before initAtOnce has bound a dialog are only logged.
			if (specialAttackDialog == null) {
				Debug.Log("specialAttackDialog が null です");
				return;
			}

			specialAttackDialog.onClickSkillItemActivation(this);
		}

		// ------------------------------------------------------------

		public void onClickName() {
			if (specialAttackDialog == null) {
				Debug.Log("specialAttackDialog が null です");
				return;
			}

			specialAttackDialog.onClickSkillItemName(this);
		}

		// ================================================================

	}

}
