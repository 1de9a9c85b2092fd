/*
 * Pans the quest selection background camera in response to drags, unless isFixing is set.
 */
using UnityEngine;

namespace Garberex.Scene
{
	/* クエスト選択画面背景制御
	*/
	public class QuestTopBgController : MonoBehaviour
	{
		public Transform cameraTransform;

		private bool _isFixing;

		/*
			背景移動無効にするか
		 */
		public bool isFixing
		{
			get
			{
				return _isFixing;
			}
			set
			{
				_isFixing = value;
			}
		}

		private void OnDrag(Vector2 delta)
		{
			if (_isFixing)
			{
				return;
			}
			if (cameraTransform == null)
			{
				return;
			}

			Vector3 localPosition = cameraTransform.localPosition;

			// Each drag unit moves the camera 0.01 in the opposite direction. For example, a drag
			// of 100 to the right lowers x by 1.0. x is clamped to [-2.3, 3.5], and z, which
			// follows vertical drag, is clamped to [-15.5, -6.0].
			localPosition.x += delta.x * -0.01f;
			if (localPosition.x < -2.3f)
			{
				localPosition.x = -2.3f;
			}
			if (localPosition.x > 3.5f)
			{
				localPosition.x = 3.5f;
			}
			localPosition.z += delta.y * -0.01f;
			if (localPosition.z < -15.5f)
			{
				localPosition.z = -15.5f;
			}
			if (localPosition.z > -6.0f)
			{
				localPosition.z = -6.0f;
			}

			cameraTransform.localPosition = localPosition;
		}
	}
}
