/*
 * Patches other loaded mods with Harmony so they leave beacon containers alone. Each mod is found
 * by its plugin GUID, and its types and methods by name through reflection. Any lookup or patch
 * failure is logged as a warning and the game carries on without that patch. The patches check
 * Settings.BlockAutoFeeding on every call, so changing the setting takes effect without patching
 * again. Whether a container is a beacon is decided only from its GameObject name, through
 * IsBeacon.
 */
using System.Collections.Generic;
using UnityEngine;
using BepInEx.Bootstrap;
using HarmonyLib;
using Logger = Jotunn.Logger;

namespace ScoutingBeacons;

/// <summary>
/// Conflict handling for mods that move items into or out of containers themselves
/// (AzuAutoStore, AzuCraftyBoxes, OttoFuel and ServersideQoL): while the "Block automatic
/// feeding" setting is on, beacons are left out of their container handling.
/// </summary>
public static class Compat
{
    public const string OttoFuelGuid = "potto007.OttoFuel";
    public const string ServersideQoLGuid = "ArgusMagnus.ServersideQoL";

    /// <summary>True when ChestButler is installed.</summary>
    public static bool ChestButlerInstalled => Chainloader.PluginInfos.ContainsKey("eksolutions.chestbutler");

    /// <summary>
    /// A name counts as a beacon when, after Utils.GetPrefabName, BeaconTiers.ForPiece returns a
    /// tier for it; a null name never does.
    /// </summary>
    private static bool IsBeacon(string prefabName)
    {
        return prefabName != null
            && BeaconTiers.ForPiece(Utils.GetPrefabName(prefabName)) != null;
    }

    /// <summary>
    /// Each entry holds the plugin GUID, the full name of the type that declares
    /// AddContainer(Container), and a label for log messages. Both mods get the same prefix.
    /// </summary>
    private static readonly string[][] AzuMods =
    {
        new[] { "Azumatt.AzuAutoStore", "AzuAutoStore.Util.Boxes", "AzuAutoStore" },
        new[] { "Azumatt.AzuCraftyBoxes", "AzuCraftyBoxes.Util.Functions.Boxes", "AzuCraftyBoxes" },
    };

    public static void PatchAzumatt(Harmony harmony)
    {
        foreach (string[] entry in AzuMods)
        {
            // A mod that isn't loaded is skipped quietly. Only a loaded mod whose type or method
            // can't be found gives a warning.
            if (!Chainloader.PluginInfos.ContainsKey(entry[0]))
            {
                continue;
            }

            try
            {
                System.Type type = AccessTools.TypeByName(entry[1]);
                System.Reflection.MethodInfo target = type != null ? AccessTools.Method(type, "AddContainer", new[] { typeof(Container) }) : null;
                if (target == null)
                {
                    Logger.LogWarning($"{entry[2]} found but not the expected code; it may still use beacons");
                    continue;
                }

                harmony.Patch(target, prefix: new HarmonyMethod(typeof(Compat), nameof(NoAzuBeacons)));
                Logger.LogInfo($"{entry[2]}: beacons skipped while \"Block automatic feeding\" is on");
            }
            catch (System.Exception ex)
            {
                Logger.LogWarning($"Couldn't adjust {entry[2]}: {ex.Message}");
            }
        }
    }

    // skips beacons while automatic feeding is blocked
    private static bool NoAzuBeacons(Container __0)
    {
        // Harmony prefix: returning false skips the other mod's AddContainer, so no beacon is
        // added while the setting is on. __0 binds the first argument by position, so the
        // parameter's name in the other mod doesn't matter.
        return !Settings.BlockAutoFeeding.Value || !__0 || !IsBeacon(__0.gameObject.name);
    }

    public static void PatchOttoFuel(Harmony harmony)
    {
        if (!Chainloader.PluginInfos.ContainsKey(OttoFuelGuid))
        {
            return;
        }

        try
        {
            System.Type type = AccessTools.TypeByName("OttoFuel.TastyUtils");
            System.Reflection.MethodInfo target = type != null
                ? AccessTools.Method(type, "GetNearbyContainers") : null;
            // The return type must be List<Container>, because the postfix takes __result as that
            // type and edits it.
            if (target == null || target.ReturnType != typeof(List<Container>))
            {
                Logger.LogWarning("OttoFuel found but not the expected code; it may take fuel out of beacons");
                return;
            }

            harmony.Patch(target, postfix: new HarmonyMethod(typeof(Compat), nameof(NoOttoFuelFromBeacons)));
            Logger.LogInfo("OttoFuel: beacons skipped while \"Block automatic feeding\" is on");
        }
        catch (System.Exception ex)
        {
            Logger.LogWarning($"Couldn't adjust OttoFuel: {ex.Message}");
        }
    }

