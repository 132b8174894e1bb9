// Stand-in for Valheim's ZoneSystem and Vector2s: 64 m zones, generated zones, location instances and vegetation.
using System.Collections.Generic;
using UnityEngine;

public struct Vector2s : System.IEquatable<Vector2s>
{
    public int x;
    public int y;

    public Vector2s(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public bool Equals(Vector2s other) => x == other.x && y == other.y;
    public override bool Equals(object obj) => obj is Vector2s other && Equals(other);
    public override int GetHashCode() => x * 73856093 ^ y * 19349663;
}

public class ZoneSystem : MonoBehaviour
{
    public class ZoneLocation
    {
        public string m_prefabName;
        public string m_name;
        public bool m_clearArea = true;
        public float m_exteriorRadius = 10f;
    }

    public struct LocationInstance
    {
        public ZoneLocation m_location;
        public Vector3 m_position;
        public bool m_placed;
    }

    public class ZoneVegetation
    {
        public string m_name = "veg";
        public GameObject m_prefab;
        public bool m_enable = true;
        public float m_min, m_max = 10f;
        public bool m_forcePlacement;
        public float m_scaleMin = 1f, m_scaleMax = 1f, m_randTilt, m_chanceToUseGroundTilt;
        public Heightmap.Biome m_biome;
        public Heightmap.BiomeArea m_biomeArea = Heightmap.BiomeArea.Everything;
        public float m_minAltitude = -1000f, m_maxAltitude = 1000f, m_minOceanDepth, m_maxOceanDepth;
        public float m_minVegetation, m_maxVegetation, m_minTilt, m_maxTilt = 90f;
        public float m_terrainDeltaRadius, m_maxTerrainDelta = 2f, m_minTerrainDelta;
        public float m_minDistanceFromCenter, m_maxDistanceFromCenter;
        public bool m_inForest;
        public float m_forestTresholdMin, m_forestTresholdMax = 1f;
        public bool m_surroundCheckVegetation;
        public float m_surroundCheckDistance = 20f;
        public int m_surroundCheckLayers = 2;
        public float m_surroundBetterThanAverage;
        public int m_groupSizeMin = 1, m_groupSizeMax = 1;
        public float m_groupRadius;
        public string AltBiomeParent;
    }

    public static ZoneSystem instance;
    public Dictionary<Vector2s, LocationInstance> m_locationInstances = new Dictionary<Vector2s, LocationInstance>();
    public List<ZoneVegetation> m_vegetation = new List<ZoneVegetation>();
    public HashSet<Vector2s> m_generatedZones = new HashSet<Vector2s>();

    /// <summary>
    /// Awake here only sets instance. The game's ZoneSystem also sets up its locations and
    /// vegetation when it wakes, and none of that happens in this stub.
    /// </summary>
    private void Awake() => instance = this;

    public bool IsZoneGenerated(Vector2s zoneID) => m_generatedZones.Contains(zoneID);

    public static Vector2s GetZone(Vector3 point) =>
        new Vector2s(Mathf.FloorToInt((point.x + 32f) / 64f), Mathf.FloorToInt((point.z + 32f) / 64f));

    public static Vector3 GetZonePos(Vector2s id) => new Vector3(id.x * 64f, 0f, id.y * 64f);

    // One instance per zone, as in the game: a second one in the same zone is refused.
    public bool RegisterLocation(ZoneLocation location, Vector3 pos, bool generated) =>
        m_locationInstances.TryAdd(GetZone(pos), new LocationInstance { m_location = location, m_position = pos, m_placed = generated });
}
