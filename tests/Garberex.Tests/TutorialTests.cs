/*
 * Drives the game's first-run tutorial and its menu lesson through a headless GameHost, checking
 * the requests its server stub records. Each test boots to login with a patched login reply,
 * replaces scenario SC50000 with a scripted command list, then steps frames with GameHost.Until
 * and calls the scenes' UI handlers directly. TutorialStage must be alive before any scene loads,
 * because it adds scene objects from the static sceneLoaded event. Scene changes are judged with
 * In, which waits for loading to finish.
 */
using System.IO;
using System.Linq;
using Garberex.Battle;
using Garberex.Battle.Onboard;
using Garberex.Data.Battle;
using Garberex.Scene;
using Garberex.Tutorial;
using Garberex.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utage;
using Xunit;

namespace Garberex.Tests
{
    public class TutorialTests
    {
        /// <summary>
        /// Stands in for the parts of the scene files that no root field holds: the battle scene's tutorial manager
        /// (made as BattleScene loads, before its Start) and the home buttons that HomeScene finds by name.
        /// </summary>
        sealed class TutorialStage : System.IDisposable
        {
            /// <summary>
            /// The handler is tied to the using block; without Dispose the static event would keep
            /// adding objects in later tests.
            /// </summary>
            public TutorialStage() { SceneManager.sceneLoaded += OnLoaded; }
            public void Dispose() { SceneManager.sceneLoaded -= OnLoaded; }
            static void OnLoaded(UnityEngine.SceneManagement.Scene s, LoadSceneMode mode)
            {
                // Only BattleScene gets the manager object, made in sceneLoaded so it exists
                // before the scene's Start runs.
                if (s.name == "BattleScene") PlayerLoop.CreateSceneObject("BattleTutorialManager", typeof(BattleTutorialManager));
                // Every scene other than BattleScene and HomeScene leaves here untouched.
                if (s.name != "HomeScene") return;
                // Each name gets the chain name > icon (UISprite) > count (UILabel), hung under
                // the object whose name matches the scene's name.
                foreach (string name in new[] { "MailButton", "DifficultButton" })
                {
                    var icon = new GameObject("icon", typeof(UISprite));
                    icon.transform.parent = new GameObject(name).transform;
                    icon.transform.parent.parent = GameObject.Find(s.name).transform;
                    new GameObject("count", typeof(UILabel)).transform.parent = icon.transform;
                }
            }
        }

        /// <summary>Boots a first run (server step 0) to the title's login and the master data.</summary>
        static void Boot(GameHost host, int step = 0)
        {
            // The login reply is a JSON file under the host's data directory; it is rewritten in
            // place.
            string login = Path.Combine(host.DataDir, "api", "startup", "login.json");
            // The exact text with one space and the value 7 is replaced, so with step 3 it becomes
            // "tutorial_step": 3. If that text is absent the file stays as it was.
            File.WriteAllText(login, File.ReadAllText(login).Replace("\"tutorial_step\": 7", "\"tutorial_step\": " + step));
            host.BootToLogin();
            // Master data loads as a coroutine on the scene loader. A non-null MitamaTable is
            // taken as the sign that loading has finished.
            SceneLoader.Instance.StartCoroutine(Master.MasterManager.Instance.Load());
            GameHost.Until(() => Master.MasterManager.Instance.MitamaTable != null, "master");
        }

        /// <summary>Steps frames, tapping Tokinmaru's messages on, until the condition holds.</summary>
        static void TapUntil(System.Func<bool> condition, string what)
        {
            // Every dialog is clicked on every frame before the condition is tested, so the
            // condition sees the state after the taps.
            GameHost.Until(() => { foreach (var d in Object.FindObjectsOfType<BattleTokinmaruDialog>()) d.onClick(); return condition(); }, what);
        }

        /// <summary>Waits for the story scene's root and hides its panels, as the scene file has them, before the scenario plays.</summary>
        static TutorialScenarioScene Story()
        {
            // The scene root appears only after a load, so the test polls for it rather than
            // looking it up once.
            GameHost.Until(() => Object.FindObjectOfType<TutorialScenarioScene>() != null, "story scene");
            var story = Object.FindObjectOfType<TutorialScenarioScene>();
            // The panels start hidden, so later waits can detect the scenario turning each one on.
            foreach (var panel in new[] { story.dialogPanel, story.ruleDialogPanel, story.inputPanel }) panel.gameObject.SetActive(false);
            return story;
        }

