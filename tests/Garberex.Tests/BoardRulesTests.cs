/*
 * Tests the board's move, drop, promotion, check and attribute rules on one battle opened by
 * BoardFixture, and the buff and timer rules apart from it. Each board test rewrites the shared
 * scene board through Setup and then queries it, so it must lay its whole position first. K builds
 * a KomaInfo, and Setup turns a list of them into a throwaway Kifu. Cells turns a list of cells
 * into sorted text, so a test can compare moves as one string.
 */
using System;
using System.Linq;
using Garberex.Battle;
using Garberex.Battle.Onboard;
using Garberex.Const;
using Garberex.Data.Battle;
using Garberex.Scene;
using UnityEngine;
using Xunit;

namespace Garberex.Tests
{
    /// <summary>One battle opened for the rules tests; each test sets its own position on the scene's board.</summary>
    public sealed class BoardFixture : IDisposable
    {
        /// <summary>
        /// Dispose releases the stage before the host, so the stage goes while the host's engine
        /// and server still run.
        /// </summary>
        readonly GameHost host = new GameHost();
        readonly BattleStage stage = new BattleStage();
        public readonly BattleScene Scene;

        public BoardFixture()
        {
            Scene = BattleTests.Open(host, new BattleScene.SceneParam { quest_id = 1, party_num = 1, helper_id = 2 });
            // Steps frames for up to 60 seconds until the battle's UI is enabled. The board tests
            // start only once the opening is done and the board waits for the player.
            GameHost.Until(() => Scene.isUiEnabled, "player's turn", 60);
        }

        public void Dispose() { stage.Dispose(); host.Dispose(); }
    }

    public class BoardRulesTests : IClassFixture<BoardFixture>
    {
        readonly VirtualBoard board;
        /// <summary>
        /// xUnit makes one BoardFixture for this class, so every test here works on the same board
        /// object and inherits whatever the last test left on it.
        /// </summary>
        public BoardRulesTests(BoardFixture f) { board = f.Scene.virtualBoard; }

        static KomaInfo K(int id, KomaType t, bool sente, int x = -1, int y = -1)
        {
            // An omitted x defaults to -1, which marks the piece as in hand (mochigoma); its
            // position is then (-1,-1).
            return new KomaInfo { koma_id = id, koma_type = t, sente = sente, mochigoma = x < 0, position = new GridPosition(x, y) };
        }

        /// <summary>Sets a position on the board (view: files 4-8, ranks 5-8) and returns its pieces by id.</summary>
        Koma Setup(params KomaInfo[] komas)
        {
            // The single Answer only names the first piece. The pieces on the board come from
            // komas.
            board.init(new Kifu { no = 99, focus = new GridPosition(8, 8), komas = komas, answers = new[] { new Answer { koma_id = komas[0].koma_id } } });
            // Returns the first listed piece, so callers list the piece under test first.
            return board.komaList[komas[0].koma_id];
        }

        static string Cells(System.Collections.Generic.IEnumerable<GridPosition> cells)
        {
            // Sorts the "x,y" strings as text, not by number. That is why expected lists read "0,0
            // 0,8 1,1", with 0,8 before 1,1.
            return string.Join(" ", cells.Select(c => c.x + "," + c.y).OrderBy(c => c));
        }

        [Theory]
        [InlineData(KomaType.FU, true, "4,5")]
        [InlineData(KomaType.FU, false, "4,3")]
        [InlineData(KomaType.KYOUSYA, false, "4,0 4,1 4,2 4,3")]
        [InlineData(KomaType.UMA, true, "0,0 0,8 1,1 1,7 2,2 2,6 3,3 3,4 3,5 4,3 4,5 5,3 5,4 5,5 6,2 6,6 7,1 7,7 8,0 8,8")]
        public void EachPieceMovesForItsSideAndTheSharedTableStays(KomaType type, bool sente, string expected)
        {
            // With the piece at 4,4 a sente pawn steps to 4,5 (sente moves up in y) and a gote
            // pawn to 4,3. The horse gets four full diagonals to the corners plus the one-step
            // cells 3,4, 4,3, 4,5 and 5,4. Querying twice and then placing a pawn checks that one
            // query leaves no trace in the next.
            var koma = Setup(K(1, type, sente, 4, 4));
            Assert.Equal(expected, Cells(board.calcMovableGridPosList(koma, null, false)));
            Assert.Equal(expected, Cells(board.calcMovableGridPosList(koma, null, false)));
            var pawn = Setup(K(2, KomaType.FU, true, 4, 4));
            Assert.Equal("4,5", Cells(board.calcMovableGridPosList(pawn, null, false)));
        }

        [Fact]
        public void MovesStopAtOwnPiecesAndCaptureTheEnemy()
        {
            // Up the file the rook stops at 4,5, because its own pawn stands on 4,6. Along the
            // rank it takes 6,4 and stops there. Down and left it runs to the edge at 4,0 and 0,4.
            var rook = Setup(K(1, KomaType.HISYA, true, 4, 4), K(2, KomaType.FU, true, 4, 6), K(3, KomaType.FU, false, 6, 4));
            var moves = Cells(board.calcMovableGridPosList(rook, null, false));
            Assert.Equal("0,4 1,4 2,4 3,4 4,0 4,1 4,2 4,3 4,5 5,4 6,4", moves);
        }

