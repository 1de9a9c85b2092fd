/*
 * Shows the result of raising the patrol maximum. Open stores the increase info and writes the
 * user's Magatama count before and after the purchase into the label. It then plays the opening
 * tween from the required DialogAction. The close button reports true through OnSelect, and Close
 * plays the closing tween that also destroys the dialog.
 */
using UnityEngine;
using System;

using Garberex.Utility;
using Garberex.Tween;

namespace Garberex.Scene.Expendition.Dialog
{
	[RequireComponent(typeof(DialogAction))]
	public class PatrolIncreaseDoneDialog : MonoBehaviour
	{
		
		[SerializeField]	UIButton _CloseButton;
		[SerializeField]	UILabel _MagatamaNumLabel;
		
		private Tween.DialogAction _cache_dialog_action;
		public Tween.DialogAction CacheDialogAction{
			// The component is looked up on first access and reused after that.
			get{ return _cache_dialog_action ?? (_cache_dialog_action = GetComponent<Tween.DialogAction>()); }
		}
		
		private Connection.Model.ExpenditionIncreaseMaxInfo _expendition_data;
		public Connection.Model.ExpenditionIncreaseMaxInfo ExpenditionData{
			get{ return _expendition_data; }
		}
		
		/// <summary>
		/// It starts as an empty delegate, so the close handler can call it even with no
		/// subscribers.
		/// </summary>
		public System.Action<bool> OnSelect = delegate(bool a) {};
		
		void Start ()
		{
			if(_CloseButton){
				EventDelegate.Add(_CloseButton.onClick, delegate {
					OnSelect(true);
				});
			}
		}
		
		public void Open(BasePanel parent, Connection.Model.ExpenditionIncreaseMaxInfo expenditionIncreaseData){
			_expendition_data = expenditionIncreaseData;

			if(_MagatamaNumLabel){
				// The before value adds the price back to the current count, so the current count
				// must already have the price taken off. For example, 1200 plus a price of 300
				// shows "1,500個 → 1,200個".
				var beforeMagatama = SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.Magatama
									 + ExpenditionData.magatama_price; 
				var afterMagatama = SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.Magatama;

				_MagatamaNumLabel.text = string.Format("{0:#,0}個 → {1:#,0}個", beforeMagatama, afterMagatama);
			}
			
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
