/*
 * Holds the plug-in's configuration entries and the lookups built on them: fuel value per item,
 * labels for ore markers, ore locations, boss altars, dungeons and extra locations, the trader
 * toggles, and the name prefixes of locations that get no pin. Bind must run before any other
 * member, because every ConfigEntry here and in the tiers stays null until then. Every list
 * setting goes through Parse, and the lookups give null or 0 for names they don't know.
 */
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;

namespace ScoutingBeacons
{
    // The plug-in's configuration, bound once from Plugin.Awake. Lists are written as
    // "name:value, name:value" and read afresh on every use, so an edited file counts at once.
    public static class Settings
    {
        /// <summary>
        /// Label is the text shown and the config key, Location is the location prefab name matched
        /// by TraderFor, and Enabled stays null until Bind.
        /// </summary>
        public class Trader
        {
            public string Label;
            public string Location;
            public ConfigEntry<bool> Enabled;
        }

        public static ConfigEntry<float> RingWidth;
        public static ConfigEntry<float> CoastBuffer;
        public static ConfigEntry<bool> ShowBeam;
        public static ConfigEntry<bool> MobsTargetBeacon;
        public static ConfigEntry<bool> DropResourcesOnDestroy;
        public static ConfigEntry<string> FuelItems;
        public static ConfigEntry<bool> ConvertOnClose;
        public static ConfigEntry<bool> BlockAutoFeeding;
        public static ConfigEntry<string> OreMarkerList;
        public static ConfigEntry<string> OreLocationList;
        public static ConfigEntry<bool> PredictOres;
        public static ConfigEntry<string> ExtraLocations;
        public static ConfigEntry<bool> KeepDeletedPins;

        private static readonly List<Trader> Traders = new List<Trader>
        {
            new Trader { Label = "Haldor", Location = "Vendor_BlackForest" },
            new Trader { Label = "Hildir", Location = "Hildir_camp" },
            new Trader { Label = "Bog Witch", Location = "BogWitch_Camp" },
        };

        // boss altars and dungeons of the unmodded game
        private static readonly Dictionary<string, string> VanillaLocations = new Dictionary<string, string>
        {
            { "Eikthyrnir", "Eikthyr" }, { "GDKing", "The Elder" }, { "Bonemass", "Bonemass" },
            { "Dragonqueen", "Moder" }, { "GoblinKing", "Yagluth" },
            { "Mistlands_DvergrBossEntrance1", "The Queen" }, { "FaderLocation", "Fader" },
            { "Crypt2", "Burial chambers" }, { "Crypt3", "Burial chambers" }, { "Crypt4", "Burial chambers" },
            { "SunkenCrypt4", "Sunken crypt" }, { "TrollCave02", "Troll cave" }, { "MountainCave02", "Frost cave" },
            { "Mistlands_DvergrTownEntrance1", "Infested mine" }, { "Mistlands_DvergrTownEntrance2", "Infested mine" },
            { "MorgenHole1", "Morgen hole" }, { "MorgenHole2", "Morgen hole" }, { "MorgenHole3", "Morgen hole" },
        };

        // vanilla locations left unpinned on purpose, by name prefix
        private static readonly string[] KnownPoi =
        {
            "StartTemple", "Runestone", "WoodHouse", "WoodFarm", "WoodVillage", "Ruin", "StoneHenge",
            "StoneTower", "StoneHouse", "ShipWreck", "Grave", "Waymarker", "AbandonedLogCabin",
            "Greydwarf_camp", "Goblin", "DrakeNest", "DrakeLorestone", "SwampHut", "SwampRuin", "SwampWell",
            "FireHole", "InfestedTree", "Meteorite", "Mistlands_", "Ashland", "CharredFortress",
            "ShipSetting", "Dolmen", "MountainGrave", "MountainWell", "Castle", "Tarpit", "WoodTower",
            "LeviathanLava", "Sundial",
        };

