/*
 * Boots the game through a fresh GameHost in each test and walks the title flow: login on boot,
 * the terms, birthday and asset download dialogs, moving an account to a new device, the version
 * check, error alerts and retries, and the home scene's header and feature gating. Dialogs are
 * found by polling FindObjectOfType and their buttons by child name. Title buttons are pressed by
 * passing a new GameObject named after the button to OnClickButton. Tests that reach HomeScene
 * hook HomeLayout on sceneLoaded and remove it in finally, so the static handler never carries
 * into later tests. Replies and saved data are set before Title boots.
 */
using System.IO;
using Garberex.Data.User;
using Garberex.Panel;
using Garberex.Scene;
using Garberex.Scene.Title;
using Garberex.UI;
using Garberex.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Garberex.Tests
{
    public class TitleTests
    {
        /// <summary>
        /// Polls until an object of T exists, then looks it up again to return it.
        /// </summary>
        static T Find<T>(string what) where T : Object
        {
            GameHost.Until(() => Object.FindObjectOfType<T>() != null, what);
            return Object.FindObjectOfType<T>();
        }

        /// <summary>
        /// Transform.Find with a plain name searches only direct children; a path with '/' reaches
        /// deeper, as the home checks use.
        /// </summary>
        static void Tap(Component dialog, string button) { GameHost.Click(dialog.transform.Find(button)); }

        /// <summary>
        /// Throws when no child has the name or the child has no UILabel.
        /// </summary>
        static UILabel Label(Component owner, string name) { return owner.transform.Find(name).GetComponent<UILabel>(); }

        /// <summary>Boots to the title and waits until it shows its labels after login.</summary>
        static TitleScene Title(GameHost host)
        {
            host.Boot();
            var title = GameHost.UntilScene<TitleScene>();
            // A non-empty version label marks that login has finished and the labels are filled
            // in.
            GameHost.Until(() => Label(title, "_VersionLabel").text != "", "title labels");
            return title;
        }

        static void Press(TitleScene title, string button)
        {
            // Only a name and a BoxCollider are given, so the press is told apart by the object's
            // name alone.
            title.OnClickButton(new GameObject(button, typeof(BoxCollider)));
        }

        /// <summary>The parts of the home scene's layout that it looks up by name (the scene file isn't here).</summary>
        static void HomeLayout(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
        {
            // Other scenes pass through untouched. The layout builds Header with three labels and
            // Footer with three buttons, renames two existing children to the names the scene
            // uses, and adds Mail and Difficult buttons that each hold an icon sprite with a count
            // label, matching the path MailButton/icon/count checked later.
            if (scene.name != "HomeScene") return;
            Transform root = GameObject.Find("HomeScene").transform;
            var header = new GameObject("Header");
            header.transform.parent = root;
            foreach (string name in new[] { "UserName", "Magatama", "Koban" }) new GameObject(name, typeof(UILabel)).transform.parent = header.transform;
            // The control is added only after its labels are parented, so whatever it looks up as
            // it is added finds them.
            header.AddComponent<HeaderPanelControl>();
            var footer = new GameObject("Footer");
            footer.transform.parent = root;
            foreach (string name in new[] { "ShopButton", "MitamaButton", "ExpenditionButton" }) new GameObject(name, typeof(UIButton)).transform.parent = footer.transform;
            footer.AddComponent<FooterPanelControl>();
            // root.Find returns null when the child is absent, and setting the name then throws.
            root.Find("loginBonusLogo").name = "LoginBonusLogo";
            root.Find("eventBannerImage").name = "bannerImage";
            foreach (string name in new[] { "MailButton", "DifficultButton" })
            {
                var icon = new GameObject("icon", typeof(UISprite));
                icon.transform.parent = new GameObject(name).transform;
                icon.transform.parent.parent = root;
                new GameObject("count", typeof(UILabel)).transform.parent = icon.transform;
            }
        }

        static void Reloaded(TitleScene old)
        {
            // Waits for a TitleScene instance other than the old one, then for that scene to be
            // ready.
            GameHost.Until(() => Object.FindObjectOfType<TitleScene>() != old, "title reloaded");
            GameHost.UntilScene<TitleScene>();
        }

        /// <summary>A saved player who has agreed to the terms, so Start goes to the birthday gate.</summary>
        static void TermsRead() { PersistentData.Save(new UserData { isReadedRegulation = true }, UserData.SAVE_FILENAME); }

        [Fact]
        public void FirstStartRegistersPassesTermsBirthdayAndDownloadAndReachesHome()
        {
            using (var host = new GameHost())
            {
                SceneManager.sceneLoaded += HomeLayout;
                try
                {
                    var title = Title(host);
                    // The friend code and version are shown once login has finished at boot.
                    Assert.Equal("ID: 100100100", Label(title, "_FriendCodeLabel").text);
                    Assert.Equal("Version: 1.0.0", Label(title, "_VersionLabel").text);
                    UserData saved = PersistentData.Load<UserData>(UserData.SAVE_FILENAME);
                    Assert.Equal(1001, saved.id);
                    Assert.Equal("stand-in-user-token-1001", saved.token);
                    // Login sends the id of the user saved by the first start.
                    Assert.Contains("\"user_id\":1001", host.Requests("/api/startup/login")[0].Body);

                    Press(title, "StartButton");
                    var terms = Find<RegulationDialog>("terms");
                    Tap(terms, "_RegulationButton");
                    Find<WebViewPopWindow>("terms page").OnClickCloseButton();
                    GameHost.Until(() => Object.FindObjectOfType<WebViewPopWindow>() == null, "terms page closed");
                    Tap(terms, "_SubmitButton");
                    var birthday = Find<BirthdayDialog>("birthday");
                    Label(birthday, "inputYear").text = "2000";
                    Label(birthday, "inputMonth").text = "4";
                    Label(birthday, "inputDay").text = "1";
                    Tap(birthday, "_SubmitButton");
                    Tap(Find<AssetDownloadDialog>("download"), "_SubmitButton");
                    Find<AssetDownloadProgressDialog>("progress");
                    Tap(Find<SimpleYesNoDialog>("download finished"), "_SubmitButton");
                    GameHost.UntilScene<HomeScene>();
                    // The birthday typed into the labels is sent as numbers.
                    Assert.Contains("{\"year\":2000,\"month\":4,\"day\":1}", host.Requests("/api/user/update_birthday")[0].Body);
                    saved = PersistentData.Load<UserData>(UserData.SAVE_FILENAME);
                    Assert.True(saved.isReadedRegulation && saved.isSetBirthday);
                    // After the download finishes, no further download is required.
                    Assert.False(AssetBundleManager.DownloadInfo.isRequiredToDownload);
                }
                finally { SceneManager.sceneLoaded -= HomeLayout; }
            }
        }

        [Fact]
        public void TransferOnTheNewDeviceWritesTheNewCredentialsAndReloadsTheTitle()
        {
            using (var host = new GameHost())
            {
                var title = Title(host);
                Press(title, "Button4");
                var pop = Find<TransferPopWindow>("transfer window");
                // The email is typed with spaces around it; the token request checked below holds
                // it trimmed.
                pop.transform.Find("_inputTransferMail").GetComponent<UIInput>().value = " player@mail.example ";
                pop.OnClickTransferExec();
                GameHost.Until(() => host.Requests("/api/transfer/token").Length == 1, "token request");
                pop.transform.Find("_inputTransferCode").GetComponent<UIInput>().value = "T0KEN";
                pop.OnSubmitToken();
                Reloaded(title);
                // A second login follows the reload, now as the moved player.
                GameHost.Until(() => host.Requests("/api/startup/login").Length == 2, "login as the transferred player");
                Assert.Equal("{\"email\":\"player@mail.example\"}", host.Requests("/api/transfer/token")[0].Body);
                Assert.Equal("{\"token\":\"T0KEN\"}", host.Requests("/api/transfer/exec")[0].Body);
                UserData saved = PersistentData.Load<UserData>(UserData.SAVE_FILENAME);
                // The saved player is replaced by the one from the transfer reply.
                Assert.Equal(2002, saved.id);
                Assert.Equal("stand-in-user-token-2002", saved.token);
                Assert.True(saved.isSetBirthday);
                Assert.Contains("\"user_id\":2002", host.Requests("/api/startup/login")[1].Body);
            }
        }

        [Fact]
        public void HomeShowsTheHomeReplysUserDataAndGatesFeatures()
        {
            using (var host = new GameHost())
            {
                string home = File.ReadAllText(Path.Combine(host.DataDir, "api/startup/home.json"));
                // Every "10000" in the home reply becomes 1234567, shown as 1,234,567 in the koban
                // label. With released_feature 2 the Mitama button is enabled and the expedition
                // button is not, and the login bonus entry adds a message for day 2.
                host.Reply("api/startup/home", home.Replace("10000", "1234567").Replace("\"released_feature\": 3", "\"released_feature\": 2")
                    .Replace("\"consective_days\": []", "\"consective_days\": [{\"today\":{\"days\":2,\"message\":\"2日目まる\"},\"list\":[{\"days\":1},{\"days\":2}]}]"));
                SceneManager.sceneLoaded += HomeLayout;
                try
                {
                    Title(host);
                    // isFirstAppear is set so the login bonus panel shows on this entry.
                    SceneLoader.Instance.loadScene("HomeScene", new HomeScene.SceneParam { isFirstAppear = true });
                    var scene = GameHost.UntilScene<HomeScene>();
                    GameHost.Until(() => scene.isReady, "home ready");
                    Assert.Equal("プレイヤー", Label(scene, "Header/UserName").text);
                    Assert.Equal("1,234,567", Label(scene, "Header/Koban").text);
                    Assert.Equal("50", Label(scene, "Header/Magatama").text);
                    Assert.Equal("2", Label(scene, "MailButton/icon/count").text);
                    Assert.Equal(10, scene.HomeCharaID);
                    Assert.True(scene.transform.Find("Footer/MitamaButton").GetComponent<UIButton>().enabled);
                    Assert.False(scene.transform.Find("Footer/ExpenditionButton").GetComponent<UIButton>().enabled);
                    GameHost.Until(() => Label(scene, "loginBonusPanel/_TokinmaruMessage").text == "2日目まる", "login bonus");
                }
                finally { SceneManager.sceneLoaded -= HomeLayout; }
            }
        }

        [Fact]
        public void InvalidVersionSkipsLoginAndStartTakesTheStorePath()
        {
            using (var host = new GameHost())
            {
                host.Reply("api/system/version", 0, "{\"is_valid\":false,\"is_apply\":false,\"store_url\":\"http://store.example/\"}");
                var title = Title(host);
                // The friend code stays empty because an invalid version skips login.
                Assert.Equal("", Label(title, "_FriendCodeLabel").text);
                Press(title, "StartButton");
                Tap(Find<SimpleYesNoDialog>("version alert"), "_SubmitButton");
                Reloaded(title);
                // Start opens the store dialog and reloads the title, with no login and no terms
                // dialog.
                Assert.Empty(host.Requests("/api/startup/login"));
                Assert.Null(Object.FindObjectOfType<RegulationDialog>());
            }
        }

        [Fact]
        public void RefusedBirthdayShowsTheErrorAndAsksAgain()
        {
            using (var host = new GameHost())
            {
                TermsRead();
                // Result 1 marks the date as refused.
                host.Reply("api/user/update_birthday", 1, "{}");
                Press(Title(host), "StartButton");
                var first = Find<BirthdayDialog>("birthday");
                Tap(first, "_SubmitButton");
                Tap(Find<SimpleYesNoDialog>("invalid date"), "_SubmitButton");
                // A new BirthdayDialog instance, not the first one, shows the question is asked
                // again.
                GameHost.Until(() => Object.FindObjectOfType<BirthdayDialog>() != null && Object.FindObjectOfType<BirthdayDialog>() != first, "birthday asked again");
                Assert.Single(host.Requests("/api/user/update_birthday"));
                // The birthday isn't recorded as set after the refusal.
                Assert.False(PersistentData.Load<UserData>(UserData.SAVE_FILENAME).isSetBirthday);
            }
        }

        [Theory]
        [InlineData(2)]
        [InlineData(500)]
        public void ErrorResultShowsTheAlertAndReturnsToTheTitle(int result)
        {
            using (var host = new GameHost())
            {
                TermsRead();
                host.Reply("api/user/update_birthday", result, "{}");
                var title = Title(host);
                Press(title, "StartButton");
                Tap(Find<BirthdayDialog>("birthday"), "_SubmitButton");
                var alert = Find<ConnectionCommonDialog>("alert");
                // For result 500 the alert reads "エラーコード：500" followed by a new line and "alert
                // 500".
                Assert.Equal("エラーコード：" + result + "\nalert " + result, Label(alert, "_errorMsg").text);
                GameHost.Click(alert.okButton);
                Reloaded(title);
            }
        }

        [Theory]
        [InlineData("TitleScene")]
        [InlineData("HomeScene")]
        public void NetworkErrorOffersARetryExceptOnTheTitle(string scene)
        {
            using (var host = new GameHost())
            {
                TermsRead();
                SceneManager.sceneLoaded += HomeLayout;
                try
                {
                    var title = Title(host);
                    // Port 1 on the loopback address accepts no connection, so the next request
                    // fails with a network error.
                    Garberex.Const.ConstConfig.API_SERVER_BASE_URL = "http://127.0.0.1:1";
                    if (scene == "TitleScene")
                    {
                        Press(title, "StartButton");
                        Tap(Find<BirthdayDialog>("birthday"), "_SubmitButton");
                    }
                    else SceneLoader.Instance.loadScene("HomeScene");
                    var dialog = Find<ConnectionCommonDialog>("retry dialog");
                    // The real server address is restored before the retry is tapped, so the retry
                    // can reach the host.
                    Garberex.Const.ConstConfig.API_SERVER_BASE_URL = host.Server.BaseUrl;
                    GameHost.Click(dialog.yesButton);
                    if (scene == "TitleScene")
                    {
                        Reloaded(title);
                        // No birthday request was recorded: the first never reached the server,
                        // and on the title the retry reloads instead of resending.
                        Assert.Empty(host.Requests("/api/user/update_birthday"));
                    }
                    else
                    {
                        var home = GameHost.UntilScene<HomeScene>();
                        GameHost.Until(() => home.isReady, "home ready after the retry");
                        // Only one home request was recorded, since the failed one never reached
                        // the server.
                        Assert.Single(host.Requests("/api/startup/home"));
                    }
                }
                finally { SceneManager.sceneLoaded -= HomeLayout; }
            }
        }
    }
}