    private static void NoOttoFuelFromBeacons(List<Container> __result)
    {
        if (__result == null || !Settings.BlockAutoFeeding.Value)
        {
            return;
        }

        // Removes beacons from the returned list in place, so OttoFuel's caller never sees them.
        // Null or destroyed entries fail the first test and are kept.
        __result.RemoveAll(c => c && IsBeacon(c.gameObject.name));
    }

    public static void PatchServersideQoL(Harmony harmony)
    {
        if (!Chainloader.PluginInfos.ContainsKey(ServersideQoLGuid))
        {
            return;
        }

        try
        {
            System.Type registry = AccessTools.TypeByName("ServersideQoL.Processors.ContainerRegistryProcessor");
            System.Type processor = AccessTools.TypeByName("ServersideQoL.Processor");
            System.Reflection.MethodInfo stateCore = registry != null
                ? AccessTools.Method(registry, "GetStateCore") : null;
            System.Reflection.MethodInfo autoSort = processor != null
                ? AccessTools.Method(processor, "InitializePrefabInfoInternal") : null;
            // The two methods are patched together or not at all, so AutoStore is never half
            // excluded.
            if (stateCore == null || autoSort == null)
            {
                Logger.LogWarning("ServersideQoL found but not the expected code; AutoStore may store into beacons");
                return;
            }

            harmony.Patch(stateCore, postfix: new HarmonyMethod(typeof(Compat), nameof(NoAutoStoreIntoBeacons)));
            harmony.Patch(autoSort, prefix: new HarmonyMethod(typeof(Compat), nameof(NoAutoSortOfBeacons)));
            Logger.LogInfo("ServersideQoL: beacons excluded from AutoStore, AutoProcess and TameAssist while \"Block automatic feeding\" is on");
        }
        catch (System.Exception ex)
        {
            Logger.LogWarning($"Couldn't adjust ServersideQoL: {ex.Message}");
        }
    }

    /// <summary>
    /// Postfix on GetStateCore. __result is the per-container state object, reached only through
    /// reflection because its type isn't referenced here. Zeroing its three ranges for a beacon
    /// stops those features from reaching into it.
    /// </summary>
    private static void NoAutoStoreIntoBeacons(Container container, object __result)
    {
        if (__result == null || !container || !Settings.BlockAutoFeeding.Value
            || !IsBeacon(container.gameObject.name))
        {
            return;
        }

        // its AutoStore, AutoProcess and TameAssist ranges
        SetRangeZero(__result, "AutoStorePickupRange");
        SetRangeZero(__result, "AutoProcessFeedRange");
        SetRangeZero(__result, "TameAssistFeedRange");
    }

    // leaves properties it can't handle alone
    private static void SetRangeZero(object state, string name)
    {
        System.Reflection.PropertyInfo prop = AccessTools.Property(state.GetType(), name);
        if (prop == null || !prop.CanWrite || object.Equals(prop.GetValue(state), 0f))
        {
            return;
        }

        prop.SetValue(state, prop.PropertyType == typeof(float) ? (object)0f : (object)0f);
    }

    /// <summary>
    /// Prefix on the shared base Processor's method. It acts only when the instance's full type
    /// name is the AutoStore ContainerProcessor, so other processors still run normally.
    /// </summary>
    private static bool NoAutoSortOfBeacons(object __instance, object prefabInfo, ref bool __result)
    {
        if (!Settings.BlockAutoFeeding.Value || __instance == null
            || __instance.GetType().FullName != "ServersideQoL.AutoStore.ContainerProcessor")
        {
            return true;
        }

        string name = Traverse.Create(prefabInfo).Property("PrefabName").GetValue<string>();
        if (!IsBeacon(name))
        {
            return true;
        }

        // Setting the result to false and returning false skips the original method, so a beacon
        // prefab is reported as not handled by the auto-sort container processor.
        __result = false;
        return false;
    }
}