        /// <summary>A drag of the piece to the square, as the player's finger does it.</summary>
        static void Drag(Koma koma, GridPosition to)
        {
            // The piece is released at the square's computed draw position, so the drop lands on
            // that square.
            koma.OnPress(true);
            koma.transform.localPosition = BattleUtil.CalcKomaDrawPosition(to);
            koma.OnPress(false);
        }

        /// <summary>Plays the tutorial board's answer; on board 10 taps the first unit and fires its special, as its dialog's skill button does.</summary>
        static int Answer(BattleScene scene)
        {
            var board = scene.virtualBoard;
            // Board 10's answer is a special attack, not a move.
            if (board.kifu.no == 10)
            {
                var unit = (PlayerMitamaUnit)PlayerTeamManager.Instance.mitamaUnitArray[0];
                unit.onClickHandler();
                scene.onSpecialAttack(unit, unit.info.mitama.skill1);
            }
            else Drag(board.komaList[board.kifu.answers[0].koma_id], board.kifu.answers[0].position);
            // The board number is returned so the caller can record the order of the boards
            // played.
            return board.kifu.no;
        }

        /// <summary>
        /// This requires loading to be over, so a wait cannot pass halfway through a scene change.
        /// </summary>
        static bool In(string scene) { return !SceneLoader.Instance.isLoading && SceneLoader.Instance.currentSceneName == scene; }

        [Fact]
        public void FirstRunSavesEachStepAndEndsAtHome()
        {
            using (var host = new GameHost())
            using (new TutorialStage())
            using (new BattleStage())
            {
                AdvEngine.Scenarios.Clear();
                // The scenario is cut to two commands, so the gender and name input comes first
                // and the rule question second.
                AdvEngine.Scenarios["SC50000"] = new[] { "InputWait", "SelectWait" }.Select(n => new AdvCommandSendMessage(n)).ToList();
                Boot(host);
                // With step 0 the tutorial resumes from its start.
                TutorialManager.Instance.ResumeStep();
                var story = Story();
                GameHost.Until(() => story.dialogPanel.gameObject.activeSelf, "gender dialog");
                // No name is typed, so the preset name for the chosen gender is what gets
                // submitted.
                story.OnClickFemaleButton();
                story.OnClickSubmitButton();
                GameHost.Until(() => story.ruleDialogPanel.gameObject.activeSelf, "rule question");
                story.OnClickNoButton();
                GameHost.Until(() => In("BattleScene") && BattleTutorialManager.Instance.tutorialData != null, "tutorial battle");
                Assert.True(((BattleScene.SceneParam)SceneLoader.Instance.sceneParam).isTutorial);
                // The boss battle as the player plays it, Tokinmaru's messages tapped on: each board answered at once
                // (board 9 asks for an excellent speed), board 10 with the special he asks for. Its win ends the tutorial battle.
                var scene = Object.FindObjectOfType<BattleScene>();
                var boards = new System.Collections.Generic.List<int>();
                // A board is answered only when the timer runs and the UI is enabled, so each
                // board is recorded once. The loop ends when TutorialManager.Instance becomes
                // null.
                TapUntil(() => { if (In("BattleScene") && BattleTimer.Instance.isRunning && scene.isUiEnabled) boards.Add(Answer(scene)); return TutorialManager.Instance == null; }, "tutorial end");
                Assert.Equal(new[] { 7, 8, 9, 10 }, boards);
                Assert.True(In("HomeScene"));
                // Steps 1 to 7 must be saved once each, in order, with bodies such as {"step":1}.
                Assert.Equal(Enumerable.Range(1, 7).Select(i => "{\"step\":" + i + "}"), host.Requests("/api/user/update_tutorial").Select(r => r.Body));
                Assert.Equal("{\"koma_style\":2}", host.Requests("/api/user/update_koma").Single().Body);
                // The name is URL-escaped in the request body, so the escaped form is what the
                // test looks for.
                Assert.Contains(System.Uri.EscapeDataString("コハク"), host.Requests("/api/user/update_name").Single().Body);
                // A sex value of 2 follows from the female button being pressed.
                Assert.Equal("{\"sex\":2}", host.Requests("/api/user/update_sex").Single().Body);
            }
        }

