/*
 * Moves straight on to the title scene once this object starts, asking the scene loader singleton
 * for a black slide transition; Awake does nothing.
 */
using UnityEngine;

using Garberex.Utility;
using Garberex.Audio;

namespace Garberex.Scene {
	/// <summary>
	/// Garberexシーン中継クラス
	/// </summary>
	public class GarberexScene : MonoBehaviour {

        #region private method

        /// <summary>
        /// 初期化処理
        /// </summary>
        private void Awake() {
        }

		/// <summary>
		/// 自身の処理が開始された時
		/// </summary>
		private void Start() {
			SingletonMonoBehaviour<SceneLoader>.Instance.loadScene( "TitleScene", SceneLoader.TransitType.BlackSlide );
		}

		#endregion //private method
	}
}
