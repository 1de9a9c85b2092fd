/*
 * Base for battle dialogs: show and hide run a fade and scale tween, and an owned copy of a mask
 * stays active while either tween runs. Callers must hand over both masks through setBgMaskObject
 * and setFgMaskObject before show or hide, because both of them use fgMaskObject. The state flags
 * are polled by coroutines that wait for a user answer. cancel forces every flag to its finished
 * value.
 */
using UnityEngine;
using DG.Tweening;
using Garberex.Connection;
using Garberex.Utility.Delegate;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Battle.UI {
	public class BattleDialogBase : MonoBehaviour {

		#region Public Variables

		public bool isDestroyOnPopEnabled = true;

		public bool isResponded { get; protected set; }

		public bool isActive { get; private set; }

		public bool isClosed { get; protected set; }

		/// <summary>
		/// ダイアログが連続で出る場合に使用
		/// </summary>
		public bool isCanceled { get; protected set; }
		/// <summary>
		/// Marks the dialog as answered, inactive and closed, so any coroutine that polls
		/// isResponded or isClosed stops waiting. Runs no tween.
		/// </summary>
		public void cancel() { isCanceled = true; isResponded = true; isActive = false; isClosed = true; }

		/// <summary>
		/// ダイアログのデフォルトマスクを使用しない場合、true に設定
		/// </summary>
		public bool isDefaultBgMaskDisabled { get; protected set; }

		private UIPanel _uiPanel;
		public UIPanel uiPanel { get { 
				if (_uiPanel == null) {
					_uiPanel = GetComponent<UIPanel>();
					if (_uiPanel == null) {
						NotEditor.Debug.LogError("ダイアログに UIPanel が追加されていません");
					}
				}
				return _uiPanel;
			}}

		/// <summary>
		/// Instantiates a copy of maskObject as a child of this dialog and gives the copy's UIPanel
		/// the given depth; a second call logs and keeps the first copy. The copy is not activated
		/// here, so it keeps the source's active state; BattleUIManager passes a mask that its
		/// Awake deactivated.
		/// </summary>
		public void setFgMaskObject(GameObject maskObject, int depth) {
			if (fgMaskObject != null) { 
				NotEditor.Debug.Log("FGマスク設定済み");
				return;
			}
			
			fgMaskObject = Instantiate(maskObject) as GameObject;
			fgMaskObject.transform.parent = transform;
			fgMaskObject.transform.localScale = Vector3.one;
			// This sets the world position, not the local one.
			fgMaskObject.transform.position = Vector3.zero;
			fgMaskObject.GetComponent<UIPanel>().depth = depth;
		}
		
		/// <summary>
		/// Works like setFgMaskObject, but the copy is activated at once and stays on for the
		/// dialog's whole life.
		/// </summary>
		public void setBgMaskObject(GameObject maskObject, int depth) {
			if (bgMaskObject != null) { 
				NotEditor.Debug.Log("BGマスク設定済み");
				return;
			}
			
			bgMaskObject = Instantiate(maskObject) as GameObject;
			bgMaskObject.transform.parent = transform;
			bgMaskObject.transform.localScale = Vector3.one;
			bgMaskObject.transform.position = Vector3.zero;
			bgMaskObject.GetComponent<UIPanel>().depth = depth;
			bgMaskObject.SetActive(true);
		}

		#endregion

		#region Private Properties
		
		private float fadeDuration = 0.25f;
		private float fadeInScale = 0.1f;
		private float fadeOutScaleX = 2f;
		/// <summary>
		/// Never assigned, so it stays 0: hiding doubles the width while the height shrinks to
		/// nothing.
		/// </summary>
		private float fadeOutScaleY;


		private GameObject fgMaskObject;
		private GameObject bgMaskObject;

		private TweenAlpha _defaultTweenAlpha;
		/// <summary>
		/// Added on first use and left disabled, so it only plays when doAppear or doDisappear
		/// enables it.
		/// </summary>
		private TweenAlpha defaultTweenAlpha { get { 
				if (_defaultTweenAlpha == null) {
					_defaultTweenAlpha = gameObject.AddComponent<TweenAlpha>();
					_defaultTweenAlpha.enabled = false;
					_defaultTweenAlpha.method = UITweener.Method.EaseOut;
					_defaultTweenAlpha.duration = fadeDuration;
				}
				return _defaultTweenAlpha;
			}}

		#endregion

		#region Public Methods

		/// <summary>
		/// Does nothing while active; isActive only turns false when the hide tween ends, so a show
		/// during a fade-out is ignored. isRefresh lets a re-shown dialog reset its own state
		/// through refresh first.
		/// </summary>
		public void show(bool isRefresh) {
			if (isActive) {
				NotEditor.Debug.Log("ダイアログは既にアクティブなので何もしません");
				return;
			}
			isCanceled = false;
			if (isRefresh) {
				refresh();
			}
			fgMaskObject.SetActive(true);
			doAppear();
			gameObject.SetActive(true);
			isActive = true;
			isResponded = false;
		}

		public virtual void refresh() {
			NotEditor.Debug.Log("再表示の時に呼ばれます");
		}

		protected virtual void doAppear() {
			defaultTweenAlpha.from = 0f;
			defaultTweenAlpha.to = 1f;
			defaultTweenAlpha.SetOnFinished(didAppear);
			defaultTweenAlpha.ResetToBeginning();
			defaultTweenAlpha.enabled = true;
			
			// Starts at 0.1 scale and overshoots back to 1 through the OutBack ease, over the same
			// 0.25 s as the fade.
			transform.localScale = new Vector3(fadeInScale, fadeInScale, fadeInScale);
			transform.DOScale(1f, fadeDuration).SetEase(Ease.OutBack);
		}

		protected void didAppear() {
			fgMaskObject.SetActive(false);
		}

		/// <summary>
		/// The argument overwrites the field because didDisappear reads it later, when the tween
		/// ends, to decide whether to destroy the object.
		/// </summary>
		public void hide(bool isDestroyOnPopEnabled = true) {
			if (!isActive) {
				NotEditor.Debug.Log("ダイアログは既に非アクティブです");
				return;
			}
			this.isDestroyOnPopEnabled = isDestroyOnPopEnabled;
			fgMaskObject.SetActive(true);
			doDisappear();
		}
		
		protected virtual void doDisappear() {
			defaultTweenAlpha.from = 1f;
			defaultTweenAlpha.to = 0f;
			defaultTweenAlpha.SetOnFinished(didDisappear);
			defaultTweenAlpha.ResetToBeginning();
			defaultTweenAlpha.enabled = true;
			
			transform.DOScaleX(fadeOutScaleX, fadeDuration).SetEase(Ease.OutCubic);
			transform.DOScaleY(fadeOutScaleY, fadeDuration).SetEase(Ease.OutCubic);
		}

		/// <summary>
		/// Called when the fade-out ends. DOKill stops any DOTween scale tweens still running
		/// before the object may be destroyed.
		/// </summary>
		protected void didDisappear() {
			isActive = false;
			fgMaskObject.SetActive(false);
			transform.DOKill();
			if (isDestroyOnPopEnabled) {
				Destroy(gameObject);
			}
		}

		#endregion

	}
}
