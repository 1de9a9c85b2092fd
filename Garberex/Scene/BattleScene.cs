/*
 * Runs one battle from loading to its end. Start waits for the movement, audio and effect
 * singletons, gets QuestStart data from a resume file, a server request or tutorial data, and then
 * builds the board, teams, stage, BGM and buffs before setting isReady. After the scene appears,
 * didAppearCR can show a debug menu and then begins the round flow: startNewRoundCR brings in the
 * round's enemies, and startBattleMainCR starts turns through startBattleCR until
 * checkIfRoundFinished flags the round as over. It then either clears the round or runs the lose,
 * continue and retire flow. Each turn ends in a drop callback or a timeout, which lead to attack
 * coroutines whose completion callbacks start the next startBattleCR, so turns chain through
 * callbacks rather than a loop. battleSceneStatus is the shared state that is written to the
 * resume files at each regular round start.
 */
using UnityEngine;
using System.Collections;
using Garberex;
using Garberex.Scene;
using Garberex.Utility;
using Garberex.Connection;
using Garberex.Connection.Model.Common;
using Garberex.Battle;
using Garberex.Battle.Model;
using Garberex.Battle.UI;
using Garberex.Battle.Effect;
using Garberex.Battle.Onboard;
using Garberex.Data.Battle;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Garberex.Audio;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Data.User;
using NotEditor = Garberex.Utility.NotEditor;
namespace Garberex.Scene
{
	using Const = Garberex.Const.ConstBattle;

	/// <summary>
	/// Derives from SceneRoot with itself as the type argument; sceneParam, isReady, willAppear and
	/// didAppear come from that base, and SceneLoader.loadScene hands a SceneParam to the new
	/// instance.
	/// </summary>
	public class BattleScene : SceneRoot<BattleScene>
	{
		#region Definition

		/// <summary>
		/// Turn length in seconds, passed to battleTimer.reset on every resetTimer call; the speed
		/// level and the good and excellent time buffs are passed alongside it rather than added to
		/// it.
		/// </summary>
		private const float TIME_LIMIT = 30f;
		private const float FORWARD_WAIT = 0.5f;
		private const int INCOMING_FORWARD_NUM = 0;
		/// <summary>
		/// Seconds shared by the round indicator's progress and the camera's forward move in
		/// incomingEnemyCR, so the indicator fills over the same time the camera travels.
		/// </summary>
		private const float FORWARD_DURATION = 1.875f;

		public override void OnDestroy () {
			base.OnDestroy();
			clearHistory();
		}

		/// <summary>
		/// Start checks isResume first, then a non-null param without isTutorial loads from the
		/// server. A null param leads to the tutorial path only when the inspector flag is set, and
		/// to the debug data path otherwise. A non-zero route_id marks a gacha quest.
		/// </summary>
		public class SceneParam
		{
			public bool isResume = false;
			// チュートリアルフラグ
			public bool isTutorial =false;
			/// <summary>
			/// Read by startNewRoundCR for the non-boss tutorial; when sceneParam is null,
			/// TutorialState.All is used instead.
			/// </summary>
			public Const.TutorialState tutorialState;
			// ワールドID
			public int world_id;
			// エリアID
			public int area_id;
			// 地区ID
			public int district_id;
			// 記号ID
			public int symbol_id;
			// クエストID
			public int quest_id;			
			// パーティ編成番号
			public int party_num;
			// 助っ人ユーザーID
			public int helper_id;
			// 0が返ってくる場合もあるので注意
			public int route_id;
		}

		// バトル開始データ取得APIレスポンスから得られたデータ
		public QuestStart questStart { get; private set; }

		// リーダーキャラクターのID
		public int leaderCharacterId {
			// Reads the leader id through battleSceneStatus rather than questStart; any exception
			// in the chain, such as a null battleSceneStatus or party before loading, is logged
			// and the fixed fallback is returned.
			get {
				try {
					return battleSceneStatus.questStart.party.character.character_id;
				} catch (Exception e) {
					NotEditor.Debug.LogError(e);
					return 1; // ボイスが無いものはこれを設定しとけば大丈夫
				}
			}
		}

		// 現在のラウンドがボスラウンドかどうかを取得する
		public bool isBoss { get; private set; }

		// ラウンド数を取得する
		int roundLength {
			// Throws if questStart or its rounds are null, so it is only read after quest data is
			// loaded, as in incomingEnemyCR and clearRoundCR.
			get {
				return questStart.rounds.Length;
			}
		}

		// ガチャによる冒険クエストかどうか
		private bool isGachaQuest {
			// A null sceneParam or a route_id of 0 gives false, and any other route_id gives true.
			// A gacha quest uses the gacha start and end services, never writes resume files and
			// keeps the setting button hidden.
			get {
				if (this.sceneParam == null || sceneParam.route_id == 0) return false;
				else return true;
			}
		}

		#endregion


		#region Editor




		/// <summary>
		/// Public and serialized, so the inspector can force the tutorial path when no sceneParam
		/// is given; Start also sets it for tutorial params, and loadQuestStartFromServer clears
		/// it.
		/// </summary>
		[SerializeField]
		public bool isTutorial;
		[SerializeField]
		private bool isSkip;
		[SerializeField]
		private int debugStartTutorialKifuNo;
		/// <summary>
		/// Start gives it the movement tables and the drop callback before any turn; each turn
		/// re-initializes it with a new or retried kifu.
		/// </summary>
		[SerializeField]
		public	VirtualBoard virtualBoard;
		[SerializeField]
		private KifuManager kifuManager;
		/// <summary>
		/// Reset at each turn start, started with onTimeUp, and stopped on a drop, a timeout, a
		/// special attack and while the setting dialog is open; its speed type picks the damage
		/// multiplier and the answer sound.
		/// </summary>
		[SerializeField]
		private BattleTimer battleTimer;
		[SerializeField]
		private AttackManager attackManager;
		[SerializeField]
		private GameObject settingButton;
		[SerializeField]
		private GameObject settingDialogPrefab;
		[SerializeField]
		public Camera nguiCameraObject;
		[SerializeField]
		private UICamera nguiCamera;
		[SerializeField]
		public UIPanel uiRoot;
		[SerializeField]
		public BoardPanel boardPanel;
		[SerializeField]
		private PlayerTeamManager playerTeamManager;
		[SerializeField]
		private EnemyTeamManager enemyTeamManager;
		[SerializeField]
		private GameObject view3dPrefab;
		[SerializeField]
		private ShaderEffectPlane shaderEffectPlane;
		[SerializeField]
		private BattleFastTravel fastTravelUI;
		[SerializeField]
		private ComboCtrl comboCtrl;
		/// <summary>
		/// Shown whenever setUiEnabled turns input off, as the inverse of the enabled flag.
		/// </summary>
		[SerializeField]
		private GameObject uiMask;
		/// <summary>
		/// Turned on in willAppear only after a failed quest-start request, before didAppearCR
		/// shows the error dialog.
		/// </summary>
		[SerializeField]
		private GameObject blackMask;
		[SerializeField]
		private UIPanel debugUIPanel;

		/// <summary>
		/// Created in onLoadQuestStartCompleteCR after both team managers know each other. It
		/// applies the leader character's ability buff with a true flag on a fresh load and with a
		/// false flag at every round's enemy entrance.
		/// </summary>
		private TokugiManager tokugiManager;

		#endregion


		#region Component


		/// <summary>
		/// Assigned in loadBgFromAB from the object named BattleStageCamera in the loaded stage
		/// scene; it stays null until then, and incomingEnemyCR and clearRoundCR rely on it.
		/// </summary>
		public Garberex.Battle.BattleStageCamera battleStageCamera { get; private set; }

		/// <summary>
		/// Holds the whole battle's state, including quest data, action list, party and unit
		/// status, current round and combo counter. It is a new instance for a fresh battle and the
		/// loaded resume data on resume.
		/// </summary>
		public Garberex.Battle.Model.BattleSceneStatus battleSceneStatus { get; private set; }

		/// <summary>
		/// Static, so a status loaded by CheckIfResumeAvailable before the scene load is still
		/// there when the new BattleScene's Start runs; Start takes it and nulls it.
		/// </summary>
		private static Garberex.Battle.Model.BattleSceneStatus LoadedResumeData;

		/// <summary>
		/// Checking has a side effect: the loaded status stays in LoadedResumeData for Start to
		/// take, and null from PersistentData.Load gives false.
		/// </summary>
		public static bool CheckIfResumeAvailable()
		{
			LoadedResumeData = PersistentData.Load<Garberex.Battle.Model.BattleSceneStatus>(Garberex.Const.ConstBattle.RESUME_FILENAME);
			return (LoadedResumeData != null);
		}
		/// <summary>
		/// Clears both the resume file and the static cache, so a later resume finds neither; the
		/// continue copy under RESUME_FILENAME_FOR_CONTINUE is not deleted here.
		/// </summary>
		public static void DeleteResumeData()
		{
			PersistentData.Delete (Garberex.Const.ConstBattle.RESUME_FILENAME);
			LoadedResumeData = null;
		}


		// バトル開始APIから得られたバトル開始完了レスポンス
		private Garberex.Connection.Model.Common.ResponseCommon<Garberex.Connection.Model.QuestStart> responseCommonQuestStart;

		// QuestActionListのデータから、DataIntegrityCode を生成するクラス
		private ActionHistoryManager actionHistoryManager;

		#endregion


		#region Parameter


		/// <summary>
		/// Set in Awake from BattleConfig; decides whether didAppearCR shows the debug menu before
		/// starting the first round and whether the debug panel is visible.
		/// </summary>
		private bool isDebugMode = false;
		/// <summary>
		/// Set when Start finds no resume, server or tutorial parameters; didAppearCR then asks
		/// whether to load debug data from the server or from a local resource.
		/// </summary>
		private bool isNoParams = false;
		/// <summary>
		/// Set when the quest-start or continue request returns no data; willAppear then shows the
		/// black mask, didAppearCR shows the error dialog instead of starting, and the lose flow
		/// stops after a failed continue.
		/// </summary>
		private bool isConnectionError = false;
		// 渡されたパラメータ
		private SceneParam _scene_param;

		/// <summary>
		/// Polled each frame by startBattleMainCR. Only checkIfRoundFinished sets it, and
		/// startBattleCR returns early when it is already true after the enemy phase.
		/// </summary>
		private  bool isRoundFinished = false;

		/// <summary>
		/// Written by the callback given to attackManager.startOutePresentationCR and passed on by
		/// the following playerAttackCR; the debug player attack sets it directly.
		/// </summary>
		private  int blockingNum;

		/// <summary>
		/// シーンのパラメータを取得します
		/// </summary>
		public SceneParam sceneParam {
			// The ?? caches the cast on the first read. If base.sceneParam is not a SceneParam,
			// the cast yields null, nothing is cached and the cast is tried again on each read.
			// loadQuestStartFromServerForDebug replaces the cache with its own parameters.
			get {
				// キャッシュしてパラメータを取得。
				return this._scene_param ?? (this._scene_param = base.sceneParam as SceneParam);
			}
		}


		#endregion


