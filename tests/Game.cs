/*
 * Provides the harness that every test class derives from. Its constructor starts the host with
 * the plug-in and the other mods and builds a fresh seeded world, and Dispose puts back every
 * config value that was changed through Set. Helpers build and fill beacons, step the engine, open
 * the container window, and read the panel, the pins and console output. The game state is static
 * and shared, so the assembly attribute makes the tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using ScoutingBeacons;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScoutingBeacons.Tests
{
    // Starts the game the way GameHost does, with the plug-in and the other mods' stand-ins, and
    // puts back every setting a test changes.
    public abstract class Game : IDisposable
    {
        /// <summary>
        /// Home lies on the large Black Forest island centred on the origin, and Islet is the
        /// centre of the small meadows island 3000 m to the east.
        /// </summary>
        public static readonly Vector3 Home = new Vector3(4f, 0f, 4f);
        public static readonly Vector3 Islet = new Vector3(3000f, 0f, 0f);
        /// <summary>
        /// Holds the undo actions recorded by Set, in the order the changes were made.
        /// </summary>
        private readonly List<Action> m_restore = new List<Action>();
        protected readonly Player Player;

        protected Game()
        {
            GameHost.Start(typeof(Plugin), typeof(AzuAutoStore.AzuAutoStorePlugin), typeof(AzuCraftyBoxes.AzuCraftyBoxesPlugin),
                typeof(OttoFuel.OttoFuelPlugin), typeof(ServersideQoL.ServersideQoLPlugin), typeof(ChestButler.ChestButlerPlugin));
            // Tests run as the server. Dispose sets this back because a test may clear it.
            ZNet.m_isServer = true;
            Player = NewWorld();
        }

        protected static Player NewWorld()
        {
            // Seed 42 gives a 700 m Black Forest island at the origin and a 150 m meadows island
            // around Islet, so positions and distances in the tests are repeatable.
            return GameHost.StartWorld(42, new WorldGenerator.Island(Vector2.zero, 700f, Heightmap.Biome.BlackForest),
                new WorldGenerator.Island(new Vector2(Islet.x, Islet.z), 150f, Heightmap.Biome.Meadows));
        }

        protected void Set<T>(ConfigEntry<T> entry, T value)
        {
            // Captures the value from before this change. If a test sets the same entry twice,
            // both undos are recorded, and the reversed replay ends on the first old value.
            T old = entry.Value;
            m_restore.Add(() => entry.Value = old);
            entry.Value = value;
        }

        public void Dispose()
        {
            // The list is reversed so that later changes are undone first, and each entry ends at
            // its value from before the test.
            m_restore.Reverse();
            m_restore.ForEach(a => a());
            ZNet.m_isServer = true;
        }

        protected void Give(string item, int amount) =>
            Player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(item), amount);

        protected Beacon Build(Vector3 at, string piece = "sb_beacon_bronze")
        {
            // The player is given the tier's exact cost first so that placing succeeds. The piece
            // must be one of the beacon tiers' piece names.
            foreach (Requirement req in BeaconTiers.ForPiece(piece).Cost) Give(req.Item, req.Amount);
            Assert.True(Player.PlacePiece(ZNetScene.instance.GetPrefab(piece).GetComponent<Piece>(), at, Quaternion.identity));
            // Takes the newest beacon, which relies on Instances keeping creation order.
            return Beacon.Instances.Last();
        }

        protected static void Put(Beacon beacon, string item, int amount) =>
            beacon.Container.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(item), amount);

        protected void Open(Beacon beacon)
        {
            // The interaction must succeed, and one short step then lets the window and the panel
            // appear.
            Assert.True(beacon.Container.Interact(Player, false, false));
            Engine.Step(0.1f);
        }

        /// <summary>
        /// Searches inactive buttons too and takes the first one whose label matches exactly.
        /// </summary>
        protected static void Click(string label) =>
            InventoryGui.instance.m_container.GetComponentsInChildren<UnityEngine.UI.Button>(true)
                .First(b => b.GetComponentInChildren<TMPro.TMP_Text>(true).text == label).onClick.Invoke();

        // a beacon fed with 100 fuel that has scouted for the given time
        protected Beacon Scouted(Vector3 at, int seconds, string piece = "sb_beacon_bronze")
        {
            Beacon beacon = Build(at, piece);
            Put(beacon, "SurtlingCore", 10);
            beacon.Feed(false);
            Run(seconds);
            return beacon;
        }

        /// <summary>
        /// Registers a location at ground level and passes the placed flag through to the zone
        /// system.
        /// </summary>
        protected static void Location(string name, float x, float z, bool placed = true) =>
            Assert.True(ZoneSystem.instance.RegisterLocation(new ZoneSystem.ZoneLocation { m_prefabName = name }, new Vector3(x, 0f, z), placed));

        /// <summary>
        /// Pin names are sorted so that tests compare pins regardless of the order they were added
        /// in.
        /// </summary>
        protected static string[] Pins() => Minimap.instance.m_pins.Select(p => p.m_name).OrderBy(n => n).ToArray();

        // the panel's text as a player reads it, once it has refreshed
        protected static string Readout()
        {
            Engine.Step(0.3f);
            string text = InventoryGui.instance.m_container.Find("ScoutingBeacons_Panel").GetComponentInChildren<TMPro.TMP_Text>(true).text;
            // Rich-text tags are stripped so that assertions see plain text.
            return System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", "");
        }

        protected static void Run(int seconds)
        {
            // Steps one second at a time, so a beacon's timers advance in whole seconds.
            for (int i = 0; i < seconds; i++) Engine.Step(1f);
        }

        // what the game prints to standard output while the action runs
        protected static string Output(Action action)
        {
            // The previous writer is restored in finally, so an action that throws doesn't leave
            // the console captured.
            TextWriter old = System.Console.Out;
            StringWriter capture = new StringWriter();
            System.Console.SetOut(capture);
            try { action(); }
            finally { System.Console.SetOut(old); }
            return capture.ToString();
        }
    }
}
