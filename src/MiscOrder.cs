/*
 * Whenever a piece table refreshes its available pieces, the listed tribute and beacon pieces move
 * to the front of each category list that holds them, in the order of Order. Other pieces keep
 * their relative order, and lists holding none of them are left alone.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace ScoutingBeacons
{
    // The tribute pieces and the beacons are moved to the front of their build menu
    // category, in this order, every time the available pieces are updated, with
    // everything else where it was.
    [HarmonyPatch(typeof(PieceTable), nameof(PieceTable.UpdateAvailable))]
    internal static class MiscOrder
    {
        private static readonly string[] Order = { "tribute_meadows", "tribute_blackforest",
            "tribute_swamp", "tribute_mountains", "tribute_plains", "tribute_mistlands",
            "tribute_ashlands", "sb_beacon_bronze", "sb_beacon_silver",
            "sb_beacon_blackmetal" };

        private static void Postfix(PieceTable __instance)
        {
            if (__instance.m_availablePiecesByCategory == null) return;
            foreach (List<Piece> pieces in __instance.m_availablePiecesByCategory)
            {
                if (pieces == null || pieces.Count == 0) continue;
                List<Piece> moved = new List<Piece>();
                foreach (string name in Order)
                {
                    // Pieces are matched by GameObject name, only the first match per name moves,
                    // and the x test skips null or destroyed entries. [A, sb_beacon_silver, B,
                    // tribute_swamp] becomes [tribute_swamp, sb_beacon_silver, A, B].
                    Piece piece = pieces.Find(x => x && x.gameObject.name == name);
                    if (piece) moved.Add(piece);
                }
                if (moved.Count == 0) continue;

                pieces.RemoveAll(moved.Contains);
                pieces.InsertRange(0, moved);
            }
        }
    }
}