		#region Event Handler


		#endregion


		#region FSM


		#endregion


		#region Local Method


		/// <summary>
		/// Only the debug flag and the panel's visibility are set here; all loading is done in
		/// Start, which Unity runs after Awake.
		/// </summary>
		public override void Awake()
		{
			base.Awake();
			
			if (BattleConfig.isDebugMenuEnabled) {
				// デバッグ機能を有効にしたいときはここでフラグを立てる。
				isDebugMode = true;
			}
			
			// デバッグ表示設定
			if (this.isDebugMode) {
				this.debugUIPanel.gameObject.SetActive(true);
			} else {
				this.debugUIPanel.gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// As a coroutine Start runs across frames. isReady is set on every path except the
		/// missing-resume exit, which loads GarberexScene instead. After a failed server request it
		/// is set early together with isConnectionError.
		/// </summary>
		IEnumerator Start()
		{
			// Sets DOTween up with recycling on, safe mode off and only errors logged, before any
			// tween is made.
			DG.Tweening.DOTween.Init(true, false, DG.Tweening.LogBehaviour.ErrorsOnly);
			
			// The board's movement tables are copied from KomaMovementManager just below, so they
			// must be ready first.
			while (!SingletonMonoBehaviourAuto<KomaMovementManager>.Instance.isReady ) {
				yield return null;
			}
			
			virtualBoard.komaMovementDic = SingletonMonoBehaviourAuto<KomaMovementManager>.Instance.komaMovementDic;
			virtualBoard.komaMovementArray = SingletonMonoBehaviourAuto<KomaMovementManager>.Instance.komaMovementArray;
			// Every user drop on the board ends in onDidDropKoma, where each turn's outcome
			// branches.
			virtualBoard.onDidDropKomaCallback = this.onDidDropKoma;
			
			// A battle_operation setting of 2 turns tap mode on; any other value, or missing game
			// data or settings, turns it off.
			if (GameDataManager.Instance != null &&
				GameDataManager.Instance.UserSetting != null &&
				GameDataManager.Instance.UserSetting.battle_operation == 2 ) {
				Koma.SetTapMode(true);
			} else {
				Koma.SetTapMode(false);
			}
			
			// AudioManagerの準備完了待ち
			while (!SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.isReady) {
				yield return null;
			}
			
			// パラメータによるデータの取得場所判別
			if ( sceneParam != null && this.sceneParam.isResume )
			{
				// レジュームの場合
				NotEditor.Debug.Log("レジュームします");
				// CheckIfResumeAvailable may have filled the static cache already. It is only
				// reloaded from disk when the cache is empty. If neither source has data, the
				// scene returns to GarberexScene.
				if (BattleScene.LoadedResumeData == null && !CheckIfResumeAvailable()) {
					NotEditor.Debug.LogError("レジューム用データを読み込めませんでした");
					SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("GarberexScene", SceneLoader.TransitType.BlackSlide);
					yield break;
				}
				// The cached status becomes the live battleSceneStatus, and the cache is nulled so
				// a later BattleScene load must read the file again.
				battleSceneStatus = BattleScene.LoadedResumeData;
				BattleScene.LoadedResumeData = null;
				
				// ゲームデータの更新
				yield return StartCoroutine(GameDataManager.Instance.refresh(null));
				// Runs after the game data refresh has finished; the true flag makes the
				// completion step take questStart and the action list from the restored status
				// instead of creating new ones.
				yield return StartCoroutine(this.onLoadQuestStartCompleteCR(true));
			}
			else if (sceneParam != null && !sceneParam.isTutorial)
			{
				// 通常に冒険から呼び出された場合
				yield return loadQuestStartFromServer();
				// Only the request callback assigns questStart, so null here means no response
				// data arrived or ServerConnectionManager was missing and nothing was sent.
				if (questStart == null) {
					isConnectionError = true;
					// Set despite the failure; willAppear and didAppearCR read isConnectionError
					// and show the error instead of starting a round.
					isReady = true;
					yield break;
				}
				
				yield return StartCoroutine(this.onLoadQuestStartCompleteCR());
			}
			else
			{
				// デバッグ操作か、チュートリアルに飛んでくる場合
				bool isReturnToPrevSceneEnabled = false;
				if (sceneParam != null && this.sceneParam.isTutorial)
				{
					// チュートリアルの場合はフラグ立てて次へ
					debugStartTutorialKifuNo = 0;
					isTutorial = true;

					// Returning to the previous scene is enabled only when the battle was entered
					// from a scene other than TutorialScenarioScene or TitleScene;
					// BattleTutorialManager.initCR receives this flag.
					if(SceneLoader.Instance != null && 
						SceneLoader.Instance.prevSceneName != "TutorialScenarioScene" &&
						SceneLoader.Instance.prevSceneName != "TitleScene"){
						
						isReturnToPrevSceneEnabled = true;
					}
				} 
				
				// isTutorial may also come from the inspector when sceneParam is null, which also
				// leads to the tutorial data.
				if (isTutorial) {
					yield return StartCoroutine(loadTutorialDataCR(isReturnToPrevSceneEnabled));
				}
				else
				{
					// Neither params nor the inspector flag: loading waits until didAppearCR,
					// which offers the debug data sources.
					isNoParams = true;
				}
			}
			
			// Not reached after the missing-resume exit or the server-failure exit.
			isReady = true;
		}
		
		/// <summary>
		/// Takes the QuestStart data from BattleTutorialManager after its initialization, then runs
		/// the same completion steps as a server load.
		/// </summary>
		IEnumerator loadTutorialDataCR(bool isReturnToPrevSceneEnabled)
		{
			// コルーチンで初期化処理
			yield return StartCoroutine(BattleTutorialManager.Instance.initCR(isReturnToPrevSceneEnabled));
			
			// チュートリアルのクエストスタート用データを取得する
			questStart = BattleTutorialManager.Instance.tutorialData.questStart;
			
			yield return StartCoroutine(this.onLoadQuestStartCompleteCR());
		}
		
		
		/// <summary>
		/// Shared setup once questStart is known: status and action history, BGM, kifu data for
		/// regular battles, stage, team units, buffs and enemy models. It ends with input forced
		/// off, so nothing is playable until a turn turns it on.
		/// </summary>
		IEnumerator onLoadQuestStartCompleteCR(bool isResume = false)
		{
			if (isResume) {
				questStart = battleSceneStatus.questStart;
				// On resume the history manager is built over the restored action list, and the
				// item counter is restored as well.
				actionHistoryManager = new Garberex.Battle.ActionHistoryManager(battleSceneStatus.questActionList);
				BattleItemCounter.Instance.restore();
			} else {
				// クエストスタート情報を受けバトル用パラメータのinit
				initBattleSceneStatus();
				battleSceneStatus.questStart = questStart;
				battleSceneStatus.questActionList = new List<QuestEndService.QuestAction>();
				actionHistoryManager = new ActionHistoryManager(battleSceneStatus.questActionList);
			}
			
			// BGMのロード
			while (!Garberex.Utility.SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.isInitted) {
				yield return null;
			}
			// Both the normal and the boss BGM are requested in one call, and the loop below waits
			// until the audio manager reports them ready.
			Garberex.Utility.SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.getReadyForBGM(new string[]{
				questStart.quest.normal_bgm,
				questStart.quest.boss_bgm,
			});
			
			// リーダー台詞のロード
			SingletonMonoBehaviour<BattleVoiceManager>.Instance.preload( leaderCharacterId );
			// BGMの準備完了待ち
			while (!Garberex.Utility.SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.isReadyForBGM) {
				yield return null;
			}
			
			// BGMの再生
			if (isTutorial) {
				// チュートリアルのバトルでは指導者の解説が入るのでBGMは鳴らさない
				// チュートリアル表示レイヤーを表へ
				BattleTutorialManager.Instance.tutorialPanel.learningBg.transform.parent = this.uiRoot.transform;
				// Re-parents the tutorial background under this scene's UI root and shows it; no
				// BGM starts in this branch.
				BattleTutorialManager.Instance.tutorialPanel.learningBg.SetActive(true);
				
			} else {
				SingletonMonoBehaviour<BattleBgmManager>.Instance.play(questStart.quest.normal_bgm);
			}
			
			if (!isTutorial) {
				// Only regular battles prepare the normal kifu set; tutorial turns get their kifu
				// from BattleTutorialManager instead.
				yield return StartCoroutine(kifuManager.initCR(KifuManager.KifuDataType.Normal));
			}
			
			// 背景の読み込み
			yield return StartCoroutine(loadBgFromAB());
			
			// エフェクトマネージャの初期化完了待ち
			while (!Garberex.Utility.SingletonMonoBehaviour<BattleEffectManager>.Instance.isReady) {
				yield return null;
			}
			
			// Must come before the icon loading, the opponent links and the buffs below, because
			// it initializes playerTeamManager's units from the party array.
			setupMemberInfo(isResume);
			
			// ミタマのアイコンテクスチャを読み込む
			yield return StartCoroutine(playerTeamManager.loadMitamaIconTextures());
			
			// 配置場所を入場場所へ
			boardPanel.resetPosToIncoming();
			playerTeamManager.resetPosToIncoming();
			
			// 相手チームマネージャへの参照をセッティング
			playerTeamManager.opponentTeamManager = enemyTeamManager;
			// Each team manager gets a reference to the other before any buff or attack is
			// resolved.
			enemyTeamManager.opponentTeamManager = playerTeamManager;
			
			// 徳技開始バフ
			tokugiManager = new TokugiManager( playerTeamManager, enemyTeamManager );	
			// The start buff is applied only on a fresh battle, with the true flag, to the first
			// player unit.
			if ( !isResume ) {
				tokugiManager.applyTokugiBuff(questStart.party.character.character.ability_id, true, playerTeamManager.mitamaUnitArray[0]);
			}
			
			// バフ込みの必殺技計算
			playerTeamManager.updateSpecialCounterForAfterBuff();
			
			// 敵のモデルのプリロード
			StartCoroutine(enemyTeamManager.loadAllEnemySspjsCR(questStart.rounds));
			
			// 準備完了
			while (!enemyTeamManager.isReadyForSspj) {
				yield return null;
			}

			// Forced so that the call takes effect even though isUiEnabled is already false here;
			// without it setUiEnabled would only log a warning, leaving the mask and setting
			// button as they were.
			setUiEnabled(false, true);
		}
		
		/// <summary>
		/// Four unit status slots are created; playerTeamManager.init later pairs them with the
		/// party array from setupMemberInfo.
		/// </summary>
		void initBattleSceneStatus()
		{
			battleSceneStatus = new Garberex.Battle.Model.BattleSceneStatus();
			
			// 4体分のミタマを初期化
			battleSceneStatus.mitamaUnitStatusArray = new MitamaUnitStatus[] {
				new MitamaUnitStatus(),
				new MitamaUnitStatus(),
				new MitamaUnitStatus(),
				new MitamaUnitStatus(),
			};
		}
		
#region DB連携
		/// <summary>
		/// Both branches send the quest, party and helper ids and fill questStart and
		/// responseCommonQuestStart from the callback. The gacha request adds route_id, the other
		/// adds the world, area, district and symbol origin. Without ServerConnectionManager
		/// nothing is sent and questStart stays null.
		/// </summary>
		IEnumerator loadQuestStartFromServer()
		{
			// Server-loaded battles never take tutorial branches, even if the inspector flag was
			// set.
			this.isTutorial = false;
			if (this.isGachaQuest) {
				var gachaService = new QuestGachaStartService();
				var request = gachaService.request;
				NotEditor.Debug.Assert(request != null && null != sceneParam);
				request.route_id = sceneParam.route_id;
				request.quest_id = sceneParam.quest_id;
				request.party_num = sceneParam.party_num;
				request.helper_id = sceneParam.helper_id;

				// The response wrapper is kept as well, because showQuestStartError passes it to
				// the error dialog when data is missing.
				gachaService.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
					var sender = _sender as QuestGachaStartService;
					NotEditor.Debug.Assert (null != sender);
					this.questStart = sender.response.questStart.data;
					this.responseCommonQuestStart = sender.response.questStart;
				};
				if (ServerConnectionManager.Instance) {
					yield return ServerConnectionManager.Instance.Request<QuestStart>(gachaService);
				}

			} else {
				var questService = new QuestStartService();
				var request = questService.request;
				NotEditor.Debug.Assert(request != null && null != sceneParam);
				request.from = new QuestStartService.Request.From() {
					world_id = sceneParam.world_id,
					area_id = sceneParam.area_id,
					district_id = sceneParam.district_id,
					symbol_id = sceneParam.symbol_id,
				};
				request.quest_id = sceneParam.quest_id;
				request.party_num = sceneParam.party_num;
				request.helper_id = sceneParam.helper_id;
				questService.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
					var sender = _sender as QuestStartService;
					NotEditor.Debug.Assert(null != sender);
					this.questStart = sender.response.questStart.data;
					this.responseCommonQuestStart = sender.response.questStart;
				};
				if (ServerConnectionManager.Instance) {
					yield return ServerConnectionManager.Instance.Request<QuestStart>(questService);
				}
			}

		}
		
