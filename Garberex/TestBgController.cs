/*
 * Pans the assigned camera on NGUI drag events. Each drag moves its local x and z opposite to the
 * drag by 0.01 units per pixel, clamped to a fixed box.
 */
using UnityEngine;
using Garberex.Utility;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex
{
    /// <summary>
    /// カメラ操作スクリプト
    /// </summary>
    public class TestBgController : MonoBehaviour
    {
        /// <summary>
        /// カメラオブジェクト
        /// </summary>
        public Transform cameraTransform;

        private void OnPress(bool isDown)
        {
            NotEditor.Debug.Log("PRESS(" + (isDown ? "DOWN": "UP") + ")");
        }

        private void OnDrag(Vector2 delta)
        {
            // With no camera assigned, drags are ignored.
            if (cameraTransform == null) return;

            Vector3 p = cameraTransform.localPosition;

            // Example: a delta.x of 100 moves x by -1; x is held between -2.3 and 3.5.
            p.x += delta.x * -0.01f;
            if (p.x < -2.3f)
            {
                p.x = -2.3f;
            }
            else if (p.x > 3.5f)
            {
                p.x = 3.5f;
            }
            // Example: z at -6.5 with a delta.y of -100 becomes -5.5 and is clamped to -6.0; z
            // stays between -15.5 and -6.0.
            p.z += delta.y * -0.01f;
            if (p.z < -15.5f)
            {
                p.z = -15.5f;
            }
            else if (p.z > -6.0f)
            {
                p.z = -6.0f;
            }
            cameraTransform.localPosition = p;
        }
    }
}
