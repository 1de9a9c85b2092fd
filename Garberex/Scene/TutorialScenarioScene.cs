/*
 * Plays a tutorial scenario in the Utage engine and handles the player's sex and name entry. Start
 * reads the adventure id from the scene loader's parameter, waits for the engine to load, then
 * starts it at the matching label. didAppear launches main, which waits for the scenario to end
 * and then advances the TutorialManager. The scenario pauses on InputWait and SelectWait commands
 * while the matching panel is open. Submitting a name runs a word check, a name update and a sex
 * update in sequence. These share the connectComplete and isNGWord flags, and the name is stored
 * only if all of them succeed.
 */
using UnityEngine;
using System.Collections;

using Garberex;
using Garberex.Utility;

using Garberex.Audio;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Tutorial;

using Utage;

namespace Garberex.Scene {
/// <summary>
/// チュートリアルシナリオシーンクラス
/// </summary>
public class TutorialScenarioScene : SceneRoot<TutorialScenarioScene> {

	/// <summary>
	/// Start reads this back from SceneLoader.sceneParam with an as cast, so a parameter of any
	/// other type leaves the start label empty.
	/// </summary>
	public class SceneParam : BattleScene.SceneParam {
		public int adventure_id;
		/// <summary>
		/// For example, adventure_id 3 gives "SC3"; with the fixed prefix this is never empty, so
		/// Start uses it whenever the parameter is present.
		/// </summary>
		public string ScenarioName { get { return "SC" + adventure_id; } }
	}

	#region public member
	public AdvEngine	engine;
	public UIWidget		dialogPanel;
	public UIWidget		ruleDialogPanel;
	public UIWidget		inputPanel;
	public UIInput		inputObject;
	public UguiNovelText	titleLabel = null;
	#endregion //public member

	#region private member
	private string scenarioName;
	private string userName;
	/// <summary>
	/// 1 from the male button, 2 from the female button, 0 until either is pressed; sent unchanged
	/// in the sex update request.
	/// </summary>
	private int		sexType;
	/// <summary>
	/// Set to true at the start of each submission and then overwritten from the check and name
	/// update responses; true means the name is refused.
	/// </summary>
	private bool	isNGWord;
	/// <summary>
	/// Cleared before each request and set by that request's callback; connectNGWordAPI polls it
	/// every frame.
	/// </summary>
	private bool	connectComplete;
	#endregion //private member

	#region public event callback

	/// <summary>
	/// シーン初期化時
	/// </summary>
	public override void Awake() {
		base.Awake();
		if ( SingletonMonoBehaviour<AudioManager>.Instance != null ) {
			// 曲切替
			SingletonMonoBehaviour<AudioManager>.Instance.fadeOutBGM(3.0f);
		}
	}

	/// <summary>
	/// 開始時
	/// </summary>
	IEnumerator Start() {
		// 初期化
		scenarioName = string.Empty;

		// シナリオ情報取得
		if ( null != SingletonMonoBehaviour<SceneLoader>.Instance && null != SingletonMonoBehaviour<SceneLoader>.Instance.sceneParam ) {
			SceneParam param = SingletonMonoBehaviour<SceneLoader>.Instance.sceneParam as SceneParam;
			if ( null != param && false == string.IsNullOrEmpty( param.ScenarioName ) ) {
				scenarioName = param.ScenarioName;
			}
		}

		// シナリオ準備
		while ( engine.IsLoading ) { yield return 0; }
		// The label is assigned only after loading has finished and before StartGame, so the game
		// begins at the scenario chosen above.
		engine.StartScenarioLabel = scenarioName;
		engine.StartGame();
		engine.UiManager.ShowMessageWindow();
		// Waits one frame after showing the message window before setting isReady.
		yield return 0;
		
		// 準備完了
		isReady = true;
	}

	/// <summary>
	/// シーン表示前
	/// </summary>
	public override void willAppear() {
	}

	/// <summary>
	/// シーン表示後
	/// </summary>
	public override void didAppear() {
		// Each call to didAppear starts another main coroutine on this component.
		base.StartCoroutine( main() );
	}

	/// <summary>
	/// 更新時
	/// </summary>
	private void Update() {
	}

	#endregion //public event callback

	#region private method

	/// <summary>
	/// メイン処理
	/// </summary>
	private IEnumerator main() {
		// false == engine uses Unity's object-to-bool conversion, so a missing or destroyed engine
		// keeps this loop waiting frame by frame.
		while ( false == engine || false == engine.IsEndScenario ) { yield return null; }

		// シーン終了
		if(null == SingletonMonoBehaviour<TutorialManager>.Instance || SingletonMonoBehaviour<TutorialManager>.Instance.isDone) {
			Debug.LogError("unknown TutorialManager error");
		} else {
			SingletonMonoBehaviour<TutorialManager>.Instance.NextStep();
		}
	}

	#region AdvScenario dependent callback

	/// <summary>
	/// AdvScenarioよりコマンド通知
	/// </summary>
	/// <param name="command"></param>
	private void OnDoCommand(Utage.AdvCommandSendMessage command) {
		if ( command.Name == "InputWait" ) {
			dialogPanel.gameObject.SetActive( true );
		} else if ( command.Name == "SelectWait" ) {
			ruleDialogPanel.gameObject.SetActive( true );
		} else if ( command.Name == "AreaName" ) {
			// AreaName puts the command's Arg2 text into the title label.
			titleLabel.text = command.Arg2;
		}
	}

