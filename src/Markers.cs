/*
 * Finds map markers for a beacon and pins them on the asking player's map. The client sends the
 * beacon position, a search radius and what to look for. The server gathers labelled locations,
 * traders, ore objects, ore-bearing locations and, for zones not yet generated, predicted ores,
 * and replies with label and position pairs. The client keeps those on land the beacon has scouted
 * and skips ones already pinned or given before. It adds the rest and records what it gave in the
 * player's custom data, so the record lasts beyond the session.
 */
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace ScoutingBeacons
{
    // Markers are looked up on the server, which knows every location instance and
    // object, and sent back to the asking client to be pinned on its map.
    public static class Markers
    {
        // Locations already known to be absent, so the log isn't flooded every few seconds.
        private static readonly HashSet<string> s_unmatchedLogged = new HashSet<string>();
        private const string RequestRpc = "ScoutingBeacons_RequestMarkers";
        private const string ReplyRpc = "ScoutingBeacons_Markers";

        public const string PredictedSuffix = "";
        /// <summary>
        /// Horizontal distance in metres within which an ore pin counts as the same ore as another
        /// pin with that label.
        /// </summary>
        private const float SameOreDistance = 24f;

        /// <summary>
        /// Only the latest beacon to ask is kept, so a reply is applied to whichever beacon
        /// requested last.
        /// </summary>
        private static Beacon s_waiting;
        private static bool s_typesLogged;

        /// <summary>
        /// Both handlers are registered on every peer: OnRequest acts only on the server, OnReply
        /// on the client that asked. Nothing is registered while the routed RPC system doesn't
        /// exist.
        /// </summary>
        public static void Register()
        {
            if (ZRoutedRpc.instance == null) return;
            ZRoutedRpc.instance.Register<ZPackage>(RequestRpc, OnRequest);
            ZRoutedRpc.instance.Register<ZPackage>(ReplyRpc, OnReply);

            // A name that doesn't exist would never match anything and break silently.
            if (ZNetScene.instance)
            {
                // Ore marker keys are looked up as prefab names. One the scene lacks gets a
                // warning but stays in the settings.
                foreach (string name in Settings.OreMarkers.Keys)
                {
                    if (!ZNetScene.instance.GetPrefab(name))
                    {
                        Jotunn.Logger.LogWarning(
                            "Ore marker '" + name + "' doesn't exist in this game, ignored");
                    }
                }
            }
        }

        // Locations the game has with no label anywhere, written once the world has
        // generated. This is how to find locations added by another mod.
        private static void LogLocationTypes()
        {
            // Runs at most once per process. Returning before the flag is set when the zone system
            // is missing lets a later request try again.
            if (s_typesLogged || !ZoneSystem.instance) return;
            s_typesLogged = true;

            SortedSet<string> unlabelled = new SortedSet<string>();
            foreach (var instance in ZoneSystem.instance.m_locationInstances.Values)
            {
                string name = Name(instance);
                if (name.Length == 0) continue;
                // A name is left out as soon as any labelling setting recognises it.
                if (Settings.LocationLabel(name) != null) continue;
                if (Settings.IsKnownPoi(name)) continue;
                if (Settings.TraderFor(name) != null) continue;
                if (Settings.OreLocationLabel(name) != null) continue;
                unlabelled.Add(name);
            }

            Jotunn.Logger.LogInfo(string.Format(
                "Location types without a marker ({0}): {1}",
                unlabelled.Count, string.Join(", ", unlabelled)));
        }

        private static string Name(ZoneSystem.LocationInstance instance)
        {
            // Falls back from the prefab name to the location's name, and to an empty string when
            // the location is missing, which LogLocationTypes skips.
            return instance.m_location?.m_prefabName ?? instance.m_location?.m_name ?? "";
        }

        public static void Request(Beacon beacon)
        {
            BeaconTier tier = beacon.Tier;
            if (tier == null || ZRoutedRpc.instance == null) return;
            bool locations = tier.MarkLocations.Value;
            bool ores = tier.MarkOres.Value;
            if (!locations && !ores) return;

            s_waiting = beacon;

            // The server searches as far as two rings past the one being scouted.
            ZPackage pkg = new ZPackage();
            // Written in the order OnRequest reads them: position, radius, locations flag, ores
            // flag.
            pkg.Write(beacon.transform.position);
            // The radius is in metres: a beacon at ring 3 with width 32 asks for (3 + 2) × 32 =
            // 160 m. OnReply later drops whatever lies outside the rings scouted so far.
            pkg.Write((beacon.Ring + 2) * beacon.Land.Width);
            pkg.Write(locations);
            pkg.Write(ores);
            ZRoutedRpc.instance.InvokeRoutedRPC(
                ZRoutedRpc.instance.GetServerPeerID(), RequestRpc, pkg);
        }

        private static void OnRequest(long sender, ZPackage pkg)
        {
            // Only the server answers; any other peer that receives the call drops it.
            if (!ZNet.instance || !ZNet.instance.IsServer()) return;
            LogLocationTypes();
            Vector3 centre = pkg.ReadVector3();
            float radius = pkg.ReadSingle();
            bool locations = pkg.ReadBool();
            bool ores = pkg.ReadBool();

            List<KeyValuePair<string, Vector3>> found = new List<KeyValuePair<string, Vector3>>();
            if (locations) FindLocations(centre, radius, found);
            if (ores)
            {
                FindOres(centre, radius, found);
                FindOreLocations(centre, radius, found);
            }

            // The count comes first, then label and position pairs, read in that order by OnReply.
            // The reply goes only to the sender.
            ZPackage reply = new ZPackage();
            reply.Write(found.Count);
            foreach (var entry in found)
            {
                reply.Write(entry.Key);
                reply.Write(entry.Value);
            }
            ZRoutedRpc.instance.InvokeRoutedRPC(sender, ReplyRpc, reply);
        }

        private static bool Near(Vector3 a, Vector3 b, float radius)
        {
            float dx = a.x - b.x, dz = a.z - b.z;
            // Compares squared horizontal distance, ignoring height, so no square root is needed.
            // Points 30 m apart in x and 40 m in z are 50 m apart, within a radius of 50.
            return dx * dx + dz * dz <= radius * radius;
        }

        // Traders and labelled locations within the radius. Locations with no label are
        // logged once each.
        private static void FindLocations(Vector3 centre, float radius,
            List<KeyValuePair<string, Vector3>> found)
        {
            ZoneSystem zones = ZoneSystem.instance;
            if (!zones) return;

            // A trader with a placed instance is marked there only; otherwise each of
            // its candidate instances is marked as possible.
            HashSet<Settings.Trader> seen = new HashSet<Settings.Trader>();
            // This first pass covers every instance in the world, not only those in range. A
            // trader placed far away therefore still stops nearby candidates being marked as
            // possible.
            foreach (var instance in zones.m_locationInstances.Values)
            {
                Settings.Trader trader = Settings.TraderFor(Name(instance));
                if (trader != null && instance.m_placed) seen.Add(trader);
            }

            foreach (var instance in zones.m_locationInstances.Values)
            {
                if (!Near(instance.m_position, centre, radius)) continue;
                string name = Name(instance);

                Settings.Trader trader = Settings.TraderFor(name);
                if (trader != null)
                {
                    // A disabled trader is marked nowhere, placed or not.
                    if (!trader.Enabled.Value) continue;
                    if (seen.Contains(trader))
                    {
                        // With the trader placed somewhere, its unplaced instances in range add
                        // nothing.
                        if (instance.m_placed) found.Add(new
                            KeyValuePair<string, Vector3>(trader.Label, instance.m_position));
                    }
                    else
                    {
                        found.Add(new KeyValuePair<string, Vector3>(
                            trader.Label + " (possible)", instance.m_position));
                    }
                    continue;
                }

                string label = Settings.LocationLabel(name);
                if (label != null)
                {
                    found.Add(new KeyValuePair<string, Vector3>(label, instance.m_position));
                    continue;
                }
                // Ore-bearing locations are left to FindOreLocations, so they are neither pinned
                // here nor logged.
                if (Settings.OreLocationLabel(name) != null) continue;

                // Add returns true only the first time, so each unmarked name is logged once per
                // process.
                if (s_unmatchedLogged.Add(name))
                {
                    Jotunn.Logger.LogInfo(
                        "Location '" + name + "' isn't marked (add it to 07 - Locations / Extra locations to pin it)");
                }
            }
        }

        // Locations that hold ore, taken from the location instances.
        private static void FindOreLocations(Vector3 centre, float radius,
            List<KeyValuePair<string, Vector3>> found)
        {
            ZoneSystem zones = ZoneSystem.instance;
            if (!zones) return;

            foreach (var instance in zones.m_locationInstances.Values)
            {
                if (!Near(instance.m_position, centre, radius)) continue;
                string label = Settings.OreLocationLabel(Name(instance));
                if (label != null) found.Add(new KeyValuePair<string, Vector3>(label, instance.m_position));
            }
        }

        /// <summary>
        /// A shared buffer reused for each ore kind and cleared afterwards, so it holds no objects
        /// between requests.
        /// </summary>
        private static readonly List<ZDO> s_zdos = new List<ZDO>();

        // One search per ore kind, run until the engine reports it complete.
        private static void FindOres(Vector3 centre, float radius,
            List<KeyValuePair<string, Vector3>> found)
        {
            if (ZDOMan.instance == null) return;
            foreach (var ore in Settings.OreMarkers)
            {
                s_zdos.Clear();
                int cursor = 0;
                // Each call gathers part of that prefab's objects and advances the cursor,
                // returning true once the search is complete. The empty loop runs it to the end
                // within this one request.
                while (!ZDOMan.instance.GetAllZDOsWithPrefabIterative(ore.Key, s_zdos, ref cursor)) { }
                foreach (ZDO zdo in s_zdos)
                {
                    if (Near(zdo.GetPosition(), centre, radius))
                        found.Add(new KeyValuePair<string, Vector3>(ore.Value, zdo.GetPosition()));
                }
            }
            s_zdos.Clear();

            // Zones not generated yet have no objects, so their ores are predicted.
            if (Settings.PredictOres.Value) PredictOres(centre, radius, found);
        }

        // On the server: objects are only placed when a zone is generated, so for the
        // zones that aren't, the ore is predicted instead.
        private static void PredictOres(Vector3 centre, float radius, List<KeyValuePair<string, Vector3>> found)
        {
            ZoneSystem zones = ZoneSystem.instance;
            if (!zones) return;

            List<KeyValuePair<string, Vector3>> predicted = new List<KeyValuePair<string, Vector3>>();
            // Walks the zones that cover the square around the search circle. The Near test below
            // drops predicted ores lying in the square's corners.
            Vector2s min = ZoneSystem.GetZone(centre - new Vector3(radius, 0, radius));
            Vector2s max = ZoneSystem.GetZone(centre + new Vector3(radius, 0, radius));
            for (int x = min.x; x <= max.x; x++)
                for (int y = min.y; y <= max.y; y++)
                {
                    Vector2s zoneID = new Vector2s(x, y);
                    if (zones.IsZoneGenerated(zoneID)) continue; // the engine's numbers stand

                    predicted.Clear();
                    // The predicted list is cleared and reused for each zone.
                    OrePredictor.Predict(zoneID, Settings.OreMarkers, predicted);
                    foreach (var entry in predicted)
                    {
                        if (Near(entry.Value, centre, radius))
                            found.Add(new KeyValuePair<string, Vector3>(entry.Key ?? "", entry.Value));
                    }
                }
        }

        private static void OnReply(long sender, ZPackage pkg)
        {
            Beacon beacon = s_waiting;
            Minimap map = Minimap.instance;
            // The reply is dropped when no beacon is waiting or there is no map or local player.
            if (!beacon || !map || !Player.m_localPlayer) return;

            int count = pkg.ReadInt();
            // Markers already handled in this reply, so duplicates are skipped.
            List<KeyValuePair<string, Vector3>> handled = new List<KeyValuePair<string, Vector3>>();
            int added = 0;
            bool remembered = false;
            for (int i = 0; i < count; i++)
            {
                string label = pkg.ReadString();
                Vector3 pos = pkg.ReadVector3();

                // Only markers on land this beacon has scouted so far.
                if (!beacon.Land.Scouted(pos, beacon.Ring)) continue;

                // Ore markers merge with other pins of the same kind within several
                // metres; locations sit under pins from other mods, so only near-exact
                // positions count as present.
                bool merging = Settings.OreMarkers.ContainsValue(label) || Settings.OreLocations.ContainsValue(label);
                // An ore label within 24 m of a handled or existing pin with that label is taken
                // as the same ore; any other label counts only within 5 m.
                float merge = merging ? SameOreDistance : 5f;

                if (handled.Exists(m => m.Key == label && Near(m.Value, pos, merge))) continue;

                // A pin given before is not given again, so one the player deleted
                // stays deleted.
                if (Settings.KeepDeletedPins.Value && Given(label, pos, merge)) continue;

                // A pin already on the map is recorded as given. With KeepDeletedPins on, once the
                // player deletes it, later replies don't bring it back.
                if (HasPin(map, label, pos, merge))
                {
                    Remember(label, pos);
                    handled.Add(new KeyValuePair<string, Vector3>(label, pos));
                    remembered = true;
                    continue;
                }

                // Only one name per ore: a predicted pin is skipped where the plain one
                // is, and a plain pin replaces a predicted one.
                bool predicted = PredictedSuffix.Length > 0 && label.EndsWith(PredictedSuffix);
                string plain = predicted ? label.Substring(0, label.Length - PredictedSuffix.Length) : label;
                if (predicted && HasPin(map, plain, pos, merge)) continue;
                if (merging && !predicted && PredictedSuffix.Length > 0) RemovePins(map, label, pos, merge);
                // Recorded so later entries in this reply with the same label close by are
                // skipped.
                handled.Add(new KeyValuePair<string, Vector3>(label, pos));

                // Ore pins use Icon3 and every other marker uses Icon2.
                map.AddPin(pos, merging ? Minimap.PinType.Icon3 : Minimap.PinType.Icon2,
                    label, true, false);
                Remember(label, pos);
                added++;
            }

            // Saving also when only existing pins were met keeps their record in the player's
            // custom data.
            if (added > 0 || remembered) SaveGiven();
            if (added > 0)
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft,
                    $"{beacon.Tier.DisplayName}: {added} new markers");
            }
        }

        // ----- Remembering which pins the beacons put here -----
        //
        // The game keeps no link between a pin and the beacon that placed it, so
        // whether a pin is this mod's is decided by where it is.
        private static readonly List<KeyValuePair<string, Vector3>> s_given =
            new List<KeyValuePair<string, Vector3>>();
        private const string GivenKey = "ScoutingBeacons_pins";
        private static Player s_givenFor;

        /// <summary>
        /// Reads the record only when the local player object changes, so another character gets
        /// its own record and the previous one is cleared. Lines are "label|x|z" with whole-metre
        /// coordinates. A line without exactly three parts, or with a non-integer coordinate, is
        /// skipped.
        /// </summary>
        private static void LoadGiven()
        {
            Player player = Player.m_localPlayer;
            if (s_givenFor == player) return;
            s_givenFor = player;
            s_given.Clear();
            if (!player || !player.m_customData.TryGetValue(GivenKey, out string data)) return;

            foreach (string line in data.Split('\n'))
            {
                string[] parts = line.Split('|');
                if (parts.Length != 3) continue;
                if (!int.TryParse(parts[1], out int x) || !int.TryParse(parts[2], out int z)) continue;
                s_given.Add(new KeyValuePair<string, Vector3>(parts[0], new Vector3(x, 0, z)));
            }
        }

        // Whether a pin with this label was given near this position before.
        private static bool Given(string label, Vector3 pos, float distance)
        {
            LoadGiven();
            return s_given.Exists(g => g.Key == label && Near(g.Value, pos, distance));
        }

        private static void Remember(string label, Vector3 pos)
        {
            LoadGiven();
            // A pin found or given again on a later reply is remembered once.
            Vector3 at = new Vector3(Mathf.Round(pos.x), 0f, Mathf.Round(pos.z));
            if (s_given.Exists(g => g.Key == label && g.Value == at)) return;
            s_given.Add(new KeyValuePair<string, Vector3>(label, at));
        }

        private static void SaveGiven()
        {
            Player player = Player.m_localPlayer;
            if (!player) return;
            StringBuilder sb = new StringBuilder();
            foreach (var g in s_given)
            {
                // A "|" inside a label is written as "/" so each line still splits into exactly
                // three parts when loaded.
                sb.Append(g.Key.Replace("|", "/")).Append('|')
                  .Append((int)g.Value.x).Append('|').Append((int)g.Value.z).Append('\n');
            }
            // The trailing newline is trimmed so the stored value ends without an empty line.
            player.m_customData[GivenKey] = sb.ToString().TrimEnd('\n');
        }

        private static void RemovePins(Minimap map, string label, Vector3 pos, float distance)
        {
            // A copy is iterated because RemovePin changes m_pins during the loop.
            foreach (Minimap.PinData pin in new List<Minimap.PinData>(map.m_pins))
            {
                if (pin.m_name == label && Near(pin.m_pos, pos, distance)) map.RemovePin(pin);
            }
        }

        /// <summary>
        /// The label must match exactly; the position need only be within the horizontal distance.
        /// </summary>
        private static bool HasPin(Minimap map, string label, Vector3 pos, float distance)
        {
            foreach (Minimap.PinData pin in map.m_pins)
            {
                if (pin.m_name == label && Near(pin.m_pos, pos, distance)) return true;
            }
            return false;
        }
    }
}
