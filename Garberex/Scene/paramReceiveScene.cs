/*
 * Receiving end of the parameter demo. Start reads SceneLoader's sceneParam, shows its inputString
 * when it is this scene's SceneParam, and sets isReady. OnSubmit returns to ParamSendScene without
 * a parameter.
 */
using UnityEngine;
using Garberex;
using Garberex.Utility;

namespace Garberex.Scene{
	public class ParamReceiveScene : SceneRoot<ParamReceiveScene> {
		public class SceneParam
		{
			//SceneParamは以下に定義したり、他のファイルに分ける。
			//Const.Scene.sceneParamに定義するのは良し悪し。
			public string inputString;
		}
		//Objectをアサイン
		[SerializeField]
		UILabel label;
		// Use this for initialization
		void Start () {
			//受け取りと同時にキャスト
			var receiveParam = Utility.SingletonMonoBehaviour<SceneLoader>.Instance.sceneParam as
				SceneParam;
			//ここでアサインしたいオブジェクトに対して、参照を通す
			if (receiveParam != null) {
				// A missing param or one of another type makes the as-cast null, so the label
				// keeps its text.
				this.label.text = receiveParam.inputString;	
			}
			this.isReady = true;
		}

		public void OnSubmit()
		{
			Utility.SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("ParamSendScene", SceneLoader.TransitType.BlackSlide);
		}

	}
}
