/*
 * Runs the battle tutorial. It tracks the current stage, loads the tutorial JSON and UI panel from
 * the "tutorial.unity3d" asset bundle, hands out tutorial kifu in order, and plays the scripted
 * tokinmaruDialog sequences as coroutines. initCR must finish first, because it sets tutorialData,
 * tutorialPanel and tokinmaruDialog, and startTutorial, getKifu and every presentation use these
 * without null checks. startTutorial either starts the boss round through battleScene or passes
 * the stage to teachingManager. onFinishState then advances through nextStateDic and calls
 * startTutorial again, or leaves the tutorial. Most presentations chain showMessage coroutines one
 * after another and end by calling tokinmaruDialog.outgoing.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Garberex.Const;
using Garberex.Data;
using Garberex.Scene;
using Garberex.Audio;

using Garberex.Utility;
using System.Collections.Generic;
using Garberex.Tutorial;
using Garberex.Battle.Onboard;
using Garberex.Utility.Delegate;
using Garberex.Data.Battle;
using Newtonsoft.Json;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Battle {

    /// <summary>
    /// チュートリアル用のシングルトンマネージャです。
    /// チュートリアル用のロジックを扱います
    /// </summary>
    public class BattleTutorialManager : SingletonMonoBehaviour<BattleTutorialManager> {
        
        /// <summary>
        /// チュートリアル用データ
        /// </summary>
        public BattleTutorialData tutorialData { get; private set; }
        
        /// <summary>
        /// チュートリアル用パネルです
        /// </summary>
        public BattleTutorialPanel tutorialPanel { get; private set; }
        
        /// <summary>
        /// とき丸のダイアログです。
        /// </summary>
        public BattleTokinmaruDialog tokinmaruDialog { get; private set; }
        
        /// <summary>
        /// 次にチュートリアルの状態を返します
        /// </summary>
        readonly Dictionary<ConstBattle.TutorialState, ConstBattle.TutorialState> nextStateDic =
            new Dictionary<ConstBattle.TutorialState, ConstBattle.TutorialState> {
            { ConstBattle.TutorialState.Movement, ConstBattle.TutorialState.Nari },
            { ConstBattle.TutorialState.Nari, ConstBattle.TutorialState.Kiki },
            { ConstBattle.TutorialState.Kiki, ConstBattle.TutorialState.Tsumi },
            { ConstBattle.TutorialState.Tsumi, ConstBattle.TutorialState.Boss },
        };

        //実行中のチュートリアルの状態
        public ConstBattle.TutorialState currentState { get; private set; }

        /// <summary>
        /// Assigned in the inspector. initCR calls its init after the panel load, and startTutorial
        /// hands it every non-boss stage.
        /// </summary>
        [SerializeField] TeachingManager teachingManager;
        /// <summary>
        /// Cached in Start rather than Awake, so anything that uses battleScene or virtualBoard
        /// must run after this component's Start.
        /// </summary>
        BattleScene battleScene;
        VirtualBoard virtualBoard;

        /// <summary>
        /// Index of the next entry in tutorialData.kifus. getKifu increments it and resets it to 0
        /// once it reaches the array length.
        /// </summary>
        int kifuIndex;
        /// <summary>
        /// JSON copy of the kifu that getKifu returned last. It stays null until getKifu has been
        /// called once, so getLastKifu depends on that call.
        /// </summary>
        string lastKifuJsonString;
        
        /// <summary>
        /// チュートリアルが完了したら、前のシーンに戻るのか？
        /// </summary>
        bool isReturnToPrevSceneEnabled;
        
        /// <summary>
        /// 必殺技の説明をしたか？
        /// </summary>
        bool isSpecialAttackDialogDisplayed;

        #region  Unity lifecycle
        /// <summary>
        /// Movement is the default stage, so startTutorial(None) begins at the first stage if no
        /// other state was set.
        /// </summary>
        public override void Awake() {
            base.Awake();
            currentState = ConstBattle.TutorialState.Movement;
        }
        
        /// <summary>
        /// Looks up the board and scene singletons here, after every Awake has had a chance to
        /// register its instance.
        /// </summary>
        void Start() {
            virtualBoard = SingletonMonoBehaviour<VirtualBoard>.Instance;
            battleScene = SceneRoot<BattleScene>.Instance;
        }

        #endregion

        #region Public functions
        

        /// <summary>
        /// 現在ボスチュートリアル状態であるか、返します
        /// </summary>
        public bool isTutorialBoss() {
            // Only the Boss stage counts. All and None both return false.
            return currentState == ConstBattle.TutorialState.Boss;
        }


        /// <summary>
        /// チュートリアルを開始します
        /// </summary>
        /// <param name="startState">開始状態</param>
        public void startTutorial(ConstBattle.TutorialState startState = ConstBattle.TutorialState.All) {
            // All resets to Movement, None keeps whatever currentState already holds, and any
            // other value becomes the new stage. For example, startTutorial(Kiki) runs Kiki, and
            // when it finishes onFinishState moves to Tsumi.
            switch (startState) {
                case ConstBattle.TutorialState.All:
                    //全項目を開始する場合
                    currentState = ConstBattle.TutorialState.Movement;
                    break;
                case ConstBattle.TutorialState.None:
                    break;
                default: {
                        //特定のチュートリアルを開始する場合
                        currentState = startState;
                        break;
                    }
            }

            NotEditor.Debug.Log("チュートリアル開始: " + currentState);
            // The boss stage skips teachingManager entirely. It switches to the quest's normal
            // BGM, hides the learning background and skip button, dismisses the dialog, moves the
            // board panel out, and starts a real battle round.
            if (currentState == ConstBattle.TutorialState.Boss) {

                NotEditor.Debug.Log("チュートリアルのボス戦に入ります");
                //チュートリアルボス用BGM再生
                SingletonMonoBehaviour<BattleBgmManager>.Instance
                    .play(SceneRoot<BattleScene>.Instance.questStart.quest.normal_bgm);
                        
                //垂直盤の向こう側のイメージを消す
                tutorialPanel.learningBg.SetActive(false);
                //チュートリアルスキップボタンを非表示に
                tutorialPanel.enableSkipButton(false);

                //とき丸のダイアログを退場
                tokinmaruDialog.outgoing();
                //平面盤を下から上に移動開始させる
                battleScene.boardPanel.outgoing(0.5f);
                // The round coroutine is started on this component, so it belongs to this
                // MonoBehaviour's lifetime rather than to battleScene's.
                StartCoroutine(battleScene.startNewRoundCR());
                // Returning here keeps the boss stage from also reaching startLearning below.
                return;
            }

            // Every non-Boss stage takes this path: it switches to the learning BGM, shows the
            // learning background again, brings the board panel in, and starts the lesson.
            NotEditor.Debug.Log("次のチュートリアルを開始します: " + currentState);
            //チュートリアル用のボスBGM以外の場合
            //もし、ボスBGMから来た場合、bgmが変わる指示をする
            SingletonMonoBehaviour<BattleBgmManager>.Instance.play("bgm05_poser");
                        
            //垂直盤の向こう側のイメージを復活
            tutorialPanel.learningBg.SetActive(true);
            
            //平面盤を上から下に移動開始させる
            battleScene.boardPanel.incoming(0.25f);
            
            //学んでください(TeachingManagerクラスを使って)
            teachingManager.startLearning(currentState);
        }

        /// <summary>
        /// 本日のチュートリアルの一つが終わったとき
        /// </summary>
        public void onFinishState() {

            //「もう一度チュートリアルを見る」から始まった場合、前のシーンに戻る
            if (isReturnToPrevSceneEnabled) {
                // When the flag set by initCR is on, the first finished stage sends the player
                // back to the previous scene and currentState is not advanced.
                SingletonMonoBehaviour<SceneLoader>.Instance.reloadPrevScene();
                return;
            }

            //次のチュートリアルを始める
            if (nextStateDic.ContainsKey(currentState)) {
                // Advances one step in the chain, for example Tsumi becomes Boss.
                currentState = nextStateDic[currentState];
                // None is passed so startTutorial keeps the state that was just advanced instead
                // of resetting to Movement.
                startTutorial(ConstBattle.TutorialState.None);
            } else {
                
                //全部の状態を終了した時
                NotEditor.Debug.LogError("チュートリアルを終了します: " + currentState);
                // Reached when currentState has no entry in nextStateDic, which covers Boss and
                // any state outside the chain, so the tutorial is handed on to the next scene.
                transitNextScene();
            }
        }

        /// <summary>
        /// チュートリアルの初期化をします
        /// </summary>
        /// <param name="isReturnToPrevSceneEnabled">チュートリアル成功した場合、前のシーンに戻るか？</param>
        public IEnumerator initCR(bool isReturnToPrevSceneEnabled) {

            // Stored before any loading so it is already set even if a later step stops early.
            this.isReturnToPrevSceneEnabled = isReturnToPrevSceneEnabled;
            // Loads the tutorial data as a TextAsset. This returns null when no load operation
            // could be created.
            var abRequest = AssetBundleManager.LoadAssetAsync(
                "tutorial.unity3d",
                "battle_tutorial",
                typeof(TextAsset)
            );
            
            //読み込みに失敗したかを判別
            if (abRequest == null) {
                // On either failure path initCR stops, which leaves tutorialData, tutorialPanel
                // and tokinmaruDialog null and teachingManager not initialised.
                NotEditor.Debug.LogError("AssetBundleLoadAssetOperation is null");
                yield break;
            }
            
            // Running the load operation as a nested coroutine waits until the asset bundle has
            // delivered the asset.
            yield return StartCoroutine(abRequest);

            //jsonを読み込む
            var jsonText = abRequest.GetAsset<TextAsset>();
            // A missing asset is only a warning, but the panel is still never loaded, so the later
            // methods will find their fields null.
            if (jsonText == null) {
                NotEditor.Debug.LogWarning("チュートリアル JSON を読み込めませんでした");
                yield break;
            }

            // The whole file is deserialized once. getKifu reads its kifus array from here.
            tutorialData = JsonConvert.DeserializeObject<BattleTutorialData>(jsonText.text);
            
            NotEditor.Debug.Log("チュートリアル JSON 読み込み完了");

            //チュートリアル用UIパネルを初期化
            yield return StartCoroutine(loadTutorialPanel());
            
            // This runs even when loadTutorialPanel stopped early, because a yield break there
            // only ends that nested coroutine.
            teachingManager.init();
        }
        
        /// <summary>
        /// チュートリアル用 UI パネルの画像を読み込みます。
        /// </summary>
        public IEnumerator loadTutorialPanel() {
            
            //AssetBundle から Prefab の読み込み開始
            var abRequest = AssetBundleManager.LoadAssetAsync(
             "tutorial.unity3d",
                "BattleTutorialPanel",
                typeof(GameObject)
            );
            
            //読み込みに失敗したかを判別
            if (abRequest == null) {
                // On a null operation the panel method stops, and tutorialPanel and
                // tokinmaruDialog keep their previous values.
                NotEditor.Debug.LogError("AssetBundleLoadAssetOperation is null");
                yield break;
            }
            
            // Waits for the prefab load to finish before reading the asset.
            yield return StartCoroutine(abRequest);

            // This is the prefab asset itself. It is instantiated below and never used directly.
            var go = abRequest.GetAsset<GameObject>();
            if (go == null) {
                NotEditor.Debug.LogError("チュートリアル用の TokinmaruPanel を読み込みませんでした");
                yield break;
            }
            // A new panel instance is created on each call, so calling this twice leaves two
            // panels in the scene.
            var tokinmaruPanelObject = Instantiate(go);
            // The panel reference is taken from the instance's root object only, so the component
            // must sit on the prefab root.
            tutorialPanel = tokinmaruPanelObject.GetComponent<BattleTutorialPanel>();

            //読み込みに失敗した時
            if (tutorialPanel == null) {
                // The instantiated object stays in the scene even when the component is missing.
                NotEditor.Debug.LogError("チュートリアル用 UI パネルのコンポーネントを取得できませんでした");
                yield break;
            }
            
            //チュートリアル用 UI パネルをチュートリアル用 UI コンパネに入れる
            tutorialPanel.gameObject.transform.parent = SceneRoot<BattleScene>.Instance.uiRoot.transform;
            // Assigning transform.parent keeps the world scale, so the local scale is reset to one
            // to match the UI root.
            tutorialPanel.gameObject.transform.localScale = Vector3.one;

            // tokinmaruDialog comes from the panel, which is why it stays null until this point.
            tokinmaruDialog = tutorialPanel.tokinmaruDialog;
            // The skill UI starts masked. presentation6 swaps this for the board mask during the
            // special-attack lesson.
            tutorialPanel.enableSkillUiMask(true);
        }
        
        /// <summary>
        /// チュートリアル用棋譜を取得します
        /// </summary>
        public Kifu getKifu() {

            // Wraps instead of throwing. With 3 kifus, the fourth call sees index 3 >= 3, resets
            // to 0, returns kifus[0], and leaves the index at 1.
            if (kifuIndex >= tutorialData.kifus.Length) {
                
                NotEditor.Debug.LogError("チュートリアル用棋譜データの最後に達しています。バグ。");
                kifuIndex = 0;
            }
            
            Kifu kifu = tutorialData.kifus[kifuIndex];
            // Keeps a serialized snapshot of the kifu before the caller can change the returned
            // object.
            lastKifuJsonString = JsonConvert.SerializeObject(kifu);
            NotEditor.Debug.Log("チュートリアル用棋譜を読み込みました: " + kifuIndex);
            // The index advances after the read, so every call moves to the next kifu.
            kifuIndex++;
            return kifu;
        }
        
        /// <summary>
        /// 棋譜を取得します
        /// </summary>
        public Kifu getLastKifu() {
            // Each call builds a new Kifu from the snapshot, so callers can change the result
            // without touching tutorialData or each other's copies.
            return JsonConvert.DeserializeObject<Kifu>(lastKifuJsonString);
        }
        
        /// <summary>
        /// とき丸のダイアログを退場させる。
        /// </summary>
        public void outDialog() {
            // Same dismissal that the presentations use, exposed for callers outside this class.
            tokinmaruDialog.outgoing();
        }

        #endregion
        

        /// <summary>
        /// ボス戦前に
        /// とき丸の表示、演出を行います。
        /// </summary>
        /// <param name="bossBgmFilename">ボスの BGM 名</param>
        public IEnumerator showBeforeBossMessage(string bossBgmFilename) {
            //とき丸画像セット
            tokinmaruDialog.changeToUltimateTokinmaru();

            //BGM とまって地震起こる
            yield return StartCoroutine(tokinmaruDialog.showMessage("むむ！\nこの感じは…\n強い鬼の気配まるね…！", true, true, false,
                false));

            // Dismisses the dialog after the opening line, then pauses for 0.25 s before the
            // effect sequence.
            tokinmaruDialog.outgoing();
            yield return new WaitForSeconds(0.25f);

            //とりあえず BGM を止める
            AudioManager.Instance.stopBGM();

            //フラッシュ＆地震
            tutorialPanel.showFlashEffect(0.2f);
            // The first of three short flash-and-quake pulses. The waits between them are 0.25 s
            // and 0.75 s.
            AudioManager.Instance.playSE("se52_quake_s");

            yield return new WaitForSeconds(0.25f);
            tutorialPanel.showFlashEffect(0.2f);
            AudioManager.Instance.playSE("se52_quake_s");

            yield return new WaitForSeconds(0.75f);
            tutorialPanel.showFlashEffect(0.2f);
            AudioManager.Instance.playSE("se52_quake_s");

            yield return new WaitForSeconds(1f);
            // Turns on the 3D stage view one second after the third pulse, just before the long
            // white flash.
            SceneRoot<BattleScene>.Instance.battleStageCamera.view3dObject.SetActive(true);

            //白一色
            tutorialPanel.showFlashEffect(1.8f);
            
            //闇に飲まれる音
            AudioManager.Instance.playSE("se51_darkness_l");
            
            //地震
            AudioManager.Instance.playSE("se53_quake_l");

            yield return new WaitForSeconds(2f);
            // The boss BGM starts 2 s after the long flash. In total this method waits 0.25 + 0.25
            // + 0.75 + 1 + 2 = 4.25 s, plus the time each message takes.
            AudioManager.Instance.playBGM(bossBgmFilename);

            //GameDataManager でユーザーの名前を取ろうとする。
            //もし何らかの理由でとれなかったら、デフォルトで「コハク」にします。
            var userName = "コハク";
            // Falls back to the default name when the data manager is missing or the stored user
            // name is null or empty.
            if (SingletonMonoBehaviourAuto<GameDataManager>.Instance != null &&
                !string.IsNullOrEmpty(SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.name)) {
                userName = SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.name;
            }

            // The five lines that follow all pass true as the last argument, and the closing line
            // before outgoing passes false.
            yield return StartCoroutine(tokinmaruDialog.showMessage("ついに…！\nついに来たまる！\n", true, true, false,
                true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("さあ！\n“アイツ”をたおして\n世界をとりもどすんだまる！", true, true,
                false,
                true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("まる？\nどうしたまる！\n" + userName + "！？", true,
                true,
                false,
                true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("…まさか、アイツの呪いが\nここに来て強まっているまるか！？",
                true,
                true,
                false,
                true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("まるるっ！\nつめつめの力がどんどん閉じ込められていくまる…。", true,
                true,
                false,
                true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("どうしよう…このままじゃ" + userName + "が…！", true,
                true,
                false,
                true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("むむむ…！\nこうなったら、\nボクがみちびくまる！", true, true, false,
                false));

            tokinmaruDialog.outgoing();
        }
        
        /// <summary>
        /// チュートリアルの初期にて、
        /// ボス戦直後のとき丸のダイアログ
        /// または、フナムシ戦直後のとき丸のダイアログを表示するときに使われます。
        /// </summary>
        public IEnumerator presentation1() {

            //勝利したので、プレゼンテーション開始
            yield return new WaitForSeconds(0.5f);

            //特定の駒の場所を丸で囲わせる
            var circle1 = tutorialPanel.createCircle();
            // The circle is placed at the world position of board tile (7, 8).
            circle1.transform.position =
                SingletonMonoBehaviour<BoardTilesManager>.Instance.getTileWorldPos(
                    new GridPosition(7, 8));

            // Each message is awaited, so the lines play strictly one after another.
            yield return StartCoroutine(tokinmaruDialog.showMessage("まずは一番光っている\n丸で囲った相手の駒\u3000「玉」（ぎょく）をねらうまる！", false,
                true, false,
                true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("自分の駒を動かせば、\n敵の駒を取ることができるまる！", false,
                true,
                false, true));

            //特定の駒を丸で囲って移動させるやつを消す
            Destroy(circle1);

            //丸で囲っていた玉の駒を取得
            Koma koma = virtualBoard.komaList[2];

            //特定の駒を指を付けた状態にさせ、影を付けさせる
            koma.OnPress(true);

            // komaList is looked up by key. Keys 2 and 3 must exist in the tutorial board for this
            // sequence.
            yield return StartCoroutine(tokinmaruDialog.showMessage("駒は\n行ける場所が\nきまってるまる！", false, true, false, true));

            //指を離させる
            koma.OnPress(false);

            //歩を取得
            koma = virtualBoard.komaList[3];

            //特定の駒を指を付けた状態にさせ、影を付けさせる
            koma.OnPress(true);

            // The second piece is pressed only while this line is on screen and released right
            // after.
            yield return StartCoroutine(tokinmaruDialog.showMessage("駒にさわれば\n行ける場所が\nわかるまる！", false, true, false,
                true));

            //指を離させる
            koma.OnPress(false);


            //玉をもう一度指を付けた状態にさせ、影を付けさせる
            koma = virtualBoard.komaList[2];
            // The first piece is pressed again and stays pressed while subPresentation1 moves it
            // back and forth.
            koma.OnPress(true);

            //左中王右に駒を行ったり来たりさせます
            var subCoroutine = StartCoroutine(subPresentation1(koma));

            //自分の駒が利いている範囲に相手の玉が入るように駒をうごかす。
            yield return StartCoroutine(tokinmaruDialog.showMessage("自分の駒が利いている範囲に\n相手の玉が入るように\n駒をうごかすまる！", false, true,
                false,
                true));

            //相手の「玉」の逃げ道をふさぐ感じです。
            yield return StartCoroutine(tokinmaruDialog.showMessage(
                "こうやって、相手の「玉」の逃げ道をふさぐように駒を動かすんだまる！", false, true, false, true));

            //相手に駒をかけることを「王手」といいます。必ずやってください。 
            yield return StartCoroutine(tokinmaruDialog.showMessage("「玉」に駒が利いていることを\n「王手」と呼ぶんだまる！\n必ず王手をねらうまる！",
                false, true, false, true));

            //元に戻す
            StopCoroutine(subCoroutine);
            // The looping coroutine is stopped first, because killing the tween without completing
            // it skips OnComplete and would leave the loop's wait spinning. The kill then halts
            // any move still in progress.
            koma.transform.DOKill(false);
            // Snaps the piece back to the draw position for its own board square, since the killed
            // tween may have left it partway.
            koma.transform.localPosition = BattleUtil.CalcKomaDrawPosition(koma.info.position);
            // Repeats the same zero-delta OnDrag call that subPresentation1 makes, now at the
            // restored position.
            koma.OnDrag(Vector2.zero);
            //指を離させる
            koma.OnPress(false);


            //矢印を玉の駒へ向ける
            tutorialPanel.showArrows(
                SingletonMonoBehaviour<BoardTilesManager>.Instance.getTileWorldPos(koma.info.position));

            // The arrows stay on screen until this last message has finished.
            yield return StartCoroutine(tokinmaruDialog.showMessage("とにかく、ボクの言う通りに\n駒をうごかしてみるまる！", false,
                true, false, false));


            //とき丸のダイアログを退場させる
            tokinmaruDialog.outgoing();

            //矢印を消す
            tutorialPanel.hideArrows();
        }
        
        
        /// <summary>
        /// チュートリアルプレゼンテーションのページ2で、
        /// 自分が攻撃する前に使用します
        /// </summary>
        public IEnumerator afterPlayerAttackpresentation2(VoidDelegate callback) {

            // Four messages play in order and the callback runs afterwards. Unlike most sequences
            // here, the dialog is not dismissed.
            yield return StartCoroutine(tokinmaruDialog.showMessage("「玉」の逃げ道をぜんぶふさげば\n「詰み」──つまり、\n“つめつめ”せいこうまる！", false, true,
                false, true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("つめつめにならなくても、\n王手さえすれば\nこうげきができるまる！",
                false, true,
                false, true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("こうやって\n相手のたいりょくを\n0にすれば、勝ちなんだまる！",
                false, true,
                false, true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("さぁ！\n次のこうげきをするまるよ！", false, true, false, true));

            //callback実行
            if (callback != null) {
                // A null callback is skipped.
                callback.Invoke();
            }
        }

        /// <summary>
        /// チュートリアルプレゼンテーションのページ3
        /// </summary>
        public IEnumerator presentation3() {

            // Stays null unless some piece matches the search below.
            Koma koma = null;

            // Picks the first piece that is both sente and mochigoma, in the dictionary's
            // enumeration order.
            foreach (var kvp in virtualBoard.komaList) {
                var tempKoma = kvp.Value;
                if (tempKoma.info.sente && tempKoma.info.mochigoma) {
                    koma = tempKoma;
                    break;
                }
            }


            // With no such piece, the method shows an error line and stops without dismissing the
            // dialog.
            if (koma == null) {
                NotEditor.Debug.LogError("一つだけ持ち駒がある必要があります");
                yield return StartCoroutine(tokinmaruDialog.showMessage("エラー\n持ち駒を取得出来ません", false, true, false, false));
                yield break;
            }

            //特定の駒 を丸で囲わせる

            var circle1 = tutorialPanel.createCircle();
            // The circle is placed on the piece's current world position.
            circle1.transform.position = koma.transform.position;

            //駒台の上の方の場所を丸で囲わせる
            yield return StartCoroutine(tokinmaruDialog.showMessage("むむ！\n盤の下の“駒台”を\n見るんだまる！", false, true, false,
                true));

            // The circle is only hidden here. It is destroyed at the end together with the other
            // circles.
            circle1.SetActive(false);

            //特定の駒を指を付けた状態にさせ、影を付けさせる
            koma.OnPress(true);

            yield return StartCoroutine(tokinmaruDialog.showMessage("駒台の上の“持ち駒”は\n盤の色んな場所に\n指せるんだまる！", false,
                true,
                false, true));

            //指を離させる
            koma.OnPress(false);
            
            
            //盤の色んな場所に丸印を付ける
            var circles = new GameObject[3];
            // The piece is moved temporarily to (5 + i, 7), giving (5, 7), (6, 7) and (7, 7), to
            // read each square's world position for a circle. It is put back straight after the
            // loop.
            for (var i = 0; i < 3; ++i) {
                circles[i] = tutorialPanel.createCircle();
                koma.transform.localPosition = BattleUtil.CalcKomaDrawPosition(5 + i, 7);
                circles[i].transform.position = koma.transform.position;
                circles[i].transform.localScale = new Vector3(0.75f, 0.75f, 1);
            }

            //駒を戻す
            koma.transform.localPosition = BattleUtil.CalcKomaDrawPosition(koma.info.position);

            // The circles stay visible while this closing line is shown and are destroyed after
            // it.
            yield return StartCoroutine(tokinmaruDialog.showMessage("それじゃあ\n持ち駒をつかって\nつめつめをねらうまる！", false,
                true,
                false, false));

            //とき丸のダイアログを退場させる
            Destroy(circle1);
            // Clears the three circles made in the loop.
            foreach (var circle in circles) {
                Destroy(circle);
            }

            // Dismisses the dialog only on the success path. The error path above returned before
            // reaching here.
            tokinmaruDialog.outgoing();
        }

        
        /// <summary>
        /// プレゼンテーション1で、自分の駒を候補の場所と元の場所の間で行ったり来たりさせます
        /// </summary>
        public IEnumerator subPresentation1(Koma koma) {
            // Each leg waits 0.25 s and then tweens for 0.5 s. One full cycle of six legs takes 7
            // × 0.25 + 6 × 0.5 = 4.75 s.
            var waitTime = 0.25f;
            var movingTime = 0.5f;
            var isMoving = false;
            // The home position comes from the piece's board position, and every second leg
            // returns to it.
            var originalPos = BattleUtil.CalcKomaDrawPosition(koma.info.position);
            var candidatePos1 = BattleUtil.CalcKomaDrawPosition(6, 7);
            var candidatePos2 = BattleUtil.CalcKomaDrawPosition(7, 7);
            var candidatePos3 = BattleUtil.CalcKomaDrawPosition(8, 7);
            
            // The loop never exits on its own. The caller has to stop the coroutine, as
            // presentation1 does.
            while (true) {
                //玉を移動する
                yield return new WaitForSeconds(waitTime);
                // OnComplete clears this flag, and the loop below waits for that before starting
                // the next leg.
                isMoving = true;
                koma.transform.DOLocalMove(candidatePos1, movingTime)
                    .SetEase(Ease.InOutSine)
                    .OnComplete(() => {
                        isMoving = false;
                    });

                // On the first two legs OnDrag(Vector2.zero) is called every frame while the piece
                // moves.
                while (isMoving) {
                    koma.OnDrag(Vector2.zero);
                    yield return null;
                }
                
                //元に戻す
                yield return new WaitForSeconds(waitTime);
                isMoving = true;
                koma.transform.DOLocalMove(originalPos, movingTime)
                    .SetEase(Ease.InOutSine)
                    .OnComplete(() => {
                        isMoving = false;
                    });
                while (isMoving) {
                    koma.OnDrag(Vector2.zero);
                    yield return null;
                }
                
                //玉を移動する
                yield return new WaitForSeconds(waitTime);
                // From this leg onwards OnDrag runs once inside OnComplete instead of every frame.
                isMoving = true;
                koma.transform.DOLocalMove(candidatePos2, movingTime)
                    .SetEase(Ease.InOutSine)
                    .OnComplete(() => {
                        koma.OnDrag(Vector2.zero);
                        isMoving = false;
                    });
                while (isMoving) {
                    yield return null;
                }
                
                //元に戻す
                yield return new WaitForSeconds(waitTime);
                isMoving = true;
                koma.transform.DOLocalMove(originalPos, movingTime)
                    .SetEase(Ease.InOutSine)
                    .OnComplete(() => {
                        koma.OnDrag(Vector2.zero);
                        isMoving = false;
                    });
                while (isMoving) {
                    yield return null;
                }
                
                //玉を移動する
                yield return new WaitForSeconds(waitTime);
                isMoving = true;
                koma.transform.DOLocalMove(candidatePos3, movingTime)
                    .SetEase(Ease.InOutSine)
                    .OnComplete(() => {
                        koma.OnDrag(Vector2.zero);
                        isMoving = false;
                    });
                while (isMoving) {
                    yield return null;
                }
                
                //元に戻す
                yield return new WaitForSeconds(waitTime);
                isMoving = true;
                koma.transform.DOLocalMove(originalPos, movingTime)
                    .SetEase(Ease.InOutSine)
                    .OnComplete(() => {
                        koma.OnDrag(Vector2.zero);
                        isMoving = false;
                    });
                while (isMoving) {
                    yield return null;
                }
                // The extra wait before the next cycle gives two pauses in a row between the last
                // return and the first move.
                yield return new WaitForSeconds(waitTime);
            }
        }

        /// <summary>
        /// プレゼンテーション1で、
        /// ドロップした時の演出です。
        /// </summary>
        /// <param name="isOUte">玉かどうか</param>
        /// <param name="isCorrect">自分の思い通りに駒をドロップしたかどうか</param>
        public IEnumerator didDropPresentation1(bool isOUte, bool isCorrect, VoidDelegate callback) {

            // There are three outcomes: an oute at the right square, an oute at the wrong square,
            // and no oute. Each shows one line before the dialog is dismissed.
            if (isOUte) {
                if (isCorrect) {
                    // 玉を王手のところに
                    yield return StartCoroutine(
                        tokinmaruDialog.showMessage("そうまる！\nこれで相手の「玉」を\n「詰め」たんだまる！", false, true, false,
                            false));
                } else {
                    //玉だけど王手させてない
                    yield return StartCoroutine(
                        tokinmaruDialog.showMessage("ちがうまる！王手なら攻撃できるけど それじゃあ「玉」に逃げられちゃうまる！",
                            false, true, false,
                            false));
                }
            } else {
                //玉じゃない
                yield return StartCoroutine(
                    tokinmaruDialog.showMessage("王手をかけないといけないまる！それじゃ「玉」に逃げられちゃうまる！", false,
                        true, false,
                        false));
            }

            tokinmaruDialog.outgoing();
            // The callback runs only after the message has finished and the dialog has been
            // dismissed.
            callback?.Invoke();
        }

        /// <summary>
        /// プレゼンテーション2でのドロップ時のあとの演出
        /// </summary>
        /// <param name="isOUte">玉かどうか？</param>
        /// <param name="isCorrect">正解の場所に配置したか？</param>
        public IEnumerator didDropPresentation2(bool isOUte, bool isCorrect, VoidDelegate callback) {
            // When isOUte is true, no line is shown whether isCorrect is true or false. Only a
            // drop without an oute shows a message.
            if (isOUte) {
                if (isCorrect) {
                    // 玉を王手のところに
                }
            } else {
                //玉じゃない
                yield return StartCoroutine(
                    tokinmaruDialog.showMessage("ちがうまる！\nそこじゃあ王手に\nならないまる！", false, true, false,
                        false));
            }

            tokinmaruDialog.outgoing();
            // The dialog is dismissed and the callback runs in every case.
            if (callback != null) {
                callback.Invoke();
            }
        }

        /// <summary>
        /// プレイヤーが攻撃した後の演出です。
        /// </summary>
        public IEnumerator afterPlayerAttackPresentation3(
            bool isOUte, bool isCorrect
            , VoidDelegate callback
        ) {
            // The branch without an oute shows nothing and only logs an error, then still
            // dismisses the dialog and runs the callback.
            if (isOUte) {
                if (isCorrect) {
                    // 玉を王手のところに
                    yield return StartCoroutine(
                        tokinmaruDialog.showMessage("そうまる！\nこれで相手の玉を\n「詰め」たんだまる！", false, true, false,
                            false));
                } else {
                    //玉だけど王手させてない
                    yield return StartCoroutine(
                        tokinmaruDialog.showMessage("ちがうまる！王手なら攻撃で\nきるけどそれじゃあつめつめ\nにならないまる！",
                            false, true, false,
                            false));
                }
            } else {
                NotEditor.Debug.LogError("ここに来るのはバグです");
            }

            tokinmaruDialog.outgoing();
            if (callback != null) {
                callback.Invoke();
            }
        }

        
        /// <summary>
        /// プレゼンテーション中に、
        /// 敵から攻撃を受けた後の演出です
        /// </summary>
        public IEnumerator afterEnemyAttackPresentation4() {
            // The first message is awaited before the circle appears, so the circle shows only for
            // the lines about the countdown.
            yield return StartCoroutine(tokinmaruDialog.showMessage("いたたた～！まる！", true, true, false, true));

            //特定の駒 を丸で囲わせる
            var circle1 = tutorialPanel.createCircle();
            // The circle is placed on the enemy team's wait counter.
            circle1.transform.position = MitamaTeamManagerGeneric<EnemyTeamManager>.Instance.getWaitCounterWorldPos();

            yield return StartCoroutine(tokinmaruDialog.showMessage("こっちがこうどうしたら、\n相手のこうげき時間が\nへるまる。", true, true, false,
                true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("こうげき時間が0になると、\n相手がこうげきをするまる！\n気をつけるまる！", true,
                true, false,
                true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("さぁ！もう少しまるよ！", true, true, false, false));

            // The circle is removed only after the last message has finished.
            Destroy(circle1);

            tokinmaruDialog.outgoing();
        }

        /// <summary>
        /// プレゼンテーション5
        /// 時間制限チュートリアルを行います
        /// </summary>
        public IEnumerator presentation5() {
            // Two 0.2 s flashes, 0.2 s apart, before the timer appears.
            tutorialPanel.showFlashEffect(0.2f);
            yield return new WaitForSeconds(0.2f);

            tutorialPanel.showFlashEffect(0.2f);
            yield return new WaitForSeconds(0.2f);

            // The timer is shown before the first message, so it is on screen while the lines are
            // read.
            SingletonMonoBehaviour<BattleTimer>.Instance.show();
            yield return StartCoroutine(tokinmaruDialog.showMessage("相手が弱ってきたまる！\n“すばやさ”にかかっていた\n呪いが解けたみたいまる！",
                false, true, false, true));

            // Emphasis stays on from this line until after the last message.
            SingletonMonoBehaviour<BattleTimer>.Instance.startEmphasizeForTutorial();
            yield return StartCoroutine(tokinmaruDialog.showMessage("ここの\n“すばやさゲージ”を\nよくみてほしいまる！", false, true, false,
                true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("指すのがはやければ\nはやいほど\nこうげきが強くなるまる！", false, true,
                false,
                true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("さあ！ためしてみるまる！", false, true, false, false));

            // Emphasis is turned off before the dialog leaves.
            SingletonMonoBehaviour<BattleTimer>.Instance.stopEmphasizeForTutorial();

            tokinmaruDialog.outgoing();
        }
        
        /// <summary>
        /// プレゼンテーション 4
        /// </summary>
        public IEnumerator didDropPresentation4(bool isOUte, bool isCorrect, VoidDelegate callback) {
            // Same shape as didDropPresentation2. No line is shown for any oute, and only a drop
            // without an oute gets a message.
            if (isOUte) {
                if (isCorrect) {
                    // 玉を王手のところに
                }
            } else {
                //玉じゃない
                yield return StartCoroutine(
                    tokinmaruDialog.showMessage("王手をかけないといけないまる！それじゃ「玉」に逃げられちゃうまる！", false,
                        true, false,
                        false));
            }

            tokinmaruDialog.outgoing();
            callback?.Invoke();
        }
        
        /// <summary>
        /// プレイヤーが攻撃した後の演出です。
        /// </summary>
        public IEnumerator afterEnemyAttackPresentation5(
            bool isOUte,
            bool isCorrect,
            VoidDelegate callback
        ) {
            // Same shape as afterPlayerAttackPresentation3, with a different line for a correct
            // oute.
            if (isOUte) {
                if (isCorrect) {
                    // 玉を王手のところに
                    yield return StartCoroutine(
                        tokinmaruDialog.showMessage("そうまる！！\nあともう少しまる！", false, true, false,
                            false));
                } else {
                    //玉だけど王手させてない
                    yield return StartCoroutine(
                        tokinmaruDialog.showMessage("ちがうまる！王手なら攻撃で\nきるけどそれじゃあつめつめ\nにならないまる！",
                            false, true, false,
                            false));
                }
            } else {
                // Even on this path, the dialog is dismissed and the callback runs below.
                NotEditor.Debug.LogError("ここに来るのはバグです");
            }

            tokinmaruDialog.outgoing();
            if (callback != null) {
                callback.Invoke();
            }
        }

        /// <summary>
        /// とき丸のダイアログの演出
        /// '''''''
        /// 「いたた…まる。
        /// すばやさゲージが0になると
        /// こうげきされるまる。」
        /// '''''''
        /// </summary>
        public IEnumerator timeupPresentation() {
            // A single awaited line, then the dialog is dismissed.
            yield return StartCoroutine(tokinmaruDialog.showMessage("いたた…まる。\nすばやさゲージが0になると\nこうげきされるまる。",
                false, true, false, false));

            tokinmaruDialog.outgoing();
        }

        /// <summary>
        /// とき丸のダイアログの演出。
        /// '''
        /// 「青のゲージがのこっている間につめつめすることをめざすまる!」
        /// </summary>
        public IEnumerator timelimitPresentation() {
            // A single awaited line, then the dialog is dismissed.
            yield return StartCoroutine(tokinmaruDialog.showMessage("青のゲージがのこっている間につめつめすることをめざすまる!", false, true,
                false, false));

            tokinmaruDialog.outgoing();
        }

        /// <summary>
        /// みたま必殺技チュートリアルの演出を行います。
        /// </summary>
        public IEnumerator presentation6() {
            // Opens with the same double 0.2 s flash as presentation5.
            tutorialPanel.showFlashEffect(0.2f);

            yield return new WaitForSeconds(0.2f);

            tutorialPanel.showFlashEffect(0.2f);

            yield return new WaitForSeconds(0.2f);

            // The player's special counter is turned on right after this line, before the lines
            // about the gauge.
            yield return StartCoroutine(tokinmaruDialog.showMessage("まるるっ！\n鬼の呪いがさらに\n弱まってるみたいまる！", false, true, false,
                true));

            //プレイヤーの必殺技カウンターを有効にする
            MitamaTeamManagerGeneric<PlayerTeamManager>.Instance.enableSpecialCounter(true);

            // Three lines on the gauge follow before the circle is placed.
            yield return StartCoroutine(tokinmaruDialog.showMessage("必殺技ふういんの呪いも\n解かれたみたいだまるよ！", false, true, false,
                true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("駒をうごかすたびに\nみたまの必殺技ゲージが\nたまっていくまる!", false, true,
                false,
                true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("このゲージが全部たまって赤く\nなったら、必殺技がつかえるよ\nうになるまる!", false,
                true, false,
                true));

            yield return StartCoroutine(tokinmaruDialog.showMessage(
                "必殺技には、たくさんのこうかがあるまる！みたまのうでの見せ所まる！", false,
                true, false,
                true));

            //先頭のみたまのゲージを丸で囲わせて、ここが赤くなったら必殺技出来る宣言
            var circleObject = tutorialPanel.createCircle();
            // The circle marks specialGauge1 of the first player unit, so mitamaUnitArray[0] must
            // be a PlayerMitamaUnit.
            circleObject.transform.position =
                (MitamaTeamManagerGeneric<PlayerTeamManager>.Instance.mitamaUnitArray[0] as PlayerMitamaUnit)
                .specialGauge1.transform.position;

            yield return StartCoroutine(tokinmaruDialog.showMessage("ここのゲージが赤くなったら、\n必殺技がつかえるようになるま\nる!", false,
                true, false,
                true));

            // The circle is removed before the final prompt.
            Destroy(circleObject);

            // The final prompt comes before the mask swap, so the masks change only once the
            // dialog is gone.
            yield return StartCoroutine(tokinmaruDialog.showMessage("さあ！今こそ\n必殺技をつかうんだまる！\n", false, true, false, false));

            tokinmaruDialog.outgoing();
            
            //必殺技チュートリアルだけ、スキルUIのマスクを外して、バトルボードにマスクをかける
            tutorialPanel.enableSkillUiMask(false);
            // Together with the line above this reverses the masks set in loadTutorialPanel: the
            // skill UI is unmasked and the board is masked.
            tutorialPanel.enableBoardUiMask(true);

            //チュートリアルで必殺技を発動するのを促すための指の表示処理
            showIndicatorForSpecial();
        }
        
        /// <summary>
        /// 必殺技ボタンをタップすうようにうながす指示を表示する
        /// </summary>
        public void showIndicatorForSpecial() {
            //先頭のみたまの場所にIndicatorを表示する（座標が若干違うので下にずらしてる）
            var pos = MitamaTeamManagerGeneric<PlayerTeamManager>.Instance.mitamaUnitArray[0].gameObject.transform
                .position;
            // Lowers the hand by one world unit from the first unit's transform position.
            pos.y -= 1f;
            tutorialPanel.showHandIndicator(pos);
        }

        /// <summary>
        /// 必殺技ボタンをタップすうようにうながす指示を非表示にする
        /// </summary>
        public void hideIndicatorForSpecial() {
            // Counterpart to showIndicatorForSpecial. It hides the hand shown over the first unit.
            tutorialPanel.hideHandIndicator();
        }

        /// <summary>
        /// プレイヤーばついち演出を行います
        /// </summary>
        public IEnumerator timeupPresentation2() {
            // Repeats the closing prompt of presentation6 as a single line.
            yield return StartCoroutine(tokinmaruDialog.showMessage("さあ！今こそ\n必殺技をつかうんだまる！\n", false, true, false,
                false));

            tokinmaruDialog.outgoing();
        }

        /// <summary>
        /// 必殺技選択で、開かれたときに
        /// 「さあ、必殺技をえらぶまる！」を表示させる
        /// </summary>
        public IEnumerator specialAttackDialogPresentation() {

            // This flag is only ever set to true, so the line plays at most once for the lifetime
            // of this manager.
            if (isSpecialAttackDialogDisplayed) {
                yield break;
            }

            // The flag is set before the delay, so a second call made during the wait already
            // returns early.
            isSpecialAttackDialogDisplayed = true;

            // Waits 0.5 s after the selection opens before the line appears.
            yield return new WaitForSeconds(0.5f);

            yield return StartCoroutine(tokinmaruDialog.showMessage("さあ、必殺技をえらぶまる！", false, true, false, false));

            tokinmaruDialog.outgoing();
        }

        /// <summary>
        /// 勝利した後の演出を行います
        /// </summary>
        public IEnumerator finalPresentation() {

            // The white-out starts after this first line and runs for 3 s while the next lines
            // play.
            yield return StartCoroutine(tokinmaruDialog.showMessage("やったかまる！？", true, true, false, true));

            //白一色
            tutorialPanel.doWhiteOut(3f);

            yield return StartCoroutine(tokinmaruDialog.showMessage("ま！？\nこ、これは…！", true, true, false, true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("まるる！\n今すぐ逃げて──", true, true, false, false));

            // The 2 s wait matches the fade length, so the scene change starts once the dialog has
            // faded.
            tokinmaruDialog.fadeout(2f);
            yield return new WaitForSeconds(2f);
            // Ends through the same path as onFinishState, without dismissing the dialog.
            transitNextScene();
        }
        
        /// <summary>
        /// チュートリアルが終わったので、次のシーンに遷移する
        /// </summary>
        public  void transitNextScene() {
            //チュートリアル終わったので、 HomeScene に遷移
            if (TutorialManager.Instance != null) {
                // When TutorialManager exists, moving on is left to its NextStep.
                TutorialManager.Instance.NextStep();
            }
            else {
                // Without TutorialManager, the game falls back to HomeScene with a black slide
                // transition.
                NotEditor.Debug.LogError("チュートリアル完了ですが、 TutorialManager がありません。 HomeScene に遷移します");
                SceneLoader.Instance.loadScene("HomeScene", SceneLoader.TransitType.BlackSlide);
                return;
            }
        }
    }
}
