/*
 * Plays the daily and archive puzzles through the puzzle menu scene against the stub server.
 * StartDaily opens the menu, starts today's puzzle and waits for its kifu on the board. Drop plays
 * a move the way a drag does: it presses the piece, puts it at the cell's draw position and
 * releases it. Before each play scene loads, Layout adds the board objects plus the effect and
 * voice managers that scene needs. The tests check the bodies sent to /api/poser/start and
 * /api/poser/end, and where the result and setting dialogs lead.
 */
using System.Linq;
using Garberex.Battle.Onboard;
using Garberex.Scene;
using Garberex.Utility;
using UnityEngine;
using Xunit;

namespace Garberex.Tests
{
    public class HardModeTests
    {
        /// <summary>
        /// The board's objects plus the puzzle effect manager and the battle voice manager, all
        /// made when DifficultPlayScene loads.
        /// </summary>
        static readonly System.Type[] PlayObjects = DebugScenesTests.BoardObjects.Concat(new[] { typeof(Difficult.Effect.DifficultEffectManager), typeof(Battle.BattleVoiceManager) }).ToArray();

        /// <summary>Opens the puzzle menu, starts today's puzzle and waits until its board is set.</summary>
        static DifficultPlayScene StartDaily(GameHost host)
        {
            var top = DebugScenesTests.Open<DifficultScene>(host, "DifficultScene", new System.Type[0]);
            top.OnDailyPanelButton();
            top.onDailyConfirmPanelButton();
            // Hooked before the start button so the play scene gets its objects on the load that
            // button starts.
            DebugScenesTests.Layout("DifficultPlayScene", PlayObjects, DebugScenesTests.LayBoard);
            top.OnDailyProblemStartButton();
            var play = GameHost.UntilScene<DifficultPlayScene>();
            // The scene root is ready before the kifu is loaded, so the wait also needs a kifu on
            // VirtualBoard.
            GameHost.Until(() => play.isReady && VirtualBoard.Instance.kifu != null, "puzzle on the board");
            return play;
        }

        static void Drop(Data.Battle.Answer move)
        {
            Koma koma = VirtualBoard.Instance.komaList[move.koma_id];
            // GameHost puts pieces in drag mode, so press, move and release is how a player plays
            // a move. The release sees the piece at the draw position of the target cell.
            koma.OnPress(true);
            koma.transform.localPosition = (Vector3)Battle.BattleUtil.CalcKomaDrawPosition(move.position.x, move.position.y);
            koma.OnPress(false);
        }

        [Fact]
        public void NonCheckingMoveFailsThePuzzleAndTheResultDialogLeadsBackToTheMenu()
        {
            using (var host = new GameHost())
            {
                StartDaily(host);
                // Moving piece 12 to 6,5 gives no check, which fails the puzzle.
                Drop(new Data.Battle.Answer { koma_id = 12, position = new Data.Battle.GridPosition(6, 5) });
                GameHost.Until(() => Object.FindObjectOfType<Difficult.UI.DifficultResultDialog>() != null, "result dialog");
                // A failed puzzle is reported as result 2.
                Assert.Equal("{\"result\":2}", host.Requests("/api/poser/end")[0].Body);
                var dialog = Object.FindObjectOfType<Difficult.UI.DifficultResultDialog>();
                // No.003 matches poser_id 3, the id sent to /api/poser/start.
                Assert.Equal("No.003", dialog.transform.Find("questionNumber").GetComponent<UILabel>().text);
                dialog.onResultOKClick();
                var menu = GameHost.UntilScene<DifficultScene>();
                // Going back to the menu fetches /api/poser/top a second time.
                GameHost.Until(() => host.Requests("/api/poser/top").Length == 2, "menu again");
                // Today's puzzle is new and not yet cleared, and the menu marks it so.
                GameHost.Until(() => menu.transform.Find("_poserTitle").GetComponent<UILabel>().text == "飛車の捨て駒", "today's puzzle");
                Assert.True(menu.transform.Find("_isNew").gameObject.activeSelf);
                Assert.False(menu.transform.Find("_isCleared").gameObject.activeSelf);
            }
        }

