using System.Linq;
using Garberex.Data.User;
using Garberex.Scene;
using Garberex.Scene.Title;
using Garberex.UI;
using Garberex.Utility;
using UnityEngine;
using Xunit;

namespace Garberex.Tests
{
    public class TitleTests
    {
        static T Find<T>(string what) where T : Object
        {
            GameHost.Until(() => Object.FindObjectOfType<T>() != null, what);
            return Object.FindObjectOfType<T>();
        }

        static void Tap(Component dialog, string button) { GameHost.Click(dialog.transform.Find(button)); }

        static string Label(Component owner, string field) { return owner.transform.Find(field).GetComponent<UILabel>().text; }

        static void Start(TitleScene title)
        {
            title.OnClickButton(new GameObject("StartButton", typeof(BoxCollider)));
        }

        [Fact]
        public void FirstStartRegistersLogsInPassesTheGatesAndReachesHome()
        {
            using (var host = new GameHost())
            {
                host.Boot();
                var title = GameHost.UntilScene<TitleScene>();
                GameHost.Until(() => Label(title, "_FriendCodeLabel") == "ID: 100100100", "title labels");
                Assert.StartsWith("Version: ", Label(title, "_VersionLabel"));
                UserData saved = PersistentData.Load<UserData>(UserData.SAVE_FILENAME);
                Assert.Equal(1001, saved.id);
                Assert.Equal("stand-in-user-token-1001", saved.token);
                Assert.Contains("\"user_id\":1001", host.Requests("/api/startup/login")[0].Body);

                Start(title);
                var terms = Find<RegulationDialog>("terms");
                Tap(terms, "_RegulationButton");
                Find<WebViewPopWindow>("terms page").OnClickCloseButton();
                GameHost.Until(() => Object.FindObjectOfType<WebViewPopWindow>() == null, "terms page closed");
                Tap(terms, "_SubmitButton");
                var birthday = Find<BirthdayDialog>("birthday");
                birthday.transform.Find("inputYear").GetComponent<UILabel>().text = "2000";
                birthday.transform.Find("inputMonth").GetComponent<UILabel>().text = "4";
                birthday.transform.Find("inputDay").GetComponent<UILabel>().text = "1";
                Tap(birthday, "_SubmitButton");
                Tap(Find<AssetDownloadDialog>("download"), "_SubmitButton");
                Find<AssetDownloadProgressDialog>("progress");
                Tap(Find<SimpleYesNoDialog>("download finished"), "_SubmitButton");
                GameHost.UntilScene<HomeScene>();
                Assert.Contains("\"year\":2000", host.Requests("/api/user/update_birthday")[0].Body);
                saved = PersistentData.Load<UserData>(UserData.SAVE_FILENAME);
                Assert.True(saved.isReadedRegulation && saved.isSetBirthday);
            }
        }
    }
}
