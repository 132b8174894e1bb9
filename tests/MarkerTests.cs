/*
 * Checks what opening a scouted beacon puts on the map: explored cells, merged pins for locations
 * and ores, traders, predicted ore, and the player's record of deleted pins. Tests register
 * locations or ore objects, let a fed beacon run for a while through Scouted, then open it and
 * read the pins.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ScoutingBeacons.Tests
{
    public class MarkerTests : Game
    {
        [Fact]
        public void OpeningABeaconRevealsItsLandAndPinsWhatLiesOnIt()
        {
            // Crypt2 lies about 111 m from Home, inside the three 64 m rings reached after 300 s.
            // Eikthyrnir, at 300 m, lies outside them and is neither pinned nor explored.
            Location("Crypt2", 100f, 60f);
            Location("Eikthyrnir", 300f, 0f);
            Beacon beacon = Scouted(Home, 300);
            Assert.Equal(3, beacon.Ring);
            string told = Output(() => Open(beacon));
            Assert.Contains("Bronze beacon: map updated", told);
            Assert.Contains("Bronze beacon: 1 new markers", told);
            Assert.Equal(new[] { "Burial chambers" }, Pins());
            Assert.All(beacon.Land.CellsUpTo(3), cell => Assert.True(Minimap.instance.IsExplored(beacon.Land.CellCentre(cell))));
            Assert.False(Minimap.instance.IsExplored(new Vector3(300f, 0f, 0f)));
            InventoryGui.instance.CloseContainer();
            // When nothing is new, a reopen prints no map update.
            Assert.DoesNotContain("map updated", Output(() => Open(beacon)));
        }

        [Fact]
        public void OnlyTheLocalPlayersSuccessfulOpenSharesTheMap()
        {
            Beacon beacon = Scouted(Home, 100);
            Humanoid other = new GameObject("other").AddComponent<Humanoid>();
            // The call with true as its second argument returns false, and another character's
            // open succeeds, yet neither explores a single cell.
            Assert.False(beacon.Container.Interact(Player, true, false));
            Assert.True(beacon.Container.Interact(other, false, false));
            Assert.Equal(0, Minimap.instance.m_explored.Count(e => e));
        }

        [Fact]
        public void OrePinsMergeWithin24MetresAndOthersWithin5()
        {
            // The copper objects at x = 60 and x = 70 are 10 m apart and merge. The one at 110 is
            // 40 m from 70 and stays apart, which leaves two Copper pins.
            foreach (float x in new[] { 60f, 70f, 110f })
                ZDOMan.instance.CreateNewZDO(new Vector3(x, 0f, 0f), "rock4_copper".GetStableHashCode());
            // Crypt2 and Crypt3 are 4 m apart and merge. Crypt4 is 10 m from Crypt2 and stays
            // apart, which leaves two crypt pins.
            Location("Crypt2", -100f, 30f);
            Location("Crypt3", -100f, 34f);
            Location("Crypt4", -90f, 30f);
            // Prediction is off, so only the three real copper objects can make pins. The silver
            // tier is used because it marks ores.
            Set(Settings.PredictOres, false);
            Open(Scouted(Home, 300, "sb_beacon_silver"));
            Assert.Equal(new[] { "Burial chambers", "Burial chambers", "Copper", "Copper" }, Pins());
        }

        [Fact]
        public void ADeletedPinStaysDeletedWhileKeepDeletedPinsIsOn()
        {
            Location("Crypt2", 100f, 60f);
            Beacon beacon = Scouted(Home, 300);
            Open(beacon);
            InventoryGui.instance.CloseContainer();
            // The player deletes the pin, and the next open must not bring it back.
            Minimap.instance.RemovePin(Minimap.instance.m_pins.Single());
            Open(beacon);
            InventoryGui.instance.CloseContainer();
            Assert.Empty(Pins());
            // The deletion is kept as a single entry in the player's custom data that starts with
            // the pin name.
            Assert.StartsWith("Burial chambers|", Player.m_customData.Values.Single());

            // With deleted pins no longer kept, the next open restores the crypt pin, and the
            // single entry becomes the crypt's name|x|z.
            Set(Settings.KeepDeletedPins, false);
            Open(beacon);
            Assert.Equal(new[] { "Burial chambers" }, Pins());
            InventoryGui.instance.CloseContainer();
            Open(beacon);
            Assert.Equal("Burial chambers|100|60", Player.m_customData.Values.Single());
        }

        [Fact]
        public void APlacedTraderIsPinnedThereElseEachCandidateIsPossible()
        {
            // Two trader locations that aren't placed are only candidates.
            Location("Vendor_BlackForest", 100f, 60f, false);
            Location("Vendor_BlackForest", -100f, 60f, false);
            Beacon beacon = Scouted(Home, 300);
            // With this trader disabled, neither candidate gets a pin.
            Set(Settings.TraderFor("Vendor_BlackForest").Enabled, false);
            Open(beacon);
            Assert.Empty(Pins());
            InventoryGui.instance.CloseContainer();

            Set(Settings.TraderFor("Vendor_BlackForest").Enabled, true);
            Open(beacon);
            // Once the trader is enabled, each candidate gets a possible pin.
            Assert.Equal(new[] { "Haldor (possible)", "Haldor (possible)" }, Pins());
            InventoryGui.instance.CloseContainer();

            // A placed location is added, the pins are cleared with KeepDeletedPins off, and the
            // next open pins only the placed trader, at its exact position, leaving the candidates
            // out.
            Location("Vendor_BlackForest", 60f, -100f, true);
            Set(Settings.KeepDeletedPins, false);
            Minimap.instance.m_pins.Clear();
            Open(beacon);
            Assert.Equal(new[] { "Haldor" }, Pins());
            Assert.Equal(new Vector3(60f, 0f, -100f), Minimap.instance.m_pins[0].m_pos);
        }

        [Fact]
        public void OreIsPredictedOnlyWhereNoZoneIsGeneratedAndOnlyForTiersThatMarkOres()
        {
            // The bronze tier marks no ores, and no locations are registered, so its land yields
            // no pins.
            Beacon bronze = Scouted(Home, 300);
            Open(bronze);
            Assert.Empty(Pins());
            InventoryGui.instance.CloseContainer();

            Beacon silver = Build(Home + new Vector3(2f, 0f, 0f), "sb_beacon_silver");
            // Zones with x < 0 in a 13 by 13 block are marked as generated, so prediction may only
            // place pins in zones with x ≥ 0.
            for (int x = -6; x <= 6; x++)
                for (int y = -6; y <= 6; y++)
                    if (x < 0) ZoneSystem.instance.m_generatedZones.Add(new Vector2s(x, y));
            Put(silver, "SurtlingCore", 10);
            silver.Feed(false);
            Run(300);
            Open(silver);
            Assert.NotEmpty(Pins());
            Assert.All(Minimap.instance.m_pins, pin =>
            {
                Assert.Equal("Copper", pin.m_name);
                Assert.False(ZoneSystem.instance.IsZoneGenerated(ZoneSystem.GetZone(pin.m_pos)));
            });
        }

        [Fact]
        public void OreWithAnOceanDepthIsPredictedOnlyWhereTheZoneHasThatDepth()
        {
            // the zone's south corners are on the island, its north ones are 6 m under water
            ZoneSystem.instance.m_vegetation.Clear();
            // Only tin vegetation is left. It is limited to an ocean depth of 0 to 1, with min and
            // max both 10 and forced placement.
            ZoneSystem.instance.m_vegetation.Add(new ZoneSystem.ZoneVegetation
            {
                m_prefab = ZNetScene.instance.GetPrefab("MineRock_Tin"), m_biome = Heightmap.Biome.BlackForest | Heightmap.Biome.Ocean,
                m_min = 10f, m_max = 10f, m_forcePlacement = true, m_minOceanDepth = 0f, m_maxOceanDepth = 1f,
            });
            var predicted = new List<KeyValuePair<string, Vector3>>();
            // Prediction runs directly for zone (0, 11), with no beacon involved.
            OrePredictor.Predict(new Vector2s(0, 11), Settings.OreMarkers, predicted);
            Assert.NotEmpty(predicted);
            // Every predicted spot must lie south of z = 688, on the side of the zone whose depth
            // fits the range.
            Assert.All(predicted, p => Assert.True(p.Value.z < 704f - 16f));
        }

        [Fact]
        public void UnknownOreMarkersAndUnlabelledLocationsAreLogged()
        {
            Location("Modded_Hut", 100f, 60f);
            Beacon beacon = Scouted(Home, 300);
            string told = Output(() => { Open(beacon); InventoryGui.instance.CloseContainer(); Open(beacon); });
            // Over two opens, the unmarked location is logged only once.
            Assert.Single(told.Split('\n'), line => line.Contains("Location 'Modded_Hut' isn't marked"));

            Set(Settings.OreMarkerList, "rock4_copper:Copper, MineRock_Nope:Nope");
            // Starting a new world re-reads the ore marker names, and only the missing one is
            // logged.
            string log = Output(() => NewWorld());
            Assert.Contains("Ore marker 'MineRock_Nope' doesn't exist in this game, ignored", log);
            Assert.DoesNotContain("'rock4_copper'", log);
        }
    }
}
