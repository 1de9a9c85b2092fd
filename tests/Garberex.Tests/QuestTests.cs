/*
 * Tests of the quest map flow, from opening the map to starting a battle. Each test boots, loads
 * home and master data, and opens QuestTopScene. The stage and party view prefabs are swapped by
 * reflection, so quest rows can be tapped and show their rating stars. Tests then tap through
 * district, stage, quest, helper and party. They check the BattleScene.SceneParam that SceneLoader
 * holds once BattleScene is current. To reach other map states, EditTop rewrites the stored quest
 * top reply before the scene loads, and host.Reply replaces single answers.
 */
using System.Linq;
using Garberex.Scene;
using Garberex.Scene.MitamaLab;
using Garberex.Scene.QuestTop;
using Garberex.UI;
using Garberex.Utility;
using UnityEngine;
using Utage;
using Xunit;

namespace Garberex.Tests
{
    public class QuestTests
    {
        /// <summary>Boots to the title, fetches home and the master data, then loads the quest map.</summary>
        static void Load(GameHost host)
        {
            host.BootToLogin();
            SceneLoader.Instance.StartCoroutine(GameDataManager.Instance.refresh(null));
            SceneLoader.Instance.StartCoroutine(Master.MasterManager.Instance.Load());
            GameHost.Until(() => GameDataManager.Instance.User != null && Master.MasterManager.Instance.MitamaTable != null, "home and master");
            // Load does not wait for the scene, so the last test can watch the map fall back to
            // HomeScene instead.
            SceneLoader.Instance.loadScene("QuestTopScene");
        }

        /// <summary>Loads the quest map and waits until it is ready.</summary>
        static QuestTopScene Open(GameHost host)
        {
            Load(host);
            QuestTopScene top = GameHost.UntilScene<QuestTopScene>();
            GameHost.Until(() => top.isReady, "QuestTopScene ready");
            // One second of frames after isReady lets the map finish building before the prefab
            // fields are swapped.
            PlayerLoop.RunFor(1f);
            StageRowLayout(top);
            return top;
        }

        /// <summary>The layout the stage list and party prefabs hold: a quest row that is its own button, with three rating stars.</summary>
        static void StageRowLayout(QuestTopScene top)
        {
            // The QuestStage view and the QuestParty view each hold a _StageViewPrefab, and both
            // get the same row wiring.
            foreach (Component view in new Component[] { Prefab<QuestStage>(top, "_QuestStageViewPrefab"), Prefab<QuestParty>(top, "_QuestPartyViewPrefab") })
            {
                var row = ((GameObject)Field(view, "_StageViewPrefab")).GetComponent<StageViewCtrl>();
                // The row's own UIButton becomes its cached button, so tapping the row's
                // CacheButton taps the row.
                Field(row, "_cache_button", row.GetComponent<UIButton>());
                // The children Star0 to Star2 become the three rating sprites, in that order.
                Field(row, "_RatingStatusSpriteList", Enumerable.Range(0, 3).Select(i => row.transform.Find("Star" + i).GetComponent<UISprite>()).ToList());
            }
        }

        /// <summary>Swaps a prefab field for a blank prefab asset that the test lays out; the game clones it as before.</summary>
        static T Prefab<T>(Component owner, string field) where T : Component
        {
            // The blank prefab is loaded from Resources under "layout/" plus the field name.
            var prefab = Resources.Load<GameObject>("layout/" + field);
            Field(owner, field, prefab);
            return prefab.GetComponent<T>();
        }

        static object Field(object o, string name, object value = null)
        {
            // Only non-public instance fields are searched; an unknown name yields null and the
            // next use throws.
            var f = o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // A null value only reads the field, so this helper can never clear a field.
            if (value != null) f.SetValue(o, value);
            return f.GetValue(o);
        }

