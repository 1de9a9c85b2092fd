/*
 * Tests that drive the mitama lab scenes through a GameHost and check what each scene sends and
 * shows. Each test boots to login, loads home and master data, and opens a scene. Inspector fields
 * the scene needs are filled by reflection. The test then calls the scene's handlers or clicks its
 * buttons. Finally it checks the request bodies the host recorded, the dialogs that appear and the
 * user record in GameDataManager. A test that needs a refused or changed server answer calls
 * host.Reply for that path before the scene opens. Fuse, Evolve and Sell bring a scene to a chosen
 * state first, and the test continues from there.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Garberex.Const;
using Garberex.Scene;
using Garberex.Scene.MitamaLab;
using Garberex.Scene.MitamaLab.Sort;
using Garberex.Utility;
using UnityEngine;
using Xunit;

namespace Garberex.Tests
{
    public class MitamaLabTests
    {
        /// <summary>Boots to the title, fetches home and the master data, then loads the scene.</summary>
        static T Open<T>(GameHost host, string scene, System.Action layout = null) where T : SceneRootBase
        {
            // BootToLogin runs first, so the singletons used below exist before any coroutine is
            // started on SceneLoader.Instance.
            host.BootToLogin();
            // The home refresh and the master load run as two coroutines at the same time; neither
            // is awaited on its own, and the wait below covers both.
            SceneLoader.Instance.StartCoroutine(GameDataManager.Instance.refresh(null));
            SceneLoader.Instance.StartCoroutine(Master.MasterManager.Instance.Load());
            // The wait ends only when both results are present: a non-null User from the refresh
            // and a non-null MitamaTable from the master load.
            GameHost.Until(() => GameDataManager.Instance.User != null && Master.MasterManager.Instance.MitamaTable != null, "home and master");
            SceneLoader.Instance.loadScene(scene);
            // This waits only for the root component to exist, not for it to be ready, so the
            // layout callback can still change inspector values before the scene finishes its
            // setup.
            GameHost.Until(() => Object.FindObjectOfType<T>() != null, scene);
            // A null layout skips this step, which is what scenes whose layout needs nothing extra
            // use.
            if (layout != null) layout();
            T root = GameHost.UntilScene<T>();
            // Callers get the root only after isReady is true, so their first clicks act on a
            // fully built scene.
            GameHost.Until(() => root.isReady, scene + " ready");
            return root;
        }

        /// <summary>A tap on a scene button named so, wired to the handler as the scene wires it.</summary>
        static void Press(string name, EventDelegate.Callback handler)
        {
            // A new GameObject carries the given name, so a shared handler such as
            // onClickMenuButton can tell the buttons apart by name; HubMovesToEachScene relies on
            // this to reach five scenes through one handler.
            var button = new GameObject(name).AddComponent<UIButton>();
            EventDelegate.Add(button.onClick, handler);
            GameHost.Click(button);
        }

        /// <summary>An inspector value of the scene's layout, which the placeholder lacks.</summary>
        static void Set(object target, string field, object value)
        {
            // The lookup covers public and non-public instance fields; a misspelled name makes
            // GetField return null, and the SetValue call then throws NullReferenceException.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        /// <summary>The number of picks set in the inspector on the scene's MitamaSelectPanel.</summary>
        static void MaxSelect(string holder, int n) { Set(GameObject.Find(holder).GetComponent<MitamaSelectPanel>(), "maxSelectMitamaNum", n); }

        /// <summary>
        /// Item searches only under the first TPanel found.
        /// </summary>
        static MitamaItem Item<TPanel>(string name) where TPanel : Component
        {
            // The true argument includes inactive children, so hidden list rows are found too;
            // First throws if no row has that exact name.
            return Object.FindObjectOfType<TPanel>().GetComponentsInChildren<MitamaItem>(true).First(i => i.name == name);
        }

        /// <summary>
        /// Shown waits until at least one object of type T exists and passes the optional filter; a
        /// null filter accepts any T.
        /// </summary>
        static T Shown<T>(System.Func<T, bool> which = null) where T : Component
        {
            // The final argument is the wait limit; the type name labels the wait.
            GameHost.Until(() => Object.FindObjectsOfType<T>().Any(d => which == null || which(d)), typeof(T).Name, 10f);
            // When several objects match, as happens with dialogs that stack, the last one
            // returned by FindObjectsOfType is used.
            return Object.FindObjectsOfType<T>().Last(d => which == null || which(d));
        }

        /// <summary>
        /// Label looks up a child by path from the component's transform and reads its UILabel
        /// text; a missing child throws.
        /// </summary>
        static string Label(Component c, string child) { return c.transform.Find(child).GetComponent<UILabel>().text; }

        [Fact]
        public void ChangedPartyIsSentWithPartyUpdate()
        {
            using (var host = new GameHost())
            {
                var scene = Open<MitamaOrganizationScene>(host, "MitamaOrganizationScene");
                var list = Object.FindObjectOfType<NewMitamaChangePanel>().myMitamaList;
                // This places mitama id 3 at party position 2, which the update body must then
                // report.
                scene.OnPartyMitamaChange(list.First(m => m.mitamaInfo.id == 3), 2);
                scene.OnClickRegistButton();
                GameHost.Until(() => host.Requests("/api/party/update").Length == 1, "party update");
                string body = host.Requests("/api/party/update")[0].Body;
                // The asserts match exact JSON substrings, so key order and the absence of spaces
                // in the serialized body matter.
                Assert.Contains("\"main\":1", body);
                Assert.Contains("{\"pos\":2,\"user_mitama_id\":3}", body);
                // A successful update leaves the organization scene for MitamaTopScene; the test
                // waits for that move.
                GameHost.UntilScene<MitamaTopScene>();
            }
        }

        [Fact]
        public void LeaderChangeIsSentWithPartyUpdate()
        {
            using (var host = new GameHost())
            {
                var scene = Open<MitamaOrganizationScene>(host, "MitamaOrganizationScene");
                // Only the party whose num is 1 is used; entries without partyInfo are skipped.
                var party = Object.FindObjectsOfType<NewPartyInfo>().First(p => p.partyInfo != null && p.partyInfo.num == 1);
                GameHost.Click(party.transform.Find("_charaChangeButton"));
                var panel = Object.FindObjectOfType<MitamaCharacterChangePanel>();
                // The leader list fills in after the click, so the test waits until both leader
                // entries exist before picking one.
                GameHost.Until(() => panel.GetComponentsInChildren<MainCharacterInfo>().Length == 2, "leader list");
                GameHost.Click(panel.GetComponentsInChildren<MainCharacterInfo>().First(c => c.name == "character2"));
                // The skill label is checked after character2 is picked but before the pick is
                // committed.
                Assert.Equal("なし", Label(panel, "_skillName"));    // the ability from the master table
                panel.onClickCommitCharacter();
                scene.OnClickRegistButton();
                GameHost.Until(() => host.Requests("/api/party/update").Length == 1, "party update");
                // The trailing comma in the substring requires more fields to follow
                // user_character_id in the same party entry.
                Assert.Contains("{\"num\":1,\"user_character_id\":2,", host.Requests("/api/party/update")[0].Body);
            }
        }

        /// <summary>
        /// Both result codes are non-zero and are registered before the scene opens, so the first
        /// party update is refused.
        /// </summary>
        [Theory]
        [InlineData(2)]
        [InlineData(5)]
        public void RefusedPartyShowsDialogAndStays(int result)
        {
            using (var host = new GameHost())
            {
                host.Reply("api/party/update", result, "null");
                var scene = Open<MitamaOrganizationScene>(host, "MitamaOrganizationScene");
                scene.OnPartyMitamaChange(Object.FindObjectOfType<NewMitamaChangePanel>().myMitamaList.First(m => m.mitamaInfo.id == 3), 2);
                scene.OnClickRegistButton();
                Shown<PartyDialog>();
                // After a refusal the scene stays: MitamaTopScene must not have loaded.
                Assert.Null(Object.FindObjectOfType<MitamaTopScene>());
                // The user data still holds exactly one party.
                Assert.Single(GameDataManager.Instance.Parties);
            }
        }

        [Theory]
        [InlineData("PartyTopButton", typeof(MitamaOrganizationScene))]
        [InlineData("GattaiTopButton", typeof(MitamaCombinationScene))]
        [InlineData("ShinkaTopButton", typeof(MitamaEvolutionScene))]
        [InlineData("ListMitamaButton", typeof(MitamaInventoryScene))]
        [InlineData("ZukanMitamaButton", typeof(MitamaZukanScene))]
        public void HubMovesToEachScene(string button, System.Type scene)
        {
            using (var host = new GameHost())
            {
                var top = Open<MitamaTopScene>(host, "MitamaScene");
                // All five cases share the same handler; only the button name differs.
                Press(button, top.onClickMenuButton);
                // The pattern match rejects both a null result and a root of a different base
                // type, and the check also requires loading to be finished and the scene to be
                // ready.
                GameHost.Until(() => !SceneLoader.Instance.isLoading && Object.FindObjectOfType(scene) is SceneRootBase root && root.isReady, scene.Name);
            }
        }

        [Fact]
        public void CapacityRisesAndMagatamaFalls()
        {
            using (var host = new GameHost())
            {
                var top = Open<MitamaTopScene>(host, "MitamaScene");
                Press("UpperLimitButton", top.onClickMenuButton);
                // All three stages use one dialog type, so each step filters by displayType:
                // CONFIRM, then FINAL, then COMPLETE.
                GameHost.Click(Shown<IncreaseMaxDialog>(d => d.displayType == ConstMitamaLab.IncreaseMaxDialogType.CONFIRM)._confirmOk);
                GameHost.Click(Shown<IncreaseMaxDialog>(d => d.displayType == ConstMitamaLab.IncreaseMaxDialogType.FINAL)._finalOk);
                Shown<IncreaseMaxDialog>(d => d.displayType == ConstMitamaLab.IncreaseMaxDialogType.COMPLETE);
                // Exactly one increase request must have been sent.
                Assert.Single(host.Requests("/api/mitama/box/increase_max"));
                // The limit and magatama are read from the user record after COMPLETE is shown, so
                // the scene must have stored the server's new values by then.
                Assert.Equal(105, GameDataManager.Instance.User.max_mitama_box);
                Assert.Equal(40, GameDataManager.Instance.User.Magatama);
            }
        }

        [Fact]
        public void TooLittleMagatamaIsRefused()
        {
            using (var host = new GameHost())
            {
                // A price of 51 is one more than the player's 50 magatama, so the confirm button
                // must start disabled.
                host.Reply("api/mitama/box/increase_max_info", 0, "{\"limited_max\":300,\"magatama_price\":51,\"increase_unit\":5,\"current_mitama_count\":4}");
                var top = Open<MitamaTopScene>(host, "MitamaScene");
                Press("UpperLimitButton", top.onClickMenuButton);
                var confirm = Shown<IncreaseMaxDialog>(d => d.displayType == ConstMitamaLab.IncreaseMaxDialogType.CONFIRM);
                Assert.False(confirm._confirmOk.isEnabled);
                // A click on the disabled button must still lead nowhere.
                GameHost.Click(confirm._confirmOk);
                // Two seconds of frames give a FINAL dialog or a request time to appear if the
                // click had gone through.
                PlayerLoop.RunFor(2f);
                Assert.Empty(Object.FindObjectsOfType<IncreaseMaxDialog>().Where(d => d.displayType == ConstMitamaLab.IncreaseMaxDialogType.FINAL));
                Assert.Empty(host.Requests("/api/mitama/box/increase_max"));
            }
        }

        /// <summary>Union scene: base mitama 3 chosen, then mitama `material` picked for slot 1.</summary>
        static MitamaCombinationScene Fuse(GameHost host, string material)
        {
            // Fuse opens the union scene and takes mitama_3 as the base from the change panel.
            var scene = Open<MitamaCombinationScene>(host, "MitamaCombinationScene");
            GameHost.Click(Item<MitamaChangePanel>("mitama_3"));
            scene.OnClickMitamaSelectButton();
            // The material_1 slot gets index 1, so the material list opens for slot 1.
            var slot = GameObject.Find("material_1").GetComponent<UnionMaterial>();
            slot.materialIndex = 1;
            // Only one pick is allowed in the material list.
            MaxSelect("materialListPanel", 1);
            scene.OnClickSelectMaterialButton(slot.gameObject);
            GameHost.Click(Item<MitamaSelectPanel>(material));
            // Setting the material starts the union check that the callers wait for.
            scene.OnClickMaterialSet();
            return scene;
        }

        [Fact]
        public void FusionSendsBaseAndMaterialsAndShowsResultLevel()
        {
            using (var host = new GameHost())
            {
                var scene = Fuse(host, "mitama_4");
                // The check request comes from setting the material; registering before it is sent
                // would run ahead of the scene.
                GameHost.Until(() => host.Requests("/api/mitama/union/check").Length == 1, "union check");
                scene.OnClickRegistButton();
                GameHost.Click(Shown<MitamaUnionDialog>().buttonOK);
                GameHost.Until(() => host.Requests("/api/mitama/union/exec").Length == 1, "union exec");
                // The body must list base 3 and object 4 of type 1; the num value is left open by
                // ending the substring at its key.
                Assert.Contains("\"base\":3,\"materials\":[{\"type\":1,\"object_id\":4,\"num\":", host.Requests("/api/mitama/union/exec")[0].Body);
                // One second of frames lets the exec reply be handled before the result event is
                // raised.
                PlayerLoop.RunFor(1f);
                scene.OnClickCombinationEvent();
                Assert.Equal("Lv.7", Label(Shown<UnionResultDialog>(), "_afterLv"));
                // Coin falls from the 10000 that the refused case keeps to 9700.
                Assert.Equal(9700, GameDataManager.Instance.User.coin);
            }
        }

        /// <summary>
        /// Both cases are rows the list must not allow as material: a member of the party and the
        /// base mitama itself.
        /// </summary>
        [Theory]
        [InlineData("mitama_1")]    // a party member
        [InlineData("mitama_3")]    // the base itself
        public void PartyMemberOrBaseIsNoMaterial(string material)
        {
            using (var host = new GameHost())
            {
                Fuse(host, material);
                PlayerLoop.RunFor(1f);
                // The row's button is disabled, so it cannot be picked.
                Assert.False(Item<MitamaSelectPanel>(material).GetComponent<UIButton>().isEnabled);
                // With nothing picked, no check request is sent.
                Assert.Empty(host.Requests("/api/mitama/union/check"));
            }
        }

        [Fact]
        public void CoinShortageIsReported()
        {
            using (var host = new GameHost())
            {
                // Result code 99 on exec is the answer that leads to the coin-shortage dialog
                // below.
                host.Reply("api/mitama/union/exec", 99, "null");
                var scene = Fuse(host, "mitama_4");
                GameHost.Until(() => host.Requests("/api/mitama/union/check").Length == 1, "union check");
                scene.OnClickRegistButton();
                GameHost.Click(Shown<MitamaUnionDialog>().buttonOK);
                // The first OK confirms the union; the second dialog is found by its COIN_SHORTAGE
                // type, not by order.
                GameHost.Click(Shown<MitamaUnionDialog>(d => d.displayType == ConstMitamaLab.UnionDialogType.COIN_SHORTAGE).buttonOK);
                PlayerLoop.RunFor(2f);
                // Exactly one exec request is sent, with no retry after the shortage.
                Assert.Single(host.Requests("/api/mitama/union/exec"));
                // The coin total stays at 10000.
                Assert.Equal(10000, GameDataManager.Instance.User.coin);
            }
        }

        /// <summary>Evolution scene with mitama 3 chosen and its evolution shown.</summary>
        static MitamaEvolutionScene Evolve(GameHost host)
        {
            // The layout callback limits the top panel to one pick before the scene becomes ready.
            var scene = Open<MitamaEvolutionScene>(host, "MitamaEvolutionScene", () => MaxSelect("topPanel", 1));
            GameHost.Click(Item<MitamaSelectPanel>("mitama_3"));
            scene.OnClickMitamaSelectButton();
            return scene;
        }

        /// <summary>
        /// ExecButton finds the exec button by its object name in the loaded scene.
        /// </summary>
        static UIButton ExecButton() { return GameObject.Find("_evolutionExecButton").GetComponent<UIButton>(); }

        [Fact]
        public void EvolutionSendsTheChosenMitama()
        {
            using (var host = new GameHost())
            {
                var scene = Evolve(host);
                Assert.True(ExecButton().isEnabled);
                scene.OnClickConfirmButton();
                GameHost.Until(() => host.Requests("/api/mitama/evolution/exec").Length == 1, "evolution exec");
                // The exec body holds only the chosen mitama id, matched as the whole string.
                Assert.Equal("{\"user_mitama_id\":3}", host.Requests("/api/mitama/evolution/exec")[0].Body);
                // The coin update arrives after the request, so it is awaited: 10000 falls to
                // 9500.
                GameHost.Until(() => GameDataManager.Instance.User.coin == 9500, "coins spent");
                scene.OnClickEvolutionEvent();
                Assert.Equal("おおみずち", Label(Shown<MitamaLabResult>(), "_mitamaName"));
            }
        }

        [Fact]
        public void MissingMaterialDisablesExecAndShortageIsReported()
        {
            using (var host = new GameHost())
            {
                string list = File.ReadAllText(Path.Combine(host.DataDir, "api/mitama/evolution/list.json"));
                // The regex turns every "enough": true, with any whitespace after the colon, into
                // false in the stored list reply, so every listed material counts as short.
                host.Reply("api/mitama/evolution/list", System.Text.RegularExpressions.Regex.Replace(list, "\"enough\":\\s*true", "\"enough\":false"));
                // Exec is also refused with 99, so the confirm call below reaches the shortage
                // dialog.
                host.Reply("api/mitama/evolution/exec", 99, "null");
                var scene = Evolve(host);
                // With no material marked enough, the exec button starts disabled.
                Assert.False(ExecButton().isEnabled);
                // Confirming anyway must show COIN_SHORTAGE and leave coins at 10000.
                scene.OnClickConfirmButton();
                Shown<MitamaUnionDialog>(d => d.displayType == ConstMitamaLab.UnionDialogType.COIN_SHORTAGE);
                Assert.Equal(10000, GameDataManager.Instance.User.coin);
            }
        }

        static MitamaInventoryScene Sell(GameHost host, params string[] mitamas)
        {
            // Up to ten picks are allowed.
            var scene = Open<MitamaInventoryScene>(host, "MitamaInventoryScene", () => MaxSelect("topPanel", 10));
            // Sell mode is entered before the rows are clicked.
            scene.OnClickSellButton();
            // Rows are clicked in argument order, which is the order their ids appear in the sell
            // body.
            foreach (string m in mitamas) GameHost.Click(Item<MitamaSelectPanel>(m));
            return scene;
        }

        [Fact]
        public void SaleSendsTheChosenMitamaAndUpdatesCoins()
        {
            using (var host = new GameHost())
            {
                var scene = Sell(host, "mitama_3", "mitama_4");
                // The price label shows the total for the picked mitama 3 and 4.
                Assert.Equal("450", GameObject.Find("sellPriceLabel").GetComponent<UILabel>().text);
                scene.onClickMitamaSellButton();
                GameHost.Click(Shown<MitamaSellDialog>().okButton);
                GameHost.Until(() => host.Requests("/api/mitama/sell/exec").Length == 1, "sell exec");
                // The ids appear in pick order as one array.
                Assert.Equal("{\"user_mitama_ids\":[3,4]}", host.Requests("/api/mitama/sell/exec")[0].Body);
                // The coin total is awaited because it is updated after the reply arrives.
                GameHost.Until(() => GameDataManager.Instance.User.coin == 10300, "coins");
                var label = GameObject.Find("mitamaNumLabel").GetComponent<UILabel>();
                // Right after the sale the count/limit label still shows the list from before the
                // reload.
                Assert.Equal("4/100", label.text);
                var list = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(host.DataDir, "api/mitama/box/list.json")));
                // The stored box list is rewritten to keep only ids below 3.
                list["data"]["user_mitamas"] = new Newtonsoft.Json.Linq.JArray(list["data"]["user_mitamas"].Where(m => (int)m["id"] < 3));
                // This reply must be registered before the result dialog's OK, because that OK
                // reloads the list and shows 2/100.
                host.Reply("api/mitama/box/list", list.ToString());
                GameHost.Click(Shown<MitamaSellDialog>(d => d.displayType == ConstMitamaLab.MitamaSellDialogType.RESULT).okButton);
                GameHost.Until(() => label.text == "2/100", "list reloaded after the sale");
            }
        }

        [Fact]
        public void ItemSaleSendsItemAndCount()
        {
            using (var host = new GameHost())
            {
                var scene = Open<MitamaInventoryScene>(host, "MitamaInventoryScene", () => MaxSelect("topPanel", 10));
                var panel = Object.FindObjectOfType<MitamaSelectPanel>();
                // The tab button gets a name and an onChange handler here, so the panel's tab
                // logic can act on it.
                panel.gattaiItemTabButton.name = "GattaiItemTab";
                EventDelegate.Add(panel.gattaiItemTabButton.onChange, panel.OnTabChanged);
                // Switching to the UNION tab shows the union items, including union_3001.
                panel.TabValueChange(ConstMitamaLab.MaterialType.UNION);
                scene.OnClickSellButton();
                GameHost.Click(Item<MitamaSelectPanel>("union_3001"));
                // Selling one item runs through two windows, found by displayType: DISPLAY_SELL,
                // then CONFIRM_SELL.
                GameHost.Click(Shown<ItemDetailWindow>(w => w.displayType == ConstMitamaLab.ItmeDetailWindowType.DISPLAY_SELL).sellButton);
                GameHost.Click(Shown<ItemDetailWindow>(w => w.displayType == ConstMitamaLab.ItmeDetailWindowType.CONFIRM_SELL).confirmButton);
                GameHost.Until(() => host.Requests("/api/mitama/sell/item_exec").Length == 1, "item sell");
                // The body sends the item id and a count of 1.
                Assert.Equal("{\"item_id\":3001,\"num\":1}", host.Requests("/api/mitama/sell/item_exec")[0].Body);
                // The coin total rises from 10000 to 10050.
                GameHost.Until(() => GameDataManager.Instance.User.coin == 10050, "coins");
            }
        }

        [Fact]
        public void CancelledPicksAreUnmarkedAndNumberingStartsAgain()
        {
            using (var host = new GameHost())
            {
                Sell(host, "mitama_3", "mitama_4");
                // Cancel is reached through a named button wired to the panel's own handler.
                Press("cancelSelectButton", Object.FindObjectOfType<MitamaSelectPanel>().OnClickCancelButton);
                // selectedNum -1 marks a row with no pick.
                Assert.Equal(-1, Item<MitamaSelectPanel>("mitama_3").selectedNum);
                GameHost.Click(Item<MitamaSelectPanel>("mitama_4"));
                // After the cancel, numbering starts again at 1 rather than continuing from the
                // earlier picks.
                Assert.Equal(1, Item<MitamaSelectPanel>("mitama_4").selectedNum);
            }
        }

        [Fact]
        public void PartyMemberCannotBeSold()
        {
            using (var host = new GameHost())
            {
                // Sell tries to pick mitama_1, a party member.
                Sell(host, "mitama_1");
                Assert.False(Item<MitamaSelectPanel>("mitama_1").GetComponent<UIButton>().isEnabled);
                // UpdateSelectCount returns the number of picks, which must be 0.
                Assert.Equal(0, Object.FindObjectOfType<MitamaSelectPanel>().UpdateSelectCount());
                // With no picks the sell button stays disabled.
                Assert.False(GameObject.Find("mitamaSellButton").GetComponent<UIButton>().isEnabled);
            }
        }

        [Fact]
        public void BookListsOwnedAndUnseenEntries()
        {
            using (var host = new GameHost())
            {
                // The layout callback puts the panel in BOOK mode before the scene builds its
                // list.
                Open<MitamaZukanScene>(host, "MitamaZukanScene", () => GameObject.Find("topPanel").GetComponent<MitamaSelectPanel>().labType = ConstMitamaLab.LabFunctionType.BOOK);
                // For book entries 1 to 5, this reads whether each entry's "unexplored" child is
                // active; only entry 5 should be.
                var unexplored = Enumerable.Range(1, 5).Select(n => Item<MitamaSelectPanel>("mitama_book" + n).transform.Find("unexplored").gameObject.activeSelf);
                Assert.Equal(new[] { false, false, false, false, true }, unexplored);
                GameHost.Click(Item<MitamaSelectPanel>("mitama_book5"));
                // One second of frames gives a detail window time to open after a tap on an
                // unexplored entry, which must not happen.
                PlayerLoop.RunFor(1f);
                Assert.Null(Object.FindObjectOfType<MitamaDetailWindow>());
                GameHost.Click(Item<MitamaSelectPanel>("mitama_book2"));
                // A tap on an owned entry opens the detail window with that entry's master name.
                Assert.Equal("ひのこ", Shown<MitamaDetailWindow>().bookMitamaInfo.mitama.name);
            }
        }

        [Fact]
        public void BookEvolutionItemsOpenTheirOwnSortChoices()
        {
            using (var host = new GameHost())
            {
                // There are four groups of sort choices in the dialog prefab.
                string[] choices = { "_unionSort", "_evolSort", "_bookUnionSort", "_bookEvolSort" };
                Open<MitamaZukanScene>(host, "MitamaZukanScene", () =>
                {
                    var panel = GameObject.Find("topPanel").GetComponent<MitamaSelectPanel>();
                    panel.labType = ConstMitamaLab.LabFunctionType.BOOK;
                    // The prefab is read from a non-public field, so the dialog each click clones
                    // starts from this changed prefab.
                    var prefab = (GameObject)typeof(MitamaSelectPanel).GetField("item_sortSelectDialogPrefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
                    prefab.GetComponent<MitamaItemSotrSelectDialog>();
                    // All four groups are hidden in the prefab, so any group visible later was
                    // turned on by the dialog for the current mode.
                    foreach (string c in choices) prefab.transform.Find(c).gameObject.SetActive(false);
                });
                var list = Object.FindObjectOfType<MitamaSelectPanel>();
                list.sinkaItemTabButton.name = "SinkaItemTab";
                EventDelegate.Add(list.sinkaItemTabButton.onChange, list.OnTabChanged);
                // The evolution item tab is selected before the sort dialog opens.
                list.TabValueChange(ConstMitamaLab.MaterialType.EVOL);
                list.OnClickSelectSort();
                var dialog = Shown<MitamaItemSotrSelectDialog>();
                // In BOOK mode on the evolution tab, only the _bookEvolSort group is active.
                Assert.Equal(new[] { "_bookEvolSort" }, choices.Where(c => dialog.transform.Find(c).gameObject.activeSelf));
            }
        }

        [Theory]
        [InlineData("Acquire", false, "1,3,2,4")]
        [InlineData("Level", false, "1,4,2,3")]
        [InlineData("StatusATK", false, "1,4,3,2")]
        [InlineData("StatusDEF", true, "3,4,2,1")]
        [InlineData("StatusAGI", false, "2,1,3,4")]
        public void SortOrderPutsTheListInOrder(string sortType, bool descending, string ids)
        {
            using (var host = new GameHost())
            {
                Open<MitamaInventoryScene>(host, "MitamaInventoryScene", () =>
                {
                    var panel = GameObject.Find("topPanel").GetComponent<MitamaSelectPanel>();
                    // The sort component is given the grid that holds the list rows, since it
                    // reorders that grid.
                    Set(panel.GetComponent<MitamaItemGridSort>(), "_mitamaGrid", panel.mitamaTable.GetComponentInChildren<UIGrid>());
                });
                var list = Object.FindObjectOfType<MitamaSelectPanel>();
                list.OnClickSelectSort();
                // The sort is picked by a GameObject named "Button-" plus the sort type, which
                // OnSelectSort reads.
                Shown<MitamaItemSotrSelectDialog>().OnSelectSort(new GameObject("Button-" + sortType));
                // Descending order comes from a separate toggle applied after the sort type is
                // picked.
                if (descending) list.OnClickDescendng();
                // The order is read from the grid's children, and each row name is cut down to its
                // id.
                var order = list.mitamaTable.GetComponentInChildren<UIGrid>().GetChildList().Select(t => t.name.Replace("mitama_", ""));
                Assert.Equal(ids, string.Join(",", order));
            }
        }

        [Theory]
        [InlineData("StatusHP", "Upper", "1,4,2,3")]
        [InlineData("Level", "Lower", "3,2,4,1")]
        public void PartyListSortOrder(string sortType, string order, string ids)
        {
            using (var host = new GameHost())
            {
                Open<MitamaOrganizationScene>(host, "MitamaOrganizationScene");
                var list = Object.FindObjectOfType<NewMitamaChangePanel>();
                // The grid is the parent of the list rows, taken from the first row.
                var grid = list.myMitamaList[0].transform.parent.GetComponent<UIGrid>();
                var sort = list.GetComponent<NewMitamaItemGridSort>();
                // The sort is limited to mitama entries.
                sort.matType = ConstMitamaLab.MaterialType.MITAMA;
                Set(sort, "_mitamaGrid", grid);
                list.OnClickSelectSort();
                var dialog = Shown<NewMitamaItemSotrSelectDialog>();
                // The sort type is picked first, then the direction, both through OnSelectSort
                // with named objects.
                dialog.OnSelectSort(new GameObject("Button-" + sortType));
                dialog.OnSelectSort(new GameObject("Button-" + order));
                Assert.Equal(ids, string.Join(",", grid.GetChildList().Select(t => t.name.Replace("mitama_", ""))));
            }
        }
    }
}
