/*
 * Drives the debug and test scenes end to end in a booted game. Open boots to login, fetches home
 * data, asks Layout to add the scene's extra objects, then loads the scene and waits for its root
 * to be ready. Layout hooks SceneManager.sceneLoaded, so it must be called before the load it
 * targets; it unhooks itself after the first matching load. Field reads private scene fields by
 * reflection, and the Labels overloads add UILabel components that prefabs or the board tiles
 * expect. Each test makes its own GameHost and disposes it at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Garberex.Battle.Onboard;
using Garberex.Scene;
using Garberex.Utility;
using UnityEngine;
using Xunit;

namespace Garberex.Tests
{
    public class DebugScenesTests
    {
        /// <summary>Boots to the title (logged in, home fetched, as from the home screen), then loads a scene (laid out by Layout) and waits until it is ready.</summary>
        internal static T Open<T>(GameHost host, string scene, Type[] sceneObjects, Action layout = null) where T : SceneRootBase
        {
            host.BootToLogin();
            // Runs the home refresh as a coroutine on SceneLoader. The wait that follows treats
            // non-null Parties as home data being in.
            SceneLoader.Instance.StartCoroutine(GameDataManager.Instance.refresh(null));
            GameHost.Until(() => GameDataManager.Instance.Parties != null, "home");
            // Layout is hooked before loadScene so its handler is already listening when this load
            // fires.
            Layout(scene, sceneObjects, layout);
            SceneLoader.Instance.loadScene(scene);
            T root = GameHost.UntilScene<T>();
            GameHost.Until(() => root.isReady, scene + " ready");
            return root;
        }

        /// <summary>Once the scene's root is made, makes the other objects its scene file would hold, before any Start runs.</summary>
        internal static void Layout(string scene, Type[] sceneObjects, Action layout = null)
        {
            // The delegate is declared before it is assigned so the lambda can refer to itself
            // when it unsubscribes.
            Action<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> made = null;
            made = (s, mode) =>
            {
                // A load of any other scene is ignored, and the handler stays hooked for the named
                // one.
                if (s.name != scene) return;
                // Unhooks at once, so a later load of the same scene does not add the objects a
                // second time.
                UnityEngine.SceneManagement.SceneManager.sceneLoaded -= made;
                foreach (var t in sceneObjects) PlayerLoop.CreateSceneObject(t.Name, t);
                // layout runs after the objects exist, so a callback such as LayBoard can reach
                // BoardTilesManager.Instance.
                if (layout != null) layout();
            };
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += made;
        }

        /// <summary>The board's scene objects: the dialog stack and the tiles with their 5 column and 4 row labels.</summary>
        internal static readonly Type[] BoardObjects = { typeof(Battle.UI.BattleUIManager), typeof(BoardTilesManager) };
        internal static void LayBoard()
        {
            var tiles = BoardTilesManager.Instance;
            // colLabelArray is non-public and is set by reflection. rowLabelArray is public and
            // set directly.
            typeof(BoardTilesManager).GetField("colLabelArray", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tiles, Labels(tiles, 5));
            tiles.rowLabelArray = Labels(tiles, 4);
        }

        static UILabel[] Labels(Component parent, int count)
        {
            // Each label is a child of parent, named Label0 up to Label(count-1).
            return Enumerable.Range(0, count).Select(i => { var go = new GameObject("Label" + i); go.transform.parent = parent.transform; return go.AddComponent<UILabel>(); }).ToArray();
        }

        static T Field<T>(object owner, string name)
        {
            // Finds instance fields, public or not, declared on the runtime type. A missing name
            // makes GetField return null and the call throw.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        static void Labels(GameObject prefab, params string[] names)
        {
            // transform.Find must find each named child, or the call throws.
            foreach (var name in names) prefab.transform.Find(name).gameObject.AddComponent<UILabel>();
        }

        [Fact]
        public void GuildChatMessagesReachTheChatView()
        {
            using (var host = new GameHost())
            {
                var input = new GameObject("InputControl").AddComponent<UIInput>();
                // The input object is kept across loads so it survives the GuildScene load and the
                // scene can read its value.
                UnityEngine.Object.DontDestroyOnLoad(input.gameObject);
                var guild = Open<GuildScene>(host, "GuildScene", new Type[0]);
                // The prefabs get their labels before any message arrives, so each bubble made
                // from them carries the labels the view reads.
                Labels(Field<GameObject>(guild, "prefabGuestInfo"), "PlayerName");
                Labels(Field<GameObject>(guild, "prefabPlayerInfo"), "PlayerName");
                Labels(Field<GameObject>(guild, "prefabGuestFukidasi"), "Text", "DateTime");
                Labels(Field<GameObject>(guild, "prefabPlayerFukidasi"), "Text", "DateTime");
                var member = new Chat.ChatClient("guest7");
                member.Join("MyGuild");
                member.Publish("hello guild");
                input.value = "hi all";
                // Sends the typed text. One stepped frame then lets both messages reach the scroll
                // view.
                guild.OnButtonDown();
                PlayerLoop.Step();
                var view = Field<UIScrollView>(guild, "scrollView").GetComponentsInChildren<UILabel>().Select(l => l.name + ":" + l.text).ToArray();
                // The guest's message comes before the player's. DateTime labels are dropped
                // because their text depends on the clock.
                Assert.Equal(new[] { "PlayerName:guest7", "Text:hello guild", "PlayerName:" + Field<string>(guild, "userName"), "Text:hi all" }, view.Where(v => !v.StartsWith("DateTime")));
                Chat.ChatMessage got;
                var heard = new System.Collections.Generic.List<string>();
                while (member.TryReceive(out got)) heard.Add(got.Sender + ":" + got.Text);
                // The other member hears its own message as well as the one sent from the scene.
                Assert.Equal(new[] { "guest7:hello guild", Field<string>(guild, "userName") + ":hi all" }, heard);
                member.Leave();
            }
        }

        [Fact]
        public void LauncherOpensHardModeTestSceneWhoseAnswerButtonMates()
        {
            using (var host = new GameHost())
            {
                var launcher = Open<DownloadScene>(host, "DownloadScene", new Type[0]);
                // Hooks the board objects for HardModeTestScene before the launcher starts loading
                // it.
                Layout("HardModeTestScene", BoardObjects, LayBoard);
                launcher.kifuHardTest();
                var test = GameHost.UntilScene<HardModeTestScene>();
                // The version label holds a stamp of this fixed pattern, and the test scene must
                // show the same text.
                Assert.Matches(@"^\d{4}年\d\d月\d\d日 \d\d時\d\d分\d\d秒$", Field<UILabel>(launcher, "versionLabel").text);
                Assert.Equal(Field<UILabel>(launcher, "versionLabel").text, Field<UILabel>(test, "labelVersion").text);
                var seed = Field<UILabel>(test, "labelSeed");
                GameHost.Until(() => seed.text.StartsWith("seed: "), "puzzle shown");
                // The seed shown is the seed of the kifu now on the board.
                Assert.Contains(VirtualBoard.Instance.kifu.seed.ToString(), seed.text);
                Assert.True(Field<GameObject>(test, "hightlightManual").activeSelf);
                test.onClickAnswer();
                GameHost.Until(() => Field<UILabel>(test, "labelDebug").text == "以上", "answer replayed");
                Assert.True(VirtualBoard.Instance.automation.calcIfOute());
                // After the answer is replayed the position is check with no escape, that is,
                // mate.
                Assert.Empty(VirtualBoard.Instance.automation.calcAllEscapeFromOute());
            }
        }

        [Fact]
        public void ApiTestSceneShowsTheMitamaIdsItFetched()
        {
            using (var host = new GameHost())
            {
                var scene = Open<ApiTestScene>(host, "ApiTestScene", new Type[0]);
                scene.OnRandomMitamaAdd();
                var label = Field<UILabel>(scene, "_mitamaText");
                GameHost.Until(() => label.text != "", "mitama ids");
                // The five ids come from the stub server's data. Exactly one request to the
                // acquire path is made.
                Assert.Equal("2001,2002,2003,2004,2005", label.text);
                Assert.Single(host.Requests("/api/debug/user/acquire_random_mitama/5"));
            }
        }

        [Fact]
        public void GeneratedPuzzleIsWrittenAndAutomationSolvesIt()
        {
            using (var host = new GameHost())
            {
                // A KomaPanel object is made and kept across loads so it exists when KifuTestScene
                // loads.
                UnityEngine.Object.DontDestroyOnLoad(new GameObject("KomaPanel"));
                Open<KifuTestScene>(host, "KifuTestScene", BoardObjects, LayBoard);
                var auto = VirtualBoard.Instance.automation;
                string dir = Path.Combine(host.SaveDir, "Assets", "bundle", "kifuhard_generated");
                Directory.CreateDirectory(dir);
                string cwd = Environment.CurrentDirectory;
                // The generated files are written under SaveDir only while the current directory
                // is SaveDir. The finally block restores the directory even on timeout.
                Environment.CurrentDirectory = host.SaveDir;
                try
                {
                    auto.StartCoroutine(auto.generateKifuDataCR(true, 1));
                    GameHost.Until(() => File.Exists(Path.Combine(dir, "kifu_index.json")), "kifu written");
                }
                finally { Environment.CurrentDirectory = cwd; }
                var index = Newtonsoft.Json.JsonConvert.DeserializeObject<Data.Battle.KifuIndex>(File.ReadAllText(Path.Combine(dir, "kifu_index.json")));
                Assert.Equal(0, index.kifuRecordArray.Single().id);
                var kifu = Newtonsoft.Json.JsonConvert.DeserializeObject<Data.Battle.Kifu>(File.ReadAllText(Path.Combine(dir, "kifu_00000.json")));
                Assert.Equal(2, kifu.answers.Length);
                VirtualBoard.Instance.init(kifu);
                // The generated position starts out of check. Playing its answers leads to mate.
                Assert.False(auto.calcIfOute());
                // The answer button plays the moves over time, so five seconds of frames are run
                // before checking.
                auto.onAnswerTestButtonClickHandler();
                PlayerLoop.RunFor(5);
                Assert.True(auto.calcIfOute());
                Assert.Empty(auto.calcAllEscapeFromOute());
            }
        }

        [Fact]
        public void SaveLoadTestSceneDataSurvivesSaveAndLoad()
        {
            using (var host = new GameHost())
            {
                // The scene object is made directly, without booting, since saving and loading
                // need only PersistentDataPath.
                var scene = PlayerLoop.CreateSceneObject("SaveLoadTestScene", typeof(SaveLoadTestScene)).GetComponent<SaveLoadTestScene>();
                scene.testSaveData.id = "abc";
                scene.testSaveData.point = 42;
                scene.saveClickHandler();
                // Replacing the data object before loading means the asserted values can only come
                // from the file.
                scene.testSaveData = new SaveLoadTestScene.TestSaveData();
                scene.loadClickHandler();
                Assert.Equal("abc", scene.testSaveData.id);
                Assert.Equal(42, scene.testSaveData.point);
                Assert.True(File.Exists(Path.Combine(host.SaveDir, "testSaveData.dat")));
            }
        }

        [Fact]
        public void EffectTestButtonSpawnsTheEffectItNames()
        {
            using (new GameHost())
            {
                PlayerLoop.CreateSceneObject("effect_test1", typeof(effect_test1));
                // The next frame presses the on-screen button with this label.
                GUI.Press = "たいりょく回復(小)";
                PlayerLoop.Step();
                Assert.NotNull(GameObject.Find("ef_heal_s(Clone)"));
                // Only the small heal effect is spawned, not the large one.
                Assert.Null(GameObject.Find("ef_heal_l(Clone)"));
            }
        }
    }
}
