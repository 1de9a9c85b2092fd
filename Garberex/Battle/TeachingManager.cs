/*
 * Runs an in-battle shogi lesson on piece movement, promotion, attack range and checkmate, as a
 * chain of sub-states on one shared VirtualBoard. init wires the tutorial panel's Next and Skip
 * buttons to onNext and onSkip, and must run before startLearning. startLearning takes the first
 * sub-state from firstSubStateDic, and startSubState runs the private method whose name equals
 * that enum value as a coroutine. Each sub-state loads a kifu, shows dialog messages and installs
 * drop or promotion callbacks that enable Next. onFinishSubState tears everything down before the
 * next sub-state, or before the state ends through tutorialManager.onFinishState.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Garberex.Battle.Onboard;
using Garberex.Battle.UI;
using Garberex.Const;
using Garberex.Data.Battle;
using Garberex.Scene;
using Garberex.Utility;
using Garberex.Utility.Delegate;
using DG.Tweening;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Battle
{
    /// <summary>
    /// 戦闘シーン上の Battle Teaching Contents に関する各種処理を扱う
    /// </summary>
    public class TeachingManager : MonoBehaviour
    {
        /// <summary>
        /// Resolved in init. It supplies the panel, the dialog and the kifu data, and it is told
        /// through onFinishState when a state ends.
        /// </summary>
        private BattleTutorialManager tutorialManager;
        private BattleTokinmaruDialog tokinmaruDialog;
        private BattleTutorialPanel tutorialPanel;

        /// <summary>
        /// Shared by every sub-state. Each one re-initialises it from its own kifu, and
        /// onFinishSubState clears it unless isClearingBoardEnabled was switched off.
        /// </summary>
        private VirtualBoard virtualBoard;
        private BattleScene battleScene;

        /// <summary>
        /// Kept so retry can restart the same state and showRetryDialog can look up its display
        /// name.
        /// </summary>
        private ConstBattle.TutorialState currentTutorialState;
        /// <summary>
        /// Its ToString() does two jobs. startSubState uses it to find the method to run, and
        /// several sub-states use it as the key into learning_kifu_dic, so enum names, method names
        /// and data keys must match exactly.
        /// </summary>
        private SubTutorialState currentSubTutorialState;

        /// <summary>
        /// Multicast cleanup delegate. Nari_blink123 and Tsume_Start_loop add handlers to it, and
        /// onFinishSubState invokes it and then sets it to null, so each added handler runs once
        /// per sub-state end.
        /// </summary>
        private System.EventHandler<System.EventArgs> onSubstateFinishHandler;
        /// <summary>
        /// Null means the checkmate demo loop is not running. Tsume_Start_disableLoop relies on
        /// this, because it is called both directly and through onSubstateFinishHandler.
        /// </summary>
        private Coroutine coroutine_Tsume_Start_loop;

        /// <summary>
        /// サブステート終了時に盤面をクリアするかどうか
        /// </summary>
        private bool isClearingBoardEnabled = true;

        //------------------------------------------------------

        /// <summary>
        /// サブステートのリスト
        /// この順番で遷移していく
        /// </summary>
        private enum SubTutorialState
        {
            /// <summary>
            /// Every value needs a matching private instance method that takes no parameters and
            /// returns IEnumerator, or startSubState only logs an error.
            /// </summary>
            Movement_Start,
            Movement_0,
            Movement_1,
            Movement_2,
            Movement_3,
            Movement_End,

            Nari_Start,
            Nari_0,
            Nari_1,
            Nari_End,

            Kiki_Start,
            Kiki_0,
            Kiki_1,
            Kiki_End,

            /// <summary>
            /// There is no next entry for this value or for any *_End value. Leaving one through
            /// onNext, for example by declining the retry dialog, ends the whole state rather than
            /// moving into another state's chain.
            /// </summary>
            Tsume_Start
        }

        /// <summary>
        /// 次に遷移するサブステートを返す辞書
        /// </summary>
        private readonly Dictionary<SubTutorialState, SubTutorialState> nextSubStateDic = new Dictionary<SubTutorialState, SubTutorialState>()
        {
            { SubTutorialState.Movement_Start, SubTutorialState.Movement_0 },
            { SubTutorialState.Movement_0, SubTutorialState.Movement_1 },
            { SubTutorialState.Movement_1, SubTutorialState.Movement_2 },
            { SubTutorialState.Movement_2, SubTutorialState.Movement_3 },
            { SubTutorialState.Movement_3, SubTutorialState.Movement_End },

            { SubTutorialState.Nari_Start, SubTutorialState.Nari_0 },
            { SubTutorialState.Nari_0, SubTutorialState.Nari_1 },
            { SubTutorialState.Nari_1, SubTutorialState.Nari_End },

            { SubTutorialState.Kiki_Start, SubTutorialState.Kiki_0 },
            { SubTutorialState.Kiki_0, SubTutorialState.Kiki_1 },
            { SubTutorialState.Kiki_1, SubTutorialState.Kiki_End },
        };

        /// <summary>
        /// ステート入場時の開始サブステートを返す辞書
        /// </summary>
        private readonly Dictionary<ConstBattle.TutorialState, SubTutorialState> firstSubStateDic = new Dictionary<ConstBattle.TutorialState, SubTutorialState>()
        {
            { ConstBattle.TutorialState.Movement, SubTutorialState.Movement_Start },
            { ConstBattle.TutorialState.Nari, SubTutorialState.Nari_Start },
            { ConstBattle.TutorialState.Kiki, SubTutorialState.Kiki_Start },
            { ConstBattle.TutorialState.Tsumi, SubTutorialState.Tsume_Start }
        };

        /// <summary>
        /// ステートの表示名を返す辞書
        /// </summary>
        private readonly Dictionary<ConstBattle.TutorialState, string> stateNameDic = new Dictionary<ConstBattle.TutorialState, string>()
        {
            { ConstBattle.TutorialState.Movement, "駒の動き" },
            { ConstBattle.TutorialState.Nari, "駒の成り" },
            { ConstBattle.TutorialState.Kiki, "駒の利き" },
            { ConstBattle.TutorialState.Tsumi, "詰み（つめつめ）" }
        };

        //------------------------------------------------------

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void init()
        {
            // All collaborators are singletons looked up once here. Calling other members before
            // init leaves these fields null.
            tutorialManager = SingletonMonoBehaviour<BattleTutorialManager>.Instance;
            tutorialPanel = tutorialManager.tutorialPanel;
            tokinmaruDialog = tutorialManager.tokinmaruDialog;
            virtualBoard = SingletonMonoBehaviour<VirtualBoard>.Instance;
            battleScene = SceneRoot<BattleScene>.Instance;

            // Plain assignment replaces whatever callbacks the panel held before, so only this
            // instance reacts to the buttons.
            tutorialPanel.onNextClickCallback = onNext;
            tutorialPanel.onSkipClickCallback = onSkip;

            // Both buttons start off. startSubState turns Skip on, and each sub-state turns Next
            // on once the player has done something.
            tutorialPanel.enableNextButton(false);
            tutorialPanel.enableSkipButton(false);
        }

        /// <summary>
        /// 指定したステートの学習を開始する
        /// </summary>
        public void startLearning(ConstBattle.TutorialState tutorialState)
        {
            // The state is recorded before the lookup, so it is stored even when the lookup fails.
            currentTutorialState = tutorialState;

            // Only the four states listed in firstSubStateDic can start. Any other value logs an
            // error and returns, leaving the board and buttons untouched.
            if (firstSubStateDic.ContainsKey(tutorialState))
            {
                currentSubTutorialState = firstSubStateDic[tutorialState];
            }
            else
            {
                Debug.LogError("開始サブステートが定義されていません: " + tutorialState);
                return;
            }

            // Next stays disabled until the new sub-state's own callbacks enable it.
            tutorialPanel.enableNextButton(false);

            startSubState();
        }

        /// <summary>
        /// スキップ時の処理を行う
        /// </summary>
        public void onSkip()
        {
            // Ends the whole state from any sub-state, after the same cleanup that a normal
            // transition does.
            onFinishSubState();
            tutorialManager.onFinishState();
        }

        /// <summary>
        /// 次へ
        /// </summary>
        public void onNext()
        {
            // Cleanup runs first so the old sub-state's callbacks, coroutines and dialogs are gone
            // before the next one starts. Movement_Start and Kiki_Start call this as their last
            // step, so nothing after that call is relied on to run.
            onFinishSubState();

            // Example: from Movement_3 the table gives Movement_End, which starts. From
            // Movement_End there is no entry, so the else branch reports the state finished.
            if (nextSubStateDic.ContainsKey(currentSubTutorialState))
            {
                currentSubTutorialState = nextSubStateDic[currentSubTutorialState];
                startSubState();
            }
            else
            {
                Debug.Log("ステート終了");
                tutorialManager.onFinishState();
            }
        }

        /// <summary>
        /// サブステート終了時の処理
        /// </summary>
        private void onFinishSubState()
        {
            // Tween終了
            DG.Tweening.DOTween.KillAll(false);

            // すでに駒がドラッグされていれば、呼び出されないようにする
            cancelDragging();

            // サブステート終了ハンドラの実行
            if (onSubstateFinishHandler != null)
            {
                // Handlers receive this manager as sender and null event args.
                onSubstateFinishHandler(this, null);
            }

            // 駒ドロップ時のイベントを削除しておく
            onSubstateFinishHandler = null;
            // The drop callback is static on Koma. Without this reset it would keep firing in the
            // next sub-state or after the tutorial ends.
            Koma.OnDropKomaCallback = null;
            virtualBoard.onNariKomaCallback = null;

            // ダイアログ表示は戻す
            SingletonMonoBehaviour<BattleUIManager>.Instance.popDialogAll();
            // This stops every coroutine started on this component, including the demo loops,
            // Kiki_drop and any message coroutines still running. The finish handlers have already
            // run above, so coroutine_Tsume_Start_loop is nulled before this point.
            StopAllCoroutines();
            // The flag works as a one-shot. Kiki_1 and Nari_1_nari set it to false, this check
            // keeps the board for exactly one transition, and the flag goes back to true for the
            // next one.
            if (isClearingBoardEnabled)
            {
                virtualBoard.clearKomas(false);
            }
            else
            {
                isClearingBoardEnabled = true;
            }
            // Turns battle UI input off until a sub-state calls setUiEnabled(true, false) again
            // after its intro message.
            battleScene.setUiEnabled(false, false);

            tutorialPanel.enableNextButton(false);
        }

        /// <summary>
        /// ドラッグ中の駒（およびdot）をキャンセルする
        /// </summary>
        private void cancelDragging()
        {
            // Called before the finish handlers and the board reset, so a piece the player is
            // holding does not drop onto a board that is being torn down.
            Koma.CancelIfDragging();
        }

        /// <summary>
        /// サブステートの開始
        /// </summary>
        private void startSubState()
        {
            // Logs the sub-state name as it starts.
            Debug.Log(currentSubTutorialState);
            
            // サブステート名のメソッドをコールする
            // このスクリプト内から探すので、public だとダメ
            System.Reflection.BindingFlags flags =
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.NonPublic;
            // With Instance | NonPublic, GetMethod only finds non-public instance methods, so a
            // public method with the sub-state name would not be found.
            var method = this.GetType().GetMethod(currentSubTutorialState.ToString(), flags);
            if (method == null)
            {
                Debug.LogError("サブステートに対応するメソッドを呼び出せませんでした: " + currentSubTutorialState);
            }
            else
            {
                // The result is cast straight to IEnumerator and no arguments are passed, so a
                // method with a different signature fails here.
                var routine = (IEnumerator)method.Invoke(this, null);
                StartCoroutine(routine);
            }

            // Skip is enabled even when the method lookup failed, so the player can still leave
            // the state.
            tutorialPanel.enableSkipButton(true);
        }

        /// <summary>
        /// 「教えてもらう」ダイアログを表示する
        /// </summary>
        private void showRetryDialog()
        {
            // Both buttons are disabled, so only the answer to the dialog moves the flow on.
            tutorialPanel.enableSkipButton(false);
            tutorialPanel.enableNextButton(false);

            string currentStateName = "このセクション";
            stateNameDic.TryGetValue(currentTutorialState, out currentStateName);

            // The player's answer comes back through retry, with true meaning replay this state.
            tutorialPanel.showRetryDialog(currentStateName, retry);
        }

        /// <summary>
        /// 教えてもらうかどうかの結果に応じて、この状態を再開、あるいは終了する
        /// </summary>
        /// <param name="isRetry">再試行するかどうか</param>
        private void retry(bool isRetry)
        {
            // true replays the state from its first sub-state. false calls onNext, which from an
            // *_End sub-state or Tsume_Start finds no next entry and ends the state.
            if (isRetry)
            {
                // startLearning does not clean up by itself, so this call removes the current
                // sub-state's callbacks, coroutines and board before the restart.
                onFinishSubState();
                startLearning(currentTutorialState);
            }
            else
            {
                onNext();
            }
        }

        //****************************************************************************
        // サブステート
        //****************************************************************************
        /// <summary>
        /// <code>駒の動き</code>の開始状態
        /// </summary>
        private IEnumerator Movement_Start()
        {
            // 捕獲中盤面の開始
            StartCoroutine(Movement_Start_capturingLoop());

            // The capturing loop runs beside these messages and is never awaited. It only stops
            // when onFinishSubState calls StopAllCoroutines.
            yield return StartCoroutine(tokinmaruDialog.showMessage("将棋は自分の駒で相手の王さまである「玉」をつかまえると勝ちになるまる。", false, true, false, true));
            yield return StartCoroutine(tokinmaruDialog.showMessage("将棋の駒にはいくつか種類があって、それぞれ動いていい場所が決まってるまる。", false, true, false, true));
            yield return StartCoroutine(tokinmaruDialog.showMessage("駒は「玉」　「金」　「銀」　「歩」\n「桂」　「香」　「飛」　「角」　の8種があるまる。", false, true, false, true));

            // Moves on to Movement_0 without waiting for the Next button.
            onNext();
        }

        /// <summary>
        /// 「捕らえたコマ」を表示する盤面で使うイテレータ
        /// </summary>
        private IEnumerator Movement_Start_capturingLoop()
        {
            // ディレイを定義
            float waitBeforePress = 0.5f;
            // One pass per kifu waits 0.5 + 0.5 + 0.5 + 0.25 + 0.5 = 2.25 seconds, and the outer
            // while repeats the whole kifu list until the sub-state ends.
            float waitBeforeMove = 0.5f;
            float movingDuration = 0.5f;
            float waitBeforeDrop = 0.25f;
            float waitAfterDrop = 0.5f;

            // ループスタート
            while (true)
            {
                // Demo kifus are loaded one after another. Each init replaces the board, so the
                // ownership change made by the previous pass does not carry over.
                for (int i = 0, len = tutorialManager.tutorialData.intro_demo_kifus.Length;
                    i < len;
                    i++)
                {
                    // キフを読み込んで、盤面を更新
                    var kifu = tutorialManager.tutorialData.intro_demo_kifus[i];
                    virtualBoard.init(kifu, false, true, true, false);
                    virtualBoard.startKomaIncoming();

                    // 少し待つ
                    yield return new WaitForSeconds(waitBeforePress);

                    // コマのつかみ・移動・ドロップが実行される
                    var targetKoma = virtualBoard.komaList[1];
                    // The demo expects each intro kifu to hold pieces under keys 1 and 2. The
                    // key-2 piece is carried onto the square of the key-1 piece.
                    var movingKoma = virtualBoard.komaList[2];

                    // Simulates a press on the moving piece, and later a release, around the
                    // tween.
                    movingKoma.OnPress(true);
                    yield return new WaitForSeconds(waitBeforeMove);

                    // Only the transform is tweened. The shown code changes no board data of the
                    // moving piece.
                    movingKoma.transform.DOLocalMove(targetKoma.transform.localPosition, movingDuration)
                        .SetEase(Ease.InOutSine);
                    yield return new WaitForSeconds(movingDuration);

                    yield return new WaitForSeconds(waitBeforeDrop);
                    movingKoma.OnPress(false);

                    // 取られたこまは相手に与える
                    targetKoma.info.sente = false;
                    // The ownership change on the key-1 piece only shows once the board is redrawn
                    // here.
                    virtualBoard.refresh();

                    yield return new WaitForSeconds(waitAfterDrop);
                }
            }
        }

        /// <summary>
        /// <code>駒の動き</code>のインタラクティブ０
        /// </summary>
        private IEnumerator Movement_0()
        {
            // The kifu is keyed by the sub-state name, here "Movement_0". Every interactive
            // sub-state loads its board the same way.
            var kifu = tutorialManager.tutorialData.learning_kifu_dic[currentSubTutorialState.ToString()];
            virtualBoard.init(kifu, false, true, true, false);
            virtualBoard.startKomaIncoming();
            yield return StartCoroutine(tokinmaruDialog.showMessage("盤面にある駒をさわってみると\n駒が動ける場所が\n表示されるまる。", false, true, false, false));
            // Each piece is pressed in turn before the player gets control, showing where it can
            // move.
            yield return StartCoroutine(Movement_0_pressing());

            tokinmaruDialog.outgoing();
            // UI input is only turned on after the demo, so the player cannot interfere with the
            // automatic presses.
            battleScene.setUiEnabled(true, false);

            // The callback clears itself on the first drop, so the follow-up message appears once
            // and Next becomes available only after one move.
            Koma.OnDropKomaCallback = (koma) =>
            {
                StartCoroutine(tokinmaruDialog.showMessage("移動した先で行ける範囲はかわらないけど行ける場所がかわっているのがわかるまるねー", false, true, true, false));
                Koma.OnDropKomaCallback = null;
                tutorialPanel.enableNextButton(true);
            };
        }

        /// <summary>
        /// Movement_0 の 盤面のコマを順に押下し、表示範囲をチェックする
        /// </summary>
        private IEnumerator Movement_0_pressing()
        {
            // Each piece is held 0.5 seconds and then released, with one extra frame before the
            // next piece.
            foreach (var koma in virtualBoard.komaList.Values)
            {
                koma.OnPress(true);
                yield return new WaitForSeconds(0.5f);
                koma.OnPress(false);
                yield return null;
            }
        }

        /// <summary>
        /// <code>駒の動き</code>のインタラクティブ１<br />
        /// 「玉」「金」「銀」
        /// </summary>
        private IEnumerator Movement_1()
        {
            yield return StartCoroutine(tokinmaruDialog.showMessage("それじゃ、\n順番にさわってみる\nまる。", false, true, false, true));

            var kifu = tutorialManager.tutorialData.learning_kifu_dic[currentSubTutorialState.ToString()];
            virtualBoard.init(kifu, false, true, true, false);
            virtualBoard.startKomaIncoming();
            yield return StartCoroutine(tokinmaruDialog.showMessage("まずは「玉」(ぎょく)「金」(きん)\n「銀」(ぎん)まる。\n好きな場所に置いてみるまる！", false, true, false, false));

            tokinmaruDialog.outgoing();
            battleScene.setUiEnabled(true, false);

            // The lambda captures this local, so it persists across drops for as long as the
            // callback stays installed in this sub-state.
            Koma prevDroppedKoma = null;
            Koma.OnDropKomaCallback = (koma) =>
            {
                // Next is enabled on every drop, before the repeat check. Example: dropping 金
                // twice shows the 金 message once, while 金, 銀, 金 shows three messages, because only
                // the previous piece is compared.
                tutorialPanel.enableNextButton(true);

                // 移動後が変わっていなければメッセージを表示しない
                if (prevDroppedKoma == koma)
                {
                    return;
                }
                prevDroppedKoma = koma;

                switch (koma.info.koma_type)
                {
                    case KomaType.OU:
                        StartCoroutine(tokinmaruDialog.showMessage("さすが「玉」！自分の周りならどこでも行けるまる。\n将棋では、一番大切な駒まる。 ", false, true, true, false));
                        break;

                    case KomaType.KIN:
                        StartCoroutine(tokinmaruDialog.showMessage("「金」は前後左右とななめ前に\n動けるまる！でも、ななめ後ろには下がれないまる。", false, true, true, false));
                        break;

                    case KomaType.GIN:
                        StartCoroutine(tokinmaruDialog.showMessage("「銀」はななめ前とななめ後、そして前に行けるまる。でも、左右と真後ろには行けないまる。", false, true, true, false));
                        break;

                    default:
                        // Reached for any piece type other than OU, KIN or GIN.
                        Debug.LogWarning("想定外の駒です: " + koma.info.koma_type);
                        break;
                }

                return;
            };
        }

        /// <summary>
        /// <code>駒の動き</code>のインタラクティブ２<br />
        /// 「歩」「桂馬」「香車」
        /// </summary>
        private IEnumerator Movement_2()
        {
            var kifu = tutorialManager.tutorialData.learning_kifu_dic[currentSubTutorialState.ToString()];
            virtualBoard.init(kifu, false, true, true, false);
            virtualBoard.startKomaIncoming();
            yield return StartCoroutine(tokinmaruDialog.showMessage("次に「歩」（ふ）「桂」（けいま）\n「香」（きょうしゃ）\nをさわってみるまる！", false, true, false, false));

            tokinmaruDialog.outgoing();
            battleScene.setUiEnabled(true, false);

            Koma prevDroppedKoma = null;
            // The counter, like prevDroppedKoma, lives in the lambda's closure and survives board
            // resets within this sub-state.
            int deadKomaCounter = 0;

            Koma.OnDropKomaCallback = (koma) =>
            {
                tutorialPanel.enableNextButton(true);

                // 駒が5段目に置かれた回数を数え、2回で盤面を戻す
                if (koma.info.position.y == 5)
                {
                    // Example: a drop on row 5 makes the count 1, and a drop elsewhere leaves it
                    // at 1. A second drop on row 5 makes it 2, so it is set back to 0 and the
                    // board is reloaded after the message.
                    deadKomaCounter++;
                }

                bool doReset = false;
                if (deadKomaCounter >= 2)
                {
                    deadKomaCounter = 0;
                    doReset = true;
                }

                // 前回と同じ駒ならメッセージを表示しない
                if (prevDroppedKoma != koma)
                {
                    prevDroppedKoma = koma;

                    switch (koma.info.koma_type)
                    {
                        case KomaType.FU:
                            StartCoroutine(tokinmaruDialog.showMessage("「歩」は前に一つしか進めない駒まる。でも、将棋の主役はこの駒でもあるまる！", false, true, true, false));
                            break;

                        case KomaType.KEIMA:
                            StartCoroutine(tokinmaruDialog.showMessage("「桂」は二つ前の左右に行けるまる。前に別の駒があっても、\n飛び越えて行けるんだまる！", false, true, true, false));
                            break;

                        case KomaType.KYOUSYA:
                            StartCoroutine(tokinmaruDialog.showMessage("「香」は前だけなら、どこまでも進める駒まる。小回りがきかないけど、パワーのある駒まる！", false, true, true, false));
                            break;

                        default:
                            Debug.LogWarning("想定外の駒です: " + koma.info.koma_type);
                            break;
                    }
                }

                if (doReset)
                {
                    // The board is rebuilt from the same kifu this coroutine loaded, after the
                    // message coroutine has been started.
                    virtualBoard.init(kifu, false, true, true, false);
                    virtualBoard.startKomaIncoming();
                }
            };
        }

        /// <summary>
        /// <code>駒の動き</code>のインタラクティブ３<br />
        /// 「飛」「角」
        /// </summary>
        private IEnumerator Movement_3()
        {
            var kifu = tutorialManager.tutorialData.learning_kifu_dic[currentSubTutorialState.ToString()];
            virtualBoard.init(kifu, false, true, true, false);
            virtualBoard.startKomaIncoming();
            yield return StartCoroutine(tokinmaruDialog.showMessage("お次は「飛」（ひしゃ）と「角」（かく）！どっちも行ける所が多くて、とっても強い駒まる！", false, true, false, false));

            tokinmaruDialog.outgoing();
            battleScene.setUiEnabled(true, false);

            // 移動後が変わっていなければメッセージを表示しない
            Koma prevDroppedKoma = null;

            Koma.OnDropKomaCallback = (koma) =>
            {
                tutorialPanel.enableNextButton(true);

                // The repeat check comes after Next is enabled, so repeated drops of the same
                // piece still allow moving on.
                if (prevDroppedKoma == koma)
                {
                    return;
                }
                prevDroppedKoma = koma;

                switch (koma.info.koma_type)
                {
                    case KomaType.HISYA:
                        StartCoroutine(tokinmaruDialog.showMessage("「飛」は前後左右にどこまでも進める駒まる。将棋では攻めの主役になる駒まる。", false, true, true, false));
                        break;

                    case KomaType.KAKU:
                        StartCoroutine(tokinmaruDialog.showMessage("「角」は斜めならどこまでも進める駒まる。攻めでも守りでも大きな力をはっきするまる！", false, true, true, false));
                        break;

                    default:
                        Debug.LogWarning("想定外の駒です: " + koma.info.koma_type);
                        break;
                }

                return;
            };
        }

        /// <summary>
        /// <code>駒の動き</code>の終了状態
        /// </summary>
        private IEnumerator Movement_End()
        {
            // The question is shown and awaited first. The retry dialog then drives the flow,
            // because Next is never enabled here.
            yield return StartCoroutine(tokinmaruDialog.showMessage("もういちど、「駒の動き」についてかくにんするまるか?", false, false, false, false));
            showRetryDialog();
        }

        /// <summary>
        /// <code>駒の成り</code>の開始状態
        /// </summary>
        private IEnumerator Nari_Start()
        {
            SingletonMonoBehaviour<BoardTilesManager>.Instance.updateFocus(new GridPosition(8, 8));
            yield return StartCoroutine(tokinmaruDialog.showMessage("つぎは、駒の「成り」\nについて見ていくまる！\n成りはとても大事まる！", false, true, false, true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("駒は相手の陣地にはいるとき、相手の陣地の中で動くときに\n成ることができるまる！", false, true, false, true));

            // Shows circles on the first three row labels. Their removal is registered on the
            // finish handler as well.
            Nari_blink123();
            yield return StartCoroutine(tokinmaruDialog.showMessage("盤上で言うと、右側の数字が\n「一・二・三」の範囲が相手の\n陣地になるまる！", false, true, false, true));

            var kifu = tutorialManager.tutorialData.learning_kifu_dic[currentSubTutorialState.ToString()];
            virtualBoard.init(kifu, false, true, true, false);
            virtualBoard.startKomaIncoming();
            yield return StartCoroutine(tokinmaruDialog.showMessage("駒が成ると、駒が行ける場所が\n変わるまる！あと、成れる駒には種類があるまる！", false, true, false, true));

            // 一二三点滅オブジェクトはこの時点で削除
            Nari_Start_disalbeBlink123(this, null);
            yield return StartCoroutine(tokinmaruDialog.showMessage("それでは順番に\n駒の成りっぷりを\n見ていくまる！", false, true, false, true));

            // onNext triggers onFinishSubState, which calls the registered cleanup again. The list
            // is already empty by then, so nothing more is destroyed.
            onNext();
        }

        /// <summary>
        /// A non-empty list means circles are on screen. Nari_blink123 refuses to create more until
        /// this list has been cleared.
        /// </summary>
        private List<GameObject> Nari_blink123ObjectList = new List<GameObject>(capacity: 4);
        /// <summary>
        /// Takes row labels 0 to 2 from BoardTilesManager and places a half-size circle from
        /// tutorialPanel.createCircle on each. Each successful call adds another cleanup handler.
        /// </summary>
        private void Nari_blink123()
        {
            // 三列分の丸印をつくる
            if (Nari_blink123ObjectList.Count > 0)
            {
                Debug.LogError("一二三点滅オブジェクトが既に存在します");
                return;
            }

            var boardManager = SingletonMonoBehaviour<BoardTilesManager>.Instance;
            // Exactly three circles are made, one per label index 0, 1 and 2.
            for (int i = 0; i < 3; ++i)
            {
                var label = boardManager.rowLabelArray[i];
                var icon = tutorialPanel.createCircle();
                icon.transform.position = label.transform.position;
                // Halves whatever scale createCircle gave the circle.
                icon.transform.localScale *= 0.5f;
                Nari_blink123ObjectList.Add(icon);
            }

            // Stateが終わったら対象オブジェクトを削除出来るようにする
            onSubstateFinishHandler += new System.EventHandler<System.EventArgs>(Nari_Start_disalbeBlink123);
        }

        /// <summary>
        /// Destroys each circle and empties the list. A second call finds an empty list and does
        /// nothing.
        /// </summary>
        private void Nari_Start_disalbeBlink123(object sender, System.EventArgs e)
        {
            // 一二三点滅オブジェクトを削除
            foreach (var icon in Nari_blink123ObjectList)
            {
                Destroy(icon);
            }
            Nari_blink123ObjectList.Clear();
        }

        /// <summary>
        /// <code>駒の成り</code>のインタラクティブ０
        /// </summary>
        private IEnumerator Nari_0()
        {
            var kifu = tutorialManager.tutorialData.learning_kifu_dic[currentSubTutorialState.ToString()];
            virtualBoard.init(kifu, false, true, true, false);
            virtualBoard.startKomaIncoming();
            yield return StartCoroutine(tokinmaruDialog.showMessage("各駒の成りっぷりまる。\nまずは好きな駒を敵陣へ\nうごかしてみるまる！", false, true, false, false));

            tokinmaruDialog.outgoing();
            battleScene.setUiEnabled(true, false);

            // Only drops of pieces whose canNari is true count. The first such drop enables Next,
            // starts the explanation and removes the callback, so it fires once.
            Koma.OnDropKomaCallback = (koma) =>
            {
                if (koma.info.canNari)
                {
                    tutorialPanel.enableNextButton(true);
                    // Runs alongside the promotion callback below, so the circles and these
                    // messages can appear while the player is choosing to promote.
                    StartCoroutine(Nari_0_firstDrop());
                    Koma.OnDropKomaCallback = null;
                }
            };

            // 成りかた・成りきりかたのメッセージ
            bool isFirstNari = true;

            // The first promotion gets the general message, and later ones get a type-specific
            // message. Example: promote a 歩 first for the general text, then a 銀 for the NARIGIN
            // text.
            virtualBoard.onNariKomaCallback = (koma) =>
            {
                if (isFirstNari)
                {
                    isFirstNari = false;
                    StartCoroutine(tokinmaruDialog.showMessage("成ったまるね！この4種の駒は、成るとぜんぶ「金」と同じ動きが出来るようになるまる！", false, true, true, false));
                }
                else
                {
                    switch (koma.info.koma_type)
                    {
                        case KomaType.TOKIN:
                            StartCoroutine(tokinmaruDialog.showMessage("「と」(ときん)！すてき！\n大出世まる！\n金と同じ動きになるまる！", false, true, true, false));
                            break;

                        case KomaType.NARIGIN:
                            StartCoroutine(tokinmaruDialog.showMessage("「銀」は成ると「金」と同じ動きが出来る分、斜め後ろにいけなくなるまる。なやましいまるね。", false, true, true, false));
                            break;

                        case KomaType.NARIKEI:
                            StartCoroutine(tokinmaruDialog.showMessage("「桂」は成るとぴょーんて飛べなくなるまる。でも、「金」と同じ動きができるまる！", false, true, true, false));
                            break;

                        case KomaType.NARIKYOU:
                            StartCoroutine(tokinmaruDialog.showMessage("「香」は成るとどこまでもまっすぐすすめなくなるまる。でも、「金」と同じ動きができるまる！", false, true, true, false));
                            break;

                        default:
                            Debug.LogWarning("想定外の駒です: " + koma.info.koma_type);
                            break;
                    }
                }
            };
        }

        /// <summary>
        /// Nari_0 の 移動後の処理の開始を行うコルーチン
        /// </summary>
        private IEnumerator Nari_0_firstDrop()
        {
            // The circles were cleared at the end of Nari_Start, so this call passes the
            // empty-list check and registers cleanup again for Nari_0.
            Nari_blink123();
            yield return StartCoroutine(tokinmaruDialog.showMessage("相手の陣地に入ると\n成るかどうかを選べるまる！", true, true, false, true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("選べるということは、\n成らなくてもいいんだまる。\nでも今は成っておくまる！", true, true, false, false));

            tokinmaruDialog.outgoing();
            // Removes the circles as soon as the messages finish. The handler registered above
            // later finds an empty list.
            Nari_Start_disalbeBlink123(this, null);
        }

        /// <summary>
        /// <code>駒の成り</code>のインタラクティブ１
        /// </summary>
        private IEnumerator Nari_1()
        {
            var kifu = tutorialManager.tutorialData.learning_kifu_dic[currentSubTutorialState.ToString()];
            virtualBoard.init(kifu, false, true, true, false);
            virtualBoard.startKomaIncoming();
            yield return StartCoroutine(tokinmaruDialog.showMessage("次に「飛」・「角」の成りっぷりを\n見ていくまるよ！", false, true, false, false));

            tokinmaruDialog.outgoing();
            battleScene.setUiEnabled(true, false);

            // The current flag value is passed to Nari_1_nari before it is flipped. Only the first
            // promotion in this sub-state gets the extra intro message, and every promotion
            // enables Next.
            bool isFirstNari = true;
            virtualBoard.onNariKomaCallback = (koma) =>
            {
                tutorialPanel.enableNextButton(true);
                StartCoroutine(Nari_1_nari(isFirstNari, koma));
                isFirstNari = false;
            };
        }

        /// <summary>
        /// Nari_1 の成り動作の開始
        /// </summary>
        /// <param name="isFirstNari"> 初回成りならtrue </param>
        private IEnumerator Nari_1_nari(bool isFirstNari, Koma koma)
        {
            // 次のサブステート終了時に盤面をクリアしないようにする
            isClearingBoardEnabled = false;

            // On the first promotion the general message is awaited before the type message. Later
            // promotions show the type message straight away.
            if (isFirstNari)
            {
                yield return StartCoroutine(tokinmaruDialog.showMessage("成ったまるね！この2種の駒は、成る前に加えて、さらに行ける場所がふえるまる！", false, true, false, true));
            }

            // Only RYU and UMA are expected here. Any other promoted type just logs a warning.
            switch (koma.info.koma_type)
            {
                case KomaType.RYU:
                    StartCoroutine(tokinmaruDialog.showMessage("前後左右どこまでも行けるのに加えて、斜め前後に一つずつ行けるようになるまる！つよい！", false, true, true, false));
                    break;

                case KomaType.UMA:
                    StartCoroutine(tokinmaruDialog.showMessage("斜め前後にどこまでも行けるのに加えて、前後左右に一つずつ動けるまる！すごい！", false, true, true, false));
                    break;

                default:
                    Debug.LogWarning("想定外の駒です: " + koma.info.koma_type);
                    break;
            }

            yield break;
        }

        /// <summary>
        /// <code>駒の成り</code>の終了状態
        /// </summary>
        private IEnumerator Nari_End()
        {
            // Because Nari_1_nari kept the board, the promoted piece stays visible during these
            // closing messages.
            yield return StartCoroutine(tokinmaruDialog.showMessage("駒が成ると、行けるところと行けないところが変わるから、成るときには注意するまる！", false, true, false, true));
            yield return StartCoroutine(tokinmaruDialog.showMessage("そして、一度成った駒は元の駒にはもどれないので、それも注意が必要まる。", false, true, false, true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("もう一度「成り」について\nかくにんするまるか?", false, false, false, false));
            showRetryDialog();
        }

        /// <summary>
        /// <code>駒の利き</code>の開始部
        /// </summary>
        private IEnumerator Kiki_Start()
        {
            yield return StartCoroutine(tokinmaruDialog.showMessage("それじゃあつぎに、\n駒の「利き」について\nおさらいするまるよ。", false, true, false, true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("駒が動ける場所に相手の駒があれば、その駒を取って\"持ち駒\"にすることができるまる", false, true, false, true));

            // Moves straight on to Kiki_0 without the Next button.
            onNext();
        }

        /// <summary>
        /// <code>駒の利き</code>のインタラクティブ０<br />
        /// 香車による取り操作
        /// </summary>
        private IEnumerator Kiki_0()
        {
            var kifu = tutorialManager.tutorialData.learning_kifu_dic[currentSubTutorialState.ToString()];
            virtualBoard.init(kifu, false, true, true, false);
            virtualBoard.startKomaIncoming();
            yield return StartCoroutine(tokinmaruDialog.showMessage("まずは「香」で敵の「金」を取ってみるまる。ちなみに、相手の駒を飛びこすことはできないまる。", false, true, false, false));

            tokinmaruDialog.outgoing();
            battleScene.setUiEnabled(true, false);

            // 相手のコマの位置リスト
            var targetPosList = new List<GridPosition>(capacity: 4);
            // Records where every non-sente piece stands right after the board loads. This list,
            // not the live board, decides whether a later drop counts as a capture.
            foreach (var koma in virtualBoard.komaList.Values)
            {
                if (koma.info.sente == false)
                {
                    targetPosList.Add(koma.info.position);
                }
            }

            Koma.OnDropKomaCallback = (koma) =>
            {
                tutorialPanel.enableNextButton(true);
                bool isCorrect = false;
                // A drop counts as correct when the dropped piece now stands on any recorded
                // opponent square. Example: a 香 landing on the square recorded for the enemy 金
                // gives true.
                if (targetPosList.Where(pos => pos == koma.info.position).Count() > 0)
                {
                    isCorrect = true;
                }
                // The drop handler resets the board whether the move was right or wrong, so every
                // attempt starts from the same kifu.
                StartCoroutine(Kiki_drop(isCorrect, kifu));
            };
        }

        /// <summary>
        /// <code>駒の利き</code>の共通ドロップ処理
        /// </summary>
        /// <param name="isCorrect"> 正しくコマが取られた場合はtrue </param>
        private IEnumerator Kiki_drop(bool isCorrect, Kifu kifu)
        {
            // Only a correct capture is praised, and the praise is awaited before the reset.
            if (isCorrect)
            {
                yield return StartCoroutine(tokinmaruDialog.showMessage("そうまる！\n何度でも取ってみるまる！", false, true, false, false));
            }

            // 押下中のコマがドロップされるまでこのコルーチンを待たせる
            while (virtualBoard.checkIfKomaMoving())
            {
                yield return null;
            }

            // The reload waits until no piece is moving, so a held piece is not lost in the reset.
            virtualBoard.init(kifu, false, true, true, false);
            virtualBoard.startKomaIncoming();

            // Hides the dialog and turns input back on after the reset, ready for another attempt.
            tokinmaruDialog.outgoing();
            battleScene.setUiEnabled(true, false);
        }

        /// <summary>
        /// <code>駒の利き</code>のインタラクティブ１<br />
        /// 角行による取り操作
        /// </summary>
        private IEnumerator Kiki_1()
        {
            // 次のサブステート終了時に盤面をクリアしないようにする
            isClearingBoardEnabled = false;

            // The flag set above keeps this board when moving to Kiki_End, so it stays visible
            // until Kiki_End loads its own kifu after its first message.
            var kifu = tutorialManager.tutorialData.learning_kifu_dic[currentSubTutorialState.ToString()];
            virtualBoard.init(kifu, false, true, true, false);
            virtualBoard.startKomaIncoming();
            yield return StartCoroutine(tokinmaruDialog.showMessage("次は「角」で敵駒を取るまる。\n相手の駒を飛び越えることは\nできないまる。", false, true, false, false));

            tokinmaruDialog.outgoing();
            battleScene.setUiEnabled(true, false);

            // 相手のコマの位置リスト
            var targetPosList = new List<GridPosition>(capacity: 4);
            foreach (var koma in virtualBoard.komaList.Values)
            {
                if (koma.info.sente == false)
                {
                    targetPosList.Add(koma.info.position);
                }
            }

            Koma.OnDropKomaCallback = (koma) =>
            {
                tutorialPanel.enableNextButton(true);

                bool isCorrect = false;
                if (targetPosList.Where(pos => pos == koma.info.position).Count() > 0)
                {
                    isCorrect = true;
                }

                StartCoroutine(Kiki_drop(isCorrect, kifu));
            };
        }

        /// <summary>
        /// <code>駒の利き</code>の終了状態
        /// </summary>
        private IEnumerator Kiki_End()
        {
            yield return StartCoroutine(tokinmaruDialog.showMessage("こんなかんじで、駒を動かすと敵の駒をとれる状態のことを、「利いている」って言うまる！", false, true, false, true));

            // Replaces the board carried over from Kiki_1 with the Kiki_End kifu, used to
            // illustrate the 王手 message.
            var kifu = tutorialManager.tutorialData.learning_kifu_dic[currentSubTutorialState.ToString()];
            virtualBoard.init(kifu, false, true, true, false);
            virtualBoard.startKomaIncoming();
            yield return StartCoroutine(tokinmaruDialog.showMessage("そして、もし「利いている」相手が敵の「玉」である場合、\n「王手」と呼ぶまる！", false, true, false, true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("敵の駒をとる方法はいいまるね。\nあとで\"将棋入門\"から\nまた確認することも出来るまる", false, false, false, false));

            // Like the other end sub-states, Kiki_End hands control to the retry dialog.
            showRetryDialog();
        }

        /// <summary>
        /// <code>詰み</code>の開始部
        /// </summary>
        private IEnumerator Tsume_Start()
        {
            yield return StartCoroutine(tokinmaruDialog.showMessage("最後に！一番大切な\n詰み(つめつめ)について\n説明するまるよ！", false, true, false, true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("詰み(つめつめ)とは！\n相手の玉がどこにも逃げられないじょうたいを言うまる！", false, true, false, true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("詰みになるための条件は、\n大きくは3つまる！", false, true, false, true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("ひとつめ！\n自分の指した手が\n王手であること！", false, true, false, true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("ふたつめ！\n相手に指せる手がないこと！", false, true, false, true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("みっつめ！\n自分の手が反則ではないこと！", false, true, false, true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("それじゃさっそく、どんな形が\n詰み(つめつめ)なのか\n見ていくまる！", false, true, false, true));

            // The board only appears after all the explanation messages have been shown.
            var kifu = tutorialManager.tutorialData.learning_kifu_dic[currentSubTutorialState.ToString()];
            virtualBoard.init(kifu, false, true, true, false);
            virtualBoard.startKomaIncoming();
            yield return StartCoroutine(tokinmaruDialog.showMessage("盤をよく見てほしいまる。", false, true, false, true));

            // 玉の移動範囲を表示
            var koma = virtualBoard.komaList[1];
            // The key-1 piece is pressed while the message plays and released once it ends.
            koma.OnPress(true);
            yield return StartCoroutine(tokinmaruDialog.showMessage("敵玉の行ける範囲はここまる。", false, true, false, true));
            koma.OnPress(false);

            // Starts the looping animation of the key-2 and key-3 pieces and registers its stop on
            // the finish handler.
            Tsume_Start_loop();
            yield return StartCoroutine(tokinmaruDialog.showMessage("でも！全ての場所に駒が「利いている」ので、\nもう逃げられないまる！", false, true, false, true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("これが詰み！\nつまり　「つめつめ成功」まる！", false, true, false, true));

            // Stops the loop early. When onFinishSubState later calls the same handler, it returns
            // at once because the handle is null.
            Tsume_Start_disableLoop(this, null);

            yield return StartCoroutine(tokinmaruDialog.showMessage("いろんな詰み(つめつめ)の形があるので、がんばって自分で見つけてほしいまる！", false, true, false, true));

            yield return StartCoroutine(tokinmaruDialog.showMessage("もう一度、詰み(つめつめ)について確認するまるか？", false, false, false, false));
            // Tsume_Start has no next entry, so declining the retry ends the state.
            showRetryDialog();
        }

        //------------

        /// <summary>
        /// 金（コマ2）のムーブ&ドロップモーションを継続する
        /// </summary>
        private void Tsume_Start_loop()
        {
            // The handle is kept so this loop can be stopped alone, without stopping the sub-state
            // coroutine that started it.
            coroutine_Tsume_Start_loop = StartCoroutine(Tsume_Start_loop_main());
            onSubstateFinishHandler += new System.EventHandler<System.EventArgs>(Tsume_Start_disableLoop);
        }

        private IEnumerator Tsume_Start_loop_main()
        {
            // One cycle takes about 4 × (1.0 + 0.5) = 6 seconds for the key-2 piece plus 1.5
            // seconds for the key-3 piece, a few frames aside.
            float movementDuration = 1.0f;

            while (true)
            {
                // 金のムーブ
                var koma = virtualBoard.komaList[2];
                // Four squares around the piece's logical position. Example: from (5, 2) they are
                // (4, 2), (4, 3), (6, 3) and (6, 2).
                var placePosArray = new GridPosition[]
                {
                    new GridPosition(koma.info.position.x - 1, koma.info.position.y),
                    new GridPosition(koma.info.position.x - 1, koma.info.position.y + 1),
                    new GridPosition(koma.info.position.x + 1, koma.info.position.y + 1),
                    new GridPosition(koma.info.position.x + 1, koma.info.position.y)

                };
                koma.OnPress(true);
                // The loop changes only the transform, never info.position, so every return tween
                // goes back to the same square.
                for (int i = 0; i < placePosArray.Length; ++i)
                {
                    koma.transform
                        .DOLocalMove(BattleUtil.CalcKomaDrawPosition(placePosArray[i]), movementDuration)
                        .SetEase(Ease.InOutSine);
                    yield return new WaitForSeconds(movementDuration);
                    yield return null;
                    // Returns over half the time with OutQuad easing, which settles faster than
                    // the outgoing move.
                    koma.transform
                        .DOLocalMove(BattleUtil.CalcKomaDrawPosition(koma.info.position), movementDuration / 2.0f)
                        .SetEase(Ease.OutQuad);
                    yield return new WaitForSeconds(movementDuration / 2.0f);
                    yield return null;
                }
                koma.OnPress(false);

                // 角移動開始
                koma = virtualBoard.komaList[3];
                koma.OnPress(true);
                // The key-3 piece makes one trip to (x, y + 1) and back per cycle.
                koma.transform
                    .DOLocalMove(BattleUtil.CalcKomaDrawPosition(new GridPosition(koma.info.position.x, koma.info.position.y + 1)), movementDuration)
                    .SetEase(Ease.InOutSine);
                yield return new WaitForSeconds(movementDuration);

                yield return null;
                koma.transform
                    .DOLocalMove(BattleUtil.CalcKomaDrawPosition(koma.info.position), movementDuration / 2.0f)
                    .SetEase(Ease.OutQuad);
                yield return new WaitForSeconds(movementDuration / 2.0f);

                yield return null;
                koma.OnPress(false);
            }
        }

        /// <summary>
        /// コマ2のムーブ&ドロップモーションを中止する
        /// </summary>
        private void Tsume_Start_disableLoop(object sender, System.EventArgs e)
        {
            // The null check lets the method be called twice, first directly in Tsume_Start and
            // then as a finish handler.
            if (coroutine_Tsume_Start_loop == null)
            {
                return;
            }
            StopCoroutine(coroutine_Tsume_Start_loop);
            coroutine_Tsume_Start_loop = null;
            // The stopped loop may have left a piece between its OnPress(true) and OnPress(false)
            // calls, so any drag in progress is cancelled here.
            cancelDragging();
        }
    }
}
