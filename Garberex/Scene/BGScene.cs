/*
 * Moves a camera forward along its local z axis in fixed 6-unit steps. Awake records the camera's
 * starting position as the target and moves this object to x = -5. The forward coroutine raises
 * the target by 6 and moves the camera toward it at speed units per second, snapping to the target
 * at the end. _isMoving rejects calls that overlap a running move, and resetPosition returns the
 * camera and target to the start.
 */
using UnityEngine;
using System.Collections;

namespace Garberex.Scene
{
    public class BGScene : MonoBehaviour
    {
        [SerializeField]
        Transform mainCameraTransform;

        Vector3 initialCameraPos;
        Vector3 targetCameraPos;

        const float FOWARD_LENGTH = 6;

        bool _isMoving = false;
        public bool isMoving { get { return _isMoving; } }

        void Awake()
        {
            initialCameraPos = mainCameraTransform.localPosition;
            targetCameraPos = initialCameraPos;

            // This moves the scene object itself, not the camera, whose position was recorded just
            // before.
            gameObject.transform.localPosition = new Vector3(-5, 0, 0);
        }

        void Start()
        {

        }

        void Update()
        {

        }

        public IEnumerator forward(float speed = 8f)
        {
            // A call made during a move logs a warning and ends at once, without adding another
            // step.
            if (_isMoving)
            {
                Debug.LogWarning("既に移動中です");
                yield break;
            }

            _isMoving = true;

            // The target adds up across calls: after two moves it is the initial z plus 12.
            targetCameraPos.z += FOWARD_LENGTH;

            while (true)
            {
                Vector3 pos = mainCameraTransform.localPosition;
                pos.z += speed * Time.deltaTime;
                // Snapping to the target keeps the camera from overshooting. At speed 8 and 60
                // frames per second, a 6-unit step takes about 45 frames.
                if (pos.z >= targetCameraPos.z)
                {
                    mainCameraTransform.localPosition = targetCameraPos;
                    break;
                }
                else
                {
                    mainCameraTransform.localPosition = pos;
                }

                yield return 0;
            }

            _isMoving = false;
        }

        public void resetPosition()
        {
            // The target is reset along with the camera, so the next forward goes to the initial z
            // plus 6.
            mainCameraTransform.localPosition = targetCameraPos = initialCameraPos;
        }
    }
}