		/// <summary>
		/// Loads a TextAsset from Resources asynchronously, logging progress each frame, then
		/// deserializes its text with Json.NET into questStart.
		/// </summary>
		IEnumerator loadQuestStartFromLocal( string filename )
		{
			ResourceRequest resReq = Resources.LoadAsync<TextAsset> (filename);
			while (!resReq.isDone) {
				NotEditor.Debug.Log("Loading progress:" + resReq.progress.ToString());
				yield return null;
			}
			TextAsset ta = resReq.asset as TextAsset;
			questStart = JsonConvert.DeserializeObject<Garberex.Connection.Model.QuestStart>(ta.text);	
		}
		
		/// <summary>
		/// Debug chain whose order matters: authenticate, set the party on the server, fetch quest
		/// helpers, then request quest start with the first helper's id. It replaces the cached
		/// sceneParam with fixed quest and party values.
		/// </summary>
		IEnumerator loadQuestStartFromServerForDebug()
		{
			NotEditor.Debug.LogWarning("パラメータ決め打ちでサーバーからバトル開始データを読み込みます");
			
			// ユーザーアイディーの取得
			Coroutine co_auth = null;
			// Without saved user data a new UserData is made, which authProcess then registers
			// because it has no auth.
			UserData user_data = PersistentData.Load<UserData>(UserData.SAVE_FILENAME);
			if (user_data == null) {
				user_data = new UserData();
			}
			co_auth = StartCoroutine(authProcess(user_data));
			yield return co_auth;
			
			// ユーザーのパーティーを決め打ちする
			var debugService = new DebugUserSetPartyService();
			{
				var request = debugService.request;
				NotEditor.Debug.Assert(null != request);
			}
			debugService.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
			};
			if (ServerConnectionManager.Instance) {
				yield return ServerConnectionManager.Instance.Request<DebugUserSetParty>(debugService);
			}
			
			
			// 決め打ちデータでクエストヘルパー取得（開催期間などチェックを通す為助っ人取得APIを経由する）
			QuestHelpers questHelpers = null;
			var qhService = new QuestHelperService();
			{
				var request = qhService.request;
				NotEditor.Debug.Assert(null != request);
			}
			qhService.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
				var sender = _sender as QuestHelperService;
				questHelpers = sender.response.questHelpers.data;
			};
			if (ServerConnectionManager.Instance) {
				yield return ServerConnectionManager.Instance.Request<QuestHelpers>(qhService);
			}
			
			
			// バトルスタートデータ取得
			var service = new QuestStartService();
			{
				var request = service.request;
				NotEditor.Debug.Assert(null != request);
				// サーバー側で決め打ちするのでここのセットは形状を整える為だけに必要
				this._scene_param = new SceneParam();
				this._scene_param.quest_id = 1;
				this._scene_param.party_num = 1;
				
				// 助っ人IDは取得したデータからセットする
				this._scene_param.helper_id = questHelpers.users[0].id;
				
				request.quest_id = sceneParam.quest_id;
				request.party_num = sceneParam.party_num;
				request.helper_id = sceneParam.helper_id;
			}
			service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
				var sender = _sender as QuestStartService;
				NotEditor.Debug.Assert(null != sender);
				this.questStart = sender.response.questStart.data;
				this.responseCommonQuestStart = sender.response.questStart;
			};
			if (ServerConnectionManager.Instance) {
				yield return ServerConnectionManager.Instance.Request<Garberex.Connection.Model.QuestStart>(service);
			}	
		}
		
		QuestEnd loadQuestEndFromLocal( string filename )
		{
			QuestEnd q = null;
			TextAsset ta = Resources.Load<TextAsset> (filename);
			q = JsonConvert.DeserializeObject<QuestEnd>(ta.text);
			return q;
		}
