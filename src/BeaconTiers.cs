/*
 * Defines the three beacon tiers (their building cost, colours, wisp count, scouting speed and
 * default range and fuel ratio) and prices the fuel for each ring a beacon scouts. Settings.Bind
 * fills each tier's config entries. LimitRing and RingCost read those entries and the ring width
 * on every call, so neither may run before binding, and an edited setting changes prices at once.
 * ForPiece maps a piece prefab name back to its tier.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace ScoutingBeacons
{
    public class Requirement
    {
        public string Item;
        public int Amount;

        public Requirement(string item, int amount)
        {
            Item = item;
            Amount = amount;
        }
    }

    public class BeaconTier
    {
        // land scouted for one unit of fuel at fuel ratio 1
        private const float SquareMetresPerFuel = 10000f;

        public string PieceName;
        public string DisplayName;
        public string Description;
        public Requirement[] Cost;
        public Color Tint;
        public Color Glow;
        public int Wisps;
        public float SquareMetresPerSecond;
        public float DefaultKm2;
        public float DefaultEfficiency;

        public ConfigEntry<float> LimitKm2;
        public ConfigEntry<float> Efficiency;
        public ConfigEntry<bool> MarkLocations;
        public ConfigEntry<bool> MarkOres;

        // the ring whose radius encloses the optimal range
        public int LimitRing => Mathf.RoundToInt(Mathf.Sqrt(LimitKm2.Value * 1000000f / Mathf.PI) / Settings.RingWidth.Value);

        // fuel for ring n: its area over the fuel ratio, doubled for each ring past the limit
        public float RingCost(int n)
        {
            float width = Settings.RingWidth.Value;
            // With the default ring width 64 and fuel ratio 1, ring 1 costs 2π·4096/10000 ≈ 2.57
            // fuel and ring 9 costs about 23.2. A higher fuel ratio divides every ring's cost.
            float cost = 2f * Mathf.PI * n * width * width / SquareMetresPerFuel / Efficiency.Value;
            // For the Bronze defaults LimitRing is 9, since sqrt(1,000,000/π) ≈ 564 m and 564/64 ≈
            // 8.8 rounds to 9. Rings up to 9 therefore pay the plain cost, ring 10 pays 25.7·2 ≈
            // 51.5 and ring 11 pays 28.3·4 ≈ 113.
            return n > LimitRing ? cost * Mathf.Pow(2f, n - LimitRing) : cost;
        }
    }

    public static class BeaconTiers
    {
        private const string Description = "Burns fuel to scout the land around it ring by ring. Open it to copy the scouted land onto your map.";

        /// <summary>
        /// The order of this list matters. Settings.Bind numbers each tier's config section from
        /// its index (03 to 05) and turns Mark ores on by default for every tier after the first.
        /// </summary>
        public static readonly List<BeaconTier> All = new List<BeaconTier>
        {
            new BeaconTier
            {
                PieceName = "sb_beacon_bronze", DisplayName = "Bronze beacon", Description = Description,
                Cost = new[] { new Requirement("Bronze", 5), new Requirement("FineWood", 10), new Requirement("SurtlingCore", 2) },
                Tint = new Color(0.85f, 0.55f, 0.3f), Glow = new Color(1f, 0.7f, 0.3f), Wisps = 1,
                SquareMetresPerSecond = 500f, DefaultKm2 = 1f, DefaultEfficiency = 1f,
            },
            new BeaconTier
            {
                PieceName = "sb_beacon_silver", DisplayName = "Silver beacon", Description = Description,
                Cost = new[] { new Requirement("Silver", 5), new Requirement("Crystal", 3), new Requirement("SurtlingCore", 3) },
                Tint = new Color(0.85f, 0.9f, 1f), Glow = new Color(0.7f, 0.9f, 1f), Wisps = 2,
                SquareMetresPerSecond = 1000f, DefaultKm2 = 3f, DefaultEfficiency = 1.5f,
            },
            new BeaconTier
            {
                PieceName = "sb_beacon_blackmetal", DisplayName = "Blackmetal beacon", Description = Description,
                Cost = new[] { new Requirement("BlackMetal", 5), new Requirement("Iron", 5), new Requirement("SurtlingCore", 4) },
                Tint = new Color(0.4f, 0.4f, 0.45f), Glow = new Color(0.6f, 0.4f, 1f), Wisps = 3,
                SquareMetresPerSecond = 2000f, DefaultKm2 = 8f, DefaultEfficiency = 2f,
            },
        };

        public static BeaconTier ForPiece(string prefabName)
        {
            // Returns null when no tier has that piece name.
            return All.Find(t => t.PieceName == prefabName);
        }
    }
}
