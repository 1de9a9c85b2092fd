using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garberex.Battle;
using Garberex.Battle.Onboard;
using Garberex.Connection.Model.Common;
using Garberex.Const;
using Garberex.Data.Battle;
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

        [Fact]
        public void AGotePieceMovesDownTheBoardAndLeavesTheSharedTableAsItIs()
        {
            using (new GameHost())
            {
                string file = Path.Combine(PlayerLoop.DataPath, "bundle", "kifu.unity3d", "kifu_00002.json");
                Kifu kifu = JsonConvert.DeserializeObject<Kifu>(File.ReadAllText(file));
                var board = SceneObject<VirtualBoard>();
                board.komaMovementArray = KomaMovementManager.Instance.komaMovementArray;
                board.viewRect = new GridRect(kifu.focus.x + 1 - 5, kifu.focus.y + 1 - 4, 5, 4); // as init sets it (init also needs the scene's tile labels)
                foreach (KomaInfo info in kifu.komas.Where(k => !k.mochigoma))
                {
                    var go = new GameObject("Koma");
                    go.SetActive(false); // only the info is read here, no Awake
                    go.AddComponent<Koma>().info = info;
                    board.boardMatrix[info.position.x, info.position.y] = go.GetComponent<Koma>();
                }
                Koma fu = board.boardMatrix[7, 7]; // gote FU, the gote OU behind it at (8, 8)

                Assert.Equal(new[] { new GridPosition(7, 6) }, board.calcMovableGridPosList(fu));
                Assert.Equal(new[] { new GridPosition(7, 6) }, board.calcMovableGridPosList(fu));
                Assert.Equal(new GridPosition(0, 1), KomaMovementManager.Instance.komaMovementArray[(int)KomaType.FU].step_directions.Single());
                fu.info.sente = true;
                Assert.Equal(new[] { new GridPosition(7, 8) }, board.calcMovableGridPosList(fu));
                // the gote OU: blocked by its own FU at (8, 7), takes the now-sente FU
                Assert.Equal(new[] { new GridPosition(7, 8), new GridPosition(7, 7) }, board.calcMovableGridPosList(board.boardMatrix[8, 8]));
            }
        }

        static BattleMitamaUnit Unit(AttrType attr)
        {
            var go = new GameObject("Unit");
            go.SetActive(false);
            var unit = go.AddComponent<PlayerMitamaUnit>();
            unit.info = JsonConvert.DeserializeObject<Party.Member>("{\"mitama\":{\"mitama\":{\"attr\":" + (int)attr + "}}}");
            unit.status = new Garberex.Battle.Model.MitamaUnitStatus { currentHP = 50, maxHP = 100 };
            return unit;
        }

        [Theory]
        [InlineData(AttrType.Sin)]
        [InlineData(AttrType.Gi)]
        [InlineData(AttrType.Tai)]
        public void TheUnitRankedStrongAgainstAnEnemyHasTheBetterMatchupInTheDamage(AttrType enemy)
        {
            using (new GameHost())
            {
                var attack = SceneObject<AttackManager>();
                var team = SceneObject<PlayerTeamManager>();
                PlayerLoop.Step();
                var units = new List<BattleMitamaUnit> { Unit(AttrType.Sin), Unit(AttrType.Gi), Unit(AttrType.Tai) };

                List<BattleMitamaUnit> ranked = team.sortByStrongAttrHighHpRate(units, enemy);

                Assert.Equal(ConstCommon.StrongAttrType[enemy], ranked[0].attr);
                Assert.Equal(ConstCommon.WeakAttrType[enemy], ranked[2].attr);
                Assert.Equal(new[] { 1.3f, 1f, 0.7f }, ranked.Select(u => attack.getAttrDamageMultiplier(u.attr, enemy)));
                Assert.Equal(new[] { 0.7f, 1f, 1.3f }, ranked.Select(u => attack.getAttrDamageMultiplier(enemy, u.attr)));
                Assert.Equal(1f, attack.getAttrDamageMultiplier(AttrType.None, enemy));
                Assert.Equal(1f, attack.getAttrDamageMultiplier(enemy, AttrType.All));
            }
        }

        [Fact]
        public void AShippedKifuLoadsFromItsAssetBundle()
        {
            using (new GameHost())
            {
                UnityEngine.Object.DontDestroyOnLoad(PlayerLoop.CreateSceneObject(nameof(AssetBundleManager), typeof(AssetBundleManager)));
                var kifuManager = SceneObject<KifuManager>();
                kifuManager.StartCoroutine(kifuManager.initCR(KifuManager.KifuDataType.Normal));
                GameHost.Until(() => kifuManager.isReady, "the kifu index");
                Kifu kifu = null;
                kifuManager.StartCoroutine(kifuManager.loadSpecificKifuCR(0, k => kifu = k));
                GameHost.Until(() => kifu != null, "kifu 0");

                Assert.Equal(3, kifuManager.kifuCount);
                Assert.Equal(new GridPosition(6, 8), kifu.focus);
                Assert.Equal(new[] { KomaType.OU, KomaType.FU, KomaType.KIN }, kifu.komas.Select(k => k.koma_type));
                Assert.Equal(new[] { false, true, true }, kifu.komas.Select(k => k.sente));
                Assert.True(kifu.komas[2].mochigoma);
                Answer answer = kifu.answers.Single();
                Assert.Equal((3, new GridPosition(4, 7), false), (answer.koma_id, answer.position, answer.nari));
                Assert.Contains(answer.position, answer.choicePositions);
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
                Assert.Equal(host.Server.InfoTsv().Split('\n'), list.Select(i => i.toTSV()));
                Assert.Equal(list.Sum(i => i.fileSize), AssetBundleManager.DownloadInfo.calcDownloadingBytes());
                AssetBundleFileInfo kifu = AssetBundleFileInfo.CreateFromTSV("kifu.unity3d\t4294967295\t12345\t0a1b");
                Assert.Equal(("kifu.unity3d", 4294967295u, 12345L, "0a1b"), (kifu.bundleName, kifu.crc, kifu.fileSize, kifu.hash));
                Assert.Null(AssetBundleFileInfo.CreateFromTSV("kifu.unity3d\t1\t2"));
            }
        }
    }
}
