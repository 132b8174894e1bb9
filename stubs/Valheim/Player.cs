// Stand-in for Valheim's Character, Humanoid and Player: the local player with an id, an inventory, custom data and building.
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour { }

public class Humanoid : Character { }

public class Player : Humanoid
{
    public static Player m_localPlayer;
    static long s_lastID;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    readonly Inventory m_inventory = new Inventory("Inventory", null, 8, 4);
    /// <summary>
    /// Ids count up from one in each process in this stub, while Valheim takes the id from the
    /// player profile.
    /// </summary>
    readonly long m_playerID = ++s_lastID;

    /// <summary>
    /// Every Player that wakes becomes the local player in this stub, while Valheim sets
    /// m_localPlayer through SetLocalPlayer.
    /// </summary>
    void Awake() => m_localPlayer = this;

    public long GetPlayerID() => m_playerID;

    public Inventory GetInventory() => m_inventory;

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool log = true) =>
        System.Console.WriteLine("[" + type + "] " + msg);

    internal bool HaveRequirements(Piece piece)
    {
        foreach (Piece.Requirement req in piece.m_resources)
            if (req.m_resItem && m_inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name) < req.m_amount) return false;
        return true;
    }

    public bool PlacePiece(Piece piece, Vector3 pos, Quaternion rot)
    {
        if (!HaveRequirements(piece)) return false;
        foreach (Piece.Requirement req in piece.m_resources)
            if (req.m_resItem) m_inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, req.m_amount);
        Object.Instantiate(piece.gameObject, pos, rot).GetComponent<Piece>().SetCreator(GetPlayerID());
        return true;
    }
}