	/// <summary>
	/// AdvScenarioよりwait通知
	/// </summary>
	/// <param name="command"></param>
	private void OnWait(Utage.AdvCommandSendMessage command) {
		if ( command.Name == "InputWait" ) {
			// The input panel closes only after every server call succeeds, so InputWait holds the
			// scenario until a valid name has been stored.
			if ( dialogPanel.gameObject.activeSelf ||
				inputPanel.gameObject.activeSelf  ) {
				command.IsWait = true;
			} else {
				command.IsWait = false;
			}
		} else if ( command.Name == "SelectWait" ) {
			// The wait ends once the Yes or No button hides the rule dialog.
			if ( ruleDialogPanel.gameObject.activeSelf ) {
				command.IsWait = true;
			} else {
				command.IsWait = false;
			}
		}
	}

	#endregion //AdvScenario dependent callback

	#endregion //private method

	#region public unity callback

	public void OnClickMaleButton() {
		sexType = 1;
		userName = "コタロウ";		// 暫定的に入力強制
		setInputPanel();
	}

	public void OnClickFemaleButton() {
		sexType = 2;
		userName = "コハク";		// 暫定的に入力強制
		setInputPanel();
	}

	/// <summary>
	/// 名前入力UI表示
	/// </summary>
	public void setInputPanel() {
		// The input panel becomes active as the dialog closes, so InputWait keeps blocking the
		// scenario.
		dialogPanel.gameObject.SetActive( false );
		inputPanel.gameObject.SetActive( true );

		// 選択した性別にあった名前挿入
		inputObject.defaultText = userName;
		inputObject.value = userName;
	}

	public void OnClickSubmitButton() {
		// An empty entry is ignored; the submit button is disabled while a check is running.
		if ( inputObject.value != string.Empty ) {
			userName = inputObject.value;
			StartCoroutine( connectNGWordAPI() );
		}
	}

	private IEnumerator connectNGWordAPI() {
		isNGWord = true;
		
		// システムNGワードAPI
		if ( SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance ) {
			// ボタンを無効化
			UIButton btn = inputPanel.gameObject.GetComponentInChildren<UIButton>();
			// Only resetName turns the button back on; after a successful submission it stays off
			// and the panel is hidden.
			btn.enabled = false;

			// 通信開始
			connectComplete = false;
			SystemNGWordService service = new SystemNGWordService();
			// Percent-encoded before sending, so a space becomes %20.
			string encodedName = System.Uri.EscapeDataString( userName );
			service.request.text = encodedName;
			service.ServiceCallBack += ( sender, e ) => {
				SystemNGWordService _service = sender as SystemNGWordService;
				// A true result means the name passed the word check, so isNGWord is its negation.
				isNGWord = ! _service.response.ngword_response.data.result;
				connectComplete = true;
			};
			yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<SystemNGWord>(service);
		}

		// 通信完了まで待機
		while ( false == connectComplete ) {
			yield return null;
		}

		// 禁止されているワードがなければ
		if ( ! isNGWord ) {
			// 名前変更
			if ( SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance ) {
				connectComplete = false;
				UserUpdateNameService service = new UserUpdateNameService();
				string encodedName = System.Uri.EscapeDataString( userName );
				service.request.name = encodedName;
				service.ServiceCallBack += ( sender, e ) => {
					UserUpdateNameService _service = sender as UserUpdateNameService;
					// Any non-zero status is treated like a forbidden word and shows the same
					// dialog.
					if ( _service.response.response.status == 0 ) {
						isNGWord = false;
					} else {
						isNGWord = true;
					}
					connectComplete = true;
				};
				yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<UserUpdateName>(service);
			}

			// 通信完了まで待機
			while ( false == connectComplete ) {
				yield return null;
			}

			if ( isNGWord ) {
				// 禁止ワード処理
				DialogManager.Show( "禁止されているワードが含まれています", resetName );
				// Ends before the sex update and leaves the input panel open for another try.
				yield break;
			}

			// 性別変更
			if ( SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance ) {
				connectComplete = false;
				UserUpdateSexService service = new UserUpdateSexService();
				service.request.sex = sexType;
				// The sex update's response is not read; only its completion is awaited.
				service.ServiceCallBack += ( sender, e) => {
					connectComplete = true;
				};
				yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<UserUpdateSex>(service);
			}

			// 通信完了まで待機
			while ( false == connectComplete ) {
				yield return null;
			}

			// 入力された名前を反映
			engine.Param.TrySetParameter( "user_name", userName );
			// 入力パネルが非表示に
			inputPanel.gameObject.SetActive( false );

			// 入力した名前に更新
			SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.name = userName;

		} else {
			// 禁止ワード処理
			DialogManager.Show( "禁止されているワードが含まれています", resetName );
		}
	}

	/// <summary>
	/// Puts back the default name for the chosen sex and re-enables the first UIButton under the
	/// input panel.
	/// </summary>
	private void resetName() {
		inputObject.value = inputObject.defaultText;
		UIButton btn = inputPanel.gameObject.GetComponentInChildren<UIButton>();
		btn.enabled = true;
	}

	public void OnClickNoButton() {
		// 処理中断
		SingletonMonoBehaviour<TutorialManager>.Instance.isShowRule = false;
		ruleDialogPanel.gameObject.SetActive(false);
	}

	public void OnClickYesButton() {
		// 処理続行
		SingletonMonoBehaviour<TutorialManager>.Instance.isShowRule = true;
		ruleDialogPanel.gameObject.SetActive(false);
	}

	#endregion //public unity callback
}

}
