/*
 * Asks the player to choose when Magatama runs short for a patrol increase. The No button reports
 * false and the Yes button reports true through OnSelect. Open only plays the opening tween, and
 * Close plays the closing tween that also destroys the dialog.
 */
using UnityEngine;
using System;

using Garberex.Tween;

namespace Garberex.Scene.Expendition.Dialog
{
	[RequireComponent(typeof(DialogAction))]
	public class PatrolIncreaseMagatamaErrorDialog : MonoBehaviour
	{
		[SerializeField]	UIButton _NoButton;
		[SerializeField]	UIButton _YesButton;
		
		private Tween.DialogAction _cache_dialog_action;
		public Tween.DialogAction CacheDialogAction{
			// The DialogAction is fetched once and cached for later Open and Close calls.
			get{ return _cache_dialog_action ?? (_cache_dialog_action = GetComponent<Tween.DialogAction>()); }
		}
		
		public System.Action<bool> OnSelect = delegate(bool a) {};
		
		void Start ()
		{
			// Each button is wired only if it is assigned, so a missing button is skipped without
			// error.
			if(_NoButton){
				EventDelegate.Add(_NoButton.onClick, delegate {
					OnSelect(false);
				});
			}
			if(_YesButton){
				EventDelegate.Add(_YesButton.onClick, delegate {
					OnSelect(true);
				});
			}
		}
		
		public void Open(BasePanel parent, Connection.Model.ExpenditionIncreaseMaxInfo expenditionIncreaseData){
			if(CacheDialogAction){
				CacheDialogAction.OpenTween();
			}
		}
		
		public void Close(){
			if(CacheDialogAction){
				CacheDialogAction.CloseTweenWithDestroy();
			}
		}
		
		void Update ()
		{
			
		}
	}
}