        public static void Bind(ConfigFile config)
        {
            // The number prefixes order the sections in the file. The tier sections take 03 to 05
            // from the loop below, which puts them between Fuel (02) and Ores (06).
            const string general = "01 - General", fuel = "02 - Fuel", ores = "06 - Ores", locations = "07 - Locations";
            RingWidth = config.Bind(general, "Ring width", 64f, "Metres per scouting cell and ring");
            CoastBuffer = config.Bind(general, "Coast buffer", 0.5f, "Extra map revealed around the scouted land, in cell widths");
            ShowBeam = config.Bind(general, "Show beam", true, "A light beam rises from an active beacon");
            MobsTargetBeacon = config.Bind(general, "Mobs target beacons", false, "Enemies attack beacons (read when the pieces are built)");
            DropResourcesOnDestroy = config.Bind(general, "Drop resources on destroy", false, "A beacon destroyed by damage drops its materials");

            FuelItems = config.Bind(fuel, "Fuel items", "Resin:1, Coal:2, SurtlingCore:10", "Item prefabs burnt as fuel and their value (PrefabName:value, ...)");
            ConvertOnClose = config.Bind(fuel, "Convert on close", true, "Closing a beacon burns its fuel and drops what isn't fuel");
            BlockAutoFeeding = config.Bind(fuel, "Block automatic feeding", true, "Keep beacons out of other mods' container handling");

            for (int i = 0; i < BeaconTiers.All.Count; i++)
            {
                BeaconTier tier = BeaconTiers.All[i];
                // i + 3 with format 00 gives, for the first tier, the section "03 - Bronze
                // beacon".
                string section = string.Format("{0:00} - {1}", i + 3, tier.DisplayName);
                tier.LimitKm2 = config.Bind(section, "Optimal range", tier.DefaultKm2, "Area in km² scouted at the normal cost; rings past it cost twice as much each");
                tier.Efficiency = config.Bind(section, "Fuel ratio", tier.DefaultEfficiency, "Land scouted per fuel, relative to 1");
                tier.MarkLocations = config.Bind(section, "Mark locations", true, "Pin traders, boss altars and dungeons on scouted land");
                // Because of i > 0, Bronze defaults to no ore pins while Silver and Blackmetal
                // default to pinning ores.
                tier.MarkOres = config.Bind(section, "Mark ores", i > 0, "Pin ore deposits on scouted land");
            }

            OreMarkerList = config.Bind(ores, "Ore markers", "rock4_copper:Copper, MineRock_Tin:Tin, silvervein:Silver, MineRock_Obsidian:Obsidian", "Ore prefabs pinned and their labels (prefab:label, ...)");
            OreLocationList = config.Bind(ores, "Ore locations", "Mistlands_Giant1:Black core, Mistlands_Giant2:Black core", "Locations pinned as ore and their labels (location:label, ...)");
            PredictOres = config.Bind(ores, "Predict ores", true, "Predict ore deposits in zones not generated yet");

            ExtraLocations = config.Bind(locations, "Extra locations", "", "More locations to pin and their labels (location:label, ...)");
            KeepDeletedPins = config.Bind(locations, "Keep deleted pins", true, "A pin given once is not given again after you delete it");
            // Binds one switch per trader, keyed by its label, so the file gets for example
            // "Haldor = true" under "07 - Locations".
            foreach (Trader trader in Traders)
                trader.Enabled = config.Bind(locations, trader.Label, true, "Pin " + trader.Label);
        }

        /// <summary>
        /// Each access parses the list again and returns a new dictionary.
        /// </summary>
        public static Dictionary<string, string> OreMarkers => Parse(OreMarkerList.Value);
        public static Dictionary<string, string> OreLocations => Parse(OreLocationList.Value);

        public static float FuelValue(ItemDrop.ItemData item)
        {
            // The Unity bool test gives null for a null item and also for a missing or destroyed
            // drop prefab, and either leads to 0.
            string name = item?.m_dropPrefab ? item.m_dropPrefab.name : null;
            // With the default list, Coal gives 2 and SurtlingCore 10. An unlisted item or an
            // unparsable value such as "two" gives 0. InvariantCulture makes "1.5" read as 1.5
            // whatever the system locale.
            return name != null && Parse(FuelItems.Value).TryGetValue(name, out string value)
                && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float fuel) ? fuel : 0f;
        }

        /// <summary>
        /// This returns without a word while ObjectDB is not loaded, so it only checks when called
        /// afterwards. Unknown names stay in the list and simply never match an item.
        /// </summary>
        public static void CheckFuelNames()
        {
            if (!ObjectDB.instance) return;
            foreach (string name in Parse(FuelItems.Value).Keys)
            {
                if (!ObjectDB.instance.GetItemPrefab(name))
                    Jotunn.Logger.LogWarning("Fuel item '" + name + "' doesn't exist in this game, ignored");
            }
        }

        /// <summary>
        /// The vanilla table is checked first, so an Extra locations entry cannot relabel a vanilla
        /// name. For example, Crypt3 gives "Burial chambers", and a name in neither table gives
        /// null.
        /// </summary>
        public static string LocationLabel(string name)
        {
            if (VanillaLocations.TryGetValue(name, out string label)) return label;
            return Parse(ExtraLocations.Value).TryGetValue(name, out label) ? label : null;
        }

        /// <summary>
        /// With the defaults, Mistlands_Giant1 and Mistlands_Giant2 both give "Black core".
        /// </summary>
        public static string OreLocationLabel(string name)
        {
            return OreLocations.TryGetValue(name, out string label) ? label : null;
        }

        /// <summary>
        /// This is a case-sensitive prefix test. Mistlands_Giant1 matches "Mistlands_", and so does
        /// Mistlands_DvergrBossEntrance1, which VanillaLocations also labels, so the result for
        /// such names depends on which check a caller makes first.
        /// </summary>
        public static bool IsKnownPoi(string name)
        {
            foreach (string prefix in KnownPoi)
                if (name.StartsWith(prefix)) return true;
            return false;
        }

        /// <summary>
        /// This ignores Enabled, and it returns null for any name that is not a trader's location.
        /// </summary>
        public static Trader TraderFor(string name)
        {
            return Traders.Find(t => t.Location == name);
        }

        /// <summary>
        /// Splits on commas and cuts each entry at its first colon, so a value may itself contain
        /// colons ("a:b:c" gives a → "b:c"). Entries with no colon or a leading colon are skipped,
        /// and a later duplicate name overwrites an earlier one. For example, "Coal:2,Resin,:5"
        /// gives just Coal → "2", and null gives an empty dictionary.
        /// </summary>
        private static Dictionary<string, string> Parse(string list)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string entry in (list ?? "").Split(','))
            {
                int colon = entry.IndexOf(':');
                if (colon <= 0) continue;
                result[entry.Substring(0, colon).Trim()] = entry.Substring(colon + 1).Trim();
            }
            return result;
        }
    }
}
