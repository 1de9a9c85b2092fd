using UnityEngine;

namespace Garberex.Effect
{
	public class EffectTweenCtrl : MonoBehaviour
	{

		/// <summary>
		/// Starts true, so a freshly spawned effect counts as still moving until its tween reports
		/// completion.
		/// </summary>
		bool _isMoving = true;


		// Use this for initialization
		void Start ()
		{
	
		}
	
		// Update is called once per frame
		void Update ()
		{
	
		}

		public bool isMoving {
			get {
				return _isMoving;
			}
		}

		/// <summary>
		/// Once called, isMoving stays false; nothing here sets it back to true.
		/// </summary>
		public void tweenCompleteHandler ()
		{
			_isMoving = false;
		}
	}
}