        [Theory]
        [InlineData(KomaType.FU, "5 6 7")]
        [InlineData(KomaType.KYOUSYA, "5 6 7")]
        [InlineData(KomaType.KEIMA, "5 6")]
        [InlineData(KomaType.KIN, "5 6 7 8")]
        public void DropsSkipDeadRanksTheSecondPawnFileAndTheSquareBelowTheKing(KomaType type, string ranks)
        {
            // The piece in hand is dropped with an own pawn on 5,5 and the enemy king on 7,8. The
            // expected ranks start at 5, the lowest rank of the view described on Setup. A pawn or
            // lance skips rank 8 and a knight skips ranks 7 and 8, while a gold keeps all of 5 to
            // 8.
            var hand = Setup(K(1, type, true), K(2, KomaType.FU, true, 5, 5), K(3, KomaType.OU, false, 7, 8));
            var cells = board.calcMovableGridPosList(hand);
            Assert.Equal(ranks, string.Join(" ", cells.Select(c => c.y).Distinct().OrderBy(y => y)));
            // Only the pawn loses the whole of file 5, which already holds a sente pawn. Other
            // types may still drop on file 5 away from 5,5.
            Assert.Equal(type == KomaType.FU, cells.All(c => c.x != 5));
            // For a pawn, rank 7 stays open but 7,7, just below the king on 7,8, is excluded. For
            // the other types this is false, either because rank 7 is missing (knight) or because
            // 7,7 is allowed.
            Assert.Equal(type == KomaType.FU, ranks.Contains("7") && !cells.Contains(new GridPosition(7, 7)));
            Assert.DoesNotContain(new GridPosition(5, 5), cells);
        }

        [Theory]
        [InlineData(KomaType.FU, true, 5, 6, true)]
        [InlineData(KomaType.FU, true, 4, 5, false)]
        [InlineData(KomaType.HISYA, true, 6, 2, true)]
        [InlineData(KomaType.GIN, false, 3, 2, true)]
        [InlineData(KomaType.GIN, false, 4, 3, false)]
        [InlineData(KomaType.KIN, true, 5, 6, false)]
        public void PromotionZoneCountsTheSourceOrTheDestination(KomaType type, bool sente, int fromY, int toY, bool can)
        {
            var koma = Setup(K(1, type, sente, 4, fromY));
            // The zone counts if either end lies in it: sente from rank 5 to 6 may promote but 4
            // to 5 may not, and the rook from 6 to 2 may because it starts on 6. Gote from 3 to 2
            // may but 4 to 3 may not, and a gold never may.
            Assert.Equal(can, board.canNari(koma, new GridPosition(4, toY)));
        }

        [Theory]
        [InlineData(KomaType.FU, true, 8, true)]
        [InlineData(KomaType.FU, true, 7, false)]
        [InlineData(KomaType.KYOUSYA, false, 0, true)]
        [InlineData(KomaType.KEIMA, true, 7, true)]
        [InlineData(KomaType.KEIMA, false, 2, false)]
        [InlineData(KomaType.GIN, true, 8, false)]
        public void PromotionIsForcedWhereThePieceCouldNotMoveAgain(KomaType type, bool sente, int y, bool forced)
        {
            // Sente pawn on 8, gote lance on 0 and sente knight on 7 have no further move, so
            // promotion is forced. A gote knight on 2 still has a move, and a silver on 8 always
            // does.
            Assert.Equal(forced, board.confirmKomaHaveToBeNari(Setup(K(1, type, sente, 4, y))));
        }

        [Theory]
        [InlineData(4, 7, true, true)]
        [InlineData(3, 7, true, false)]
        [InlineData(2, 6, false, false)]
        public void AutomationFindsCheckAndMate(int x, int y, bool oute, bool mate)
        {
            // The shipped kifu_00000: king 4,8, pawn 4,6, a gold in hand; 4,7 is the answer.
            var gold = Setup(K(3, KomaType.KIN, true), K(1, KomaType.OU, false, 4, 8), K(2, KomaType.FU, true, 4, 6));
            // Stores the gold's movable cells before dropKoma, as the game does when a piece is
            // picked.
            gold.storeMovableGridPosList(false);
            board.dropKoma(gold, new GridPosition(x, y));
            // At 4,7 the gold, backed by the pawn on 4,6, checks and mates. At 3,7 it also checks,
            // since a sente gold attacks 4,8 diagonally, but the king can take it. At 2,6 there is
            // no check.
            Assert.Equal(oute, board.automation.calcIfOute());
            // Escapes are searched only when there is check, so the no-check case expects false.
            Assert.Equal(mate, oute && board.automation.calcAllEscapeFromOute().Count == 0);
        }

