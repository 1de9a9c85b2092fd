/*
 * Fires onLongPress once per press after the press is held longer than durationThreshold seconds.
 * NGUI's OnPress starts and stops the timing.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Garberex.Scene
{
	/// <summary>
	/// 長押しを検出して onLongPress を呼びます (NGUI の OnPress を受け取る)
	/// </summary>
	public class LongPressEventTrigger : MonoBehaviour
	{
		/// <summary>
		/// 長押しとみなす秒数
		/// </summary>
		public float durationThreshold = 1.0f;

		public UnityEvent onLongPress = new UnityEvent();

		private bool isPointerDown = false;
		private bool longPressTriggered = false;
		private float timePressStarted;

		private void Update()
		{
			// 押している間に一度だけ呼ぶ
			if (isPointerDown && !longPressTriggered)
			{
				if (Time.time - timePressStarted > durationThreshold)
				{
					longPressTriggered = true;
					onLongPress.Invoke();
				}
			}
		}

		/// <summary>
		/// NGUI から押した/離した時に呼ばれる
		/// </summary>
		private void OnPress(bool isPressed)
		{
			isPointerDown = isPressed;
			if (isPressed)
			{
				timePressStarted = Time.time;
				// Cleared on each new press so the next hold can fire again. Releasing only stops
				// Update from checking.
				longPressTriggered = false;
			}
		}
	}
}
