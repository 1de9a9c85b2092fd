/*
 * Shows one expedition slot: its title, place, character name, level, icon and remaining time. It
 * forwards its button presses to public callbacks that the owner assigns. OnInitialize either
 * presents the slot as an add-slot panel with blank labels, or binds an ExpenditionStatus and
 * fills the labels from it. Update then refreshes the countdown, the cancel button and the
 * completion mask about once per second. Start wires the buttons so that each action is raised
 * only when it fits the bound status's isComplate flag.
 */
using UnityEngine;
using Garberex.Assets;
using Garberex.Scene.Expendition.Top;
using Garberex.Connection.Model.Common;
using System;

namespace Garberex.Scene.Expendition.Top
{
	public class ExpenditionViewCtrl : MonoBehaviour
	{
		[SerializeField]
		private UIButton _SubmitButton;
		[SerializeField]
		private UIButton _WakuAddButton;
		[SerializeField]
		private UIButton _DetailButton;
		[SerializeField]
		private UIButton _CancelButton;
		[SerializeField]
		private UIButton _FinishButton;
		[SerializeField]
		private UILabel _TitleLabel;
		[SerializeField]
		private UILabel _ExpenditionPlaceLabel;
		[SerializeField]
		private UILabel _RemainTimeLabel;
		[SerializeField]
		private UILabel _MitamaNameLabel;
		[SerializeField]
		private UILabel _MitamaLevelLabel;
		[SerializeField]
		private UIWidget _ComplateMask;
		[SerializeField]
		private UIWidget _WakuAddMask;
		[SerializeField]
		private UITexture _CharaIcon;
		//-------------------------------------------------

		private float _elapsed_time;
		//-------------------------------------------------

		public ExpenditionStatus ExpenditionStatusData{ get; private set; }

		/// <summary>
		/// Callbacks default to empty lambdas, so the button handlers can invoke them without null
		/// checks; the owner replaces them to react to each action.
		/// </summary>
		public Action<ExpenditionViewCtrl> OnComplate = (ExpenditionViewCtrl a) => {
		};
		public Action<ExpenditionViewCtrl> OnCancel = (ExpenditionViewCtrl a) => {
		};
		public Action<ExpenditionViewCtrl> OnDetail = (ExpenditionViewCtrl a) => {
		};
		public Action<ExpenditionViewCtrl> OnCompleteImmed = (ExpenditionViewCtrl a) => {
		};
		public Action<ExpenditionViewCtrl> OnWakuAdd = (ExpenditionViewCtrl a) => {
		};

		private void Start ()
		{
            // The bool cast uses Unity's object existence test, so unassigned or destroyed
            // references are skipped.
            if ((bool)_SubmitButton) {
                EventDelegate.Add (_SubmitButton.onClick, () => {
					// Submit serves both outcomes: a finished expedition goes to OnComplate and a
					// running one goes to OnCancel. Detail, Cancel and Finish below fire only
					// while the expedition is not finished.
					if(null != ExpenditionStatusData){
                        if (ExpenditionStatusData.isComplate)
							OnComplate(this);
						else
							OnCancel(this);
					}
				});
			}
			
			if ((bool)_DetailButton) {
                EventDelegate.Add (_DetailButton.onClick, () => {
					if(null != ExpenditionStatusData && (!ExpenditionStatusData.isComplate)){
						OnDetail(this);
					}
				});
			}
			
			if ((bool)_CancelButton) {
                EventDelegate.Add (_CancelButton.onClick, () => {
					if(null != ExpenditionStatusData && (!ExpenditionStatusData.isComplate)){
						OnCancel(this);
					}
				});
			}
			
			if ((bool)_FinishButton) {
                EventDelegate.Add (_FinishButton.onClick, () => {
					if(null != ExpenditionStatusData && (!ExpenditionStatusData.isComplate)){
						OnCompleteImmed(this);
					}
				});
			}

			
			if ((bool)_WakuAddButton) {
                EventDelegate.Add (_WakuAddButton.onClick, () => {
					OnWakuAdd(this);
				});
			}
		}
		
