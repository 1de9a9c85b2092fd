/*
 * Singleton holding serialized minute, second and millisecond labels and matching float fields,
 * but its Start, Update and InitTimer bodies are empty, so nothing in this class reads or writes
 * them.
 */
using UnityEngine;
using Garberex.Utility;
using Garberex.Utility.NotEditor;

namespace Garberex.Difficult.UI {
    public class DifficultTimer : SingletonMonoBehaviour<DifficultTimer> {
        
        [SerializeField]
        private UILabel minuteLabel;
        [SerializeField]
        private UILabel secondLabel;
        [SerializeField]
        private UILabel millisecondLabel;

        // 計測用ミリ秒
        private float f_minute;
        private float f_second;
        private float f_millisecond;

        private void Start()
        {
        }
        
        private void Update()
        {
        }
        
        public void InitTimer(int timeLimit)
        {
        }
    }
}
