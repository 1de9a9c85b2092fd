/*
 * Keeps a stack of battle dialogs, of which only the top one is shown. Each push hides the current
 * dialog, gives the new one a depth above 900 and attaches its own mask copies. Each pop hides the
 * top dialog and shows the one below it again. The shared background mask is reference-counted, so
 * it stays visible while any dialog that uses it is on the stack. The fg mask is kept at depth
 * 999, off, and serves as the template for each dialog's own mask copy.
 */
using UnityEngine;
using System.Collections.Generic;
using Garberex.Utility.Delegate;

using Garberex.Scene;
using Garberex.Audio;
using Garberex.Battle;
using Garberex.Utility;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Battle.UI {
	public class BattleUIManager : SingletonMonoBehaviour<BattleUIManager> {
		private const int BASE_DEPTH = 900;
		private const int BG_MASK_DEPTH = 25;
		
		#region Public Properties

		[SerializeField]
		private UIRoot uiRoot;

		[SerializeField]
		private UIPanel bgMask;

		[SerializeField]
		private UIPanel fgMask;

		[SerializeField]
		public GameObject prefabRetireDialog;

		[SerializeField]
		public GameObject prefabDebugMenu;

		[SerializeField]
		public GameObject prefabDebugDataMenu;

		[SerializeField]
		public GameObject prefabWinDialog;

		[SerializeField]
		public GameObject prefabLoseDialog;

		[SerializeField]
		public GameObject prefabContinueDialog;

		[SerializeField]
		public GameObject prefabContinueCompleteDialog;

		[SerializeField]
		public GameObject prefabContinuePurchaseDialog;

		[SerializeField]
		public GameObject prefabDebugConnectionErrorDialog;

		[SerializeField]
		public GameObject prefabMagatamaPaymentDialog;

		#endregion
		
		private int bgMaskStackCounter = 0;
		private int fgMaskStackCounter = 0;
		
		private BattleDialogBase currentDialog;
		
		private Stack<BattleDialogBase> dialogStack = new Stack<BattleDialogBase>();
		
		#region Public Methods

		public override void Awake() {
			base.Awake();

			bgMask.depth = BG_MASK_DEPTH;
			bgMask.gameObject.SetActive(false);

			fgMask.depth = 999;
			fgMask.gameObject.SetActive(false);
		}

		/// <summary>
		/// With isRemainCurrentEnabled the previous dialog stays visible below the new one.
		/// Otherwise it is hidden with destroy turned off, so that a later pop can show it again.
		/// </summary>
		public void pushDialog(BattleDialogBase dialog, bool isRemainCurrentEnabled = false) {
			
			NotEditor.Debug.Log("pushDialog: " + dialog.name);
			
			AudioManager.Instance.playSE("se04_dialog", 0f);
			
			if (!isRemainCurrentEnabled && currentDialog != null) { 
				currentDialog.hide(false);
			}
			
			currentDialog = dialog;
			dialogStack.Push(currentDialog);
			
			currentDialog.transform.parent = uiRoot.transform;
			currentDialog.transform.localScale = Vector3.one;
			// Worked example: the third dialog pushed gets depth 906, a bg mask at 905 and an fg
			// mask at 907.
			currentDialog.uiPanel.depth = BASE_DEPTH + dialogStack.Count * 2;
			
			if (!currentDialog.isDefaultBgMaskDisabled) {
				// Both mask copies must be attached before show, which uses the fg copy.
				currentDialog.setBgMaskObject(fgMask.gameObject, BASE_DEPTH + dialogStack.Count * 2 - 1);
				pushBgMask();
			}
			
			currentDialog.setFgMaskObject(fgMask.gameObject, BASE_DEPTH + dialogStack.Count * 2 + 1);
			
			currentDialog.show(false);
		}
		
		/// <summary>
		/// Assumes the stack top is currentDialog. hide starts a tween, so the dialog is still
		/// visible for that time after this call returns.
		/// </summary>
		private void popCurrentDialog(bool isDestroyEnabled) {
			if (currentDialog == null) {
				NotEditor.Debug.LogError("表示ダイアログが存在しないにもかかわらず popDialog されました");
				return;
			}
			
			NotEditor.Debug.Log("popCurrentDialog: " + currentDialog.name);
			
			currentDialog.hide(isDestroyEnabled);
			dialogStack.Pop();
			
			if (!currentDialog.isDefaultBgMaskDisabled) {
				popBgMask();
			}
			
			currentDialog = null;
		}

		/// <summary>
		/// The new top is shown with a refresh, which lets a yes/no dialog clear its stale answer.
		/// </summary>
		public void popDialog(bool isDestroyEnabled = true) {
			popCurrentDialog(isDestroyEnabled);
			if (dialogStack.Count != 0) { 
				currentDialog = dialogStack.Peek();
				currentDialog.show(true);
			}
		}
		
		/// <summary>
		/// The top dialog is popped with its own destroy flag. Each dialog left below it is
		/// cancelled so that any coroutine waiting on it ends, and one background mask count is
		/// released for each of them.
		/// </summary>
		public void popDialogAll() {
			if (currentDialog == null) {
				return;
			}
			// 先に POP させる
			
			popCurrentDialog(currentDialog.isDestroyOnPopEnabled);
			
			// その次から全て破棄し、何を操作しているか判別できないようにする
			if (dialogStack.Count != 0) {
				foreach (BattleDialogBase d in dialogStack) {
					d.cancel();
					// Destroy gets the dialog's whole GameObject here.
					if (d.isDestroyOnPopEnabled) {
						Destroy(d.gameObject);
					} 
					popBgMask();
				}
				dialogStack.Clear();
			}
		}
		
		public void popDialogs(BattleDialogBase dialog) {
			
		}

		/// <summary>
		/// The mask is activated when the count goes from 0 to 1.
		/// </summary>
		public void pushBgMask() {
			if (bgMaskStackCounter == 0) {
				bgMask.gameObject.SetActive(true);
			}
			bgMaskStackCounter++;
		}
		
		/// <summary>
		/// Example: with a count of 2, popBgMask(3) goes to 1, then to 0 and hides the mask, and on
		/// the third step it logs an error and stops.
		/// </summary>
		public void popBgMask(int num=1) {
            for (int i=0; i<num; i++) {
                if (bgMaskStackCounter == 0) {
                    NotEditor.Debug.LogError("既に存在しない背景マスクを除去しようとしました");
                    return;
                }
                
                bgMaskStackCounter--;
                if (bgMaskStackCounter == 0) {
                    bgMask.gameObject.SetActive(false);
                }
            }
		}

		/// <summary>
		/// This is a separate count from the background mask, and it toggles the shared fg mask
		/// object itself, not the per-dialog copies.
		/// </summary>
		public void pushFgMask() {
			if (fgMaskStackCounter == 0) {
				fgMask.gameObject.SetActive(true);
			}
			fgMaskStackCounter++;
		}
		
		public void popFgMask() {
			if (fgMaskStackCounter == 0) {
				NotEditor.Debug.LogError("既に存在しない全面UIマスクを除去しようとしました");
				return;
			}
			
			fgMaskStackCounter--;
			if (fgMaskStackCounter == 0) {
				fgMask.gameObject.SetActive(false);
			}
		}

		#endregion
		
	}

}
