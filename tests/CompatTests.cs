/*
 * Checks that other mods' container helpers leave beacons alone while BlockAutoFeeding is on,
 * which is its value unless a test changes it, and treat beacons as ordinary containers once it is
 * off. Each test builds a bronze beacon at Home, often beside a bare container, and asks the other
 * mod's own code which containers it would use. The last test hides one mod's expected type and
 * checks that the plug-in's patching then only logs a warning.
 */
using System;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace ScoutingBeacons.Tests
{
    public class CompatTests : Game
    {
        /// <summary>
        /// Creates a bare container at the origin, about 5.7 m from Home, so it falls inside every
        /// search radius used here.
        /// </summary>
        private Container Chest() => new GameObject("piece_chest").AddComponent<Container>();

        [Fact]
        public void AzumattsModsSkipBeaconsWhileFeedingIsBlocked()
        {
            Container beacon = Build(Home).Container, chest = Chest();
            // The static lists are cleared first, so the expected sequences hold only what this
            // loop adds.
            AzuAutoStore.Util.Boxes.Containers.Clear();
            AzuCraftyBoxes.Util.Functions.Boxes.Containers.Clear();
            // The first pass runs blocked and the second unblocked. The auto-store list gets only
            // the chest in the first pass and both containers in the second, which gives chest,
            // beacon, chest. The crafting-box list gets the beacon only in the second pass. These
            // lists keep duplicates, so the chest appears twice.
            foreach (bool block in new[] { true, false })
            {
                Set(Settings.BlockAutoFeeding, block);
                AzuAutoStore.Util.Boxes.AddContainer(beacon);
                AzuAutoStore.Util.Boxes.AddContainer(chest);
                AzuCraftyBoxes.Util.Functions.Boxes.AddContainer(beacon);
            }
            Assert.Equal(new[] { chest, beacon, chest }, AzuAutoStore.Util.Boxes.Containers);
            Assert.Equal(new[] { beacon }, AzuCraftyBoxes.Util.Functions.Boxes.Containers);
        }

        [Fact]
        public void OttoFuelFindsNoBeaconsWhileFeedingIsBlocked()
        {
            Container beacon = Build(Home).Container, chest = Chest();
            // Feeding is blocked here, so within 20 m of Home only the chest is found.
            Assert.Equal(new[] { chest }, OttoFuel.TastyUtils.GetNearbyContainers(Home, 20f));
            Set(Settings.BlockAutoFeeding, false);
            Assert.Contains(beacon, OttoFuel.TastyUtils.GetNearbyContainers(Home, 20f));
        }

        [Fact]
        public void ServersideQoLLeavesBeaconsOutOfAutoStoreAndAutoSort()
        {
            Container beacon = Build(Home).Container;
            var registry = new ServersideQoL.Processors.ContainerRegistryProcessor();
            var state = registry.GetStateCore(beacon);
            // While feeding is blocked, every feed and pickup range in the beacon's state is zero,
            // while an ordinary container gets a 10 m pickup range.
            Assert.Equal((0f, 0f, 0f), (state.AutoStorePickupRange, state.AutoProcessFeedRange, state.TameAssistFeedRange));
            Assert.Equal(10f, registry.GetStateCore(Chest()).AutoStorePickupRange);

            var beaconInfo = new ServersideQoL.PrefabInfo(ZNetScene.instance.GetPrefab("sb_beacon_bronze"));
            // The auto-store processor refuses the beacon prefab, yet the registry still accepts
            // it and the incinerator is still accepted. Only beacons are left out.
            Assert.False(new ServersideQoL.AutoStore.ContainerProcessor().InitializePrefabInfoInternal(beaconInfo));
            Assert.True(registry.InitializePrefabInfoInternal(beaconInfo));
            Assert.True(new ServersideQoL.AutoStore.ContainerProcessor().InitializePrefabInfoInternal(
                new ServersideQoL.PrefabInfo(ZNetScene.instance.GetPrefab("incinerator"))));
            Set(Settings.BlockAutoFeeding, false);
            // Once feeding is unblocked, the beacon gets a 10 m tame-assist feed range.
            Assert.Equal(10f, registry.GetStateCore(beacon).TameAssistFeedRange);
        }

        [Fact]
        public void ChestButlerLeavesATickingBeaconToManualSorting()
        {
            Beacon beacon = Build(Home);
            ZDO zdo = beacon.GetComponent<ZNetView>().GetZDO();
            // Two seconds give the beacon's update time to set the manual-sort flag while feeding
            // is blocked.
            Run(2);
            Assert.True(zdo.GetBool("psort_manual"));
            Set(Settings.BlockAutoFeeding, false);
            Run(2);
            // The default of true makes this check fail if the key is missing, so the flag must
            // have been written as false.
            Assert.False(zdo.GetBool("psort_manual", true));
        }

        /// <summary>
        /// This is a Harmony prefix on AccessTools.TypeByName. For this one name it sets the result
        /// to null and returns false, which skips the original, so the type looks absent. Every
        /// other name runs the original.
        /// </summary>
        private static bool HideOttoFuel(string name, ref Type __result)
        {
            if (name != "OttoFuel.TastyUtils") return true;
            __result = null;
            return false;
        }

        [Fact]
        public void AModWithoutTheExpectedCodeIsLoggedAndLeftAlone()
        {
            // The hiding patch and the compat patching share this Harmony id, so UnpatchAll in
            // finally removes both, even when the assertion fails.
            Harmony harmony = new Harmony("tests.hide");
            harmony.Patch(AccessTools.Method(typeof(AccessTools), nameof(AccessTools.TypeByName)),
                prefix: new HarmonyMethod(typeof(CompatTests), nameof(HideOttoFuel)));
            try
            {
                Assert.Contains("OttoFuel found but not the expected code; it may take fuel out of beacons",
                    Output(() => Compat.PatchOttoFuel(harmony)));
            }
            finally { harmony.UnpatchAll("tests.hide"); }
            // The plug-in's own postfix from startup has a different id and must be the only
            // postfix left, so the failed lookup added none.
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(OttoFuel.TastyUtils), "GetNearbyContainers")).Postfixes);
        }
    }
}
