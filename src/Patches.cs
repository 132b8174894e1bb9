/*
 * Hooks game methods so beacon pieces behave as beacons on top of the containers they are built
 * from. Opening a beacon copies map data and asks for markers, hover text is rewritten, and the
 * inventory GUI drives a beacon panel that can feed the beacon when it closes. A prefix on
 * RPC_Remove sets s_removing and a finalizer clears it, so DropResources can tell a hammer removal
 * from any other destruction and withhold a beacon's materials in the other cases.
 */
using HarmonyLib;
using UnityEngine;

namespace ScoutingBeacons
{
    [HarmonyPatch]
    static class Patches
    {
        /// <summary>
        /// holds the piece whose RPC_Remove is running, and null at all other times.
        /// </summary>
        static WearNTear s_removing;

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        [HarmonyPostfix]
        static void CheckFuel()
        {
            Settings.CheckFuelNames();
        }

        [HarmonyPatch(typeof(Container), "Interact")]
        [HarmonyPostfix]
        static void Interact(Container __instance, Humanoid character, bool hold, bool __result)
        {
            // skips failed opens, held-key interactions and other players' opens, so the map work
            // runs only for the local player's own tap.
            if (!__result || hold || character != Player.m_localPlayer) return;
            Beacon beacon = __instance.GetComponent<Beacon>();
            if (!beacon) return;
            // the message appears only when TransferMap reports a positive count, but markers are
            // requested on every open.
            if (beacon.TransferMap() > 0)
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, beacon.Tier.DisplayName + ": map updated");
            Markers.Request(beacon);
        }

        [HarmonyPatch(typeof(Game), "Start")]
        [HarmonyPostfix]
        static void RegisterRpcs()
        {
            Markers.Register();
        }

        [HarmonyPatch(typeof(Piece), "SetCreator")]
        [HarmonyPostfix]
        static void SetCreator(Piece __instance, long uid)
        {
            // SetCreator fires for every placed piece, and m_localPlayer can be null, so only
            // pieces the local player created take a snapshot.
            if (!Player.m_localPlayer || uid != Player.m_localPlayer.GetPlayerID()) return;
            Beacon beacon = __instance.GetComponent<Beacon>();
            if (beacon) beacon.SnapshotKnownMap();
        }

        [HarmonyPatch(typeof(Container), "GetHoverText")]
        [HarmonyPostfix]
        static void GetHoverText(Container __instance, ref string __result)
        {
            Beacon beacon = __instance.GetComponent<Beacon>();
            if (beacon) __result = beacon.GetHoverText(__result);
        }

        [HarmonyPatch(typeof(InventoryGui), "Show")]
        [HarmonyPostfix]
        static void Show(InventoryGui __instance)
        {
            BeaconPanel.Ensure(__instance);
        }

        [HarmonyPatch(typeof(InventoryGui), "Update")]
        [HarmonyPostfix]
        static void GuiUpdate(InventoryGui __instance)
        {
            BeaconPanel.Refresh(__instance);
        }

        [HarmonyPatch(typeof(InventoryGui), "CloseContainer")]
        [HarmonyPrefix]
        static void CloseContainer(InventoryGui __instance)
        {
            // as a prefix this runs before the original close, and it does nothing unless the
            // setting is on.
            if (!Settings.ConvertOnClose.Value) return;
            Beacon beacon = BeaconPanel.OpenBeacon(__instance);
            if (beacon) beacon.Feed(true);
        }

        // Removal is detected so the player can still get their materials
        // back.
        [HarmonyPatch(typeof(WearNTear), "RPC_Remove")]
        [HarmonyPrefix]
        static void RemoveStart(WearNTear __instance)
        {
            s_removing = __instance;
        }

        [HarmonyPatch(typeof(WearNTear), "RPC_Remove")]
        [HarmonyFinalizer]
        static void RemoveEnd()
        {
            // a finalizer still runs if RPC_Remove throws, so a stale piece never stays in
            // s_removing.
            s_removing = null;
        }

        [HarmonyPatch(typeof(Piece), "DropResources")]
        [HarmonyPrefix]
        static bool DropResources(Piece __instance)
        {
            if (Settings.DropResourcesOnDestroy.Value) return true;
            if (!__instance.GetComponent<Beacon>()) return true;
            // true keeps the vanilla drop. A beacon broken by damage with the setting off finds
            // s_removing null and drops nothing, while a hammer removal matches its own object and
            // drops.
            return s_removing && s_removing.gameObject == __instance.gameObject;
        }
    }
}
