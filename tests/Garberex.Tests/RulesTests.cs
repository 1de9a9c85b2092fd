/*
 * Exercises two pieces of game logic away from the UI. One is how PlayerTeamManager orders units
 * against an enemy attribute. The other is how AssetBundleFileInfo reads the stub server's
 * tab-separated bundle list and writes each entry back as the same line.
 */
using System.Collections.Generic;
using System.Linq;
using Garberex.Battle;
using Garberex.Connection.Model.Common;
using Garberex.Const;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using AttrType = Garberex.Const.ConstCommon.AttrType;

namespace Garberex.Tests
{
    public class RulesTests
    {
        static T SceneObject<T>() where T : Component
        {
            return PlayerLoop.CreateSceneObject(typeof(T).Name, typeof(T)).GetComponent<T>();
        }

        static BattleMitamaUnit Unit(AttrType attr)
        {
            var go = new GameObject("Unit");
            // Made inactive before the component is added, so its Awake does not run on this bare
            // object.
            go.SetActive(false);
            var unit = go.AddComponent<PlayerMitamaUnit>();
            // Only the nested mitama attr is set; the member's other fields keep their defaults.
            unit.info = JsonConvert.DeserializeObject<Party.Member>("{\"mitama\":{\"mitama\":{\"attr\":" + (int)attr + "}}}");
            // Every unit has the same HP ratio, 50 of 100, so attribute alone decides the order.
            unit.status = new Garberex.Battle.Model.MitamaUnitStatus { currentHP = 50, maxHP = 100 };
            return unit;
        }

        [Fact]
        public void TheUnitStrongAgainstAnEnemyIsRankedFirstAndTheWeakOneLast()
        {
            using (new GameHost())
            {
                AttrType enemy = AttrType.Sin;
                var team = SceneObject<PlayerTeamManager>();
                PlayerLoop.Step();
                var units = new List<BattleMitamaUnit> { Unit(AttrType.Sin), Unit(AttrType.Gi), Unit(AttrType.Tai) };

                List<BattleMitamaUnit> ranked = team.sortByStrongAttrHighHpRate(units, enemy);

                // With one unit of each attribute, the one strong against Sin ranks first and the
                // one weak against it ranks last.
                Assert.Equal(ConstCommon.StrongAttrType[enemy], ranked[0].attr);
                Assert.Equal(ConstCommon.WeakAttrType[enemy], ranked[2].attr);
            }
        }

        [Fact]
        public void AssetBundleInfoLinesReadAndWriteBack()
        {
            using (var host = new GameHost())
            {
                UnityEngine.Object.DontDestroyOnLoad(PlayerLoop.CreateSceneObject(nameof(AssetBundleManager), typeof(AssetBundleManager)));
                GameHost.Until(() => AssetBundleManager.Instance.isReady, "the asset bundle list");

                List<AssetBundleFileInfo> list = AssetBundleManager.DownloadInfo.downloadList;
                // Each entry written back must equal the server's info line at the same position.
                Assert.Equal(host.Server.InfoTsv().Split('\n'), list.Select(i => i.toTSV()));
                Assert.Equal(list.Sum(i => i.fileSize), AssetBundleManager.DownloadInfo.calcDownloadingBytes());
                AssetBundleFileInfo kifu = AssetBundleFileInfo.CreateFromTSV("kifu.unity3d\t4294967295\t12345\t0a1b");
                // crc is unsigned; 4294967295 is the largest uint value.
                Assert.Equal(("kifu.unity3d", 4294967295u, 12345L, "0a1b"), (kifu.bundleName, kifu.crc, kifu.fileSize, kifu.hash));
                // A line with three fields instead of four yields null.
                Assert.Null(AssetBundleFileInfo.CreateFromTSV("kifu.unity3d\t1\t2"));
            }
        }
    }
}