		private void Update ()
		{
            // _elapsed_time starts at 0, so the first frame refreshes; updateTime then resets it
            // to 1, which gives about one refresh per second.
            _elapsed_time -= Time.deltaTime;
            if (_elapsed_time <= 0f) {
                updateTime (Time.deltaTime);
            }
		}

		public void OnInitialize (TopPanel parent, ExpenditionStatus expenditionStatusData, int patrolCount, bool isInceasePanel)
		{
			if ((bool)_WakuAddMask){
				NGUITools.SetActive(_WakuAddMask.gameObject, isInceasePanel);
			}

			// In the add-slot mode, ExpenditionStatusData is left unchanged and every label is
			// blanked.
			if (isInceasePanel) {
				if ((bool)_WakuAddButton) {
					_WakuAddButton.enabled = true;
					_WakuAddButton.gameObject.SetActive (true);
				}
				
				if ((bool)_TitleLabel) {
					_TitleLabel.text = string.Empty;
				}
				
				if ((bool)_ExpenditionPlaceLabel) {
					_ExpenditionPlaceLabel.text = string.Empty;
				}
				if ((bool)_MitamaNameLabel) {
					_MitamaNameLabel.text = string.Empty;
				}
				
				if ((bool)_MitamaLevelLabel) {
					_MitamaLevelLabel.text = string.Empty;
				}			
				if ((bool)_RemainTimeLabel) {
					_RemainTimeLabel.text = string.Empty;
				}
				
				if ((bool)_CharaIcon) {
					_CharaIcon.enabled = (false);
				}
			} else {
                ExpenditionStatusData = expenditionStatusData;

                // Returns before filling the labels and before updateTime, so the mask and the
                // cancel button keep their previous state.
                if (ExpenditionStatusData == null || ExpenditionStatusData.expendition == null)
                    return;

				if ((bool)_TitleLabel) {
					_TitleLabel.text = string.Format("パトロール{0}",patrolCount);
				}
				
				if ((bool)_ExpenditionPlaceLabel) {
					_ExpenditionPlaceLabel.text = expenditionStatusData.expendition.place_name;
				}
				
				if ((bool)_MitamaNameLabel) {
					_MitamaNameLabel.text = expenditionStatusData.mitama.mitama.name;
				}
				if ((bool)_MitamaLevelLabel) {
					_MitamaLevelLabel.text = "Lv." + expenditionStatusData.mitama.level.ToString();
				}
				if(null != _CharaIcon && (bool)parent.MitamaIconCache){
					_CharaIcon.mainTexture = parent.MitamaIconCache.Get(expenditionStatusData.mitama);
				}
				updateTime (0f);
			}
		}
		
		private void updateTime (float dt)
		{
            if (ExpenditionStatusData == null)
                return;

			TimeSpan rest = ExpenditionStatusData.EndedAt - System.DateTime.Now;
			
			if ((bool)_RemainTimeLabel) {
                // Example: 1 h 5 min 7 s left gives TotalHours 1.08 → 1, TotalMinutes 65 % 60 → 5
                // and TotalSeconds 3907 % 60 → 7, shown as "01:05:07". Hours are not capped at 24,
                // so 26 hours shows as "26".
                _RemainTimeLabel.text = ExpenditionStatusData.isComplate ? string.Empty : string.Format ("{0:D2}:{1:D2}:{2:D2}", (int)rest.TotalHours, (int)rest.TotalMinutes % 60, (int)rest.TotalSeconds % 60);
			}
			
			if ((bool)_CancelButton) {
                NGUITools.SetActive(_CancelButton.gameObject, !ExpenditionStatusData.isComplate);
			}
			
			if ((bool)_ComplateMask) {
                NGUITools.SetActive(_ComplateMask.gameObject, ExpenditionStatusData.isComplate);
			}

			_elapsed_time = 1f;
		}
	}
}