        [Fact]
        public void RetireFromTheSettingDialogLeavesWithoutPoserEnd()
        {
            using (var host = new GameHost())
            {
                var play = StartDaily(host);
                play.onSettingButtonClickHandler();
                GameHost.Until(() => Object.FindObjectOfType<Difficult.UI.DifficultSettingDialog>() != null, "setting dialog");
                Object.FindObjectOfType<Difficult.UI.DifficultSettingDialog>().onClickRetire();
                GameHost.UntilScene<DifficultScene>();
                // Retiring ends play without a result, so no /api/poser/end is sent.
                Assert.Empty(host.Requests("/api/poser/end"));
            }
        }

        /// <summary>An archive puzzle of one move comes from the normal kifu set, a longer one from the hard set, by its question_id.</summary>
        [Theory]
        [InlineData(1, "kifu.unity3d/kifu_00000.json", "問題No.002")]
        [InlineData(2, "kifuhard.unity3d/kifu_00001.json", "問題No.001")]
        public void ArchivePuzzleLoadsItsKifuFromTheSetForItsMoves(int row, string file, string number)
        {
            using (var host = new GameHost())
            {
                // This layout callback puts a ProblemGrid under the DifficultScene root. It runs
                // alongside the empty Layout that Open hooks for the same load.
                DebugScenesTests.Layout("DifficultScene", new System.Type[0], () =>
                {
                    var grid = new GameObject("ProblemGrid").AddComponent<UIGrid>();
                    grid.transform.parent = TransformExtension.FindRootObject(Object.FindObjectOfType<DifficultScene>().transform).transform;
                });
                var top = DebugScenesTests.Open<DifficultScene>(host, "DifficultScene", new System.Type[0]);
                top.OnDifficultProblemPanelButton();
                // The stub data lists three archive puzzles, and row picks one of them.
                GameHost.Until(() => Object.FindObjectsOfType<Difficult.UI.ProblemDetail>().Length == 3, "archive list");
                Object.FindObjectsOfType<Difficult.UI.ProblemDetail>()[row].OnSelectProblemButton();
                Assert.Equal(number, top.transform.Find("_dialogNumber").GetComponent<UILabel>().text);
                DebugScenesTests.Layout("DifficultPlayScene", PlayObjects, DebugScenesTests.LayBoard);
                top.OnDifficultProblemStartButton();
                GameHost.Until(() => Object.FindObjectOfType<DifficultPlayScene>() != null && VirtualBoard.Instance != null && VirtualBoard.Instance.kifu != null, "archive puzzle on the board");
                // Reads the shipped kifu file and compares its answers as JSON text, so order and
                // values must match exactly.
                var shipped = Newtonsoft.Json.JsonConvert.DeserializeObject<Data.Battle.Kifu>(System.IO.File.ReadAllText(System.IO.Path.Combine(PlayerLoop.DataPath, "bundle", file)));
                Assert.Equal(Newtonsoft.Json.JsonConvert.SerializeObject(shipped.answers), Newtonsoft.Json.JsonConvert.SerializeObject(VirtualBoard.Instance.kifu.answers));
            }
        }

        [Fact]
        public void DailyPuzzleSolvedSendsPoserEndWithResult()
        {
            using (var host = new GameHost())
            {
                StartDaily(host);
                // Starting the daily puzzle sends its id, 3.
                Assert.Equal("{\"poser_id\":3}", host.Requests("/api/poser/start")[0].Body);
                // Plays every answer of the loaded kifu in order, each with Drop.
                foreach (var move in VirtualBoard.Instance.kifu.answers) Drop(move);
                GameHost.Until(() => host.Requests("/api/poser/end").Length == 1, "poser end");
                // A solved puzzle is reported as result 1.
                Assert.Equal("{\"result\":1}", host.Requests("/api/poser/end")[0].Body);
            }
        }
    }
}