        static void EditTop(GameHost host, string from, string to)
        {
            string file = System.IO.Path.Combine(host.DataDir, "api", "quest", "top.json");
            // This is a plain text replace in the file on disk, so the search text must match
            // exactly, including newline and spaces; when nothing matches, the file is left
            // unchanged without any error.
            System.IO.File.WriteAllText(file, System.IO.File.ReadAllText(file).Replace(from, to));
        }

        /// <summary>
        /// View takes the last object that FindObjectsOfType returns for the type.
        /// </summary>
        static T View<T>() where T : Component { return Object.FindObjectsOfType<T>().Last(); }

        static void Tap(Component c, string button = null)
        {
            // With no child name, the component itself is clicked; each tap is followed by one
            // second of frames so the next view can appear.
            GameHost.Click(button == null ? c : c.transform.Find(button));
            PlayerLoop.RunFor(1f);
        }

        static StageSymbol Symbol(int stageId) { return Object.FindObjectsOfType<StageSymbol>().First(s => s.QuestStageData.id == stageId); }

        /// <summary>Taps the stage on the map and the quest in its list.</summary>
        static void ChooseQuest(int stageId, int questId)
        {
            Tap(Symbol(stageId), "_SelectButton");
            // Rows without QuestData are skipped by the null-conditional, and the quest's row is
            // tapped through its cached button.
            Tap(Object.FindObjectsOfType<StageViewCtrl>().First(v => v.QuestData?.id == questId).CacheButton);
        }

        /// <summary>Picks the helper (and confirms), commits the party page shown, and accepts "the battle will start".</summary>
        static void ChooseHelperAndParty()
        {
            // The helper is selected directly; its confirm dialog then needs a submit.
            View<HelperViewCtrl>().Select();
            PlayerLoop.RunFor(1f);
            Tap(View<FriendConfirmDialog>(), "_SubmitButton");
            Tap(View<QuestParty>(), "_CommitButton");
            Tap(View<DialogPanel>().okButton);
        }

        static BattleScene.SceneParam BattleParam()
        {
            // The param is read only after BattleScene is current; the cast throws if the param is
            // of another type.
            GameHost.Until(() => SceneLoader.Instance.currentSceneName == "BattleScene", "BattleScene");
            return (BattleScene.SceneParam)SceneLoader.Instance.sceneParam;
        }

        static int[] Ids(BattleScene.SceneParam p)
        {
            // Ids orders the fields as world, area, district, symbol, quest, party number, helper
            // and route, the order every expected array follows.
            return new[] { p.world_id, p.area_id, p.district_id, p.symbol_id, p.quest_id, p.party_num, p.helper_id, p.route_id };
        }

        [Fact]
        public void DistrictStageHelperAndPartyLeadToBattleScene()
        {
            using (var host = new GameHost())
            {
                QuestTopScene top = Open(host);
                // The region button opens the district list that the next tap uses.
                top.onClickRegionButton();
                PlayerLoop.RunFor(1f);
                Tap(Object.FindObjectsOfType<DistrictViewCtrl>().First(v => v.DistrictData.id == 2), "_SymbolButton");
                ChooseQuest(2001, 20011);
                View<HelperViewCtrl>().Select();
                PlayerLoop.RunFor(1f);
                Tap(View<FriendConfirmDialog>(), "_SubmitButton");
                // Party 2 has no mitama: it gets no page.
                Assert.Equal(new[] { "PartyView_00001" }, Object.FindObjectsOfType<PartyViewCtrl>().Select(v => v.name));
                Tap(View<QuestParty>(), "_CommitButton");
                Tap(View<DialogPanel>().okButton);
                // The expected ids are district 2, symbol 21, quest 20011, party 1, helper 2002
                // and route 0.
                Assert.Equal(new[] { 1, 1, 2, 21, 20011, 1, 2002, 0 }, Ids(BattleParam()));
            }
        }