        /// <summary>What TutorialManager keeps of the answer (its own type is private).</summary>
        class RuleState { public bool isShowRule; }

        /// <summary>
        /// Each row pairs the rule answer with the tutorial state it must pick.
        /// </summary>
        [Theory]
        [InlineData(true, Const.ConstBattle.TutorialState.All)]   // rules wanted: every lesson, then the boss
        [InlineData(false, Const.ConstBattle.TutorialState.Boss)] // no rules: the boss battle only
        public void RulesAnswerPicksTheTutorialBattle(bool showRules, Const.ConstBattle.TutorialState expected)
        {
            using (var host = new GameHost())
            using (new TutorialStage())
            {
                AdvEngine.Scenarios.Clear();
                // Only SelectWait is scripted, so the rule question comes up without the name
                // step.
                AdvEngine.Scenarios["SC50000"] = new[] { new AdvCommandSendMessage("SelectWait") }.ToList();
                // With step 3 the saved step is already past the name, so only step 4 may be sent.
                Boot(host, 3);
                TutorialManager.Instance.ResumeStep();
                var story = Story();
                GameHost.Until(() => story.ruleDialogPanel.gameObject.activeSelf, "rule question");
                if (showRules) story.OnClickYesButton(); else story.OnClickNoButton();
                GameHost.Until(() => In("BattleScene"), "tutorial battle");
                Assert.Equal(expected, ((BattleScene.SceneParam)SceneLoader.Instance.sceneParam).tutorialState);
                Assert.Equal("{\"step\":4}", host.Requests("/api/user/update_tutorial").Single().Body);
                // The saved file is read back into RuleState, which mirrors the field the manager
                // stores.
                Assert.Equal(showRules, PersistentData.Load<RuleState>("battle_tutorial_state.dat").isShowRule);
            }
        }

        /// <summary>
        /// Each row gives a failing endpoint, its status and its reply body.
        /// </summary>
        [Theory]
        [InlineData("api/system/ng_word", 0, "{\"result\":false}")] // the word check bans the name
        [InlineData("api/user/update_name", 1, "{}")]                // the server refuses the name update
        public void BannedNameIsRefusedAndThePresetComesBack(string api, int status, string data)
        {
            using (var host = new GameHost())
            {
                // The stubbed reply makes that one endpoint fail or reject the name.
                host.Reply(api, 0, data, status);
                AdvEngine.Scenarios.Clear();
                AdvEngine.Scenarios["SC50000"] = new[] { new AdvCommandSendMessage("InputWait") }.ToList();
                Boot(host, 3);
                TutorialManager.Instance.ResumeStep();
                var story = Story();
                GameHost.Until(() => story.dialogPanel.gameObject.activeSelf, "gender dialog");
                story.OnClickMaleButton();
                // This name is typed so that it reaches the word check or the name update.
                story.inputObject.value = "わるいことば";
                story.OnClickSubmitButton();
                GameHost.Until(() => Object.FindObjectOfType<DialogPanel>() != null, "refusal");
                // Both rows must end in the same refusal text.
                Assert.Equal("禁止されているワードが含まれています", Object.FindObjectOfType<DialogPanel>().windowText.text);
                GameHost.Click(Object.FindObjectOfType<DialogPanel>().okButton);
                // One second is allowed for the dialog to close and the input to be reset.
                PlayerLoop.RunFor(1f);
                // After the refusal the preset name for the male choice comes back into the input.
                Assert.Equal("コタロウ", story.inputObject.value);
                // The scenario stays on the input step instead of ending.
                Assert.True(story.inputPanel.gameObject.activeSelf && !story.engine.IsEndScenario);
                // The update_name request exists only in the second row; in the first, the word
                // check stops the flow before it.
                Assert.Equal(api == "api/user/update_name", host.Requests("/api/user/update_name").Any());
                // A refused name must save neither the sex nor a tutorial step.
                Assert.Empty(host.Requests("/api/user/update_sex"));
                Assert.Empty(host.Requests("/api/user/update_tutorial"));
            }
        }

