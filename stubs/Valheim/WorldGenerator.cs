// Stand-in for Valheim's world generation (WorldGenerator, Heightmap biomes, BiomeSector): round islands given by the caller in an ocean.
using System.Collections.Generic;
using UnityEngine;

public class Heightmap
{
    [System.Flags]
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }

    [System.Flags]
    public enum BiomeArea { Edge = 1, Median = 2, Everything = 3 }
}

public class BiomeSector
{
    public class AltBiome
    {
        public string m_name;
        public List<string> m_blockVegetationNames = new List<string>();
    }

    public Heightmap.Biome Biome;
    public List<AltBiome> AltBiomes = new List<AltBiome>();
}

public class WorldGenerator
{
    public class Island
    {
        public readonly Vector2 m_centre;
        public readonly float m_radius;
        public readonly Heightmap.Biome m_biome;

        public Island(Vector2 centre, float radius, Heightmap.Biome biome)
        {
            m_centre = centre;
            m_radius = radius;
            m_biome = biome;
        }
    }

    private const float WaterLevel = 30f;
    public static WorldGenerator instance;
    private readonly int m_seed;
    private readonly Island[] m_islands;

    private WorldGenerator(int seed, Island[] islands)
    {
        m_seed = seed;
        m_islands = islands;
    }

    public static void Initialize(int seed, params Island[] islands) => instance = new WorldGenerator(seed, islands);

    public int GetSeed() => m_seed;

    public Heightmap.Biome GetBiome(Vector3 point) => GetBiome(point.x, point.z);

    /// <summary>
    /// oceanLevel and waterAlwaysOcean are ignored here, while Valheim uses them in deciding where
    /// a point counts as ocean.
    /// </summary>
    public Heightmap.Biome GetBiome(float wx, float wy, float oceanLevel = 0.02f, bool waterAlwaysOcean = false)
    {
        foreach (Island island in m_islands)
        {
            if ((island.m_centre - new Vector2(wx, wy)).magnitude < island.m_radius) return island.m_biome;
        }
        return Heightmap.Biome.Ocean;
    }

    public BiomeSector GetBiomeSector(Vector3 point, bool preGeneration = false) => GetBiomeSector(point.x, point.z, preGeneration);

    public BiomeSector GetBiomeSector(float wx, float wy, bool preGeneration = false) => new BiomeSector { Biome = GetBiome(wx, wy) };

    // 1 at an island's centre, 0 on its coast, below 0 out at sea (the nearest island counts).
    private float Closeness(float wx, float wy)
    {
        float best = -1f;
        foreach (Island island in m_islands)
        {
            float d = (island.m_centre - new Vector2(wx, wy)).magnitude / island.m_radius;
            best = Mathf.Max(best, 1f - d * d);
        }
        return best;
    }

    // Land rises from 2 m above the water at the coast to 22 m at the centre, with a 1.5 m wobble; the sea floor falls from 4 to 20 m under it.
    public float GetBiomeHeight(Heightmap.Biome biome, float wx, float wy, out Color mask, bool preGeneration = false, bool shapeOnly = false)
    {
        mask = new Color(0f, 0f, 0f, 0.5f + 0.5f * Mathf.Sin(wx * 0.021f + wy * 0.013f) * Mathf.Cos(wy * 0.017f - wx * 0.007f));
        float c = Closeness(wx, wy);
        if (biome == Heightmap.Biome.Ocean) return WaterLevel - 4f - 16f * Mathf.Clamp01(-c);
        return WaterLevel + 2f + 20f * Mathf.Clamp01(c) + 1.5f * Mathf.Sin(wx * 0.05f) * Mathf.Cos(wy * 0.05f);
    }

    public float GetHeight(float wx, float wy) => GetBiomeHeight(GetBiome(wx, wy), wx, wy, out _);

    public static float GetForestFactor(Vector3 pos) => 0.5f + 0.5f * Mathf.Sin(pos.x * 0.011f) * Mathf.Cos(pos.z * 0.009f);
}
