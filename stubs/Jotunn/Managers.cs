// Stand-in for Jotunn's prefab, piece and command managers: clones, piece tables, ZNetScene and the game console.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;
        readonly Dictionary<string, GameObject> m_prefabs = new Dictionary<string, GameObject>();
        GameObject m_holder;

        internal static void InvokeOnVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        public GameObject GetPrefab(string name)
        {
            if (m_prefabs.TryGetValue(name, out GameObject own) && own) return own;
            GameObject prefab = ZNetScene.instance ? ZNetScene.instance.GetPrefab(name) : null;
            if (!prefab && ObjectDB.instance) prefab = ObjectDB.instance.GetItemPrefab(name);
            return prefab;
        }

        internal GameObject CreateClonedPrefab(string name, string baseName)
        {
            GameObject source = GetPrefab(baseName);
            if (!source)
            {
                Logger.LogError($"Base prefab {baseName} for {name} not found");
                return null;
            }
            if (!m_holder)
            {
                m_holder = new GameObject("JotunnPrefabs");
                m_holder.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(m_holder);
            }
            GameObject clone = UnityEngine.Object.Instantiate(source, m_holder.transform);
            clone.name = name;
            m_prefabs[name] = clone;
            return clone;
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        /// <summary>
        /// Unlike Jotunn, which queues a piece and adds it once the game has loaded its tables,
        /// this stub adds it at once. ObjectDB and ZNetScene must therefore already exist.
        /// </summary>
        public bool AddPiece(CustomPiece customPiece)
        {
            if (!customPiece.PiecePrefab) return false;
            PieceTable table = ObjectDB.instance.m_items
                .Select(item => item ? item.GetComponent<ItemDrop>() : null)
                .Select(drop => drop ? drop.m_itemData.m_shared.m_buildPieces : null)
                .FirstOrDefault(t => t && t.gameObject.name == customPiece.PieceConfig.PieceTable);
            if (!table)
            {
                Logger.LogError($"Piece table {customPiece.PieceConfig.PieceTable} for {customPiece.PiecePrefab.name} not found");
                return false;
            }
            if (!table.m_pieces.Contains(customPiece.PiecePrefab)) table.m_pieces.Add(customPiece.PiecePrefab);
            ZNetScene.instance.AddPrefab(customPiece.PiecePrefab);
            return true;
        }
    }

    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();

        public void AddConsoleCommand(ConsoleCommand cmd)
        {
            // the game's command registers itself with the console
            new global::Console.ConsoleCommand(cmd.Name, cmd.Help, args => cmd.Run(args.Skip(1).ToArray()), cmd.IsCheat);
        }
    }
}
