/*
 * Checks the sb_orecheck console command, which compares predicted ore spots with real deposits in
 * generated zones near the player and prints a report. The first test predicts the player's zone,
 * places one real deposit on a predicted spot and one away from all of them, then reads the
 * counts. The second test checks that the command is refused without cheats or when the game isn't
 * the server.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ScoutingBeacons.Tests
{
    public class OreCheckTests : Game
    {
        [Fact]
        public void OreCheckComparesPredictedWithRealDeposits()
        {
            Vector2s zone = ZoneSystem.GetZone(Player.transform.position);
            // The zone must count as generated to be included in the report.
            ZoneSystem.instance.m_generatedZones.Add(zone);
            List<KeyValuePair<string, Vector3>> predicted = new List<KeyValuePair<string, Vector3>>();
            OrePredictor.Predict(zone, Settings.OreMarkers, predicted);
            Assert.NotEmpty(predicted);
            Vector3 none = new Vector3(-20f, 0f, -20f);
            // The spare deposit must lie more than 3 m from every predicted spot so that it stays
            // unmatched.
            Assert.All(predicted, p => Assert.True(Utils.DistanceXZ(p.Value, none) > 3f));
            foreach (Vector3 at in new[] { predicted[0].Value, none })
                ZDOMan.instance.CreateNewZDO(at, "rock4_copper".GetStableHashCode());

            Console.instance.m_cheat = true;
            string report = Output(() => Console.instance.TryRunCommand("sb_orecheck 100"));
            Assert.Contains($"1 generated zones within 100 m: 2 real deposits, {predicted.Count} predicted.", report);
            Assert.Contains($"Predicted spots with a real deposit within 3 m: 1/{predicted.Count}. Real deposits predicted: 1/2.", report);
            Assert.Contains($"  Copper: real 2, predicted {predicted.Count}, matched 1", report);
            // The ore-like vegetation is listed sorted by name.
            Assert.Contains("Ore-like vegetation in this game: MineRock_Obsidian, MineRock_Tin, rock4_copper, silvervein", report);
            // a counted zone counts all its deposits, as it counts all its predictions
            Assert.Contains($"1 generated zones within 10 m: 2 real deposits, {predicted.Count} predicted.",
                Output(() => Console.instance.TryRunCommand("sb_orecheck 10")));
            // A radius that isn't a number falls back to 300 m.
            Assert.Contains("generated zones within 300 m", Output(() => Console.instance.TryRunCommand("sb_orecheck far")));
        }

        [Fact]
        public void OreCheckNeedsTheServerAndCheats()
        {
            string refused = Output(() => Console.instance.TryRunCommand("sb_orecheck"));
            Assert.DoesNotContain("generated zones", refused);
            // Without cheats the command is refused with the cheats message, and no report is
            // printed.
            Assert.Contains("Cheats are not enabled", refused);

            Console.instance.m_cheat = true;
            // With cheats on but the game not the server, the command asks to be run where the
            // world data is.
            ZNet.m_isServer = false;
            string client = Output(() => Console.instance.TryRunCommand("sb_orecheck"));
            Assert.Contains("Run this in single player or as the host (needs the server's world data).", client);
            Assert.DoesNotContain("generated zones", client);
        }
    }
}
