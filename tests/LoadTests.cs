/*
 * Checks what the plug-in sets up at load: the three beacon prefabs with their hammer placement,
 * tinted materials and costs, the fuel and location tables read from settings, and the ring
 * arithmetic of a tier's area limit. Each test reads prefabs and settings straight from the
 * running game and changes settings through Set, so they are restored afterwards.
 */
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Xunit;

namespace ScoutingBeacons.Tests
{
    public class LoadTests : Game
    {
        [Fact]
        public void ThreeBeaconsStandInTheHammersMiscCategory()
        {
            PieceTable hammer = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            hammer.UpdateAvailable(null, Player, false, false);
            string[] misc = hammer.m_availablePiecesByCategory[(int)Piece.PieceCategory.Misc].Select(p => p.name).ToArray();
            // Only pieces whose names start with sb_ are compared, and they must follow the order
            // of BeaconTiers.All.
            Assert.Equal(BeaconTiers.All.Select(t => t.PieceName), misc.Where(n => n.StartsWith("sb_")));

            GameObject incinerator = ZNetScene.instance.GetPrefab("incinerator");
            Material vanilla = incinerator.GetComponentInChildren<MeshRenderer>(true).sharedMaterial;
            foreach (BeaconTier tier in BeaconTiers.All)
            {
                GameObject prefab = ZNetScene.instance.GetPrefab(tier.PieceName);
                Container container = prefab.GetComponent<Container>();
                // Every tier's container is 6 by 3, public, and named with the tier's display
                // name.
                Assert.Equal((tier.DisplayName, 6, 3, Container.PrivacySetting.Public),
                    (container.m_name, container.m_width, container.m_height, container.m_privacy));
                Assert.NotNull(prefab.GetComponent<Beacon>());
                // No incinerator, switch or smelter behaviour may remain on the prefab, inactive
                // children included.
                Assert.Empty(prefab.GetComponentsInChildren<Incinerator>(true));
                Assert.Empty(prefab.GetComponentsInChildren<Switch>(true));
                Assert.Empty(prefab.GetComponentsInChildren<Smelter>(true));
                Material tinted = prefab.GetComponentInChildren<MeshRenderer>(true).sharedMaterial;
                // Each tier gets its own material, whose colour is the incinerator's colour times
                // the tier tint. The check after the loop shows that the incinerator's own
                // material stays white.
                Assert.NotSame(vanilla, tinted);
                Assert.Equal(vanilla.color * tier.Tint, tinted.color);
                Piece piece = prefab.GetComponent<Piece>();
                // Both mob-targeting flags follow MobsTargetBeacon.
                Assert.Equal((Settings.MobsTargetBeacon.Value, Settings.MobsTargetBeacon.Value), (piece.m_primaryTarget, piece.m_randomTarget));
                // The piece's resources match the tier's cost item by item and in the same order.
                Assert.Equal(tier.Cost.Select(r => (r.Item, r.Amount)), piece.m_resources.Select(r => (r.m_resItem.name, r.m_amount)));
            }
            Assert.Equal(Color.white, vanilla.color);

            ParticleSystemRenderer glow = ZNetScene.instance.GetPrefab("demister_ball").GetComponentInChildren<ParticleSystemRenderer>(true);
            // The beam uses the particle material of demister_ball, as the same instance.
            Assert.Same(glow.sharedMaterial, Plugin.BeamMaterial);
            Assert.Equal("sb_wisp", Plugin.WispTemplate.name);
            // The written settings file must contain the locations section.
            Assert.Contains("[07 - Locations]", File.ReadAllText(Path.Combine(Paths.ConfigPath, Plugin.PluginGUID + ".cfg")));
        }

        [Fact]
        public void FuelValuesComeFromTheFuelList()
        {
            ItemDrop.ItemData Item(string name) => ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData;
            // With the default list, resin gives 1, coal 2 and a surtling core 10, while wood
            // gives 0 because it isn't listed.
            Assert.Equal((1f, 2f, 10f, 0f), (Settings.FuelValue(Item("Resin")), Settings.FuelValue(Item("Coal")),
                Settings.FuelValue(Item("SurtlingCore")), Settings.FuelValue(Item("Wood"))));
            // A new list replaces the old one, so wood becomes 0.5 and resin drops to 0.
            // Glowberry, which comes after the malformed entry, is still read and checked.
            Set(Settings.FuelItems, "Wood:0.5, bad entry, Glowberry:3");
            Assert.Equal((0.5f, 0f), (Settings.FuelValue(Item("Wood")), Settings.FuelValue(Item("Resin"))));

            // Running ObjectDB.Awake again re-checks the fuel names, and only the missing item is
            // logged.
            string log = Output(() => ObjectDB.instance.Awake());
            Assert.Contains("Fuel item 'Glowberry' doesn't exist in this game, ignored", log);
            Assert.DoesNotContain("'Wood'", log);
        }

        [Fact]
        public void LocationsGetLabelsAndTraders()
        {
            // The extra location gets its label but, unlike Runestone_Meadows, doesn't count as a
            // known point of interest.
            Set(Settings.ExtraLocations, "MyShrine:Shrine");
            Assert.Equal("Eikthyr", Settings.LocationLabel("Eikthyrnir"));
            Assert.Equal("Shrine", Settings.LocationLabel("MyShrine"));
            Assert.Null(Settings.LocationLabel("Runestone_Meadows"));
            Assert.True(Settings.IsKnownPoi("Runestone_Meadows"));
            Assert.False(Settings.IsKnownPoi("MyShrine"));
            // Ore-location labels and trader lookups cover different prefab names. A prefab that
            // is neither returns null.
            Assert.Equal("Black core", Settings.OreLocationLabel("Mistlands_Giant1"));
            Assert.Null(Settings.OreLocationLabel("Eikthyrnir"));
            Assert.Equal(("Haldor", "Hildir", "Bog Witch"), (Settings.TraderFor("Vendor_BlackForest").Label,
                Settings.TraderFor("Hildir_camp").Label, Settings.TraderFor("BogWitch_Camp").Label));
            Assert.Null(Settings.TraderFor("Crypt2"));
        }

        [Fact]
        public void RingsPastTheLimitCostTwiceAsMuchEach()
        {
            BeaconTier silver = BeaconTiers.ForPiece("sb_beacon_silver");
            Assert.Null(BeaconTiers.ForPiece("incinerator"));
            Set(silver.LimitKm2, 1f);
            Set(silver.Efficiency, 2f);
            Assert.Equal(9, silver.LimitRing); // √(10⁶/π) = 564 m, 8.8 rings of 64 m
            // One ring unit is 2π·64² m² divided by 10,000, then halved, which matches the
            // efficiency of 2, for about 1.287. Up to the limit ring, a ring costs its index times
            // this unit: ring 9 costs about 11.58.
            float ring = 2f * Mathf.PI * 64f * 64f / 10000f / 2f;
            Assert.Equal(ring * 9f, silver.RingCost(9), 3);
            // Ring 11 is two rings past the limit, so its cost doubles twice: 11 × 4 × 1.287 ≈
            // 56.6.
            Assert.Equal(ring * 11f * 4f, silver.RingCost(11), 3);
            // A 128 m ring width turns 564 m into 4.4 rings. The expected 4 here and 9 above both
            // fit rounding to the nearest ring.
            Set(Settings.RingWidth, 128f);
            Assert.Equal(4, silver.LimitRing);
        }
    }
}
