// Stand-in for Valheim's Piece, PieceTable, CraftingStation and WearNTear: buildable pieces, the build menu and removal.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc = 0, Crafting = 1, BuildingWorkbench = 2, BuildingStonecutter = 3, Furniture = 4, Max = 5, All = 100 }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }

    public string m_name = "";
    public string m_description = "";
    public PieceCategory m_category;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
    public bool m_primaryTarget;
    public bool m_randomTarget;
    long m_creator;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCreator(long uid) => m_creator = uid;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropResources()
    {
        // Each requirement drops as one stack of its full amount, whatever the item's maximum
        // stack size, while Valheim splits the amount into stacks of at most that size.
        foreach (Requirement req in m_resources)
            if (req.m_recover && req.m_resItem && req.m_amount > 0)
                ItemDrop.DropItem(req.m_resItem.m_itemData, req.m_amount, transform.position + Vector3.up, Quaternion.identity);
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    public List<List<Piece>> m_availablePiecesByCategory = new List<List<Piece>>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateAvailable(HashSet<string> knownRecipies, Player player, bool hideUnavailable, bool noPlacementCost)
    {
        m_availablePiecesByCategory.Clear();
        for (int i = 0; i < (int)Piece.PieceCategory.Max; i++) m_availablePiecesByCategory.Add(new List<Piece>());
        foreach (GameObject go in m_pieces)
        {
            Piece piece = go ? go.GetComponent<Piece>() : null;
            if (!piece || piece.m_category >= Piece.PieceCategory.Max) continue;
            if (!noPlacementCost && knownRecipies != null && !knownRecipies.Contains(piece.m_name)) continue;
            if (hideUnavailable && !noPlacementCost && player && !player.HaveRequirements(piece)) continue;
            m_availablePiecesByCategory[(int)piece.m_category].Add(piece);
        }
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class WearNTear : MonoBehaviour
{
    // a player's removal, sent to the piece's owner (this peer)
    public void Remove() => RPC_Remove(ZDOMan.GetSessionID());

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Remove(long sender) => Destroy();

    // destruction by damage
    public void Destroy()
    {
        Piece piece = GetComponent<Piece>();
        if (piece) piece.DropResources();
        ZNetScene.instance.Destroy(gameObject);
    }
}