#endregion
		
		// メンバー情報をセットアップする
		void setupMemberInfo(bool isResume)
		{
			// On a fresh battle the party array is the party's members followed by one extra
			// member carrying the helper leader's mitama, for example three members become four
			// entries with the helper last. On resume the saved array is used as it is.
			if (!isResume) {
				// バトルスタート情報のデータからメンバー情報を取得する
				List<Party.Member> partyMemberList = new List<Party.Member> (questStart.party.members);
				
				// パーティメンバー配列
				Party.Member lastMember = new Party.Member ();
				lastMember.mitama = questStart.helper.leader.mitama;	// 助っ人のリーダーミタマを追加
				partyMemberList.Add (lastMember);
				battleSceneStatus.partyMemberArray = partyMemberList.ToArray ();
			}
			
			// 攻撃ブースト時は倍率を上げる
			var comboMultiplier = 1f;

			// The combo multiplier given to playerTeamManager.init is 1 normally and 2 when the
			// status has an attack boost.
			if ( battleSceneStatus.hasAttackBoost() ) {
				comboMultiplier = 2f;
			}

			this.playerTeamManager.init(battleSceneStatus.partyMemberArray, battleSceneStatus.mitamaUnitStatusArray, isResume, comboMultiplier );
		}
		
		
		/// <summary>
		/// Loads the stage scene from an asset bundle named after the quest's asset id, then finds
		/// the stage camera in it, parents the camera rig under a new BattleStageParent object and
		/// sets up the camera.
		/// </summary>
		IEnumerator loadBgFromAB()
		{
			string questAssetId;
			
			if (questStart != null &&
				questStart.quest != null &&
				!String.IsNullOrEmpty(questStart.quest.asset_id)) {
				questAssetId = questStart.quest.asset_id;
			} else {
				// When the asset id is missing or empty, the error is logged and the fixed id
				// below is used instead.
				NotEditor.Debug.LogError("questStart.quest.asset_id を取得できませんでした");
				questAssetId = "53";
			}
			
			// For example, an asset_id of 12 gives assets/bundle/stage_bg/12/scene/12.unity3d with
			// the asset name 12.
			string assetBundleName = string.Format("assets/bundle/stage_bg/{0}/scene/{1}.unity3d", questAssetId, questAssetId);
			string assetName = questAssetId;
			
			AssetBundleLoadOperation loadOperation = AssetBundleManager.LoadLevelAsync(assetBundleName, assetName, true );
			// A null operation ends the coroutine after logging, and battleStageCamera then stays
			// unassigned.
			if (loadOperation == null) {
				NotEditor.Debug.LogError("AssetBundleLoadLevelOperation が null です");
				yield break;
			}
			yield return StartCoroutine(loadOperation);
			
			// ステージカメラを取得する
			GameObject battleStageCameraObject = GameObject.Find("BattleStageCamera");
			// Needs the loaded stage to contain an object named BattleStageCamera with that
			// component.
			battleStageCamera = battleStageCameraObject.GetComponent<BattleStageCamera>();
			
			GameObject stageParent = new GameObject();
			stageParent.transform.parent = this.transform;
			stageParent.name = "BattleStageParent";
			
			// Moves the camera's grandparent under the new stage parent, so placing stageParent
			// below moves the camera rig with it.
			battleStageCamera.transform.parent.transform.parent = stageParent.transform;
			
			// 3D表示用オブジェクトを生成してカメラを初期化
			var view3dObject = GameObject.Instantiate( view3dPrefab ) as GameObject;
			// The camera receives the new 3D view object, the stage parent and the shader plane's
			// render texture.
			battleStageCamera.init(view3dObject, stageParent, shaderEffectPlane.getRenderTexture() );
			
			// ステージの位置を設定
			stageParent.transform.position = new Vector3(16f, 16f, 0f);

		}
		
		// 外部から呼ばれる初期化終了後に一度だけ呼ばれる処理
		public override void willAppear ()
		{
			// Shows the black mask only after a failed quest-start load; otherwise it does
			// nothing.
			if (isConnectionError) {
				blackMask.SetActive(true);
			}
		}
		
		// 外部から呼ばれるシーンが現れた後実行する処理
		override public void didAppear ()
		{

			// The work runs in didAppearCR so it can wait on dialogs across frames.
			StartCoroutine(didAppearCR());
		}
		
		// QuestStart API呼び出し失敗時にエラーダイアログを出す
		void showQuestStartError()
		{
			StartCoroutine (ServerConnectionManager.Instance.showErrorDialog<QuestStart> (this.responseCommonQuestStart));
		}

		/// <summary>
		/// After a connection error only the error dialog appears and no round starts. Without
		/// params, the debug data is loaded here and the full completion setup runs before the
		/// first round.
		/// </summary>
		IEnumerator didAppearCR()
		{
			if (isConnectionError) {
				showQuestStartError();
				yield break;
			}


			// フラグによってバトルの開始するかデバッグメニュー、DB連携
			
			if (isNoParams) {
				// DB連携に切り替えるか聞いてやる
				var go = Instantiate(SingletonMonoBehaviour<BattleUIManager>.Instance.prefabDebugDataMenu ) as GameObject;
				var dialog = go.GetComponent<BattleYesNoDialog>();
				// OKまで消さずに残って貰う
				SingletonMonoBehaviour<BattleUIManager>.Instance.pushDialog(dialog, false);

				while (!dialog.isResponded) {
					yield return null;
				}
				SingletonMonoBehaviour<BattleUIManager>.Instance.popDialog();

				// Yes loads from the server with fixed debug parameters; No loads the local
				// QuestStart resource with the name given below.
				if (dialog.isYes) {
					yield return StartCoroutine(loadQuestStartFromServerForDebug());
				} else {
					NotEditor.Debug.LogWarning("ローカルのデータを使用します");
					yield return StartCoroutine(loadQuestStartFromLocal( "QeustStartEdited" ));
				}
				
				// データロード完了処理
				yield return StartCoroutine(this.onLoadQuestStartCompleteCR());
			}

			
			// With the debug menu on, the first round waits until the menu responds; otherwise it
			// starts at once.
			if (isDebugMode) {
				var go = Instantiate(SingletonMonoBehaviour<BattleUIManager>.Instance.prefabDebugMenu ) as GameObject;
				var debugMenu = go.GetComponent<BattleDebugMenu>();
				
				SingletonMonoBehaviour<BattleUIManager>.Instance.pushDialog(debugMenu, false);
				// デバッグメニューの処理と接続
				StartCoroutine( debugMenu.waitForResponseCR( () => {
					SingletonMonoBehaviour<BattleUIManager>.Instance.popDialog();
					// デバッグメニュー終了でバトル開始
					StartCoroutine(startNewRoundCR());
				} ) );
			}
			else
			{
				//デバッグメニュー表示OFFならここでバトル開始
				StartCoroutine(startNewRoundCR());

			}

		}
		
		public bool isUiEnabled { get; private set; }
		
		/// <summary>
		/// A repeated call with the same value is ignored with a warning unless forced. The setting
		/// button stays hidden in tutorial and gacha battles; elsewhere it follows enabled.
		/// </summary>
		public void setUiEnabled( bool enabled, bool forced = false )
		{
			if (this.isUiEnabled == enabled && !forced) {
				NotEditor.Debug.LogWarning("UI の有効無効は設定済みです: " + enabled);
				return;
			}
			
			uiMask.SetActive(!enabled);
			if( isTutorial || isGachaQuest   ){
				settingButton.SetActive(false);
			}else{
				settingButton.SetActive(enabled);
			}
			playerTeamManager.setUiEnabled(enabled);
			
			isUiEnabled = enabled;
		}
		
		/// <summary>
		/// Sums the AddGoodTime and AddExcellentTime buffs and hands them to the timer with
		/// TIME_LIMIT and the team speed level; for example buff totals of 1.5 and 0.5 give
		/// reset(30, level, 1.5, 0.5).
		/// </summary>
		void resetTimer()
		{
			float addGoodTime = 0f;
			float addExcellentTime = 0f;
			addGoodTime += playerTeamManager.buffManager.calcSummedBuffValue(BuffType.AddGoodTime);
			addExcellentTime += playerTeamManager.buffManager.calcSummedBuffValue(BuffType.AddExcellentTime);
			
			battleTimer.reset (TIME_LIMIT, playerTeamManager.calcSpeedLevel(), addGoodTime, addExcellentTime);
		}

		/// <summary>
		/// 新ラウンド開始
		/// </summary>
		/// <returns>The new round CR.</returns>
		public System.Collections.IEnumerator startNewRoundCR() {
			
			// The timer is reset before the tutorial branch, so even the tutorial path that ends
			// early starts from a reset timer.
			resetTimer();
			
			// チュートリアルならここで専用処理に入る。時間計測は何もしない
			if (isTutorial) {
				// Only the tutorial boss variant goes on into the regular round flow; any other
				// tutorial hands control to BattleTutorialManager and ends this coroutine.
				if ( BattleTutorialManager.Instance.isTutorialBoss() ) {
					// バトルチュートリアル
					NotEditor.Debug.Log("このままチュートリアル戦闘に入ります");
				}else{
					// 将棋の解説チュートリアル
					NotEditor.Debug.Log("将棋の解説チュートリアルに入ります");

					Const.TutorialState tutorialState = Const.TutorialState.All;
					if (this.sceneParam != null) {
						tutorialState = this.sceneParam.tutorialState;
					}
					
					BattleTutorialManager.Instance.startTutorial(tutorialState);
					
					yield break;
				}
			} else {
				// Regular battles save the status twice at every round start: one file is the
				// resume target, the other a copy that the continue path later copies back over
				// it. Gacha quests save neither.
				if (!isGachaQuest) {
					PersistentData.Save<BattleSceneStatus>(battleSceneStatus, Const.RESUME_FILENAME);
					PersistentData.Save<BattleSceneStatus>(battleSceneStatus, Const.RESUME_FILENAME_FOR_CONTINUE);
				}
			}
			
			yield return StartCoroutine ( incomingEnemyCR () );
			
			// Started and not awaited; startNewRoundCR ends here while startBattleMainCR runs the
			// round.
			StartCoroutine(startBattleMainCR());
			
		}


		/// <summary>
		/// バトルのメイン処理
		/// </summary>
		private IEnumerator startBattleMainCR() {

			// Cleared before the first turn; turns then chain through callbacks until
			// checkIfRoundFinished sets it.
			isRoundFinished = false;
			// The first turn of a round skips the enemy phase and is not a retry.
			StartCoroutine(startBattleCR(false, false));
			
			while (!isRoundFinished) {
				yield return null;
			}
			
			// A round that ended with the enemies defeated counts as cleared; any other end is
			// treated as the player's defeat.
			if (enemyTeamManager.checkIfEnemyDefeated()) {
				// 敵を倒していた場合はそのまま終わる
				yield return StartCoroutine(clearRoundCR());
			}
			else
			{
				// 自分が全部倒されたら敗北とみなしてUI表示
				DeleteResumeData();
				
				// 敗北時の処理
				// 敗北ダイアログを出してジングルを鳴らし、2秒後に消す
				SingletonMonoBehaviour<AudioManager>.Instance.playJingle("jingle03_battle_lose");
				SingletonMonoBehaviour<BattleVoiceManager>.Instance.play(leaderCharacterId, BattleVoiceManager.VoiceType.敗北);
				
				var loseDialog = (GameObject.Instantiate(SingletonMonoBehaviour<BattleUIManager>.Instance.prefabLoseDialog) as GameObject).GetComponent<BattleYesNoDialog>();
				SingletonMonoBehaviour<BattleUIManager>.Instance.pushDialog(loseDialog);
				
				SingletonMonoBehaviour<BattleEffectManager>.Instance.showLose();
				// The lose dialog closes on a response or after 2 seconds, whichever comes first.
				float time = 0f;
				while (!loseDialog.isResponded) {
					time += Time.deltaTime;
					if (time >= 2f) {
						break;
					}
					yield return null;
				}
				SingletonMonoBehaviour<BattleUIManager>.Instance.popDialog();
				
				NotEditor.Debug.Log("敗北ダイアログ終了");

				// 誰かがコンティニューを押すまで敗北UI処理
				bool isRetired = false;
				bool isContinueDialogRemained = false;
				// With no magatama and the shop still locked there is no way to continue, so
				// retire starts at once.
				if (magatamaNum <= 0 && !isShopAvailable) {
					StartCoroutine(proceedRetireCR());
					yield break;
				}
				
				// 勾玉が0なら課金処理へ
				while (magatamaNum <= 0 && isShopAvailable) {
					
					// お店へ遷移
					yield return StartCoroutine(openMagatamaShopCR());
				}
				
				// コンティニューダイアログを出す
				int orgMagatamaNum = magatamaNum;
				// orgMagatamaNum was taken just before, so the completion dialog can show the
				// counts before and after the continue.
				var continueDialog = (GameObject.Instantiate(SingletonMonoBehaviour<BattleUIManager>.Instance.prefabContinueDialog) as GameObject).GetComponent<BattleContinueDialog>();
				continueDialog.labelMagatamaNum.text = orgMagatamaNum.ToString() + "個";
				SingletonMonoBehaviour<BattleUIManager>.Instance.pushDialog(continueDialog);
				
				// Repeats only when the player declines to continue and then declines to retire;
				// the same continue dialog object is waited on again.
				do {
					isContinueDialogRemained = false;
					
					while (!continueDialog.isResponded) {
						yield return null;
					}
					
					if (continueDialog.isYes) {
						NotEditor.Debug.Log("コンティニューする選択");
						// On a failed request this coroutine ends here with the continue dialog
						// still pushed; continueApiCR has already shown the error dialog.
						yield return StartCoroutine(continueApiCR());
						if (isConnectionError) {
							yield break;
						}
					}
					else
					{
						NotEditor.Debug.Log("コンティニューしない選択");
						
						// リタイア確認
						var retireDialog = (GameObject.Instantiate(SingletonMonoBehaviour<BattleUIManager>.Instance.prefabRetireDialog) as GameObject).GetComponent<BattleYesNoDialog>();
						SingletonMonoBehaviour<BattleUIManager>.Instance.pushDialog(retireDialog);
						
						while (!retireDialog.isResponded) {
							yield return null;
						}
						
						if (retireDialog.isYes) {
							NotEditor.Debug.Log("リタイア選択");
							isRetired = true;
						} else {
							NotEditor.Debug.Log("閉じる選択");
							isContinueDialogRemained = true;
						}
						
						SingletonMonoBehaviour<BattleUIManager>.Instance.popDialog();
					}
					
				} while (isContinueDialogRemained);
				
				// Pops the continue dialog once the loop has ended.
				SingletonMonoBehaviour<BattleUIManager>.Instance.popDialog();
				
				NotEditor.Debug.Log("コンティニューダイアログ終了");
				
				yield return null; //一応フレームを送る
				
				if (isRetired) {
					yield return StartCoroutine(proceedRetireCR());
				}
				else
				{
					// 続行
					
					// BattleSceneStatusをロードし直す。
					if (!isGachaQuest) {
						// Copies the status saved at this round's start back over the resume file,
						// so a later resume starts from the start of this round.
						var tempStatus = PersistentData.Load<BattleSceneStatus>(Const.RESUME_FILENAME_FOR_CONTINUE);
						PersistentData.Save<BattleSceneStatus>(tempStatus, Const.RESUME_FILENAME);
					}
					
					var completeContinueDialog = (GameObject.Instantiate(SingletonMonoBehaviour<BattleUIManager>.Instance.prefabContinueCompleteDialog) as GameObject).GetComponent<BattleContinueCompleteDialog>();
					completeContinueDialog.labelMagatamaBefore.text = orgMagatamaNum.ToString() + "個";
					completeContinueDialog.labelMagatamaAfter.text = magatamaNum.ToString() + "個";
					SingletonMonoBehaviour<BattleUIManager>.Instance.pushDialog(completeContinueDialog);
					
					while (!completeContinueDialog.isResponded) {
						yield return null;
					}
					SingletonMonoBehaviour<BattleUIManager>.Instance.popDialog();
					
					// 全員復活して戦い再開
					playerTeamManager.reviveAll(100f);
					// The continue fully revives every unit and fills the special counter before
					// the turn restarts.
					playerTeamManager.maximizeSpecialCounter();
					// Restores the BGM that matches the current round.
					if (isBoss) {
						SingletonMonoBehaviour<BattleBgmManager>.Instance.play( questStart.quest.boss_bgm );
					} else {
						SingletonMonoBehaviour<BattleBgmManager>.Instance.play( questStart.quest.normal_bgm );
					}
					
					// Restarts the turn flow for the same round; the enemies are not created
					// again.
					StartCoroutine(startBattleMainCR());

				}
			}
		}
		
		/// <summary>
		/// Requests a continue and on success writes the returned paid and free magatama counts
		/// into user data. Missing data or a missing user shows the error dialog and sets
		/// isConnectionError.
		/// </summary>
		IEnumerator continueApiCR()
		{
			QuestContinue questContinue = null;
			Garberex.Connection.Model.Common.ResponseCommon<QuestContinue> responseCommonQuestContinue = null;
			
			var qcService = new QuestContinueService();
			{
				var request = qcService.request;
				NotEditor.Debug.Assert(null != request);
			}
			qcService.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
				var sender = _sender as Garberex.Connection.Service.QuestContinueService;
				questContinue = sender.response.questContinue.data;
				responseCommonQuestContinue = sender.response.questContinue;
			};
			if (ServerConnectionManager.Instance) {
				yield return ServerConnectionManager.Instance.Request<QuestContinue>(qcService);
			}
			
			if (questContinue == null || questContinue.user == null) {
				StartCoroutine( ServerConnectionManager.Instance.showErrorDialog<QuestContinue> (responseCommonQuestContinue) );
				isConnectionError = true;
				yield break;
			}

			// 勾玉数を更新する
			updateMagatamaNum( questContinue.user.paid_magatama, questContinue.user.free_magatama );
		}
		
		
		/// <summary>
		/// 勾玉購入ダイアログを出す
		/// </summary>
		public System.Collections.IEnumerator openMagatamaShopCR()
		{
			// 機能解放前は項目をマスクする
			var continuePurchaseDialog = (GameObject.Instantiate(SingletonMonoBehaviour<BattleUIManager>.Instance.prefabContinuePurchaseDialog) as GameObject).GetComponent<BattleYesNoDialog>();
			// Every child named Mask is shown while released_feature is below 1 and hidden from 1
			// upward.
			Transform[] masks = continuePurchaseDialog.GetComponentsInChildren<Transform>();
			foreach (var mask in masks) {
				if (mask.name == "Mask") {
					mask.gameObject.SetActive( ( GameDataManager.Instance.User.released_feature < 1 ) );
				}
			}
			SingletonMonoBehaviour<BattleUIManager>.Instance.pushDialog(continuePurchaseDialog);
			
			while (!continuePurchaseDialog.isResponded) {
				yield return null;
			}
			SingletonMonoBehaviour<BattleUIManager>.Instance.popDialog();
			
			// Yes opens the payment dialog under uiRoot and waits for its close event, which only
			// logs the counts; the caller reads magatamaNum again afterwards.
			if (continuePurchaseDialog.isYes) {
				NotEditor.Debug.Log("勾玉購入する選択");
				
				bool isPaymentResponded = false;
				// 決済ダイアログへ
				var paymentDialog = NGUITools.AddChild(uiRoot.gameObject, SingletonMonoBehaviour<BattleUIManager>.Instance.prefabMagatamaPaymentDialog).GetComponent<MagatamaPaymentDialog>();
				paymentDialog.OnCloseDialog += (int previous, int following, int paid) => {
					NotEditor.Debug.Log( string.Format( "勾玉 previous: {0}, following: {1}, paid: {2}", previous, following, paid ) );
					isPaymentResponded = true;
				};
				
				while (!isPaymentResponded) {
					yield return null;
				}
			}
			else
			{
				NotEditor.Debug.Log("勾玉購入しないを選択したのでリタイア処理に入ります");
				// Retire is started without being awaited, and this coroutine ends.
				StartCoroutine(proceedRetireCR());
				yield break;
			}
		}
		
		/// <summary>
		/// Returns 0 with a warning when GameDataManager is missing, which the lose flow treats
		/// like having none; each read is logged.
		/// </summary>
		int magatamaNum {
			get {
				int num = 0;
				if (GameDataManager.Instance == null) {
					NotEditor.Debug.LogWarning("GameDataManager が存在しません");
					return num;
				}
				
				num = GameDataManager.Instance.User.Magatama;
				NotEditor.Debug.Log("勾玉数: " + num);
				
				return num;
			}
		}
		
		/// <summary>
		/// A released_feature of 1 or more counts as available, the same threshold that toggles the
		/// masks in openMagatamaShopCR.
		/// </summary>
		bool isShopAvailable {
			get {
				if (GameDataManager.Instance == null) {
					NotEditor.Debug.LogWarning("GameDataManager が存在しません");
					return false;
				}
				
				return (GameDataManager.Instance.User.released_feature >= 1);
			}
		}
		
		/// <summary>
		/// Sets both counts from the continue response; without GameDataManager it only logs a
		/// warning.
		/// </summary>
		void updateMagatamaNum(int paid, int free)
		{
			if (GameDataManager.Instance == null) {
				NotEditor.Debug.LogWarning("GameDataManager が存在しません");
				return;
			}
			
			GameDataManager.Instance.User.paid_magatama = paid;
			GameDataManager.Instance.User.free_magatama = free;
		}
		
		/// <summary>
		/// 始まり
		/// </summary>
		/// <returns>The battle CR.</returns>
		IEnumerator startBattleCR(bool isEnamyAttackEnabled = true, bool isRetryEnabled = false)
		{


			// 敵の次の攻撃時間を減らす
			if (isEnamyAttackEnabled) {
				// Tutorial turns use scripted wait counts per kifu number instead of the regular
				// countdown; kifu numbers without a case here skip the enemy phase.
				if (isTutorial) {
					if (virtualBoard.kifu.no == 7) {
						enemyTeamManager.updateInitialWaitCountForTutorial("1", 2);
					}
					else if (virtualBoard.kifu.no == 8) {
						if (isLastDropCorret) {
							enemyTeamManager.updateWaitCountForTutorial("1", 0);

							yield return new WaitForSeconds( 0.5f );

							// 敵のこうげき
							yield return StartCoroutine(enemyAttackCR());

							enemyTeamManager.updateInitialWaitCountForTutorial("1", 2);
							
							yield return StartCoroutine(BattleTutorialManager.Instance.afterEnemyAttackPresentation4());
						}
						
					}
					else if (virtualBoard.kifu.no == 9) {
						// A timeout or any speed rating other than Excellent shows the time-limit
						// presentation and no enemy attack.
						if (battleTimer.isTimeUp || battleTimer.getSpeedType() != Const.SpeedType.Excellent) {
							yield return StartCoroutine(BattleTutorialManager.Instance.timelimitPresentation());
						}
						else
						{
							if (isLastDropCorret) {
								enemyTeamManager.updateWaitCountForTutorial("1", 0);
								yield return new WaitForSeconds( 0.5f );
								// 敵のこうげき
								yield return StartCoroutine(enemyAttackCR());
								enemyTeamManager.updateInitialWaitCountForTutorial("1", 2);
							}
							
							yield return StartCoroutine(BattleTutorialManager.Instance.afterEnemyAttackPresentation5(isLastDropOute, isLastDropCorret, null));
						}
						
					}
					else if (virtualBoard.kifu.no == 10 && battleTimer.isTimeUp) {
						yield return StartCoroutine(BattleTutorialManager.Instance.timeupPresentation2());
					}
				}
				else
				{
					// The returned flag decides whether the enemy attacks after the 0.5 s pause,
					// which runs either way.
					bool isAttackable = enemyTeamManager.decreaseAttackWait( EnemyWaitCountDecreaseParam.Common );
					
					yield return new WaitForSeconds( 0.5f );
					
					if (isAttackable) {
						// 敵のこうげき
						yield return StartCoroutine(enemyAttackCR());
					}
					
					enemyTeamManager.resetAttackWaitIfZero();
				}
			}
			
			
			
			// ラウンドが終了していたら抜ける
			if (isRoundFinished) yield break;
			
			// ターン開始処理
			
			bool isDuringCombo = (battleSceneStatus.getCurrentCombo() == 0) ? false : true;
			// A non-zero current combo marks the player buff update as during a combo; the enemy
			// update always gets false.
			MitamaTeamManagerGeneric<PlayerTeamManager>.Instance.updateBuff(isDuringCombo);
			MitamaTeamManagerGeneric<EnemyTeamManager>.Instance.updateBuff(false);
			resetTimer();
			
			// 棋譜をもらう
			Kifu kifu = null;
			// A retry reuses the last kifu; when none exists, kifu stays null and a new one is
			// taken below.
			if (isRetryEnabled) {
				if (isTutorial) {
					kifu = BattleTutorialManager.Instance.getLastKifu();
				} else {
					kifu = kifuManager.getLastKifu();
				}
				
			}
			
			if (kifu == null) {
				// リトライでない場合は棋譜を新しく取る。
				if (isTutorial) {
					kifu = BattleTutorialManager.Instance.getKifu();
				} else {
					// Loading is asynchronous: the callback fills kifu, and the loop below waits
					// for it.
					StartCoroutine(kifuManager.loadRandomKifuCR(
						delegate(Kifu loadedKifu) {
							kifu = loadedKifu;
						}
					));

				}
			}
			
			while (kifu == null) {
				yield return null;
			}
			
			
			// ズーミングはリトライされたとき以外発生。
			bool isZoomingEnabled = !isRetryEnabled;
			// 盤面を初期化
			virtualBoard.init(kifu, isRetryEnabled, false, false, isZoomingEnabled);
			virtualBoard.setCandidate();
			
			// 駒の登場演出
			virtualBoard.startKomaIncoming();
			virtualBoard.startCandidateAnimation();
			
			// Only a new kifu gets the short pause and the zoom-in; a retry keeps the current
			// view.
			if (isZoomingEnabled) {
				yield return new WaitForSeconds (0.3f);
				yield return virtualBoard.startZoomInFocus(0.25f);
			}
			
			if (isTutorial) {

				// The timer is hidden for tutorial kifu numbers below 9, so only kifu 9 and 10
				// show it.
				if(virtualBoard.kifu.no < 9){
					battleTimer.hide();
				}
				
				if (virtualBoard.kifu.no == 7) {
					if (!isRetryEnabled) {
						yield return StartCoroutine(BattleTutorialManager.Instance.presentation1());
					}
					
				}
				else if (virtualBoard.kifu.no == 8) {
					if (!isRetryEnabled) {
						yield return StartCoroutine(BattleTutorialManager.Instance.presentation3());
					}
				}
				else if (virtualBoard.kifu.no == 9) {
					if (!isRetryEnabled) {
						yield return StartCoroutine(BattleTutorialManager.Instance.presentation5());
					}
				}
				else if (virtualBoard.kifu.no == 10 ) {
					if (!isRetryEnabled) {
						yield return StartCoroutine(BattleTutorialManager.Instance.presentation6());
					}
				}
			}
			
			setUiEnabled(true);
			// Input is turned on and the timer started only after every presentation, and a
			// timeout goes to onTimeUp.
			battleTimer.start(onTimeUp);
		}
		
		/// <summary>
		/// Either side fully defeated ends the round; otherwise input is turned on again for the
		/// next move. Callers that get true stop chaining turns, and startBattleMainCR sees the
		/// flag.
		/// </summary>
		bool checkIfRoundFinished()
		{
			if (playerTeamManager.checkIfMitamasDefeated() || enemyTeamManager.checkIfEnemyDefeated()) {
				isRoundFinished = true;
			}
			else
			{
				isRoundFinished = false;
				// UIを再度有効にする
				setUiEnabled(true);
			}
			
			return isRoundFinished;
		}
		
		IEnumerator incomingEnemyCR()
		{
			fastTravelUI.enableUI();
			
			// The last round is the boss round; for example with 3 rounds, currentRound 2 sets
			// isBoss.
			if (battleSceneStatus.currentRound == roundLength - 1) {
				isBoss = true;
			} else {
				isBoss = false;
			}
			
			if (isTutorial) {
				playerTeamManager.enableSpecialCounter(false, 0);
			}
			
			// The round indicator is shown only for quests with exactly four rounds.
			if (roundLength == 4) {
				// インジケーター表示と登場演出
				RoundIndicator.Instance.show(roundLength, battleSceneStatus.currentRound, 0.25f);
				yield return new WaitForSeconds(0.25f);
				RoundIndicator.Instance.startProgress(FORWARD_DURATION);
			}
			
			battleStageCamera.view3dObject.SetActive(false);
			// Creates this round's enemies from questStart.rounds at currentRound, so currentRound
			// must be in range.
			enemyTeamManager.createEnemies(questStart.rounds[battleSceneStatus.currentRound].enemies);
			
			// Applies the leader ability with the false flag at every round entrance, the first
			// one included.
			tokugiManager.applyTokugiBuff(questStart.party.character.character.ability_id,false, playerTeamManager.mitamaUnitArray[0]);
			
			// Not awaited; the loop below waits on the camera's isMoving flag instead.
			StartCoroutine(battleStageCamera.moveForwardCR(8f, FORWARD_DURATION, true));
			
			while (battleStageCamera.isMoving) {
				yield return null;
			}
			
			fastTravelUI.disableUI();
			yield return new WaitForSeconds (0.5f);
			if (isBoss) {
				if (isTutorial) {
					yield return BattleTutorialManager.Instance.showBeforeBossMessage(questStart.quest.boss_bgm);
					
				} else {
					// Regular boss entrance: BGM stops, the warning effect and alarm play, then
					// after 2 s the boss BGM starts and the boss encounter presentation runs.
					SingletonMonoBehaviour<AudioManager>.Instance.stopBGM();
					SingletonMonoBehaviour<BattleEffectManager>.Instance.createWithFilename("warning", EffectCategory.Normal);
					SingletonMonoBehaviour<AudioManager>.Instance.playSE("se25_boss_ararm", 0f);
					yield return new WaitForSeconds(2f);
					SingletonMonoBehaviour<BattleBgmManager>.Instance.play( questStart.quest.boss_bgm );
					yield return SingletonMonoBehaviour<BattleEffectManager>.Instance.doEntountPresentationBossCR( battleStageCamera.view3dObject );
				}
			}
			else
			{
				yield return (SingletonMonoBehaviour<BattleEffectManager>.Instance.doEncountPresentationNormalCR(battleStageCamera.view3dObject));
			}
			
			if (roundLength == 4) {
				RoundIndicator.Instance.hide(0.2f);
			}
			
			// バトル位置へカメラを移動
			StartCoroutine(battleStageCamera.moveToBattlePosCR(0.25f, false));
			
			virtualBoard.resetToZoomOut();
			// ここでボードを表示しておく
			boardPanel.incoming(0.25f);
			
			playerTeamManager.incoming(0.25f);
			
			SingletonMonoBehaviour<AudioManager>.Instance.playSE( "se08_encounter" );
			// Reset again after this round's entrance buff, so the first turn's time limits
			// include it.
			resetTimer();
			SingletonMonoBehaviour<BattleEffectManager>.Instance.showStart();
			
			yield return new WaitForSeconds (0.75f);
			if (isTutorial) {
				// Tutorial enemies are readied with false instead of the default.
				enemyTeamManager.getReadyForBattle(false);
			}else {
				enemyTeamManager.getReadyForBattle();
			}
		}
		
		
		/// <summary>
		/// ラウンドクリア処理
		/// </summary>
		/// <returns>The round CR.</returns>
		IEnumerator clearRoundCR()
		{
			// 敵が待機状態になるまで待つ
			while (!enemyTeamManager.checkIfEnemyIdle()) {
				yield return null;
			}
			
			// ラウンドを進める
			battleSceneStatus.currentRound++;
			
			// The tutorial ends as soon as its last round is cleared: the BGM fades out over 3 s
			// and the final presentation runs, without the exit animation below.
			if (isTutorial && battleSceneStatus.currentRound >= roundLength) {

				SingletonMonoBehaviour<Garberex.Audio.AudioManager>.Instance.fadeOutBGM (3f);
				StartCoroutine( finishTutorialCR() );
				yield break;
				
			}
			
			// Healing only happens when another round follows.
			if (battleSceneStatus.currentRound < roundLength) {
				playerTeamManager.healForRoundClear();
				yield return new WaitForSeconds( 0.5f );
			}
			
			// チーム全体を移動させる
			StartCoroutine(battleStageCamera.moveToBattlePosCR(0.25f, true));
			boardPanel.outgoing(0.5f);
			playerTeamManager.outgoing(0.25f);
			
			yield return new WaitForSeconds(0.5f);
			virtualBoard.clearKomas(true);
			
			yield return null; // 念の為、1フレ送ったほうがいいかも
			//戦闘終了後にGCを実行。
			System.GC.Collect();
			
			// For example with roundLength 3, currentRound 3 after the increment calls
			// finishBattleCR, while 2 starts the next round.
			if (battleSceneStatus.currentRound >= roundLength) {

				StartCoroutine( finishBattleCR() );

			} else {
				//次のラウンドへ
				StartCoroutine( startNewRoundCR() );
			}
		}
		
		
		IEnumerator finishBattleCR()
		{
			// サウンド鳴らす
			SingletonMonoBehaviour<AudioManager>.Instance.playJingle("jingle02_battle_win");
			SingletonMonoBehaviour<BattleVoiceManager>.Instance.play(leaderCharacterId, BattleVoiceManager.VoiceType.勝利);
			
			// 勝利ダイアログ
			var winDialog = (GameObject.Instantiate(SingletonMonoBehaviour<BattleUIManager>.Instance.prefabWinDialog) as GameObject).GetComponent<BattleYesNoDialog>();
			SingletonMonoBehaviour<BattleUIManager>.Instance.pushDialog(winDialog);
			
			// 勝利演出
			SingletonMonoBehaviour<BattleEffectManager>.Instance.showWin();
			float waitTime = 0f;
			// Waits for a response to the win dialog or for 3 seconds.
			while (!winDialog.isResponded && waitTime < 3f) {
				waitTime += Time.deltaTime;
				yield return null;
			}
			SingletonMonoBehaviour<BattleUIManager>.Instance.popDialog();
			
			// Yes reloads BattleScene with the same parameters; otherwise the quest-end request
			// runs and the result scene follows.
			if (winDialog.isYes) {
				// もう一度遊ぶ
				SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("BattleScene", sceneParam, SceneLoader.TransitType.BlackSlide);
			} else {
				
				#region questendAPIのコール

				// クエスト成果API叩いて結果画面へ
				yield return StartCoroutine(transitResultScene());
				
				#endregion
				
			}
			
		}
		
		IEnumerator finishTutorialCR(){
			
			yield return StartCoroutine(BattleTutorialManager.Instance.finalPresentation());
			
		}
		
		/// <summary>
		/// Reloads this scene with only isResume set, so Start takes the resume branch.
		/// </summary>
		public void onDebugResumeClick()
		{
			SceneParam p = new SceneParam();
			p.isResume = true;
			SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("BattleScene", p, SceneLoader.TransitType.BlackSlide);
		}
		
		/// <summary>
		/// In tutorial battles the tutorial manager moves on; otherwise a fixed action list is
		/// added to the status before the result request.
		/// </summary>
		public void onDebugSkipToResultClick()
		{
			if( isTutorial ){
				BattleTutorialManager.Instance.transitNextScene();
			}else{

				// ダミーの操作ログを入れておく
				string jsonStr = "[{\"time\":69,\"type\":1,\"param\":\"7-0-7\"},{\"time\":81,\"type\":1,\"param\":\"5-4-7\"},{\"time\":87,\"type\":1,\"param\":\"6-6-7\"},{\"time\":100,\"type\":1,\"param\":\"11-2-5\"},{\"time\":112,\"type\":1,\"param\":\"9-4-8\"},{\"time\":119,\"type\":1,\"param\":\"3-6-8\"},{\"time\":130,\"type\":1,\"param\":\"8-4-5\"},{\"time\":148,\"type\":1,\"param\":\"8-4-6\"},{\"time\":154,\"type\":1,\"param\":\"3-1-7\"},{\"time\":161,\"type\":1,\"param\":\"6-3-8\"},{\"time\":168,\"type\":1,\"param\":\"10-6-7\"}]";
				battleSceneStatus.questActionList.AddRange( JsonConvert.DeserializeObject<List<QuestEndService.QuestAction>>( jsonStr ) );
				StartCoroutine(transitResultScene());

			}
		}

		/// <summary>
		/// 最終結果へ移動
		/// </summary>
		/// <returns>The battle result scene CR.</returns>
		System.Collections.IEnumerator transitResultScene()
		{
			QuestEnd quest_end_data = null;
			ResponseCommon<Garberex.Connection.Model.QuestEnd> responseCommonQuestEnd = null;
			
			// Without a quest token no request is sent and the result scene opens with null
			// quest-end data.
			if( questStart != null && !String.IsNullOrEmpty(questStart.quest_token) ){
				// バトル終了API叩く
				QuestEndService service = null;
				if (isGachaQuest) {
					service = new QuestGachaEndService();
				} else {
					service = new QuestEndService();
				}

				var request = service.request;
				NotEditor.Debug.Assert(null != request && null != sceneParam);
				// result 1 is sent on every request; down holds the dead unit ids, actions the
				// whole action list, and hash comes from actionHistoryManager with the quest
				// token.
				request.result = 1;
				request.down = playerTeamManager.collectDeadMitamaIdArray();
				request.actions = battleSceneStatus.questActionList.ToArray();
				request.hash = actionHistoryManager.makeHash( questStart.quest_token );
				
				service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
					var sender = _sender as QuestEndService;
					NotEditor.Debug.Assert(null != sender);
					quest_end_data = sender.response.questEnd.data;
					responseCommonQuestEnd = sender.response.questEnd;
				};
				if (ServerConnectionManager.Instance) {
					yield return ServerConnectionManager.Instance.Request<QuestEnd>(service);
				}
				
				
				// On failure only the error dialog appears; the scene stays and the resume file is
				// kept.
				if (quest_end_data == null) {
					StartCoroutine( ServerConnectionManager.Instance.showErrorDialog<Garberex.Connection.Model.QuestEnd> (responseCommonQuestEnd) );
					yield break ;
				}
				
			}
			
			// シーンへ遷移
			SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("QuestResultScene", QuestResultScene.SceneParam.Create(quest_end_data), SceneLoader.TransitType.BlackSlide);
			// The resume file is deleted after the result scene load is requested; the continue
			// copy is left in place.
			PersistentData.Delete(Const.RESUME_FILENAME);
		}
		
		
		/// <summary>
		/// Set by each drop and read by the tutorial branches in startBattleCR and
		/// onPlayerAttackComplete.
		/// </summary>
		public bool isLastDropCorret { get; private set; }
		
		public bool isLastDropOute { get; private set; }

		/// <summary>
		/// Each drop stops the timer and input and updates the combo: a correct drop adds 1,
		/// anything else resets it to 0. Tutorial kifu 7 to 9 wait for their presentation and then
		/// proceed or retry the turn. Otherwise an oute drop goes to the attack presentation even
		/// when not correct, and any other drop to the miss handling.
		/// </summary>
		public void onDidDropKoma(bool isCorrect, bool isOute, List<List<HistoryManager.History>> listForHistoryList)
		{
			isLastDropCorret = isCorrect;
			isLastDropOute = isOute;
			
			// ここでタイマーを止める。
			battleTimer.stop();
			setUiEnabled(false);
			
			virtualBoard.stopCandidateAnimation();
			
			// コンボ回数更新
			if (isCorrect) {
				battleSceneStatus.rawComboCounter++;
			} else {
				battleSceneStatus.rawComboCounter = 0;
			}
			NotEditor.Debug.Log("battleSceneStatus.comboCounter: " + battleSceneStatus.rawComboCounter);
			
			if (isTutorial && virtualBoard.kifu.no == 7 ) {
				StartCoroutine( BattleTutorialManager.Instance.didDropPresentation1( isOute, isCorrect, delegate() { 
					
					// Kifu 7 proceeds only on a correct drop, while kifu 8 and 9 below proceed on
					// any oute drop.
					if (isCorrect) {
						// 正解の場合は成功させる
						StartCoroutine( proceedOutePresentation( isCorrect, listForHistoryList ) );
					} else {
						// 間違えた場合はもう一度戦闘を始める
						StartCoroutine( startBattleCR(false, true) );
					}})
					);
				
			}
			else if (isTutorial && virtualBoard.kifu.no == 8 ) {
				StartCoroutine( BattleTutorialManager.Instance.didDropPresentation2(isOute, isCorrect, delegate() { 
					
					if (isOute) {
						// 王手の場合は成功させる
						StartCoroutine( proceedOutePresentation(isCorrect, listForHistoryList) );
					} else {
						// 間違えた場合はもう一度戦闘を始める
						StartCoroutine( startBattleCR(false, true) );
					}
				}) );
				
			}
			else if (isTutorial && virtualBoard.kifu.no == 9 ) {
				StartCoroutine( BattleTutorialManager.Instance.didDropPresentation4( isOute, isCorrect, delegate() { 
					
					if (isOute) {
						// 王手の場合は成功させる
						StartCoroutine( proceedOutePresentation(isCorrect, listForHistoryList) );
					} else {
						// 間違えた場合はもう一度戦闘を始める
						StartCoroutine( startBattleCR(false, true) );
					}
				}) );
				
			}
			else if (isOute) {
				StartCoroutine( proceedOutePresentation(isCorrect, listForHistoryList) );
			}
			else {
				StartCoroutine( onDidIncollectAnswerCR() );
			}
			
			
		}
		
		/// <summary>
		/// タイムアップ処理
		/// </summary>
		void onTimeUp()
		{
			NotEditor.Debug.Log("タイムアップしました");
			if (isTutorial) {
				SingletonMonoBehaviour<BattleTutorialManager>.Instance.outDialog();	
			}
			
			// タイマー止めて、UI消す
			battleTimer.stop();
			// Ends the turn like a drop but without an attack: a dragged piece is cancelled, open
			// dialogs are closed and the combo goes back to 0.
			setUiEnabled(false);
			// なげそびれたモノ戻す
			Koma.CancelIfDragging();
			
			// もし途中のダイアログが出てたら消す
			SingletonMonoBehaviour<BattleUIManager>.Instance.popDialogAll();
			
			// 候補を消す
			virtualBoard.stopCandidateAnimation();
			
			// コンボ回数を0にする
			battleSceneStatus.rawComboCounter = 0;
			NotEditor.Debug.Log("battleSceneStatus.comboCounter: " + battleSceneStatus.rawComboCounter);
			
			// タイムアップ演出
			StartCoroutine(doTimeUpCR());
		}
		
		/// <summary>
		/// After 1.2 s the next turn starts with the enemy phase; in the tutorial it is a retry of
		/// the same kifu.
		/// </summary>
		IEnumerator doTimeUpCR()
		{
			// タイムアップ演出
			SingletonMonoBehaviour<AudioManager>.Instance.playSE("se16_bad_answer");
			SingletonMonoBehaviour<BattleEffectManager>.Instance.showTimeUp();
			yield return new WaitForSeconds( 1.2f );
			if (isTutorial) {
				StartCoroutine(startBattleCR(true,true)); 
			}else {
				StartCoroutine(startBattleCR()); 
			}
		}
		
		/// <summary>
		/// 王手演出
		/// </summary>
		/// <returns>The ote presentation.</returns>
		/// <param name="isCorrect">If set to <c>true</c> is correct.</param>
		IEnumerator proceedOutePresentation(bool isCorrect, List<List<HistoryManager.History>> listForHistoryList )
		{
			SingletonMonoBehaviour<BattleEffectManager>.Instance.showOute();
			yield return new WaitForSeconds( 0.5f );
			// The lambda stores the blocking count reported by the presentation in blockingNum,
			// which playerAttackCR then passes to the attack.
			yield return StartCoroutine( attackManager.startOutePresentationCR( listForHistoryList, value => blockingNum = value ) );
			
			if (isCorrect) {
				SingletonMonoBehaviour<BattleVoiceManager>.Instance.play(leaderCharacterId, BattleVoiceManager.VoiceType.成功);
				Const.SpeedType speedType = battleTimer.getSpeedType();
				// The sound follows the timer's speed rating; an unknown type plays the normal
				// sound and logs an error.
				switch (speedType) {
				case Const.SpeedType.Excellent:
					SingletonMonoBehaviour<AudioManager>.Instance.playSE( "se13_great_answer" );
					break;
				case Const.SpeedType.Good:
					SingletonMonoBehaviour<AudioManager>.Instance.playSE( "se14_good_answer" );
					break;
				case Const.SpeedType.Normal:
					SingletonMonoBehaviour<AudioManager>.Instance.playSE( "se15_nomal_answer" );
					break;
				default:
					SingletonMonoBehaviour<AudioManager>.Instance.playSE( "se15_nomal_answer" );
					NotEditor.Debug.LogError("不明な SpeedType です: " + speedType);
					break;
				}
				
				// コンボ中ならコンボ表示を出す
				if (battleSceneStatus.getCurrentCombo() > 0) {
					SingletonMonoBehaviour<BattleEffectManager>.Instance.showCorrect( 3f );
					yield return new WaitForSeconds( 0.1f );
					
					comboCtrl.show(battleSceneStatus.getCurrentCombo());
				}
				else
				{
					SingletonMonoBehaviour<BattleEffectManager>.Instance.showCorrect( 0f );
				}
				
			}
			else
			{
				SingletonMonoBehaviour<AudioManager>.Instance.playSE("se12_enemy_adaptation");
				SingletonMonoBehaviour<BattleVoiceManager>.Instance.play( leaderCharacterId , BattleVoiceManager.VoiceType.惜しい);
				// Applies each entry of the first history list to the board, one by one, before
				// the not-correct effect.
				List<HistoryManager.History> historyList = listForHistoryList[0];
				foreach (var history in historyList) {
					virtualBoard.redoHistory(history);
				}
				yield return new WaitForSeconds( 1f );
				SingletonMonoBehaviour<BattleEffectManager>.Instance.showOshii();
			}
			
			// Waits for any available urawaza, then starts the player attack as an oute without
			// awaiting it.
			yield return StartCoroutine(SingletonMonoBehaviour<UrawazaManager>.Instance.doUrawazaIfAvailableCR());
			StartCoroutine(playerAttackCR(isCorrect, true));
		}

		public bool isPlayerAttacking { get; private set; }

		/// <summary>
		/// プレイヤー攻撃開始
		/// </summary>
		/// <returns>The attack CR.</returns>
		/// <param name="isCorrect">If set to <c>true</c> is correct.</param>
		IEnumerator playerAttackCR(bool isCorrect, bool isOute)
		{
			// A second call while an attack runs is dropped; onPlayerAttackComplete clears the
			// flag.
			if (isPlayerAttacking) {
				NotEditor.Debug.LogWarning("プレイヤーは既に攻撃中です。");
				yield break;
			}
			isPlayerAttacking = true;
			
			SingletonMonoBehaviour<BattleVoiceManager>.Instance.clearPlayedVoiceHistory ();
			
			// Damage Map
			Koma[] playerKomaArray = null;
			
			// 正解または王手の場合
			float speedDamageMultiplier = 1f;
			// Only correct or oute drops attack with the last dropped piece and a speed multiplier
			// of 2 for Excellent, 1.5 for Good and 1 for Normal; otherwise the array stays null
			// and the multiplier 1.
			if (isCorrect || isOute) {
				playerKomaArray = new Koma[] {
					virtualBoard.lastUserDropKoma,
				};
				// 速さ評価によるダメージ倍率計算
				switch (battleTimer.getSpeedType()) {
				case Const.SpeedType.Excellent:
					speedDamageMultiplier = 2f;
					break;
				case Const.SpeedType.Good:
					speedDamageMultiplier = 1.5f;
					break;
				case Const.SpeedType.Normal:
					speedDamageMultiplier = 1f;
					break;
				default:
					NotEditor.Debug.LogWarning("不明なすばやさ評価です: " + battleTimer.getSpeedType() );
					break;
				}
			}
			
			// Passes this turn's blockingNum and the completion callback that continues the turn
			// chain.
			yield return StartCoroutine( attackManager.playerAttackCR(playerKomaArray, speedDamageMultiplier, this.blockingNum, onPlayerAttackComplete ));
		}

		public bool isEnemyAttacking { get; private set; }

		/// <summary>
		/// 敵のこうげき開始
		/// </summary>
		/// <returns>The attack CR.</returns>
		IEnumerator enemyAttackCR( )
		{
			if (isEnemyAttacking) {
				NotEditor.Debug.LogWarning("敵は既に攻撃中です。");
				yield break;
			}
			isEnemyAttacking = true;
			
			SingletonMonoBehaviour<BattleVoiceManager>.Instance.clearPlayedVoiceHistory ();
			
			// onEnemyAttackComplete clears the flag and checks for the round's end.
			yield return StartCoroutine( attackManager.enemyAttackCR( onEnemyAttackComplete ));
		}
		
		
		
		/// <summary>
		/// 不正解時の処理
		/// </summary>
		/// <returns>The did incollect answer CR.</returns>
		IEnumerator onDidIncollectAnswerCR()
		{
			// Logs the miss with the dropped piece, the current combo and the elapsed milliseconds
			// before any waiting.
			actionHistoryManager.addMissDropAction(this.virtualBoard.lastUserDropKoma, battleSceneStatus.getCurrentCombo(), battleTimer.progressTimeByMilliseconds);
			
			// 駒が動いていたら、動き終わるまで待つ
			while (virtualBoard.checkIfKomaMoving()) {
				yield return null;
			}
			
			SingletonMonoBehaviour<AudioManager>.Instance.playSE("se16_bad_answer");
			SingletonMonoBehaviour<BattleEffectManager>.Instance.showFail();
			
			SingletonMonoBehaviour<BattleVoiceManager>.Instance.play(leaderCharacterId, BattleVoiceManager.VoiceType.失敗);
			
			// しばし待機
			yield return new WaitForSeconds(2f);
			
			// Regular misses retry the same kifu; tutorial misses get the next kifu from the
			// tutorial manager.
			bool isRetryEnabled = true;
			if (isTutorial) {
				isRetryEnabled = false;
			}
			
			//「勇気あるまった」を有効にしたら、続けても敵の攻撃回数は減らない
			bool isEnemyAttackSkip = playerTeamManager.buffManager.findActiveTokugiTurnBuffAndReset(BuffType.Retry);
			// When an active Retry buff is found, it is reset and the next turn skips the enemy
			// phase; otherwise the enemy countdown runs.
			if (isEnemyAttackSkip) {
				NotEditor.Debug.Log("勇気ある待ったが発動しました");
			}
			StartCoroutine(startBattleCR(!isEnemyAttackSkip, isRetryEnabled));
		}
		
		
		/// <summary>
		/// プレイヤーの攻撃が終わっていますよ
		/// </summary>
		void onPlayerAttackComplete()
		{
			isPlayerAttacking = false;
			// Each player attack lowers the special counter by 1.
			playerTeamManager.decreaseSpecialCounter(1);
			// とどめが正解かどうか
			int finisherType = 2; // 1: normal finisher, 2: oshii finisher
			// The finisher type is logged with the dealt damage, combo and elapsed milliseconds
			// before the round-end check, so a finishing attack is recorded as well.
			if (isLastDropCorret) {
				finisherType = 1;
			}

			// ダメージアクション
			actionHistoryManager.addOuteDropAction(this.virtualBoard.lastUserDropKoma, this.enemyTeamManager.collectDealtDamage(), battleSceneStatus.getCurrentCombo(), finisherType, battleTimer.progressTimeByMilliseconds);
			
			// クリアしたか判定
			if (checkIfRoundFinished()) return;
			
			if (isTutorial && virtualBoard.kifu.no == 7 ) {
				StartCoroutine( BattleTutorialManager.Instance.afterPlayerAttackpresentation2(delegate() { 
					StartCoroutine(startBattleCR(true, false));
				}));
				
			}
			else if (isTutorial && virtualBoard.kifu.no == 8 ) {
				StartCoroutine( BattleTutorialManager.Instance.afterPlayerAttackPresentation3( isLastDropOute, isLastDropCorret,  delegate() { 
					if (isLastDropCorret) {
						StartCoroutine(startBattleCR(true, false));
					} else {
						// リトライ
						StartCoroutine(startBattleCR(true, true));
					}
				}) );
				
				
			}
			else if (isTutorial && virtualBoard.kifu.no == 9 ) {
				// Kifu 9 moves on only after a correct drop rated Excellent; anything else
				// retries.
				if (isLastDropCorret && battleTimer.getSpeedType() == Const.SpeedType.Excellent) {
					StartCoroutine(startBattleCR(true, false));
				} else {
					StartCoroutine(startBattleCR(true, true)); // リトライで抜ける
				}
			}
			else
			{
				// Regular turns go on with the enemy phase and a new kifu.
				StartCoroutine(startBattleCR(true, false));
			}
		}
		
		
		// debug menu method
		public void onDebugMagatamaShop()
		{
			battleTimer.stop();
			StartCoroutine(this.openMagatamaShopCR());
		}
		
		// debug menu method
		public void onDebugPlayerAttack()
		{
			battleTimer.stop();		
			// Sets blockingNum directly and fills the special counter, then attacks as if the drop
			// were a correct oute.
			blockingNum = 9;
			// デバッグ用 必殺技ゲージを満タンに
			playerTeamManager.maximizeSpecialCounter();
			StartCoroutine(playerAttackCR(true, true));
			
		}
		
		public void onDebugBack()
		{
			SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("DownloadScene", SceneLoader.TransitType.BlackSlide);
		}

		public void onDebugEnemyAttack()
		{
			// 敵のターンを即に
			enemyTeamManager.setAttackWaitZero();
			// タイマーを強制ストップ
			battleTimer.stop();
			
			// 被攻撃
			StartCoroutine( enemyAttackCR() );
		}

		/// <summary>
		/// The multiplier stays on BattleConfig.Instance until something changes it again.
		/// </summary>
		public void onDebugEnemyAttackModifier()
		{
			// 敵の攻撃量を特別に引き上げる
			BattleConfig.Instance.enemyAttackDamageMultiplier = 100f;
		}
		
		/// <summary>
		/// Unlike the player path this does not start the next turn, because startBattleCR awaited
		/// the enemy attack and goes on by itself.
		/// </summary>
		void onEnemyAttackComplete()
		{
			isEnemyAttacking = false;
			
			checkIfRoundFinished();
		}

		/// <summary>
		/// 設定ボタン押されました
		/// </summary>
		public void onSettingButtonClickHandler()
		{
			StartCoroutine( openSettingDialogCR() );
		}

		/// <summary>
		/// 設定ウィンドウ表示演出
		/// </summary>
		/// <returns>The setting dialog CR.</returns>
		public System.Collections.IEnumerator openSettingDialogCR()
		{
			// タイマー止める
			battleTimer.stop();
			
			// ダイアログ作っていコー
			var go = Instantiate( settingDialogPrefab ) as GameObject;
			var settingDialog = go.GetComponent<BattleSettingDialog>();
			
			// ダイアログ登録
			SingletonMonoBehaviour<BattleUIManager>.Instance.pushDialog(settingDialog, false);
			
			// OK押されるまで待機
			while (!settingDialog.isClosed) {
				yield return null;
			}
			// The timer is stopped when the dialog opens and resumed once it closes, so time spent
			// in it does not count.
			SingletonMonoBehaviour<BattleUIManager>.Instance.popDialog();
			
			// タイマー再開
			battleTimer.resume();

		}

		/// <summary>
		/// playerTeamManagerから呼んでもらった、特別攻撃します
		/// </summary>
		/// <param name="mitamaSkill">Mitama skill.</param>
		public void onSpecialAttack(PlayerMitamaUnit mitamaUnit, MitamaSkill mitamaSkill)
		{
			// タイマー止めなきゃ
			SingletonMonoBehaviour<BattleTimer>.Instance.stop();
			// Stops the timer through the BattleTimer singleton rather than the serialized field,
			// then turns input off.
			setUiEnabled(false);
			
			StartCoroutine(onSpecialAttackCR(mitamaUnit, mitamaSkill));
		}
		
		IEnumerator onSpecialAttackCR(PlayerMitamaUnit mitamaUnit, MitamaSkill mitamaSkill)
		{
			yield return StartCoroutine(SingletonMonoBehaviour<SpecialAttackManager>.Instance.specialAttackCR(mitamaUnit, mitamaSkill, onSpecialAttackComplete));
		}
		
		/// <summary>
		/// Only player units add a special action to the history. After either side's special the
		/// timer resumes unless the round ended, and checkIfRoundFinished turns input back on.
		/// </summary>
		void onSpecialAttackComplete(BattleMitamaUnit specialMitamaUnit)
		{
			NotEditor.Debug.Log("必殺技終了");
			// プレイヤーの場合はダメージアクション追加
			if (specialMitamaUnit.isPlayer) {
				PlayerMitamaUnit mitamaUnit = specialMitamaUnit as PlayerMitamaUnit;
				actionHistoryManager.addSpecialAction(mitamaUnit.info.mitama.id, enemyTeamManager.collectDealtDamage(), battleSceneStatus.getCurrentCombo());
			}
			
			if (!checkIfRoundFinished()) {
				// 再開
				battleTimer.resume();
			}
		}

		/// <summary>
		/// 中辞めボタン
		/// </summary>
		/// <returns>The retire CR.</returns>
		public System.Collections.IEnumerator proceedRetireCR()
		{
			// Sends the retire request and ignores its response, then loads QuestTopScene and
			// deletes the resume file; without ServerConnectionManager the request is skipped.
			var retireService = new QuestRetireService();
			{
				var request = retireService.request;
				NotEditor.Debug.Assert(null != request);
			}
			retireService.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
			};
			if (ServerConnectionManager.Instance) {
				yield return ServerConnectionManager.Instance.Request<object>(retireService);
			}
			
			SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("QuestTopScene", SceneLoader.TransitType.BlackSlide);
			PersistentData.Delete(Const.RESUME_FILENAME);
		}
		
		#region ServerRequest

		/// <summary>
		/// Registers first when userData has no auth and saves the new id and token, then sets them
		/// on ServerConnectionManager and logs in, storing the access token and its expiry.
		/// </summary>
		IEnumerator authProcess(UserData userData)
		{
			NotEditor.Debug.Assert( null != userData );
			NotEditor.Debug.Assert( ServerConnectionManager.Instance );
			
			if (!userData.isAuthed) {
				var service = new RegistService();
				service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
					var sender = _sender as RegistService;
					if (sender == null) {
						return;
					}
					userData.id = sender.response.regist.data.user_id;
					userData.token = sender.response.regist.data.user_token;
					
					PersistentData.Save<UserData>(userData, UserData.SAVE_FILENAME);
				};
				yield return ServerConnectionManager.Instance.Request<Regist>(service);
			}

			NotEditor.Debug.Assert( userData.isAuthed );
			ServerConnectionManager.Instance.user_id = userData.id;
			ServerConnectionManager.Instance.user_token = userData.token;
			{
				var service = new LoginService();
				service.request.user_id = userData.id;
				service.ServiceCallBack += (object _sender, ServiceCallBackEvent e) => {
					var sender = _sender as LoginService;
					if (sender == null) {
						return;
					}
					
					ServerConnectionManager.Instance.access_token = sender.response.login.data.access_token;
					// DateTime.Parse throws if expired_at is not a date string it can parse.
					ServerConnectionManager.Instance.expired_at = DateTime.Parse(sender.response.login.data.expired_at);
					
				};
				yield return ServerConnectionManager.Instance.Request<Login>(service);
			}
		}
		#endregion

		#endregion
	}
}