        [Fact]
        public void StoryQuestPlaysItsScenarioThenMovesToBattleScene()
        {
            using (var host = new GameHost())
            {
                // The scenario table is cleared so only SC1 exists, holding one command that sends
                // an AreaName message.
                AdvEngine.Scenarios.Clear();
                AdvEngine.Scenarios["SC1"] = new[] { new AdvCommandSendMessage("AreaName", "里のはずれ") }.ToList();
                Open(host);
                ChooseQuest(1001, 10012);
                ChooseHelperAndParty();
                var story = GameHost.UntilScene<ScenarioScene>();
                Assert.Equal("SC1", story.engine.StartScenarioLabel);
                Assert.Equal("プレイヤー", story.engine.Param.GetParameter("user_name"));
                // Waiting for BattleScene first lets the scenario run its AreaName command before
                // the title label is checked.
                var param = BattleParam();
                Assert.Equal("里のはずれ", story.titleLabel.text);
                // The same param object also carries adventure_id 1, read by casting it to
                // ScenarioScene.SceneParam.
                Assert.Equal(1, ((ScenarioScene.SceneParam)param).adventure_id);
                Assert.Equal(new[] { 1, 1, 1, 1, 10012, 1, 2002, 0 }, Ids(param));
            }
        }

        [Theory]
        [InlineData("\"district_id\": 2, \"symbol_id\": 1", 2)]  // the server's district
        [InlineData("\"district_id\": 0, \"symbol_id\": 21", 2)] // else the one holding the server's stage symbol
        [InlineData("\"district_id\": 0, \"symbol_id\": 0", 1)]  // else the first
        public void MapOpensAtTheServersCurrentDistrict(string current, int district)
        {
            using (var host = new GameHost())
            {
                // The default current entry, district 1 and symbol 1, is replaced with each case's
                // values.
                EditTop(host, "\"district_id\": 1,\n   \"symbol_id\": 1", current);
                QuestTopScene top = Open(host);
                Assert.Equal(district, top.QuestData.CurrentDistrict.id);
                // Every stage symbol on the map must belong to the district that was picked.
                Assert.All(Object.FindObjectsOfType<StageSymbol>(), s => Assert.Contains(s.QuestStageData, top.QuestData.CurrentDistrict.stages));
            }
        }

        [Theory]
        [InlineData(1002)] // closed stage
        [InlineData(1003)] // open stage whose quests are all closed
        public void StageWithoutOpenQuestCannotBeChosen(int stageId)
        {
            using (var host = new GameHost())
            {
                QuestTopScene top = Open(host);
                StageSymbol symbol = Symbol(stageId);
                // OnSelect is called directly with the symbol itself.
                symbol.OnSelect(symbol);
                PlayerLoop.RunFor(1f);
                // Neither kind of stage sets a current stage or fills any quest row.
                Assert.Null(top.QuestData.CurrentStage);
                Assert.DoesNotContain(Object.FindObjectsOfType<StageViewCtrl>(), v => v.QuestData != null);
            }
        }

        [Fact]
        public void FullMitamaBoxSendsThePlayerToTheMitamaLab()
        {
            using (var host = new GameHost())
            {
                // A count of 100 fills the box, so choosing a quest must stop before the helper
                // list.
                host.Reply("api/mitama/box/increase_max_info", 0, "{\"limited_max\":300,\"magatama_price\":10,\"increase_unit\":5,\"current_mitama_count\":100}");
                Open(host);
                ChooseQuest(1001, 10011);
                Assert.Empty(Object.FindObjectsOfType<QuestHelper>());
                // The increase dialog's lab button moves to MitamaScene.
                Tap(View<IncreaseMaxDialog>()._moveMitamaLab);
                GameHost.Until(() => SceneLoader.Instance.currentSceneName == "MitamaScene", "MitamaScene");
            }
        }

