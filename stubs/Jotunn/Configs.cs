// Stand-in for Jotunn's piece configuration: name, table, category, station and requirements of a custom piece.
using System.Collections.Generic;

namespace Jotunn.Configs
{
    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public string CraftingStation { get; set; }
        internal RequirementConfig[] Requirements => m_requirements.ToArray();
        readonly List<RequirementConfig> m_requirements = new List<RequirementConfig>();

        public void AddRequirement(RequirementConfig requirementConfig) => m_requirements.Add(requirementConfig);
    }

    public class RequirementConfig
    {
        public string Item { get; set; }
        public int Amount { get; set; }
        public int AmountPerLevel { get; set; }
        public bool Recover { get; set; }

        public RequirementConfig(string item, int amount, int amountPerLevel, bool recover)
        {
            Item = item; Amount = amount; AmountPerLevel = amountPerLevel; Recover = recover;
        }
    }

    public static class PieceTables
    {
        public const string Hammer = "_HammerPieceTable";
    }

    public static class PieceCategories
    {
        public const string Misc = "Misc";
    }

    public static class CraftingStations
    {
        public const string Workbench = "piece_workbench";
    }
}