        [Fact]
        public void AHandPieceBlocksTheCheckThoughOneOfItsTypeStandsOnTheBoard()
        {
            // The rook checks the king walled in by its own pawns; the board gold, listed first, can't help, the gold in hand can.
            Setup(K(1, KomaType.HISYA, true, 4, 5), K(2, KomaType.OU, false, 4, 8), K(3, KomaType.KIN, false, 0, 1), K(4, KomaType.KIN, false),
                K(5, KomaType.FU, false, 3, 7), K(6, KomaType.FU, false, 5, 7), K(7, KomaType.FU, false, 3, 8), K(8, KomaType.FU, false, 5, 8));
            Assert.True(board.automation.calcIfOute());
            // The rook on 4,5 checks along the empty 4,6 and 4,7. Index 0 requires the first
            // escape found to be the drop, not a move of the board gold.
            Assert.Equal(HistoryManager.ActionType.DROP, board.automation.calcEscapeFromOute()[0].actionType);
        }

        [Theory]
        [InlineData(ConstCommon.AttrType.Sin, ConstCommon.AttrType.Gi, 1.3f)]
        [InlineData(ConstCommon.AttrType.Gi, ConstCommon.AttrType.Sin, 0.7f)]
        [InlineData(ConstCommon.AttrType.Sin, ConstCommon.AttrType.Sin, 1f)]
        [InlineData(ConstCommon.AttrType.None, ConstCommon.AttrType.Gi, 1f)]
        [InlineData(ConstCommon.AttrType.Sin, ConstCommon.AttrType.All, 1f)]
        public void AttributeMultiplier(ConstCommon.AttrType attacker, ConstCommon.AttrType defender, float expected)
        {
            // AttackManager is looked up in the fixture's battle scene. Only Sin on Gi (1.3) and
            // Gi on Sin (0.7) differ from 1. Equal types, None and All all give 1.
            Assert.Equal(expected, UnityEngine.Object.FindObjectOfType<AttackManager>().getAttrDamageMultiplier(attacker, defender));
        }
    }

    public class BattleRulesTests
    {
        [Fact]
        public void BuffsSumByTypeAndExpireByTurnsOrCombo()
        {
            var buffs = new BuffManager(null);
            buffs.addTurnBuff(null, BuffType.AddGoodTime, 2f, 2, null);
            buffs.addComboBuff(null, BuffType.AddGoodTime, 3f, null);
            buffs.addPersistentBuff(null, BuffType.AddExcellentTime, 1f, null);
            // The turn buff (2) and the combo buff (3) of the same type add up to 5. The
            // persistent buff is a different type and does not count here.
            Assert.Equal(5f, buffs.calcSummedBuffValue(BuffType.AddGoodTime));
            buffs.updateExpire(true);
            Assert.Equal(5f, buffs.calcSummedBuffValue(BuffType.AddGoodTime));
            // Both stay after updateExpire(true), and both are gone after the following
            // updateExpire(false). The persistent buff still reads 1.
            buffs.updateExpire(false);
            Assert.Equal(0f, buffs.calcSummedBuffValue(BuffType.AddGoodTime));
            Assert.Equal(1f, buffs.calcSummedBuffValue(BuffType.AddExcellentTime));
            // A stage change is one buff whatever its expiry: a turn stage and a combo stage add up.
            buffs.addTurnBuff(null, BuffType.AttackLevel, 1f, 2, null);
            buffs.addComboBuff(null, BuffType.AttackLevel, 1f, null);
            // Single fails if the two AttackLevel adds were kept as separate entries.
            Assert.Equal(2f, buffs.currentBuffList.Single(b => b.type == BuffType.AttackLevel).value1);
        }

        [Theory]
        [InlineData(2, 2f, 6.5f, ConstBattle.SpeedType.Excellent)]
        [InlineData(2, 0f, 31f, ConstBattle.SpeedType.Normal)]
        public void TimerBandsFollowSpeedLevelAndBuffTime(int speedLevel, float addExcellent, float seconds, ConstBattle.SpeedType expected)
        {
            using (new GameHost())
            {
                // The team manager with an empty BuffManager is made before the timer so it is in
                // place when the timer is reset.
                PlayerLoop.CreateSceneObject("PlayerTeamManager", typeof(PlayerTeamManager)).GetComponent<PlayerTeamManager>().buffManager = new BuffManager(null);
                var timer = PlayerLoop.CreateSceneObject("BattleTimer", typeof(BattleTimer)).GetComponent<BattleTimer>();
                PlayerLoop.Step();
                timer.reset(30f, speedLevel, 0f, addExcellent);
                bool timeUp = false;
                timer.start(() => timeUp = true);
                PlayerLoop.RunFor(seconds);
                Assert.Equal(expected, timer.getSpeedType());
                // The expected time-up counts the buff seconds into the 30: 6.5 < 32 gives no
                // time-up, and 31 > 30 gives time-up.
                Assert.Equal(seconds > 30f + addExcellent, timeUp);
            }
        }
    }
}
