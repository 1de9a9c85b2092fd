/*
 * Drives the home scene's mail list, the footer menu's settings and title screens, the footer's
 * shop button and the battle setting dialog through a GameHost. Each test then checks the requests
 * the stub server logged, the values in GameDataManager and the labels shown. Each scene is opened
 * with Open from ShopHomeLayout, whose scene-load hook adds the named objects the scene code looks
 * up. Replies arrive over later frames, so the tests poll with GameHost.Until or run frames before
 * reading state. The stub's usual replies supply the data unless a test swaps one in with
 * host.Reply beforehand.
 */
using System.Linq;
using Garberex.Scene;
using Garberex.Utility;
using UnityEngine;
using Xunit;

namespace Garberex.Tests
{
    /// <summary>
    /// Deriving from ShopHomeLayout hooks scene loading for each test instance; xUnit disposes the
    /// instance after its test, which removes the hook.
    /// </summary>
    public class MenuTests : ShopHomeLayout
    {
        [Fact]
        public void ReceivingAllMailSendsMailReceiveAllAndEmptiesTheList()
        {
            using (var host = new GameHost())
            {
                var home = Open<HomeScene>(host, "HomeScene");
                home.OnClickMailButton();
                var grid = home.GetComponentInChildren<UIGrid>(true).transform;
                // The grid fills only after the list reply arrives; this waits for the two mails
                // of the usual reply to be laid out as children.
                GameHost.Until(() => grid.childCount == 2, "mail list");
                // Swapped in before receiving, so the list fetched again after the dialog closes
                // comes back empty.
                host.Reply("api/mail/list", 0, "{\"mails\":[]}");
                home.OnClickBulkreceiptButton();
                GameHost.Until(() => GameObject.Find("MailDialogPanel") != null, "received dialog");
                Assert.Equal("勾玉：5個\nコバン：1000個\n", GameObject.Find("ReceiveDetailLabel").GetComponent<UILabel>().text);
                // The received coins land in the user data held by GameDataManager, not only in
                // the dialog's text.
                Assert.Equal(11000, GameDataManager.Instance.User.coin);
                GameObject.Find("MailDialogPanel").GetComponent<MailDialog>().CloseDialogWindow();
                // Closing the dialog fetches the list again; a second list request in the log
                // marks that refresh.
                GameHost.Until(() => host.Requests("/api/mail/list").Length == 2, "list again");
                // Half a second of frames lets the grid rebuild from the empty reply before its
                // children are counted.
                PlayerLoop.RunFor(0.5f);
                Assert.Equal(0, grid.childCount);
                Assert.Single(host.Requests("/api/mail/receive_all"));
                // With no mail left, the private bulk button, read by reflection, is disabled.
                Assert.False(Field<UIButton>(home, "bulkreceiptButton").isEnabled);
            }
        }

        [Fact]
        public void ReceivingOneMailSendsItsIdAndLowersTheBadge()
        {
            using (var host = new GameHost())
            {
                var home = Open<HomeScene>(host, "HomeScene");
                home.OnClickMailButton();
                GameHost.Until(() => GameObject.Find("present_2") != null, "mail list");
                // Tapping one entry sends a single receive request carrying that mail's id.
                GameObject.Find("present_2").GetComponent<PresentItem>().OnClickPresentItme();
                GameHost.Until(() => host.Requests("/api/mail/receive").Length == 1, "receive");
                PlayerLoop.RunFor(0.5f);
                Assert.Equal("{\"mail_id\":2}", host.Requests("/api/mail/receive")[0].Body);
                // The badge is the num label the layout adds under MailButton's icon: two mails
                // listed, one received, leaves 1.
                Assert.Equal("1", GameObject.Find("MailButton").GetComponentInChildren<UILabel>().text);
            }
        }

        /// <summary>Home, then the footer's menu button.</summary>
        static MenuPanelControl Menu(GameHost host)
        {
            Open<HomeScene>(host, "HomeScene");
            GameHost.Click(GameObject.Find("MenuButton"));
            MenuPanelControl menu = null;
            // The lambda assigns menu as it polls, so the panel found is the one returned without
            // a second search.
            GameHost.Until(() => (menu = UnityEngine.Object.FindObjectOfType<MenuPanelControl>()) != null, "menu");
            PlayerLoop.Step();
            return menu;
        }

