/*
 * Checks what the plug-in does when a scene is entered: registering the co-op guidebook prefab
 * under an item ID, adding its localized texts, rebinding its parts to the game's shaders and, for
 * the master client in a level, placing a single spawner at the crashed plane. Helpers read the
 * prefab through AssetLoader, point every material at a blank shader so any later rebinding can be
 * seen, and capture console output around a call. Other tests cover the prefab pool, the book's
 * render texture on enable, two console commands with their failure messages and some public
 * helpers. Each test begins with Host.EnterLevel, and statics a test changes are put back in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zorro.Core;
using Zorro.Core.CLI;
using Object = UnityEngine.Object;

namespace coopPlus.Tests
{
    public class GuidebookConsoleTests
    {
        /// <summary>
        /// The spawner is found by this exact name, and the two keys index LocalizedText.mainTable.
        /// </summary>
        private const string SpawnerName = "Guidebook_coop_Spawner", NameKey = "NAME_COOP GUIDEBOOK", DescKey = "DESC_COOP GUIDEBOOK";

        /// <summary>
        /// Reading Host.Plugin first makes the Lazy load the plug-in before the asset is asked for.
        /// A failed lookup gives null, so callers fail with a null dereference rather than an
        /// assertion.
        /// </summary>
        private static GameObject Book => Host.Plugin != null && AssetLoader.TryGetAsset(AssetLoader.GUIDEBOOK_COOP_KEY, out GameObject book) ? book : null;
        /// <summary>
        /// This is the database's live dictionary, so entries a test writes stay for later tests
        /// unless removed.
        /// </summary>
        private static Dictionary<ushort, Item> Lookup => SingletonAsset<ItemDatabase>.Instance.itemLookup;
        private static Dictionary<string, List<string>> Texts => LocalizedText.mainTable;

        // Each rebound part of the placeholder and the game's shader it should end with.
        private static readonly (string path, string shader)[] Rebinds =
        {
            ("Book/Guidebook/Covers", "W/Peak_Standard"), ("Hand_R/Hand", "W/Character"),
            ("Book/Guidebook/Armature/Left/Previous/Pivot/Page0", "W/Peak_Guidebook"),
            ("Particles/VFX_Smoke", "SmokeParticle"), ("Book/Canvas/Pages/Seam", "UI/Procedural UI Image"),
        };

        /// <summary>
        /// Finds the part by path under the prefab root and prefers a UI Graphic's material over a
        /// Renderer's first shared material. A path that is not there throws.
        /// </summary>
        private static Shader ShaderAt(string path)
        {
            Transform part = Book.transform.Find(path);
            return (part.GetComponent<Graphic>()?.material ?? part.GetComponent<Renderer>().sharedMaterial).shader;
        }

        // The bundle's materials as loaded, before any rebinding.
        private static void BlankMaterials()
        {
            // The true argument includes inactive children. Shared materials belong to the loaded
            // asset, so the blank shader stays until something rebinds it.
            foreach (var r in Book.GetComponentsInChildren<Renderer>(true)) foreach (var m in r.sharedMaterials) m.shader = Shader.FromBundle("Hidden/Blank");
            foreach (var g in Book.GetComponentsInChildren<Graphic>(true)) g.material.shader = Shader.FromBundle("Hidden/Blank");
        }

        /// <summary>
        /// True only when every listed part has its expected shader, so a single unbound part makes
        /// it false; the tests assert both outcomes.
        /// </summary>
        private static bool Rebound() => Rebinds.All(r => ShaderAt(r.path) == Shader.Find(r.shader));

        private static string Logged(Action act)
        {
            TextWriter was = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            // The finally puts Console.Out back even when the action throws, such as a failed
            // assertion inside it, so later output is not swallowed.
            try { act(); } finally { Console.SetOut(was); }
            return log.ToString();
        }

        [Fact]
        public void MasterEnteringLevel1RegistersRebindsAndSpawnsTheGuidebookOnce()
        {
            // Blanking before the level is entered means a true Rebound below can only come from
            // entering the level.
            BlankMaterials();
            Host.EnterLevel();

            Item item = Book.GetComponent<Item>();
            Assert.Equal(300, item.itemID);
            // Assert.Same requires the lookup to hold the prefab's own Item, not a copy.
            Assert.Same(item, Lookup[300]);
            Assert.Equal(Enumerable.Repeat("COOP GUIDEBOOK", 14), Texts[NameKey]);
            Assert.Equal(Enumerable.Repeat("A guidebook shared between friends.", 14), Texts[DescKey]);
            Assert.True(Rebound());

            // Single throws on zero or several spawners, so this also checks that exactly one
            // exists.
            SingleItemSpawner spawner = Object.FindObjectsOfType<SingleItemSpawner>().Single();
            Assert.Equal((SpawnerName, "crashed plane"), (spawner.name, spawner.transform.parent.name));
            // A 1 mm tolerance is used because the position is stored as floats.
            Assert.True(Vector3.Distance(new Vector3(19.9f, 7f, -365f), spawner.transform.position) < 1e-3f);
            Assert.Same(Book, spawner.prefab);

            EngineLoop.Step(); // the spawner's Start: the guidebook goes out through the pool
            GameObject spawned = spawner.spawned;
            Assert.NotSame(Book, spawned);
            Assert.True(spawned.activeSelf && Book.activeSelf);
            Assert.Equal(300, spawned.GetComponent<Item>().itemID);
            // A nonzero ViewID shows the clone received a network view ID.
            Assert.NotEqual(0, spawned.GetComponent<PhotonView>().ViewID);

            // A second DayNightManager.Start in the same level builds no second spawner.
            new GameObject("DayNightManager", typeof(DayNightManager));
            // This step runs the new DayNightManager's Start.
            EngineLoop.Step();
            Assert.Single(Object.FindObjectsOfType<SingleItemSpawner>());
        }

        [Fact]
        public void OnlyLevelScenesRegisterAClientThatIsNotMasterBuildsNoSpawnerAndTakenIdsAndTextsAreKept()
        {
            // AssetLoader registers once per process; the flag and the bundle's ID 0 are set back as a
            // fresh game process has them, and the plug-in registers again at the end.
            FieldInfo registered = typeof(AssetLoader).GetField("_registered", BindingFlags.NonPublic | BindingFlags.Static);
            // The Item is taken before the reset so the finally block can clear its ID even if the
            // body fails.
            Item item = Book.GetComponent<Item>();
            registered.SetValue(null, false);
            item.itemID = 0;
            try
            {
                BlankMaterials();
                // A name already present and a description missing let the test tell text that is
                // kept apart from text that is added.
                Texts[NameKey] = new List<string> { "Coop Book" };
                Texts.Remove(DescKey);

                // Airport is not a Level_ scene, so the ID stays 0, no text is added, nothing is
                // rebound and no spawner appears.
                Host.EnterLevel("Airport");
                Assert.Equal(0, item.itemID);
                Assert.False(Texts.ContainsKey(DescKey));
                Assert.False(Rebound());
                Assert.Empty(Object.FindObjectsOfType<SingleItemSpawner>());

                // GameScene.Enter is used directly instead of Host.EnterLevel, which would make
                // the local player master again.
                PhotonNetwork.MasterClient = new Player(2, "Host");
                GameScene.Enter("Level_1");
                // The chained assignment puts item 24 in slot 300 before the step that registers,
                // so registration meets an occupied ID; the test expects it to fall back to 1.
                Item other = Lookup[300] = Lookup[24]; // another plug-in took ID 300
                EngineLoop.Step();
                Assert.Equal(1, item.itemID);
                Assert.Same(item, Lookup[1]);
                Assert.Same(other, Lookup[300]);
                Assert.Equal("Coop Book", Texts[NameKey].Single());
                Assert.Equal("A guidebook shared between friends.", Texts[DescKey][0]);
                Assert.True(Rebound());
                // Registration now happened, yet no spawner exists because this client is not
                // master.
                Assert.Empty(Object.FindObjectsOfType<SingleItemSpawner>());
            }
            finally
            {
                registered.SetValue(null, false);
                item.itemID = 0;
                // Removing 300 also drops item 24's alias there, so the next registration can
                // claim 300 again.
                Lookup.Remove(1);
                Lookup.Remove(300);
                Texts.Remove(NameKey);
                // Entering a level with the flag cleared registers again, leaving the state later
                // tests expect.
                Host.EnterLevel();
            }
        }

        [Fact]
        public void PoolClonesBundlePrefabsInactiveAndHandsTheGamesPrefabsToTheDefaultPool()
        {
            Host.EnterLevel();
            // The bundle path goes through the plug-in's pool, which hands back an inactive clone
            // and leaves the prefab active.
            GameObject clone = PhotonNetwork.PrefabPool.Instantiate("0_Items/Guidebook_coop", Vector3.zero, Quaternion.identity);
            Assert.Equal("Guidebook_coop(Clone)", clone.name);
            Assert.False(clone.activeSelf);
            Assert.True(Book.activeSelf);

            Assert.Equal(24, GameScene.SpawnItem(24, Vector3.zero).itemID);
            // An unknown path yields null rather than throwing.
            Assert.Null(PhotonNetwork.PrefabPool.Instantiate("0_Items/Nothing", Vector3.zero, Quaternion.identity));
        }

        [Fact]
        public void EnablingAGuidebookResizesItsRenderTextureThroughTheSafeSetters()
        {
            Host.EnterLevel();
            // The step runs the spawner's Start, which spawns the book used below.
            EngineLoop.Step();
            var book = GameObject.Find(SpawnerName).GetComponent<SingleItemSpawner>().spawned.GetComponent<Guidebook>();
            RenderTexture texture = book.renderTexture;
            Assert.Equal((512, 512), (texture.width, texture.height));

            // Creating the texture first lets IsCreated show whether re-enabling released it.
            texture.Create(); // the book has been drawn
            book.gameObject.SetActive(false);
            book.gameObject.SetActive(true);
            Assert.True(texture.IsCreated()); // an unchanged size is left alone

            book.resolutionY = 1024;
            book.gameObject.SetActive(false);
            book.gameObject.SetActive(true);
            Assert.Equal((512, 1024), (texture.width, texture.height));
            // A size change means the texture is released before it is resized, so it is no longer
            // created.
            Assert.False(texture.IsCreated()); // released first
        }

        [Fact]
        public void TypedCommandsListTheItemsByNameAndLowerTheLocalPlayersDizziness()
        {
            Character player = Host.EnterLevel();
            var tracker = player.GetComponent<DizzinessTracker>();
            tracker.dizzinessValue = 0.8f;

            string log = Logged(() => Assert.True(DebugConsole.Run("ListAllItemsWithIDs")));
            // Each row gives an ID and a name; TrimEnd removes trailing whitespace such as a
            // carriage return before names are compared.
            var rows = Regex.Matches(log, @"ID: (\d+) \| Name: (.+)").Select(m => (id: ushort.Parse(m.Groups[1].Value), name: m.Groups[2].Value.TrimEnd())).ToList();
            // Comparing sorted sequences requires every lookup ID exactly once, because the keys
            // are unique.
            Assert.Equal(Lookup.Keys.OrderBy(k => k), rows.Select(r => r.id).OrderBy(k => k));
            Assert.All(rows, r => Assert.Equal(Lookup[r.id].name, r.name));
            // The rows must already be in the default string order of their names.
            Assert.Equal(rows.Select(r => r.name).OrderBy(n => n), rows.Select(r => r.name));

            Assert.True(DebugConsole.Run("TestDizzinessReduction"));
            // From 0.8 to 0.3 is a drop of 0.5; run again from 0.3 it stops at 0 instead of
            // reaching -0.2.
            Assert.Equal(0.3f, tracker.dizzinessValue, 4);
            DebugConsole.Run("TestDizzinessReduction");
            Assert.Equal(0f, tracker.dizzinessValue);
        }

        [Fact]
        public void CommandsLogWhyTheyCannotRun()
        {
            Character player = Host.EnterLevel();
            Object.Destroy(player.gameObject);
            // Destroy only takes effect at the end of a frame, so a step is needed before the
            // command runs.
            EngineLoop.Step();
            Assert.Contains("No local character!", Logged(() => DebugConsole.Run("TestDizzinessReduction")));


            ItemDatabase db = SingletonAsset<ItemDatabase>.Instance;
            SingletonAsset<ItemDatabase>.Instance = null; // not loaded yet
            // The finally restores the database even if the assertion fails, since later tests
            // rely on it.
            try { Assert.Contains("ItemDatabase not found!", Logged(() => DebugConsole.Run("ListAllItemsWithIDs"))); }
            finally { SingletonAsset<ItemDatabase>.Instance = db; }
        }

        [Fact]
        public void PublicHelpersShakeTheScreenAdjustFatigueAndFindTheBody()
        {
            Character player = Host.EnterLevel();
            CharacterFallHelper.TriggerScreenShake(2f);
            GamefeelHandler.Shake shake = GamefeelHandler.instance.shakes.Single();
            // An amount of 2 is recorded with a fixed 0.2 duration and a scale of 15.
            Assert.Equal((2f, 0.2f, 15f), (shake.amount, shake.duration, shake.scale));

            var fatigue = player.GetComponent<FatigueTracker>();
            Assert.True(FaerieLanternConsts.AdjustFatigue(player, 0.3f));
            Assert.Equal(0.3f, fatigue.fatigueValue, 4);
            // From 0.3, adding -0.5 clamps at 0 and still changes the value, so it returns true; a
            // second call at 0 changes nothing.
            Assert.True(FaerieLanternConsts.AdjustFatigue(player, -0.5f));
            Assert.False(FaerieLanternConsts.AdjustFatigue(player, -0.5f)); // the clamp absorbs it
            Assert.Equal(0f, fatigue.fatigueValue);

            Rigidbody hip = player.GetBodypart(BodypartType.Hip).Rig;
            // Both trackers' static helpers must return the same hip Rigidbody.
            Assert.Same(hip, DizzinessTracker.GetPlayerRigidbody(player));
            Assert.Same(hip, FatigueTracker.GetPlayerRigidbody(player));

            Object.Destroy(GamefeelHandler.instance.gameObject);
            // The step completes the destruction, so the shake below runs with no handler.
            EngineLoop.Step();
            CharacterFallHelper.TriggerScreenShake(1f); // no handler: nothing to shake, nothing thrown
        }
    }
}
