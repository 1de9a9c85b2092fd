/*
 * Plays real battles and result screens through GameHost. Each test opens a host and a
 * BattleStage, optionally edits the shipped quest start reply and registers it with host.Reply,
 * and then opens a scene. It plays moves or presses buttons and checks both scene state and the
 * request bodies the host recorded. BattleStage has to exist before the scene loads, because its
 * sceneLoaded handler builds the objects the battle reads. Reply also has to come before Open,
 * since opening the battle is what sends the start request.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Garberex.Battle;
using Garberex.Battle.Model;
using Garberex.Connection;
using Garberex.Const;
using Garberex.Scene;
using Garberex.Utility;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Garberex.Tests
{
    public class BattleTests
    {
        /// <summary>The shared battle scene layout (BattleStage.cs) under the name BoardRulesTests uses.</summary>

        internal static BattleScene Open(GameHost host, object param)
        {
            // The refresh coroutine runs on SceneLoader's object, and waiting until User is set
            // ensures the user data is in place before the battle scene reads it.
            host.BootToLogin();
            SceneLoader.Instance.StartCoroutine(GameDataManager.Instance.refresh(null));
            GameHost.Until(() => GameDataManager.Instance.User != null, "home");
            SceneLoader.Instance.loadScene("BattleScene", param);
            return GameHost.UntilScene<BattleScene>();
        }

        /// <summary>The shipped QuestStart reply, to change before the test replies with it.</summary>
        static JObject StartReply(GameHost host)
        {
            // The file is read fresh on every call, so one test's edits never reach another test.
            return JObject.Parse(File.ReadAllText(Path.Combine(host.DataDir, "api", "quest", "start.json")));
        }

        static readonly BattleScene.SceneParam Quest1 = new BattleScene.SceneParam { world_id = 1, area_id = 1, district_id = 1, symbol_id = 1, quest_id = 1, party_num = 1, helper_id = 2 };

        /// <summary>Waits for the player's turn, then plays the kifu's answer as the player's drop does.</summary>
        static void PlayAnswer(BattleScene scene) { Play(scene, true); }

        /// <summary>The answer, or else the answer piece to its legal square farthest from the king (no check in the shipped kifus).</summary>
        static void Play(BattleScene scene, bool right, float think = 1f)
        {
            // The wait ends on either the player's turn or a defeated party; on defeat nothing is
            // played, which lets a loop of PlayAnswer calls stop once the party falls.
            GameHost.Until(() => BattleTimer.Instance.isRunning || PlayerTeamManager.Instance.checkIfMitamasDefeated(), "player's turn", 60);
            if (!BattleTimer.Instance.isRunning) return;
            // think is game time spent before the drop and counts as answer time; the default of 1
            // is why the first test expects answer_time between 900 and 1100.
            PlayerLoop.RunFor(think);
            var board = scene.virtualBoard;
            // Only the kifu's first answer is used, and the piece moved is the one that answer
            // names.
            var answer = board.kifu.answers[0];
            var koma = board.komaList[answer.koma_id];
            var cells = koma.storeMovableGridPosList();
            var ou = board.ou.info.position;
            // Squares are sorted by Manhattan distance to the king, and Last takes the largest.
            // For example, with the king at (2,0), (0,3) scores 5 and (4,1) scores 3, so (0,3) is
            // played. Among ties, the stable sort keeps the one listed last.
            var wrong = cells.OrderBy(c => System.Math.Abs(c.x - ou.x) + System.Math.Abs(c.y - ou.y)).Last();
            board.dropKoma(koma, right ? answer.position : wrong, true, true);
        }

        [Fact]
        public void CorrectAnswerEndsRoundAndBattleWithQuestEndAndItsHash()
        {
            using (var host = new GameHost())
            using (new BattleStage())
            {
                var scene = Open(host, Quest1);
                PlayAnswer(scene);
                // isLastDropCorret is read right after the drop, before any wait.
                Assert.True(scene.isLastDropCorret);
                GameHost.UntilScene<QuestResultScene>(60);
                // Single also asserts that the end request was sent exactly once.
                var body = JObject.Parse(host.Requests("/api/quest/end").Single().Body);
                var action = (JObject)body["actions"].Single();
                Assert.Equal(1, (int)body["result"]);
                Assert.Equal(1, (int)action["answer_result"]);
                Assert.InRange((int)action["answer_time"], 900, 1100);
                Assert.True((int)action["damage"] > 0);
                // The key is built from the fixed quest token, the action's time, type 1 and the
                // escaped param.
                string key = "quest_token=stand-in-quest-token-1&time=" + action["time"] + "&type=1&param=" + System.Uri.EscapeDataString((string)action["param"]);
                var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(ServerConnectionManager.Instance.access_token));
                // The whole key is escaped a second time before hashing, so param is escaped
                // twice; for example, a space becomes %20 in the key and %2520 in what is hashed.
                // HMAC-SHA256 uses the access token as its key, and its bytes are turned into
                // lowercase hex.
                string hex = string.Concat(hmac.ComputeHash(Encoding.UTF8.GetBytes(System.Uri.EscapeDataString(key))).Select(b => b.ToString("x2")));
                // The expected hash is Base64 of the hex text, not of the raw HMAC bytes.
                Assert.Equal(System.Convert.ToBase64String(Encoding.UTF8.GetBytes(hex)), (string)body["hash"]);
                // A finished battle must leave no resume file behind.
                Assert.Null(PersistentData.Load<BattleSceneStatus>(ConstBattle.RESUME_FILENAME));
            }
        }

        [Theory]
        [InlineData(0, 2)]
        [InlineData(4, 3)]
        public void WrongMoveIsRecordedAsMissBreaksTheComboAndRetriesTheSameKifuAfterAnEnemyCountUnlessBraveRetry(int tokugi, int enemyWait)
        {
            using (var host = new GameHost())
            using (new BattleStage())
            {
                var start = StartReply(host);
                // The leader's ability_id is set before the reply is registered, because the start
                // request is only sent by Open.
                start["data"]["party"]["character"]["character"]["ability_id"] = tokugi;
                host.Reply("api/quest/start", start.ToString());
                var scene = Open(host, Quest1);
                Play(scene, false);
                // The kifu number is taken right after the miss, so it can be compared on the
                // retry turn.
                int kifuNo = scene.virtualBoard.kifu.no;
                Assert.False(scene.isLastDropOute);
                GameHost.Until(() => BattleTimer.Instance.isRunning, "retry turn", 60);
                Assert.Equal(kifuNo, scene.virtualBoard.kifu.no);
                // A miss records answer_result 3, where a correct answer records 1.
                Assert.Equal(3, scene.battleSceneStatus.questActionList.Single().answer_result);
                Assert.Equal(0, scene.battleSceneStatus.rawComboCounter);
                // Per case, ability_id 0 expects the enemy's wait to be 2 on the retry turn, and
                // ability_id 4 expects 3.
                Assert.Equal(enemyWait, Object.FindObjectOfType<EnemyMitamaUnit>().currentWait);
                Assert.Equal(300, PlayerTeamManager.Instance.mitamaUnitArray.Min(u => u.currentHP));
            }
        }

        [Theory]
        [InlineData(0, 1f, 2f)]
        [InlineData(0, 8f, 1.5f)]
        [InlineData(0, 20f, 1f)]
        [InlineData(6, 6.5f, 2f)]
        public void AnswerSpeedMultipliesEveryAttackByItsTimerBandWhichTheLeadersTokugiWidens(int tokugi, float think, float multiplier)
        {
            using (var host = new GameHost())
            using (new BattleStage())
            {
                var start = StartReply(host);
                // The huge HP keeps the enemy alive through all four attacks, so each one is
                // recorded.
                start["data"]["rounds"][0]["enemies"][0]["hp"] = 99999;
                start["data"]["party"]["character"]["character"]["ability_id"] = tokugi;
                host.Reply("api/quest/start", start.ToString());
                var scene = Open(host, Quest1);
                GameHost.Until(() => BattleTimer.Instance.isRunning, "player's turn", 60);
                var enemy = Object.FindObjectOfType<EnemyMitamaUnit>();
                Play(scene, true, think);
                // Four attacks means one per player unit, and BattleStage makes four.
                GameHost.Until(() => enemy.receivedAttackInfoList.Count == 4, "the party's four attacks", 60);
                // The cases expect a multiplier of 2 after 1 s, 1.5 after 8 s and 1 after 20 s;
                // with ability_id 6, a 6.5 s answer still gets 2.
                Assert.All(enemy.receivedAttackInfoList, a => Assert.Equal(multiplier, a.speedDamageMultiplier));
            }
        }

        [Fact]
        public void SpecialMoveFromAUnitDealsDamageAndIsRecordedAsASpecialAction()
        {
            using (var host = new GameHost())
            using (new BattleStage())
            {
                var scene = Open(host, Quest1);
                GameHost.Until(() => BattleTimer.Instance.isRunning, "player's turn", 60);
                var unit = (PlayerMitamaUnit)PlayerTeamManager.Instance.mitamaUnitArray[0];
                // The special move is called directly with the first unit's skill1, bypassing any
                // button.
                scene.onSpecialAttack(unit, unit.info.mitama.skill1);
                // The timer must stop at once, without waiting a frame.
                Assert.False(BattleTimer.Instance.isRunning);
                GameHost.UntilScene<QuestResultScene>(60);
                var action = JObject.Parse(host.Requests("/api/quest/end").Single().Body)["actions"].Single();
                // A special action is recorded with type 2, where a board answer uses type 1, and
                // with the skill's param.
                Assert.Equal(2, (int)action["type"]);
                Assert.Equal("1", (string)action["param"]);
                Assert.True((int)action["damage"] >= 40);
            }
        }

        [Fact]
        public void SavedBattleResumesAtItsRound()
        {
            using (var host = new GameHost())
            using (new BattleStage())
            {
                var start = StartReply(host);
                // The second round is a deep copy of the first, so changing its enemy name leaves
                // round one as it is.
                var round2 = (JObject)start["data"]["rounds"][0].DeepClone();
                round2["enemies"][0]["name"] = "ボス";
                ((JArray)start["data"]["rounds"]).Add(round2);
                host.Reply("api/quest/start", start.ToString());
                var scene = Open(host, Quest1);
                PlayAnswer(scene);
                // currentRound counts from 0, so 1 means the saved file has reached the second
                // round.
                GameHost.Until(() => PersistentData.Load<BattleSceneStatus>(ConstBattle.RESUME_FILENAME)?.currentRound == 1, "round 2 saved", 60);
                // The resume parameter carries no quest ids; all state comes from the saved file.
                SceneLoader.Instance.loadScene("BattleScene", new BattleScene.SceneParam { isResume = true });
                scene = GameHost.UntilScene<BattleScene>();
                GameHost.Until(() => scene.isUiEnabled, "resumed turn", 60);
                Assert.Equal(1, scene.battleSceneStatus.currentRound);
                Assert.True(scene.isBoss);
                Assert.Equal("ボス", Object.FindObjectOfType<EnemyMitamaUnit>().info.name);
                // Only the first start request may exist, which shows that resuming does not call
                // quest start again.
                Assert.Single(host.Requests("/api/quest/start"));
                // The answer from round one is kept in the resumed status.
                Assert.Single(scene.battleSceneStatus.questActionList);
            }
        }
    
        static QuestResultScene OpenResult(GameHost host)
        {
            host.BootToLogin();
            // A QuestEnd is built from the shipped end reply's data, and the result scene is
            // opened with it directly, without any battle.
            var end = JObject.Parse(File.ReadAllText(Path.Combine(host.DataDir, "api", "quest", "end.json")))["data"].ToObject<Garberex.Connection.Model.QuestEnd>();
            SceneLoader.Instance.loadScene("QuestResultScene", QuestResultScene.SceneParam.Create(end));
            return GameHost.UntilScene<QuestResultScene>();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FriendRequestGoesToTheHelperOnlyWhenChosen(bool apply)
        {
            using (var host = new GameHost())
            using (new BattleStage())
            {
                var scene = OpenResult(host);
                // The same submit button is pressed twice: the first press leads from the pay item
                // view to the friend request view, and the second submits the choice.
                var submit = scene.transform.Find("_SubmitButton").gameObject;
                GameHost.Until(() => Object.FindObjectOfType<Garberex.Scene.QuestResult.ViewPayItem>() != null, "pay item view");
                // One frame is run so the new view finishes its first frame before the button is
                // pressed.
                PlayerLoop.Step();
                scene.OnNotifySelectedButton(submit);
                GameHost.Until(() => Object.FindObjectOfType<Garberex.Scene.QuestResult.FriendRequest>() != null, "friend request view");
                var view = Object.FindObjectOfType<Garberex.Scene.QuestResult.FriendRequest>();
                // The test makes the toggle itself, named for the case, and hooks its change event
                // to the view's onToggleButton.
                var toggle = new GameObject(apply ? "OKButton" : "NGButton").AddComponent<UIToggle>();
                toggle.transform.parent = view.transform;
                toggle.onChange.Add(new EventDelegate(view.onToggleButton));
                PlayerLoop.Step();
                GameHost.Click(toggle);
                PlayerLoop.Step();
                scene.OnNotifySelectedButton(submit);
                GameHost.Until(() => SceneLoader.Instance.currentSceneName == "QuestTopScene", "QuestTopScene");
                var requests = host.Requests("/api/friend/request");
                Assert.Equal(apply ? 1 : 0, requests.Length);
                // The helper's id, 2, must appear in the request body.
                if (apply) Assert.Contains("\"friend_id\":2", requests[0].Body);
            }
        }

        [Theory]
        [InlineData(50, true)]
        [InlineData(4, false)]
        public void ResultShowsDropsAndPaidExtraDropOnlyIfMagatamaIsEnough(int magatama, bool bought)
        {
            using (var host = new GameHost())
            using (new BattleStage())
            {
                OpenResult(host);
                GameHost.Until(() => Object.FindObjectOfType<Garberex.Scene.QuestResult.ViewPayItem>() != null, "pay item view");
                var view = Object.FindObjectOfType<Garberex.Scene.QuestResult.ViewPayItem>();
                var names = view.transform.Find("_ItemSet").GetComponentsInChildren<Garberex.UI.DropItem.DropItemViewCtrl>(true);
                // The shipped end reply yields two drop item views, including inactive ones.
                Assert.Equal(2, names.Length);
                // Magatama is set after the view is shown and before the buy is pressed.
                GameDataManager.Instance.User.free_magatama = magatama;
                PlayerLoop.Step();
                GameHost.Click(view.transform.Find("_ItemIncreaseSet1/_SelectButton"));
                var dialog = Object.FindObjectOfType<Garberex.Scene.QuestResult.Dialog.AdditionalComfirmDialog>();
                PlayerLoop.Step();
                GameHost.Click(dialog.transform.Find("_SubmitButton"));
                PlayerLoop.RunFor(1f);
                Assert.Equal(bought ? 1 : 0, host.Requests("/api/quest/additional_drop").Length);
                // With 50 the buy is sent and 45 remain; with 4 no request is made and Magatama
                // stays at the 4 that was set.
                Assert.Equal(bought ? 45 : magatama, GameDataManager.Instance.User.Magatama);
            }
        }
    
        /// <summary>Waits for a new unanswered dialog of exactly type T (not one of those given) and returns it.</summary>
        static T Dialog<T>(params Object[] seen) where T : Garberex.Battle.UI.BattleYesNoDialog
        {
            T found = null;
            // The exact type check excludes subclasses that FindObjectsOfType<T> also returns.
            // Answered dialogs and those passed in seen are skipped too. found is assigned inside
            // the lambda, so it holds the match once the wait ends.
            GameHost.Until(() => (found = Object.FindObjectsOfType<T>().FirstOrDefault(d => d.GetType() == typeof(T) && !d.isResponded && !seen.Contains(d))) != null, typeof(T).Name, 60);
            return found;
        }

        [Theory]
        [InlineData(50, true)]
        [InlineData(50, false)]
        [InlineData(0, false)]
        public void DefeatOffersContinueWithQuestContinueOrRetireWithQuestRetire(int magatama, bool isContinue)
        {
            using (var host = new GameHost())
            using (new BattleStage())
            {
                // Four strong enemies that attack every turn: each turn one unit falls, the party in four turns.
                var start = StartReply(host);
                var enemy = start["data"]["rounds"][0]["enemies"][0];
                // Wait and pattern are shipped enemy fields, set here as they stand; the attack
                // and HP values are far above anything the party has.
                enemy["pattern"] = 3; enemy["wait"] = 1; enemy["attack"] = 99999; enemy["hp"] = 99999;
                // Three copies are added to the original, which makes four enemies.
                for (int i = 0; i < 3; i++) ((JArray)start["data"]["rounds"][0]["enemies"]).Add(enemy.DeepClone());
                // The recursive $..status path finds every status object in the data and sets its
                // evasion to 0, so no attack misses.
                foreach (var status in start["data"].SelectTokens("$..status").OfType<JObject>()) status["evasion"] = 0;
                host.Reply("api/quest/start", start.ToString());
                var scene = Open(host, Quest1);
                var user = GameDataManager.Instance.User;
                user.free_magatama = magatama;
                if (magatama == 0) user.released_feature = 0;   // no magatama and no shop yet: no continue to offer
                var team = PlayerTeamManager.Instance;
                while (!team.checkIfMitamasDefeated()) PlayAnswer(scene);
                if (magatama == 0)
                {
                    GameHost.Until(() => SceneLoader.Instance.currentSceneName == "QuestTopScene", "QuestTopScene", 60);
                    Assert.Empty(Object.FindObjectsOfType<Garberex.Battle.UI.BattleContinueDialog>());
                }
                else if (isContinue)
                {
                    // Yes is pressed on the continue dialog, then on the completion dialog that
                    // follows.
                    Dialog<Garberex.Battle.UI.BattleContinueDialog>().onClickYes();
                    Dialog<Garberex.Battle.UI.BattleContinueCompleteDialog>().onClickYes();
                    GameHost.Until(() => BattleTimer.Instance.isRunning, "battle goes on", 60);
                    Assert.Single(host.Requests("/api/quest/continue"));
                    // Continuing takes 50 down to 45.
                    Assert.Equal(45, user.Magatama);
                    Assert.All(team.mitamaUnitArray, u => Assert.Equal(u.maxHP, u.currentHP));
                    // After a continue, the resume file is saved again at round 0.
                    Assert.Equal(0, PersistentData.Load<BattleSceneStatus>(ConstBattle.RESUME_FILENAME).currentRound);
                }
                else
                {
                    var continueDialog = Dialog<Garberex.Battle.UI.BattleContinueDialog>();
                    // While the continue offer is open, no resume file exists.
                    Assert.Null(PersistentData.Load<BattleSceneStatus>(ConstBattle.RESUME_FILENAME));
                    // All dialogs shown so far are noted, so the retire confirmation found next is
                    // the new one and not the continue dialog.
                    var shown = Object.FindObjectsOfType<Garberex.Battle.UI.BattleYesNoDialog>();
                    continueDialog.onClickNo();
                    Dialog<Garberex.Battle.UI.BattleYesNoDialog>(shown).onClickYes();
                    GameHost.Until(() => SceneLoader.Instance.currentSceneName == "QuestTopScene", "QuestTopScene", 60);
                }
                // Retire is expected in both the refuse case and the 0-magatama case, where it is
                // sent without any dialog.
                Assert.Equal(isContinue ? 0 : 1, host.Requests("/api/quest/retire").Length);
                Assert.Equal(isContinue ? 1 : 0, host.Requests("/api/quest/continue").Length);
            }
        }
    }
}