        [Fact]
        public void MenuLessonStartsTheTutorialBattleAndReturns()
        {
            using (var host = new GameHost())
            using (new TutorialStage())
            using (new BattleStage())
            {
                // Step 7 is the value the login file already holds, so the tutorial counts as
                // finished here.
                Boot(host, 7);
                SceneLoader.Instance.StartCoroutine(GameDataManager.Instance.refresh(null));
                GameHost.Until(() => GameDataManager.Instance.User != null, "home data");
                SceneLoader.Instance.loadScene("HomeScene");
                var home = GameHost.UntilScene<HomeScene>();
                GameHost.Until(() => home.isReady, "home ready");
                var footer = home.GetComponentInChildren<Garberex.Panel.FooterPanelControl>();
                // The menu button gets a UIButton wired to the footer's handler, so clicking it
                // runs the footer's own menu code.
                var menuButton = footer.transform.Find("MenuButton").gameObject.AddComponent<UIButton>();
                EventDelegate.Add(menuButton.onClick, footer.onClickHandler);
                GameHost.Click(menuButton);
                PlayerLoop.RunFor(1f);
                Object.FindObjectOfType<MenuPanelControl>().OnClickBeginnerButton();
                PlayerLoop.RunFor(1f);
                var lessons = Object.FindObjectOfType<Garberex.UI.BeginnerPopWindow>();
                // The second manual lesson is the one the state assertion below expects to be
                // Nari.
                lessons.OnClickSelectButton(lessons.transform.Find("Button_manual_2").gameObject);
                lessons.ConfirmDialogOnYes();
                GameHost.Until(() => In("BattleScene") && BattleTutorialManager.Instance.tutorialData != null, "tutorial battle");
                var battle = (BattleScene.SceneParam)SceneLoader.Instance.sceneParam;
                Assert.True(battle.isTutorial);
                Assert.Equal(Const.ConstBattle.TutorialState.Nari, battle.tutorialState);
                // The lesson as the player takes it: a piece, then the rook or bishop, moved into the enemy camp and
                // promoted, Next after each; then "no" to seeing it again, and a lesson from the menu goes back there.
                var scene = Object.FindObjectOfType<BattleScene>();
                var panel = BattleTutorialManager.Instance.tutorialPanel;
                var promoted = new System.Collections.Generic.List<Const.KomaType>();
                for (int i = 0; i < 2; i++)
                {
                    TapUntil(() => scene.isUiEnabled, "lesson board " + i);
                    // The chosen piece is the first that can reach a row with y of 6 or more, and
                    // it moves to the first such square.
                    var koma = scene.virtualBoard.komaList.Values.First(k => k.storeMovableGridPosList().Any(p => p.y >= 6));
                    Drag(koma, koma.storeMovableGridPosList().First(p => p.y >= 6));
                    var dialog = Object.FindObjectOfType<Garberex.Battle.UI.NariConfirmDialog>();
                    // A YesButton is added under the promotion dialog and wired to its handler, so
                    // clicking it confirms the promotion.
                    var yes = new GameObject("YesButton").AddComponent<UIButton>();
                    yes.transform.parent = dialog.transform;
                    EventDelegate.Add(yes.onClick, dialog.onClikcHandler);
                    GameHost.Click(yes);
                    // The type is read after the promotion, so it records the promoted kind.
                    promoted.Add(koma.info.koma_type);
                    TapUntil(() => panel.transform.Find("nextButton").gameObject.activeSelf, "Next");
                    panel.onNextClick();
                }
                TapUntil(() => Object.FindObjectOfType<BattleTutorialRetryDialog>() != null, "retry question");
                // Cancel answers no to a retry, which must lead back to the home scene.
                GameHost.Click(Object.FindObjectOfType<BattleTutorialRetryDialog>().transform.Find("_CancelButton"));
                GameHost.Until(() => In("HomeScene"), "back home");
                // The first lesson must promote a piece to TOKIN and the second to RYU, in that
                // order.
                Assert.Equal(new[] { Const.KomaType.TOKIN, Const.KomaType.RYU }, promoted);
            }
        }
    }
}
