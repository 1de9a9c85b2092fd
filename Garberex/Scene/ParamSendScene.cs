/*
 * Passes the label's text to ParamReceiveScene: OnSubmit wraps it in that scene's SceneParam and
 * hands it to SceneLoader with a black slide transition.
 */
using UnityEngine;
using Garberex.Utility;

namespace Garberex.Scene{
	public class ParamSendScene : SceneRoot<ParamSendScene> {

		[SerializeField]
		private UILabel uiLabel;
		// Use this for initialization
		void Start () {
			this.isReady = true;
		}

		public void OnSubmit()
		{
			var param = new ParamReceiveScene.SceneParam();
			//クリックしたタイミングで、テキストボックスから参照している
			param.inputString = uiLabel.text;
			//遷移先には2引数目で渡す
			Utility.SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("ParamReceiveScene",param,SceneLoader.TransitType.BlackSlide);
		}
	}
}
