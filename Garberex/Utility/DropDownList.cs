/*
 * Slides a drop-down list open and shut by animating the clip offset of a UIPanel between
 * hideOffset_Y and showOffset_Y. Picking an entry hides the list, copies the entry button's normal
 * sprite onto the current widget, and passes the entry's GameObject to the registered callback.
 * OnEnable must find both a UISprite and a UIButton on _currentWidget.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garberex.Utility;
using Garberex.Utility.Delegate;

namespace Garberex.Utility
{
	public class DropDownList : MonoBehaviour
	{

		[SerializeField] private UIPanel _dropView;
		[SerializeField] private GameObject _currentWidget;

		/// <summary>
		/// The open offset; hideOffset_Y is the closed offset, and plusOffset_Y is the step the
		/// list moves while opening.
		/// </summary>
		[SerializeField] private float showOffset_Y;
		[SerializeField] private float hideOffset_Y = 500;
		[SerializeField] private float plusOffset_Y = 50;
		/// <summary>
		/// The running coroutine reads this flag on every pass, so calling HideList while the list
		/// is opening also makes that coroutine snap the list shut.
		/// </summary>
		private bool isShowList = true;
		private string selectLabelName = string.Empty;

		private UISprite currentSprite;
		private UIButton currentButton;

		/// <summary>
		/// Stays null until SetCallbackEvent is called; a selection with no callback still updates
		/// the sprite.
		/// </summary>
		ObjectDelegate onSelectObjectCompleteCallback;


		void OnEnable(){

			currentSprite = _currentWidget.GetComponent<UISprite> ();
			currentButton = _currentWidget.GetComponent<UIButton> ();

			// Each enable starts with the list closed at hideOffset_Y.
			InitClip ();
		}

		// Use this for initialization
		void Start ()
		{

		}

		// Update is called once per frame
		void Update ()
		{

		}

		public void SetCallbackEvent(ObjectDelegate callback){
			onSelectObjectCompleteCallback = callback;
		}

		void InitClip()
		{

			Debug.Log ("InitClip");

			_dropView.clipOffset = new Vector2 (0, hideOffset_Y);
		}

		public void OnChoiceWidget(){
            ShowList ();
		}

		public void CallSelectWidget(DropDownListWidget target)
		{
			Debug.Log ("CallSelectWidget");

			HideList ();

			UIButton _struct = target.GetComponent<UIButton> ();
			// The chosen entry's normal sprite name becomes both the displayed sprite and the
			// current button's normal sprite.
			selectLabelName = _struct.normalSprite;
			currentSprite.spriteName = selectLabelName;
			currentButton.normalSprite = selectLabelName;
			
            if (onSelectObjectCompleteCallback != null) onSelectObjectCompleteCallback(target.gameObject);
        }

		void ShowList(){
			isShowList = true;
			StartCoroutine (CoClipUpdate ());
		}

		void HideList(){
			isShowList = false;
			StartCoroutine (CoClipUpdate ());
		}
    
		IEnumerator CoClipUpdate(){
		    
			bool iscliping = true;
		    
			do
			{
				Vector2 getOffset = _dropView.clipOffset;

				if (isShowList) {
		    	
                    // With the defaults of 500 hidden, 0 shown and a step of 50, the offset goes
                    // 450, 400, … down to 0, then lands exactly on showOffset_Y and stops, so it
                    // never overshoots.
                    if ( getOffset.y - plusOffset_Y >= showOffset_Y) {
						_dropView.clipOffset = new Vector2 (getOffset.x, getOffset.y - plusOffset_Y);
					}
					else {
						_dropView.clipOffset = new Vector2 ( 0, showOffset_Y );
						iscliping = false;
					}

				}
				else {
					// Hiding is not animated: the offset jumps to the closed value in a single
					// pass.
					_dropView.clipOffset = new Vector2 ( 0, hideOffset_Y );
					iscliping = false;
				}
		    
		        // Waits about one frame between steps, so the opening speed depends on the frame
		        // rate.
		        yield return new WaitForSeconds(0.01f);

			}
			while(iscliping);
		}
	}
}
