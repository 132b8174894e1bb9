// Stand-in for Jotunn's custom piece and console command: a renamed clone of a base prefab with the config applied.
using System;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        internal PieceConfig PieceConfig { get; }

        public CustomPiece(string name, string baseName, PieceConfig config)
        {
            PieceConfig = config;
            PiecePrefab = PrefabManager.Instance.CreateClonedPrefab(name, baseName);
            if (!PiecePrefab) return;
            Piece = PiecePrefab.GetComponent<Piece>();
            if (!Piece) return;
            if (config.Name != null) Piece.m_name = config.Name;
            if (config.Description != null) Piece.m_description = config.Description;
            // Here a category name outside the game's enum leaves the category unchanged, whereas
            // Jotunn can add it as a custom category.
            if (Enum.TryParse(config.Category, out Piece.PieceCategory category)) Piece.m_category = category;
            if (!string.IsNullOrEmpty(config.CraftingStation))
            {
                GameObject station = PrefabManager.Instance.GetPrefab(config.CraftingStation);
                Piece.m_craftingStation = station ? station.GetComponent<CraftingStation>() : null;
            }
            // Here requirement items are looked up once, at construction, and stay null if
            // ObjectDB is not loaded yet. Jotunn resolves them when it registers the piece.
            RequirementConfig[] reqs = config.Requirements;
            Piece.m_resources = new Piece.Requirement[reqs.Length];
            for (int i = 0; i < reqs.Length; i++)
            {
                GameObject item = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(reqs[i].Item) : null;
                if (!item) Logger.LogWarning($"{name}: requirement item {reqs[i].Item} not found");
                Piece.m_resources[i] = new Piece.Requirement
                {
                    m_resItem = item ? item.GetComponent<ItemDrop>() : null,
                    m_amount = reqs[i].Amount,
                    m_amountPerLevel = reqs[i].AmountPerLevel,
                    m_recover = reqs[i].Recover
                };
            }
        }
    }

    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public virtual bool IsCheat => false;
        public abstract void Run(string[] args);
    }
}
