using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;
using UnityEngine;

namespace ScoutingBeacons;

/// <summary>
/// Manual end-to-end test of the ore predictor, as a console command ("sb_orecheck", cheat-protected): run it standing
/// somewhere in a world and it measures how often the predictor agrees with where the ores actually are.
/// </summary>
public class OreCheckCommand : ConsoleCommand
{
    public override string Name => "sb_orecheck";
    public override string Help => "Scouting Beacons: compare predicted ore with real ore around you [radius, default 300]";
    public override bool IsCheat => true;

    /// <summary>How close two spots must be to count as the same deposit.</summary>
    private const float Match = 3f;

    public override void Run(string[] args)
    {
        Player player = Player.m_localPlayer;
        ZoneSystem zones = ZoneSystem.instance;
        // Ore deposits come from ZDOMan and zone data from ZoneSystem, both needing the server's
        // world data, so a plain client stops here.
        if (!player || !zones || !ZNet.instance || !ZNet.instance.IsServer())
        {
            Print("Run this in single player or as the host (needs the server's world data).");
            return;
        }

        // A missing or unparsable argument falls back to 300 m.
        float radius = args.Length > 0 && float.TryParse(args[0], out float r) ? r : 300f;
        Dictionary<string, string> ores = Settings.OreMarkers;

        // same prefab list the mod uses, but for everything, not only the ores we know about
        List<string> oreLike = zones.m_vegetation
            .Where(v => v.m_enable && v.m_prefab)
            .Select(v => v.m_prefab.name)
            .Where(n => n.ToLower().Contains("copper") || n.ToLower().Contains("tin") || n.ToLower().Contains("silver") ||
                        n.ToLower().Contains("mud") || n.ToLower().Contains("obsidian") || n.ToLower().Contains("meteor") ||
                        n.ToLower().Contains("brain") || n.ToLower().Contains("flametal") || n.ToLower().Contains("ore"))
            .Distinct().OrderBy(n => n).ToList();
        Print("Ore-like vegetation in this game: " +
              string.Join(", ", oreLike.Select(n => ores.ContainsKey(n) ? n : n + " (not in list)")));

        // real
        List<KeyValuePair<string, Vector3>> real = new();
        List<ZDO> list = new();
        foreach (var kv in ores)
        {
            // The list is cleared per prefab so each lookup starts empty and deposits are not
            // counted twice.
            list.Clear();
            int cursor = 0;
            // The iterative lookup is called until it reports completion, and cursor carries its
            // position between calls.
            while (!ZDOMan.instance.GetAllZDOsWithPrefabIterative(kv.Key, list, ref cursor)) { }
            foreach (ZDO zdo in list)
                // By its zone's centre, as the predictions are, so a counted zone keeps all its deposits.
                if (Utils.DistanceXZ(ZoneSystem.GetZonePos(ZoneSystem.GetZone(zdo.GetPosition())), player.transform.position) <= radius)
                    real.Add(new KeyValuePair<string, Vector3>(kv.Value, zdo.GetPosition()));
        }

        // predicted, zone by zone
        Vector3 centre = player.transform.position;
        Vector2s min = ZoneSystem.GetZone(centre - new Vector3(radius, 0, radius));
        Vector2s max = ZoneSystem.GetZone(centre + new Vector3(radius, 0, radius));
        List<KeyValuePair<string, Vector3>> predicted = new();
        int zonesChecked = 0;
        for (int x = min.x; x <= max.x; ++x)
            for (int y = min.y; y <= max.y; ++y)
            {
                Vector2s z = new(x, y);
                // A zone counts only when it is generated and its centre lies within the radius. A
                // deposit near the edge is included by its zone centre, not by its own distance.
                if (!zones.IsZoneGenerated(z) || Utils.DistanceXZ(ZoneSystem.GetZonePos(z), centre) > radius) continue;
                ++zonesChecked;
                OrePredictor.Predict(z, ores, predicted);
            }

        // scoring
        real = real.Where(kv => zones.IsZoneGenerated(ZoneSystem.GetZone(kv.Value)) &&
                                Utils.DistanceXZ(ZoneSystem.GetZonePos(ZoneSystem.GetZone(kv.Value)), centre) <= radius).ToList();
        // real was just filtered by the same zone rule as the prediction loop, so both sets cover
        // the same zones. The two directions count separately, so two predictions beside one
        // deposit both count as correct.
        int predictedCorrect = predicted.Count(p => real.Any(q => q.Key == p.Key && Utils.DistanceXZ(q.Value, p.Value) <= Match));
        int realCorrect = real.Count(q => predicted.Any(p => p.Key == q.Key && Utils.DistanceXZ(q.Value, p.Value) <= Match));
        // This takes the nearest real deposit of the same label for each prediction. A label with
        // no real deposit contributes 999, so one such prediction among ten exact ones averages
        // about 90.8 m.
        float meanDistance = predicted.Count == 0 || real.Count == 0 ? 0f
            : predicted.Average(p => real.Where(q => q.Key == p.Key).Select(q => Utils.DistanceXZ(q.Value, p.Value)).DefaultIfEmpty(999f).Min());

        Print($"{zonesChecked} generated zones within {radius:0} m: {real.Count} real deposits, {predicted.Count} predicted.");
        Print($"Predicted spots with a real deposit within {Match} m: {predictedCorrect}/{predicted.Count}. " +
              $"Real deposits predicted: {realCorrect}/{real.Count}. " +
              $"Average distance to the nearest real one: {meanDistance:0.0} m.");
        foreach (string label in real.Select(q => q.Key).Concat(predicted.Select(p => p.Key)).Distinct())
            Print($"  {label}: real {real.Count(q => q.Key == label)}, " +
                  $"predicted {predicted.Count(p => p.Key == label)}, " +
                  $"matched {predicted.Count(p => p.Key == label && real.Any(q => q.Key == label && Utils.DistanceXZ(q.Value, p.Value) <= Match))}");
        Print("(Mined-out deposits are gone from the world data, so they count as 'predicted but not real'.)");
    }

    private static void Print(string text)
    {
        // Console.instance can be null, so the log line is the copy that is always written.
        Console.instance?.Print(text);
        Jotunn.Logger.LogInfo($"[sb_orecheck] {text}");
    }
}
