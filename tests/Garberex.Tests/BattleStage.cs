/*
 * Hooks SceneManager.sceneLoaded for as long as the object lives and builds, on each load, what a
 * scene needs but does not have. For BattleScene it makes any missing managers, four player units
 * under the team, an inactive enemy template pooled four times, and label arrays for the board
 * tiles. It writes these into private fields by reflection. QuestResultScene gets its two view
 * prefabs, and any other additively loaded scene gets a camera under a rig. Deepen runs the
 * engine's placeholder filler once more over every component it touches.
 */
using System.Linq;
using System.Reflection;
using Garberex.Battle;
using Garberex.Battle.Onboard;
using Garberex.Scene;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Garberex.Tests
{
    /// <summary>
    /// Stands in for the battle scene file and the stage scene file, which aren't shipped: when
    /// BattleScene loads (root made, before its Start), makes the scene's managers that no root field
    /// holds and wires the board's automation to the board; when the stage scene loads, makes its
    /// BattleStageCamera (under a rig, as the stage holds it).
    /// </summary>
    internal class BattleStage : System.IDisposable
    {
        /// <summary>
        /// Each type is made only when FindObjectOfType finds none, so a manager already in the
        /// scene is not duplicated.
        /// </summary>
        static readonly System.Type[] Managers = {
            typeof(Garberex.Battle.UI.BattleUIManager), typeof(Garberex.Battle.Effect.BattleEffectManager),
            typeof(BattleVoiceManager), typeof(BattleBgmManager), typeof(Garberex.Battle.UI.BattleItemCounter),
            typeof(SpecialAttackManager), typeof(UrawazaManager), typeof(BattleConfig), typeof(Garberex.Battle.UI.RoundIndicator),
            typeof(Garberex.Battle.Effect.DamageLabelManager), typeof(BoardTilesManager) };

        /// <summary>
        /// Looked up once, by reflection, as a static non-public method on a non-public type in the
        /// assembly that defines GameObject; it is called with a component and an int.
        /// </summary>
        static readonly MethodInfo Fill = typeof(GameObject).Assembly.GetType("UnityEngine.Placeholders").GetMethod("Fill", BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>The scene file's deeper layout: one more pass of the engine's placeholders over every component under go.</summary>
        static void Deepen(GameObject go)
        {
            // The true argument includes inactive children, which the inactive enemy template
            // needs. Transforms are skipped, and 0 is passed as the int as it stands.
            foreach (var c in go.GetComponentsInChildren<Component>(true)) if (!(c is Transform)) Fill.Invoke(null, new object[] { c, 0 });
        }

        static void Set(object o, string field, object value)
        {
            // Walks up the base types because GetField with DeclaredOnly does not see a private
            // field declared on a base class. The first match, nearest the runtime type, wins. If
            // no type declares the name, nothing is set and no error is raised.
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(o, value); return; }
            }
        }

        /// <summary>
        /// sceneLoaded is static, so the handler stays subscribed until Dispose; the tests wrap
        /// this in using so it is removed even when an assertion throws.
        /// </summary>
        public BattleStage() { SceneManager.sceneLoaded += OnLoaded; }
        public void Dispose() { SceneManager.sceneLoaded -= OnLoaded; }

        static void OnLoaded(UnityEngine.SceneManagement.Scene s, LoadSceneMode mode)
        {
            if (s.name == "BattleScene")
            {
                // Each new manager is deepened at once, so its fields are filled before
                // BattleScene's own Start runs.
                foreach (var t in Managers) if (Object.FindObjectOfType(t) == null) Deepen(PlayerLoop.CreateSceneObject(t.Name, t));
                var scene = Object.FindObjectOfType<BattleScene>();
                Deepen(scene.gameObject);
                var board = scene.virtualBoard;
                // The automation's board field gets the very board that holds the automation, so
                // each refers to the other.
                Set(board.automation, "virtualBoard", board);
                var team = PlayerTeamManager.Instance;
                // Range(1, 4) yields 1 to 4, so the units are PlayerMitamaUnit1 to
                // PlayerMitamaUnit4.
                var units = Enumerable.Range(1, 4).Select(i => PlayerLoop.CreateSceneObject("PlayerMitamaUnit" + i, typeof(PlayerMitamaUnit))).ToArray();
                foreach (var u in units)
                {
                    // The unit is parented under the team before it is deepened, so it is filled
                    // in its final place.
                    u.transform.parent = team.transform;
                    Deepen(u);
                    // Each unit gets its own buff icon controller, made as a separate scene
                    // object.
                    u.GetComponent<PlayerMitamaUnit>().buffIconsCtrl = PlayerLoop.CreateSceneObject("BuffIcons", typeof(PlayerBuffIconsCtrl)).GetComponent<PlayerBuffIconsCtrl>();
                }
                var enemy = new GameObject("EnemyUnit");
                // The object is inactive before its component is added; it is only the template
                // the enemy pool below copies from.
                enemy.SetActive(false);
                enemy.AddComponent<EnemyMitamaUnit>().buffIconsCtrl = PlayerLoop.CreateSceneObject("BuffIcons", typeof(EnemyBuffIconsCtrl)).GetComponent<EnemyBuffIconsCtrl>();
                // Parenting the icons under the enemy lets the Deepen call below reach them as
                // well.
                enemy.GetComponent<EnemyMitamaUnit>().buffIconsCtrl.transform.parent = enemy.transform;
                Deepen(enemy);
                Set(Object.FindObjectOfType<EnemyTeamManager>(), "enemyPool", new GameObjectPool<EnemyMitamaUnit>(enemy, 4));
                var tiles = Object.FindObjectOfType<BoardTilesManager>();
                // Five column labels and four row labels, each on its own new object.
                Set(tiles, "colLabelArray", Enumerable.Range(0, 5).Select(i => new GameObject("col").AddComponent<UILabel>()).ToArray());
                Set(tiles, "rowLabelArray", Enumerable.Range(0, 4).Select(i => new GameObject("row").AddComponent<UILabel>()).ToArray());
                var array = units.Select(u => u.GetComponent<PlayerMitamaUnit>()).ToArray();
                Set(team, "playerMitamaUnitArray", array);
                // The auto-property mitamaUnitArray stores its value in this field, so the
                // property returns the same array as playerMitamaUnitArray.
                Set(team, "<mitamaUnitArray>k__BackingField", array);
            }
            else if (s.name == "QuestResultScene")
            {
                var pay = Resources.Load<GameObject>("ViewPayItem");
                Deepen(pay.GetComponent<Garberex.Scene.QuestResult.ViewPayItem>().gameObject);
                var friend = Resources.Load<GameObject>("FriendRequest");
                Deepen(friend.GetComponent<Garberex.Scene.QuestResult.FriendRequest>().gameObject);
                // The list order is the pay item view first, then the friend request view.
                Set(Object.FindObjectOfType<QuestResultScene>(), "_ViewPrefabList", new System.Collections.Generic.List<GameObject> { pay, friend });
            }
            else if (mode == LoadSceneMode.Additive)
            {
                // Any other scene loaded additively is treated as the stage; the camera object
                // carries both Camera and BattleStageCamera.
                var cam = PlayerLoop.CreateSceneObject("BattleStageCamera", typeof(Camera), typeof(BattleStageCamera));
                cam.transform.parent = new GameObject("CameraRig").transform;
                // The rig is placed under the object found by the scene's name, which is the
                // scene's root object.
                cam.transform.parent.parent = GameObject.Find(s.name).transform;
            }
        }
    }
}
