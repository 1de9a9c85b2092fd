using System.Linq;
using Garberex.Data.User;
using Garberex.Scene;
using Garberex.Utility;
using UnityEngine;
using Xunit;

namespace Garberex.Tests
{
    public class TitleTests
    {
        [Fact]
        public void FirstStartRegistersSavesUserDataAndLogsIn()
        {
            using (var host = new GameHost())
            {
                host.Boot();
                var title = GameHost.UntilScene<TitleScene>();
                GameHost.Until(() => host.Requests("/api/startup/login").Length == 1, "login");
                UserData saved = PersistentData.Load<UserData>(UserData.SAVE_FILENAME);
                Assert.Equal(1001, saved.id);
                Assert.Equal("stand-in-user-token-1001", saved.token);
                Assert.Contains("\"user_id\":1001", host.Requests("/api/startup/login")[0].Body);
            }
        }
    }
}