        [Fact]
        public void AChangedHeroIsSentAndAChosenPieceStyleSaved()
        {
            using (var host = new GameHost())
            {
                var menu = Menu(host);
                menu.OnClickConfigButton();
                PlayerLoop.Step();
                var settings = UnityEngine.Object.FindObjectOfType<Garberex.UI.MenuSettingPopWindow>();
                settings.OnClickHeroSetting();
                settings.OnClickKomaCustomize();
                PlayerLoop.Step();
                var hero = UnityEngine.Object.FindObjectOfType<Garberex.UI.HeroSettingPopWindow>();
                var kohaku = Field<UIButton>(hero, "_kohaku");
                // Adds the hero change handler to the button's onClick, so the simulated click
                // below runs it.
                EventDelegate.Add(kohaku.onClick, hero.OnChangeHeroButton);
                GameHost.Click(kohaku);
                GameHost.Until(() => host.Requests("/api/user/update_sex").Length == 1, "update_sex");
                PlayerLoop.RunFor(0.5f);
                // The body carries sex 2, and after the reply GameDataManager's user holds 2 as
                // well.
                Assert.Equal("{\"sex\":2}", host.Requests("/api/user/update_sex")[0].Body);
                Assert.Equal(2, GameDataManager.Instance.User.sex);
                // Checked with no wait, so choosing style 3 writes komaStyle.dat within the click
                // handler itself.
                UnityEngine.Object.FindObjectOfType<Garberex.UI.KomaCustomizePopWindow>().OnClickKoma_3();
                Assert.Equal(3, PersistentData.Load<Garberex.Connection.Model.Common.UserSetting>("komaStyle.dat").koma_style);
            }
        }

        [Fact]
        public void SettingATitleSendsItAndShowsItInTheHeader()
        {
            using (var host = new GameHost())
            {
                var menu = Menu(host);
                menu.OnClickAchievementButton();
                GameHost.Until(() => GameObject.Find("achievement_2") != null, "achievement list");
                GameHost.Click(GameObject.Find("achievement_2"));
                // An earned title that is not the current one enables the set button.
                Assert.True(Field<UIButton>(menu, "setBtn_dialog").isEnabled);
                menu.DialogSetButton();
                GameHost.Until(() => host.Requests("/api/achievement/set").Length == 1, "achievement set");
                PlayerLoop.RunFor(0.5f);
                Assert.Equal("{\"achievement_id\":2}", host.Requests("/api/achievement/set")[0].Body);
                Assert.Equal(2, GameDataManager.Instance.User.achievement.id);
                // The header label wraps the title name in NGUI colour markup, an RRGGBBAA tag
                // before it and [-] after it.
                Assert.Equal("[FFE410FF]つめの達人[-]", GameObject.Find("Achievement").GetComponent<UILabel>().text);
            }
        }

        [Theory]
        [InlineData(1, true)]
        [InlineData(0, false)]   // the shop not yet released: the footer's button does nothing
        public void TheFootersShopButtonOpensTheShopOnceReleased(int released, bool opens)
        {
            using (var host = new GameHost())
            {
                // Reuses the stub's own home reply and rewrites only released_feature, so the rest
                // of the home data stays as served; the replace takes effect only if the file has
                // exactly this spacing.
                string home = System.IO.File.ReadAllText(System.IO.Path.Combine(GameHost.RepoRoot, "stubs/GameServer/data/api/startup/home.json"));
                host.Reply("api/startup/home", home.Replace("\"released_feature\": 3", "\"released_feature\": " + released));
                Open<HomeScene>(host, "HomeScene");
                PlayerLoop.Step();
                GameHost.Click(GameObject.Find("ShopButton"));
                // Two seconds of frames give a scene load time to finish before the current scene
                // name is compared.
                PlayerLoop.RunFor(2f);
                Assert.Equal(opens, SceneLoader.Instance.currentSceneName == "ShopScene");
            }
        }

        [Theory]
        [InlineData(1)]   // already the current title
        [InlineData(3)]   // not yet earned (status 0)
        public void ATitleThatIsCurrentOrNotEarnedCannotBeSet(int id)
        {
            using (var host = new GameHost())
            {
                var menu = Menu(host);
                menu.OnClickAchievementButton();
                GameHost.Until(() => GameObject.Find("achievement_" + id) != null, "achievement list");
                GameHost.Click(GameObject.Find("achievement_" + id));
                Assert.False(Field<UIButton>(menu, "setBtn_dialog").isEnabled);
            }
        }

        [Theory]
        [InlineData(0, 2)]   // accepted: tap mode
        [InlineData(1, 1)]   // refused: swipe mode stays
        public void TheBattleOperationChangesOnlyWhenTheServerTakesIt(int result, int operation)
        {
            using (var host = new GameHost())
            {
                // Set before boot so the setting request gets the row's result code.
                host.Reply("api/user/update_battle_operation", result, "{}");
                host.Boot();
                // The dialog is created only after login has finished and UserSetting is loaded.
                GameHost.Until(() => host.Requests("/api/startup/login").Length == 1 && GameDataManager.Instance.UserSetting != null, "login");
                var dialog = PlayerLoop.CreateSceneObject("BattleSettingDialog", typeof(Garberex.Battle.UI.BattleSettingDialog)).GetComponent<Garberex.Battle.UI.BattleSettingDialog>();
                PlayerLoop.RunFor(0.5f);
                // This sends battle_operation 2; result 0 stores it, result 1 leaves the earlier 1
                // in UserSetting.
                dialog.onClickSwipe();
                GameHost.Until(() => host.Requests("/api/user/update_battle_operation").Length == 1, "update_battle_operation");
                PlayerLoop.RunFor(0.5f);
                Assert.Equal("{\"battle_operation\":2}", host.Requests("/api/user/update_battle_operation")[0].Body);
                Assert.Equal(operation, GameDataManager.Instance.UserSetting.battle_operation);
            }
        }
    }
}