        [Theory]
        [InlineData("_oneButton", true)]   // 1x costs 5 of the player's 50 magatama
        [InlineData("_tenButton", false)]  // 10x costs 60
        public void GachaRouteNeedsEnoughMagatama(string button, bool affordable)
        {
            using (var host = new GameHost())
            {
                QuestTopScene top = Open(host);
                // The event button is read from a non-public field of the scene.
                Tap((UIButton)Field(top, "_eventButton"));
                Tap(View<GachaStageViewCtrl>()._stageButton);
                Tap(View<GachaQuestDetail>(), button);
                if (affordable)
                {
                    ChooseHelperAndParty();
                    // The gacha route gives symbol 901, quest 90011 and route 1.
                    Assert.Equal(new[] { 1, 1, 1, 901, 90011, 1, 2002, 1 }, Ids(BattleParam()));
                }
                else
                {
                    Assert.NotNull(View<MagatamaShortageDialog>());
                    // Without enough magatama, a shortage dialog appears and the helper list never
                    // opens.
                    Assert.Empty(Object.FindObjectsOfType<QuestHelper>());
                }
            }
        }

        [Fact]
        public void UnlockAlertsShowTheirPopUpsOneAfterAnother()
        {
            using (var host = new GameHost())
            {
                // One alert and two stages are written into the stored reply, so three pop-ups are
                // expected.
                EditTop(host, "\"alerts\": []", "\"alerts\": [{\"message\":\"system.up_released_feature.2\"}]");
                EditTop(host, "\"stages\": []", "\"stages\": [{\"name\":\"森の入口\",\"description\":\"里のはずれ\"},{\"name\":\"森の奥\",\"description\":\"里のはずれ\"}]");
                // The pop-up prefab's text label, which the scene finds by name.
                System.Action<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> layout = (s, m) =>
                {
                    // The pop-up prefab is swapped as the scene loads, before the scene shows the
                    // alerts.
                    if (s.name == "QuestTopScene") Prefab<SimpleYesNoDialog>(Object.FindObjectOfType<QuestTopScene>(), "prefabQuestNewArrivalDialog").transform.Find("LabelNewArraival").GetComponent<UILabel>();
                };
                UnityEngine.SceneManagement.SceneManager.sceneLoaded += layout;
                try
                {
                    Open(host);
                    var texts = new System.Collections.Generic.List<string>();
                    // The loop runs up to four times so that an unexpected fourth pop-up would
                    // show up in the list.
                    for (int i = 0; i < 4; i++)
                    {
                        var dialog = Object.FindObjectsOfType<SimpleYesNoDialog>().FirstOrDefault();
                        if (dialog == null) break;
                        texts.Add(dialog.transform.Find("LabelNewArraival").GetComponent<UILabel>().text);
                        Tap(dialog, "_SubmitButton");
                        // The pop-up is destroyed right away, so the next search finds the
                        // following pop-up.
                        Object.DestroyImmediate(dialog.gameObject);
                    }
                    // The feature alert comes first, then one pop-up for each stage in list order.
                    Assert.Equal(new[] {
                        "[ffff00]< 新機能解放！ >[-]\n\n[ffff00]みたまラボ[-] が解放されました。\n\n[ffffff]みたまを合体させたり進化させて\nいろんなみたまに出会おう！[-]",
                        "[ffff00]< 新ステージ開放！ >[-]\n\n[ffff00]里のはずれ[-] の\n[ffff00]森の入口[-] が開放されました。",
                        "[ffff00]< 新ステージ開放！ >[-]\n\n[ffff00]里のはずれ[-] の\n[ffff00]森の奥[-] が開放されました。" }, texts);
                }
                finally { UnityEngine.SceneManagement.SceneManager.sceneLoaded -= layout; }
            }
        }

        [Fact]
        public void WithoutACurrentEntryTheMapHasNoDistrictAndGoesBackHome()
        {
            using (var host = new GameHost())
            {
                // Renaming the key leaves the reply with no current entry.
                EditTop(host, "\"current\": {", "\"unused\": {");
                Load(host);
                // With no current entry, the map gives up and loads HomeScene within the
                // ten-second wait.
                GameHost.Until(() => Object.FindObjectOfType<HomeScene>() != null, "HomeScene", 10f);
            }
        }
    }
}
