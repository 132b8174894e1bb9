// Stand-in for Valheim's vanilla prefabs: the items, pieces, ore rocks and effects the plug-in names, under a persistent inactive holder.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

internal static class VanillaContent
{
    internal static GameObject Holder;
    internal static readonly Dictionary<string, string> Words = new Dictionary<string, string>();
    static readonly string[] ItemNames = { "Wood", "Stone", "FineWood", "Resin", "Coal", "SurtlingCore", "Bronze", "Silver",
        "BlackMetal", "Crystal", "Iron", "Copper", "Tin", "Flint" };
    static readonly string[] OreRocks = { "rock4_copper", "MineRock_Tin", "silvervein", "MineRock_Obsidian" };

    internal static void Create()
    {
        if (Holder) return;
        Holder = new GameObject("_VanillaPrefabs");
        Holder.SetActive(false);
        Object.DontDestroyOnLoad(Holder);
        GameObject db = new GameObject("_ObjectDB");
        db.SetActive(false);
        Object.DontDestroyOnLoad(db);
        ObjectDB objectDB = db.AddComponent<ObjectDB>();
        GameObject sceneObject = new GameObject("_ZNetScene");
        Object.DontDestroyOnLoad(sceneObject);
        ZNetScene scene = sceneObject.AddComponent<ZNetScene>();

        foreach (string name in ItemNames) objectDB.m_items.Add(Item(name, 50));
        PieceTable hammerTable = Prefab("_HammerPieceTable").AddComponent<PieceTable>();
        GameObject hammer = Item("Hammer", 1);
        hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = hammerTable;
        objectDB.m_items.Add(hammer);

        Piece workbench = MakePiece("piece_workbench", "$piece_workbench", "Workbench", Piece.PieceCategory.Crafting, "Wood", 10);
        workbench.gameObject.AddComponent<CraftingStation>().m_name = "$piece_workbench";
        Piece incinerator = MakePiece("incinerator", "$piece_incinerator", "Obliterator", Piece.PieceCategory.Misc, "Stone", 5, "SurtlingCore", 1);
        incinerator.m_primaryTarget = incinerator.m_randomTarget = true;
        Container container = incinerator.gameObject.AddComponent<Container>();
        container.m_name = "$piece_incinerator";
        container.m_width = container.m_height = 1;
        incinerator.gameObject.AddComponent<Incinerator>();
        Child(incinerator.gameObject, "model").AddComponent<MeshRenderer>().sharedMaterial =
            new Material("incinerator_mat", "_Color", "_MainTex", "_EmissionColor");
        GameObject lever = Child(incinerator.gameObject, "switch");
        lever.AddComponent<Switch>();
        lever.AddComponent<MeshRenderer>().sharedMaterial = new Material("lever_mat", "_Color", "_MainTex");
        hammerTable.m_pieces.AddRange(new[] { workbench.gameObject,
            MakePiece("piece_banner01", "$piece_banner01", "Banner", Piece.PieceCategory.Misc, "FineWood", 2).gameObject, incinerator.gameObject,
            MakePiece("sign", "$piece_sign", "Sign", Piece.PieceCategory.Misc, "FineWood", 1).gameObject,
            MakePiece("tribute_meadows", "$piece_tribute_meadows", "Meadows offering", Piece.PieceCategory.Misc, "Stone", 10).gameObject });

        GameObject ball = Prefab("demister_ball");
        ball.AddComponent<ZNetView>();
        ball.AddComponent<Light>().color = new Color(0.6f, 0.9f, 1f);
        GameObject effects = Child(ball, "effects");
        effects.AddComponent<ParticleSystem>();
        effects.AddComponent<ParticleSystemRenderer>().sharedMaterial = new Material("demister_glow", "_Color", "_TintColor");

        foreach (string name in OreRocks)
        {
            GameObject rock = Prefab(name);
            rock.AddComponent<ZNetView>();
            rock.AddComponent<MeshRenderer>().sharedMaterial = new Material("rock_mat", "_Color", "_MainTex");
        }
        foreach (Transform prefab in Holder.transform)
            if (prefab.GetComponent<ZNetView>()) scene.AddPrefab(prefab.gameObject);
        db.SetActive(true);
    }

    static GameObject Prefab(string name) => Child(Holder, name);

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static GameObject Item(string name, int stack)
    {
        GameObject go = Prefab(name);
        go.AddComponent<ZNetView>();
        ItemDrop.ItemData item = go.AddComponent<ItemDrop>().m_itemData;
        item.m_shared.m_name = "$item_" + name.ToLower();
        item.m_shared.m_maxStackSize = stack;
        item.m_dropPrefab = go;
        // "FineWood" reads "Fine wood"
        string word = Regex.Replace(name, "(?<=[a-z])([A-Z])", " $1");
        Words["item_" + name.ToLower()] = word[0] + word.Substring(1).ToLower();
        return go;
    }

    // a piece paid with (item, amount) pairs, all recovered on removal
    static Piece MakePiece(string name, string token, string word, Piece.PieceCategory category, params object[] cost)
    {
        GameObject go = Prefab(name);
        Piece piece = go.AddComponent<Piece>();
        go.AddComponent<ZNetView>();
        go.AddComponent<WearNTear>();
        piece.m_name = token;
        piece.m_category = category;
        Words[token.Substring(1)] = word;
        piece.m_resources = new Piece.Requirement[cost.Length / 2];
        for (int i = 0; i < piece.m_resources.Length; i++)
            piece.m_resources[i] = new Piece.Requirement
            {
                m_resItem = Holder.transform.Find((string)cost[2 * i]).GetComponent<ItemDrop>(),
                m_amount = (int)cost[2 * i + 1]
            };
        return piece;
    }
}
