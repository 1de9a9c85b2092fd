/*
 * Drives the friend and expedition scenes end to end through a GameHost: each test queues canned
 * server replies with host.Reply, boots and logs in through Open, then taps NGUI buttons read from
 * private fields and checks the recorded requests and the scene's data. The constructor hooks
 * Layout onto SceneManager.sceneLoaded, so each scene gets its view prefabs filled in as it loads,
 * and Dispose unhooks it before disposing the host. Live and Panel poll the running player loop
 * until an active component that meets a condition appears, and F reads private fields up the
 * base-type chain. Replies must be queued before Open, because Open boots, logs in and fetches the
 * home data at once.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Garberex.Connection;
using Garberex.Scene;
using Garberex.Scene.Expendition.DestinationList;
using Garberex.Scene.Expendition.DestinationSelectMitama;
using Garberex.Scene.Expendition.Dialog;
using Garberex.Scene.Expendition.Top;
using Garberex.Scene.Friend;
using Garberex.UI.DropItem;
using Garberex.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Exp = Garberex.Scene.Expendition;
using Res = Garberex.Scene.ExpenditionResult;

namespace Garberex.Tests
{
    /// <summary>Friends and expeditions, driven through their scene roots and panels.</summary>
    public sealed class SocialTests : IDisposable
    {
        /// <summary>
        /// One host per class instance; xUnit builds a new instance for every test, so recorded
        /// requests and queued replies don't carry from one test to the next.
        /// </summary>
        readonly GameHost host = new GameHost();

        /// <summary>
        /// Subscribed before any scene loads, because Open's loadScene is what triggers Layout.
        /// </summary>
        public SocialTests() { SceneManager.sceneLoaded += Layout; }

        /// <summary>
        /// Layout is a static method, so a subscription left behind would run it again in later
        /// tests and add a second set of view settings to FriendScene.
        /// </summary>
        public void Dispose() { SceneManager.sceneLoaded -= Layout; host.Dispose(); }

        // The scene files' part: FriendScene's list of view prefabs (empty without the scene file), and
        // the expedition panels as prefabs of their own, so that their rows and dialogs get their parts
        // too (placeholders stop two levels below a scene field). Each prefab's own parts are placeholders.
        static void Layout(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
        {
            // The scene root is looked up by the scene's name; if no object has that name, root is
            // null and the GetComponent calls below throw.
            var root = GameObject.Find(scene.name);
            if (scene.name == "FriendScene")
            {
                // F returns the scene's own list object, so adding to it fills the scene's field
                // in place.
                var settings = (IList)F<object>(root.GetComponent<FriendScene>(), "_ViewSettings");
                // ViewSetting is a non-public nested type, so instances are made with Activator
                // and their fields set by reflection.
                Type vs = typeof(FriendScene).GetNestedType("ViewSetting", BindingFlags.NonPublic);
                // Index i is cast to FriendScene.ViewType, so this array has to follow that enum's
                // order: index 0 becomes the top view and index 4 the search-result view.
                var views = new[] { typeof(Scene.Friend.TopPanel), typeof(ListPanel), typeof(ApplyPanel), typeof(SearchPanel), typeof(SearchResultPanel) };
                for (int i = 0; i < views.Length; i++)
                {
                    object s = Activator.CreateInstance(vs);
                    vs.GetField("type").SetValue(s, (FriendScene.ViewType)i);
                    // Each friend view prefab is also asked for PanelSlideAction, besides its own
                    // panel type.
                    vs.GetField("prefab").SetValue(s, Prefab(views[i], typeof(Garberex.Tween.PanelSlideAction)));
                    settings.Add(s);
                }
            }
            else if (scene.name == "ExpenditionScene")
            {
                // The expedition scene takes one prefab per panel, each in its own private field,
                // written through Set.
                var s = root.GetComponent<ExpenditionScene>();
                Set(s, "_TopViewPrefab", Prefab(typeof(Exp.TopPanel)));
                Set(s, "_DestinationListPrefab", Prefab(typeof(Exp.DestinationListPanel)));
                Set(s, "_DestinationSelectMitamaPrefab", Prefab(typeof(Exp.DestinationSelectMitamaPanel)));
            }
            else if (scene.name == "ExpenditionResultScene")
            {
                // The result scene's reward panel prefab is set the same way.
                Set(root.GetComponent<ExpenditionResultScene>(), "_RewardViewPrefab", Prefab(typeof(Res.RewardPanel)));
            }
        }

        /// <summary>
        /// Loads the prefab from Resources at "socialtests/" plus the first type's full name, for
        /// example socialtests/Garberex.Scene.Friend.TopPanel, then calls GetComponent for each
        /// listed type. Resources.Load gives null when no asset has that path, and the GetComponent
        /// call then throws.
        /// </summary>
        static GameObject Prefab(params Type[] components)
        {
            var go = Resources.Load<GameObject>("socialtests/" + components[0].FullName);
            foreach (Type t in components) go.GetComponent(t);
            return go;
        }

        /// <summary>
        /// Walks from the runtime type up through its base types, because GetField with the
        /// Instance flag doesn't return private fields declared on a base class. The first match
        /// wins, so a derived field hides a base field of the same name. The cast throws when the
        /// field holds another type, and MissingFieldException is thrown when no type in the chain
        /// has the field.
        /// </summary>
        static T F<T>(object o, string field)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (f != null) return (T)f.GetValue(o);
            }
            throw new MissingFieldException(field);
        }

        /// <summary>
        /// Unlike F, this looks only at the runtime type and only at non-public fields, so a public
        /// field or one declared on a base class yields null and the SetValue call throws.
        /// </summary>
        static void Set(object o, string field, object v) { o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, v); }

        /// <summary>
        /// The button is read from the named private field and clicked through GameHost.
        /// </summary>
        static void Tap(object o, string button) { GameHost.Click(F<UIButton>(o, button)); }

        /// <summary>Boots, logs in, fetches the home data as the home scene does, then opens the scene.</summary>
        T Open<T>() where T : SceneRootBase
        {
            // Order matters: boot, wait for the title, then wait for login before fetching home
            // data, since the refresh needs the user token.
            host.Boot();
            GameHost.UntilScene<TitleScene>();
            // Waits for both the saved token and exactly one recorded login call.
            GameHost.Until(() => !string.IsNullOrEmpty(ServerConnectionManager.Instance.user_token) && host.Requests("/api/startup/login").Length == 1, "login");
            bool home = false;
            // The refresh coroutine is run on GameDataManager itself; its callback only flips the
            // flag polled next.
            GameDataManager.Instance.StartCoroutine(GameDataManager.Instance.refresh(h => home = true));
            GameHost.Until(() => home, "home");
            // The scene is loaded by the class name, so each scene's name has to match its root
            // class.
            SceneLoader.Instance.loadScene(typeof(T).Name);
            return GameHost.UntilScene<T>();
        }

        /// <summary>The live object of T that satisfies the condition, once it has started (its buttons wired).</summary>
        static T Live<T>(Func<T, bool> ready = null) where T : Component
        {
            T found = null;
            // The assignment inside the condition keeps the first active match that passes the
            // filter; with no filter, any active instance counts.
            GameHost.Until(() => (found = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.activeInHierarchy && (ready == null || ready(c)))) != null, typeof(T).Name);
            // Half a second more of frames after the match lets it finish starting before a test
            // taps it.
            PlayerLoop.RunFor(0.5f);
            return found;
        }

        /// <summary>
        /// A panel counts as shown only at alpha exactly 1, so taps don't land while it is still
        /// fading or sliding in.
        /// </summary>
        static T Panel<T>() where T : Component { return Live<T>(p => p.GetComponent<UIPanel>().alpha == 1f); }

        /// <summary>
        /// Reads the canned reply file from the host's data folder and asserts that the text to
        /// replace is there, so a changed data file fails the test instead of leaving the reply
        /// unchanged. Replace changes every occurrence, not just the first.
        /// </summary>
        string Edit(string apiPath, string from, string to)
        {
            string json = File.ReadAllText(Path.Combine(host.DataDir, apiPath + ".json"));
            Assert.Contains(from, json);
            return json.Replace(from, to);
        }

        /// <summary>
        /// Reads the first recorded request for the path; with none recorded, the indexing throws.
        /// </summary>
        string Body(string path) { return host.Requests(path)[0].Body; }

        [Fact]
        public void SearchedUserIsSentARequestAndAnIncomingRequestIsApproved()
        {
            var scene = Open<FriendScene>();
            Tap(Panel<Scene.Friend.TopPanel>(), "_SearchButton");
            var search = Panel<SearchPanel>();
            F<UIInput>(search, "_CodeInput").value = "400400400";
            Tap(search, "_SubmitButton");
            Tap(Panel<SearchResultPanel>(), "_SubmitButton");
            Tap(Live<ConfirmDialog>(), "_SubmitButton");
            GameHost.Until(() => host.Requests("/api/friend/request").Length == 1, "friend request");
            // The request names user 4004 while the code typed was 400400400, so the id comes from
            // the search result, not from the typed code.
            Assert.Contains("\"friend_id\":4004", Body("/api/friend/request"));
            Assert.Contains("code=400400400", host.Requests("/api/friend/search")[0].Query);
            // The success dialog is picked by its message text, so another MessageDialog that
            // happens to be active isn't tapped by mistake.
            Tap(Live<MessageDialog>(d => F<UILabel>(d, "_MessageLabel").text.Contains("送りました")), "_SubmitButton");

            // Waiting for the search panel again shows that closing the dialog returns there
            // before Back is pressed.
            Panel<SearchPanel>();
            GameHost.Click(F<UIButton>(scene, "_BackButton"));
            Tap(Panel<Scene.Friend.TopPanel>(), "_ApplyButton");
            Panel<ApplyPanel>();
            // Picks the incoming request row sent by user 3003 in the canned request list.
            Tap(Live<FriendRequestUserView>(v => v.FriendData.id == 3003), "_ApplyButton");
            Tap(Live<ConfirmDialog>(), "_SubmitButton");
            // Approval is judged done when the scene's request list empties, not when the request
            // is sent.
            GameHost.Until(() => scene.FriendRequestListData.requests.Count == 0, "approval");
            Assert.Contains("\"friend_id\":3003", Body("/api/friend/response"));
            Assert.Contains("\"response\":1", Body("/api/friend/response"));
            Assert.Contains(scene.FriendListData.friends, f => f.id == 3003);
        }

        [Fact]
        public void StartedExpeditionIsCompletedAndShowsItsDrops()
        {
            // No expedition is running and two slots exist, so a destination can be started; the 0
            // is the reply's result code.
            host.Reply("api/expendition/status", 0, "{\"current_count\":0,\"max_count\":2,\"status\":[]}");
            // The start reply is edited so the new expedition is already ended and can be
            // completed at once.
            host.Reply("api/expendition/start", Edit("api/expendition/start", "\"is_ended\":false", "\"is_ended\":true"));
            var scene = Open<ExpenditionScene>();
            Tap(Panel<Exp.TopPanel>(), "_ExpenditionDoneButton");
            Panel<Exp.DestinationListPanel>();
            Tap(Live<DestinationViewCtrl>(), "_SubmitButton");
            Tap(Live<ExpenditionDetailDialog>(), "_SubmitButton");
            Panel<Exp.DestinationSelectMitamaPanel>();
            var mitama = Live<MitamaViewCtrl>(v => v.MitamaData.id == 3);
            Tap(mitama, "_SubmitButton");
            Tap(mitama, "_SubmitButton");
            Tap(Live<ExpenditionReadyDialog>(), "_SubmitButton");
            Tap(Live<ExpenditionStartDialog>(), "_SubmitButton");
            Assert.Contains("\"expendition_id\":1", Body("/api/expendition/start"));
            Assert.Contains("\"user_mitama_id\":3", Body("/api/expendition/start"));

            Panel<Exp.TopPanel>();
            // The running count goes from 0 to 1 once the start reply is applied.
            Assert.Equal(1, scene.ExpenditionStatusData.current_count);
            int coin = GameDataManager.Instance.User.coin;
            // Id 8 is the expedition made by the start reply; tapping an ended one completes it
            // and moves to the result scene.
            Tap(Live<ExpenditionViewCtrl>(v => v.ExpenditionStatusData != null && v.ExpenditionStatusData.id == 8), "_SubmitButton");
            var result = GameHost.UntilScene<ExpenditionResultScene>();
            Assert.Contains("\"expendition_status_id\":8", Body("/api/expendition/complete"));
            Panel<Res.TopPanel>();
            GameHost.Click(F<UIButton>(result, "_SubmitButton"));
            var reward = Panel<Res.RewardPanel>();
            var shown = F<DropViewCtrl>(reward, "_ItemSet").GetComponentsInChildren<DropItemViewCtrl>(true);
            // The drops are shown in the reply's order: item 1, then item 201.
            Assert.Equal(new[] { 1, 201 }, shown.Select(d => d.ItemData.id).ToArray());
            // The completion adds 100 coins to the user's total.
            Assert.Equal(coin + 100, GameDataManager.Instance.User.coin);
        }

        // Searching: your own code is refused before any request, whatever its letter case; a result
        // other than OK reads as "not found".
        [Theory]
        [InlineData("ABC100", 0, "このフレンドコードは使用できません。", 0)]
        [InlineData("ZZZ999", 1, "入力されたコードではユーザーが\n見つかりませんでした。", 1)]
        public void SearchIsRefusedForOwnCodeAndReportsNotFound(string code, int result, string message, int requests)
        {
            // Sets the user's own code to abc100 in the home reply; the first row types ABC100 and
            // expects no search request.
            host.Reply("api/startup/home", Edit("api/startup/home", "\"code\": \"100100100\"", "\"code\": \"abc100\""));
            // The search reply carries only the row's result code with null data; result 1 gives
            // the not-found message.
            host.Reply("api/friend/search", result, "null");
            Open<FriendScene>();
            Tap(Panel<Scene.Friend.TopPanel>(), "_SearchButton");
            var search = Panel<SearchPanel>();
            F<UIInput>(search, "_CodeInput").value = code;
            Tap(search, "_SubmitButton");
            Assert.Equal(message, F<UILabel>(Live<MessageDialog>(), "_MessageLabel").text);
            // 0 requests when refused as your own code, 1 when the server answers not found.
            Assert.Equal(requests, host.Requests("/api/friend/search").Length);
            Assert.Null(UnityEngine.Object.FindObjectOfType<SearchResultPanel>());
        }

        // Approving fails with its own message when either side's friend list is full; the request stays.
        [Theory]
        [InlineData(3, "相手のフレンド枠が上限の為\n承認できませんでした。")]
        [InlineData(4, "自分のフレンド枠が上限の為\n承認できませんでした。")]
        [InlineData(9, "不明なエラーが発生しました。")]
        public void ApprovalRefusedByTheServerKeepsTheRequest(int result, string message)
        {
            // Only the result code varies; the data is a bare 0.
            host.Reply("api/friend/response", result, "0");
            var scene = Open<FriendScene>();
            Tap(Panel<Scene.Friend.TopPanel>(), "_ApplyButton");
            Panel<ApplyPanel>();
            Tap(Live<FriendRequestUserView>(), "_ApplyButton");
            Tap(Live<ConfirmDialog>(), "_SubmitButton");
            Assert.Equal(message, F<UILabel>(Live<MessageDialog>(), "_MessageLabel").text);
            // The single canned request is still listed after the refusal.
            Assert.Single(scene.FriendRequestListData.requests);
            Assert.DoesNotContain(scene.FriendListData.friends, f => f.id == 3003);
            Assert.NotNull(Live<FriendRequestUserView>());
        }

        // Breaking a friendship removes the friend; result 2 (already not a friend) keeps the row.
        [Theory]
        [InlineData(0, "フレンドを解除しました。", 0)]
        [InlineData(2, "既にフレンドではありません。", 1)]
        public void BreakingAFriendship(int result, string message, int left)
        {
            host.Reply("api/friend/break", result, "0");
            var scene = Open<FriendScene>();
            Tap(Panel<Scene.Friend.TopPanel>(), "_ListButton");
            Panel<ListPanel>();
            Tap(Live<FriendUserView>(), "_RemoveButton");
            Tap(Live<ConfirmDialog>(), "_SubmitButton");
            Assert.Equal(message, F<UILabel>(Live<MessageDialog>(), "_MessageLabel").text);
            // 2002 is the friend on the first row of the canned list.
            Assert.Contains("\"friend_id\":2002", Body("/api/friend/break"));
            Assert.Equal(left, scene.FriendListData.friends.Count);
            // The shown rows match the data: none after a break, one when the server says it was
            // already gone.
            Assert.Equal(left, UnityEngine.Object.FindObjectsOfType<FriendUserView>().Length);
        }

        // Cancelling a running expedition: status 0 removes it and frees its slot; any other status keeps it.
        [Theory]
        [InlineData(0, 0)]
        [InlineData(200, 1)]
        public void CancellingARunningExpedition(int status, int left)
        {
            // The status field of the reply envelope varies while result stays 0; status 200 keeps
            // the expedition, so the removal is keyed on status, not on result.
            host.Reply("api/expendition/cancel", "{\"status\":" + status + ",\"result\":0,\"message\":\"\",\"alert\":null,\"data\":{}}");
            var scene = Open<ExpenditionScene>();
            var top = Panel<Exp.TopPanel>();
            Tap(Live<ExpenditionViewCtrl>(v => v.ExpenditionStatusData != null && v.ExpenditionStatusData.id == 7), "_CancelButton");
            Tap(Live<ExpenditionCancelDialog>(), "_SubmitButton");
            GameHost.Until(() => host.Requests("/api/expendition/cancel").Length == 1, "cancel");
            // Half a second after the request lets its reply be applied before checking.
            PlayerLoop.RunFor(0.5f);
            Assert.Contains("\"expendition_status_id\":7", Body("/api/expendition/cancel"));
            Assert.Equal(left, scene.ExpenditionStatusData.current_count);
            Assert.Equal(left, UnityEngine.Object.FindObjectsOfType<ExpenditionViewCtrl>().Count(v => v.ExpenditionStatusData != null));
            // The label reads running/max, for example "0/2" after a removal, with max_count 2
            // from the canned status.
            Assert.Equal(left + "/2", F<UILabel>(top, "_ExpenditionInfoLabel").text);
            // The dialog appears only when the expedition was removed.
            Assert.Equal(left == 0, UnityEngine.Object.FindObjectOfType<ExpenditionComplateDialog>() != null);
        }

        // Instant completion and a new slot cost magatama: the client checks the user's magatama first
        // and, when short, offers the shop instead of sending the request.
        [Theory]
        [InlineData("_FinishButton", "complete_immediately", 9, false)]
        [InlineData("_FinishButton", "complete_immediately", 10, true)]
        [InlineData("_WakuAddButton", "increase_max", 29, false)]
        [InlineData("_WakuAddButton", "increase_max", 30, true)]
        public void MagatamaIsCheckedBeforePaying(string button, string api, int magatama, bool paid)
        {
            // The thresholds tell the costs: 9 magatama fails and 10 pays for instant completion;
            // 29 fails and 30 pays for a slot.
            host.Reply("api/startup/home", Edit("api/startup/home", "\"free_magatama\": 50", "\"free_magatama\": " + magatama));
            var scene = Open<ExpenditionScene>();
            Panel<Exp.TopPanel>();
            bool slot = button == "_WakuAddButton";
            // A slot is added from the empty row (no status data); instant completion is pressed
            // on running expedition 7.
            Tap(Live<ExpenditionViewCtrl>(v => slot ? v.ExpenditionStatusData == null : v.ExpenditionStatusData.id == 7), button);
            if (paid)
            {
                var confirm = slot ? (Component)Live<PatrolIncreaseConfirmDialog>() : Live<PatrolCompleteImmedConfirmDialog>();
                Tap(confirm, "_YesButton");
                GameHost.Until(() => host.Requests("/api/expendition/" + api).Length == 1, api);
                // With 10 magatama the user ends at 40, not 0, so the balance is taken from the
                // reply rather than reduced by the cost on the client.
                GameHost.Until(() => GameDataManager.Instance.User.Magatama == (slot ? 20 : 40), "magatama from the reply");
            }
            else
            {
                Tap(Live<PatrolIncreaseMagatamaErrorDialog>(), "_YesButton");
                GameHost.Until(() => SceneManager.GetActiveScene().name == "ShopScene", "shop");
                Assert.Empty(host.Requests("/api/expendition/" + api));
            }
        }

        // Paid extra drops: bought with magatama once the set's cost is covered; locked while no paid
        // feature is released; set 2 opens only after set 1.
        [Theory]
        [InlineData(3, 50, true)]
        [InlineData(3, 9, false)]
        [InlineData(0, 50, false)]
        public void PaidExtraDrops(int releasedFeature, int magatama, bool bought)
        {
            // The second Replace isn't checked by Edit, so it relies on the home reply holding
            // released_feature 3.
            host.Reply("api/startup/home", Edit("api/startup/home", "\"free_magatama\": 50", "\"free_magatama\": " + magatama)
                .Replace("\"released_feature\": 3", "\"released_feature\": " + releasedFeature));
            // Marks the running expeditions ended, so tapping expedition 7 completes it.
            host.Reply("api/expendition/status", Edit("api/expendition/status", "\"is_ended\":false", "\"is_ended\":true"));
            Open<ExpenditionScene>();
            Panel<Exp.TopPanel>();
            Tap(Live<ExpenditionViewCtrl>(v => v.ExpenditionStatusData != null && v.ExpenditionStatusData.id == 7), "_SubmitButton");
            var result = GameHost.UntilScene<ExpenditionResultScene>();
            Panel<Res.TopPanel>();
            GameHost.Click(F<UIButton>(result, "_SubmitButton"));
            var reward = Panel<Res.RewardPanel>();
            var set1 = F<AdditionalDropViewCtrl>(reward, "_ItemIncreaseSet1");
            var set2 = F<AdditionalDropViewCtrl>(reward, "_ItemIncreaseSet2");
            // Set 2 starts disabled before anything is bought.
            Assert.False(F<UIButton>(set2, "_SelectButton").isEnabled);
            Tap(set1, "_SelectButton");
            // The confirm dialog is tapped only when a paid feature is released; with 0 no dialog
            // is expected.
            if (releasedFeature > 0) Tap(Live<Res.Dialog.AdditionalComfirmDialog>(), "_SubmitButton");
            // One second lets any request and its reply finish before the checks.
            PlayerLoop.RunFor(1f);
            Assert.Equal(bought ? 1 : 0, host.Requests("/api/expendition/additional_drop").Length);
            Assert.Equal(!bought, set1.isLocked);
            Assert.Equal(bought, F<UIButton>(set2, "_SelectButton").isEnabled);
            // After buying, the balance is the reply's 40; otherwise it stays as set.
            Assert.Equal(bought ? 40 : magatama, GameDataManager.Instance.User.Magatama);
            if (bought) Assert.Contains("\"expendition_status_id\":7", Body("/api/expendition/additional_drop"));
        }

        // Top list order: completed first (oldest start first), then running (soonest end first; end
        // times under a second apart go by id).
        [Fact]
        public void ExpeditionsAreListedCompletedFirstThenBySoonestEnd()
        {
            // The canned status file is parsed and rebuilt so each row's times can be chosen.
            var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(host.DataDir, "api/expendition/status.json")));
            var list = (Newtonsoft.Json.Linq.JArray)json["data"]["status"];
            // The first row is kept as a template and deep-cloned for each new row.
            var row = list[0];
            list.Clear();
            foreach (var (id, started, ended, done) in new[] { (11, "2024-01-01 10:00", "2099-01-01 12:00:00", false),
                (12, "2024-01-01 10:00", "2099-01-01 11:00:00.6", false), (13, "2024-01-01 10:00", "2099-01-01 11:00:00", false),
                (15, "2024-01-02 10:00", "2099-01-01 11:00:00", true), (16, "2024-01-01 10:00", "2099-01-01 13:00:00", true) })
            {
                var r = row.DeepClone();
                r["id"] = id; r["started_at"] = started; r["ended_at"] = ended; r["is_ended"] = done;
                list.Add(r);
            }
            // Both counts are set to 5 so all five rows fit.
            json["data"]["current_count"] = json["data"]["max_count"] = 5;
            host.Reply("api/expendition/status", json.ToString());
            Open<ExpenditionScene>();
            Panel<Exp.TopPanel>();
            var titles = UnityEngine.Object.FindObjectsOfType<ExpenditionViewCtrl>().Where(v => v.ExpenditionStatusData != null)
                .ToDictionary(v => v.ExpenditionStatusData.id, v => F<UILabel>(v, "_TitleLabel").text);
            // Sorting the title labels gives the display order: 16 and 15 are completed and
            // ordered by start (01-01 before 01-02); 12 ends at 11:00:00.6 and 13 at 11:00:00,
            // under a second apart, so they go by id, 12 before 13; 11 ends last at 12:00.
            Assert.Equal(new[] { 16, 15, 12, 13, 11 }, titles.OrderBy(t => t.Value).Select(t => t.Key).ToArray());
        }
    }
}
