/*
 * Checks a beacon's building-side behaviour with the shared game harness: its lights and beam
 * follow fuel and settings, its pieces stand in a set order on the hammer, and tearing one down
 * returns materials only when it is removed or when the drop setting is on. The tests build with
 * the player, fill the beacon's container, feed it and step the engine, then read the components
 * in the scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ScoutingBeacons.Tests
{
    public class BuildingTests : Game
    {
        [Fact]
        public void AnActiveBeaconHasItsWispsAndBeam()
        {
            // An unfed beacon must show no light at all after a step, so lights come only from
            // fuel that has been fed and time that has passed.
            Beacon beacon = Build(Home, "sb_beacon_silver");
            Engine.Step(0.1f);
            Assert.Empty(beacon.GetComponentsInChildren<Light>());
            // Ten surtling cores are put in and fed. Two one-second steps then let the wisps
            // appear.
            Put(beacon, "SurtlingCore", 10);
            beacon.Feed(false);
            Run(2);
            Light[] wisps = beacon.GetComponentsInChildren<Light>();
            // Two wisps appear, and each takes the tier's glow colour.
            Assert.Equal(2, wisps.Length);
            Assert.All(wisps, w => Assert.Equal(beacon.Tier.Glow, w.color));
            LineRenderer beam = beacon.GetComponentInChildren<LineRenderer>();
            Assert.True(beam.enabled);
            // The beam's LineRenderer follows the ShowBeam setting on the next step, without the
            // beacon being rebuilt.
            Set(Settings.ShowBeam, false);
            Engine.Step(0.1f);
            Assert.False(beam.enabled);

            Set(beacon.Tier.LimitKm2, 0.001f); // the next ring lies past the limit
            Engine.Step(0.1f);
            // The scale is read one step after the limit change and again after a further step.
            // The overreach wisp must therefore change size from one step to the next while it
            // turns red.
            Vector3 scale = beacon.GetComponentInChildren<Light>().transform.localScale;
            Engine.Step(0.1f);
            Light wisp = beacon.GetComponentInChildren<Light>();
            Assert.Equal(new Color(1f, 0.15f, 0.1f), wisp.color);
            Assert.NotEqual(scale, wisp.transform.localScale);
        }

        [Fact]
        public void TributesThenBeaconsStandFirstInTheirCategory()
        {
            // UpdateAvailable with the test player fills m_availablePiecesByCategory before it is
            // read. Misc must hold the tribute first, then the three tiers from bronze to black
            // metal, then the remaining misc pieces, while Crafting holds only the workbench.
            PieceTable hammer = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            hammer.UpdateAvailable(null, Player, false, false);
            Assert.Equal(new[] { "tribute_meadows", "sb_beacon_bronze", "sb_beacon_silver", "sb_beacon_blackmetal", "piece_banner01", "incinerator", "sign" },
                hammer.m_availablePiecesByCategory[(int)Piece.PieceCategory.Misc].Select(p => p.name));
            Assert.Equal(new[] { "piece_workbench" }, hammer.m_availablePiecesByCategory[(int)Piece.PieceCategory.Crafting].Select(p => p.name));
        }

        /// <summary>
        /// Sums the stack sizes of every loose item in the scene. Drops from earlier steps of a
        /// test stay in the scene, so each count below is a running total.
        /// </summary>
        private static int Dropped() => Object.FindObjectsOfType<ItemDrop>().Sum(d => d.m_itemData.m_stack);

        [Fact]
        public void OnlyARemovedBeaconDropsItsMaterialsUnlessDropsAreOn()
        {
            Build(Home).GetComponent<WearNTear>().Remove();
            Assert.Equal(17, Dropped()); // 5 bronze, 10 fine wood, 2 surtling cores
            // Destroying a second beacon with the drop setting off adds nothing, so the total
            // stays at 17.
            Build(Home).GetComponent<WearNTear>().Destroy();
            Assert.Equal(17, Dropped());

            // An ordinary incinerator does drop its cost when destroyed: 5 stone and 1 surtling
            // core take the total from 17 to 23.
            Give("Stone", 5);
            Give("SurtlingCore", 1);
            Assert.True(Player.PlacePiece(ZNetScene.instance.GetPrefab("incinerator").GetComponent<Piece>(), Home, Quaternion.identity));
            Object.FindObjectsOfType<Incinerator>().Single().GetComponent<WearNTear>().Destroy();
            Assert.Equal(23, Dropped());

            // With DropResourcesOnDestroy on, a destroyed beacon also drops its 17 items: 23 + 17
            // = 40.
            Set(Settings.DropResourcesOnDestroy, true);
            Build(Home).GetComponent<WearNTear>().Destroy();
            Assert.Equal(40, Dropped());
        }
    }
}
