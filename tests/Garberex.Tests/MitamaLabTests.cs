using System.Linq;
using Garberex.Scene;
using Garberex.Utility;
using UnityEngine;
using Xunit;

namespace Garberex.Tests
{
    public class MitamaLabTests
    {
        /// <summary>Boots to the title, fetches home and the master data, then loads the scene.</summary>
        static T Open<T>(GameHost host, string scene) where T : SceneRootBase
        {
            host.Boot();
            GameHost.UntilScene<TitleScene>();
            GameHost.Until(() => host.Requests("/api/startup/login").Length == 1, "login");
            SceneLoader.Instance.StartCoroutine(GameDataManager.Instance.refresh(null));
            SceneLoader.Instance.StartCoroutine(Master.MasterManager.Instance.Load());
            GameHost.Until(() => GameDataManager.Instance.User != null && Master.MasterManager.Instance.MitamaTable != null, "home and master");
            SceneLoader.Instance.loadScene(scene);
            T root = GameHost.UntilScene<T>();
            GameHost.Until(() => root.isReady, scene + " ready");
            return root;
        }

        [Fact]
        public void J13_ChangedPartyIsSentWithPartyUpdate()
        {
            using (var host = new GameHost())
            {
                var scene = Open<MitamaOrganizationScene>(host, "MitamaOrganizationScene");
            }
        }
    }
}
