/*
 * Predicts where the listed ore vegetation will be placed in one zone and appends label and
 * position pairs to a caller's list. It does this by reseeding Unity's global random for each
 * vegetation entry and replaying the same draws and terrain checks in the same order. A
 * ZoneTerrain built from the world generator answers height, normal, biome, vegetation mask and
 * ocean depth queries, caching vertex samples. ClearAreas supplies the regions to skip. The random
 * state is saved before the work and restored afterwards, and results are only appended, so
 * OreCheckCommand can gather many zones into one list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ScoutingBeacons;

/// <summary>
/// A port of <c>ZoneSystem.GenerateLocation2</c>'s look-ups for vegetation. We need the same terrain answers (height,
/// slope, biome, ocean depth at a spot) and repeat the deterministic part of the placement of the ores, so <b>we can
/// work out where an ore deposit is going to be</b>.
///
/// The random numbers are the important point. Placement goes through Unity's global random, and only a known number of
/// draws happen for each candidate before all the conditions are checked, so <b>a successful placement consumes a
/// different number of draws than a failed one</b>: whether a spot works out feeds back into every draw after it. The
/// order and count of the draws is therefore part of the prediction. A mistaken prediction becomes an ordinary false beacon.
/// </summary>
public static class OrePredictor
{
    /// <summary>
    /// Edge length of a zone; ZoneTerrain samples vertices 0 to 64 along each axis, 65 per side.
    /// </summary>
    private const float ZoneSize = 64f;
    /// <summary>
    /// Heights are measured against this: altitude is height minus 30, and ocean depth is how far a
    /// corner lies below it.
    /// </summary>
    private const float WaterLevel = 30f;

    /// <summary>
    /// Appends to found and never clears it; the output order follows m_vegetation, then attempts,
    /// then group members.
    /// </summary>
    public static void Predict(Vector2s zone, Dictionary<string, string> ores, List<KeyValuePair<string, Vector3>> found)
    {
        ZoneSystem zones = ZoneSystem.instance;
        WorldGenerator world = WorldGenerator.instance;
        // Without a zone system or world generator nothing is added and the random state is left
        // untouched.
        if (!zones || world == null)
            return;

        Vector3 centre = ZoneSystem.GetZonePos(zone);
        // Built once per call, so its vertex cache is shared by every vegetation entry in this
        // zone.
        ZoneTerrain terrain = new(world, centre);

        // the area a location has been cleared for (mines, huge ruins ...): nothing natural grows or spawns inside it.
        List<Area> clear = ClearAreas(zones, zone);

        // saved before our own draws and restored at the end, so anything else using Unity's random afterwards
        // draws the next numbers from exactly where it was before we were here
        UnityEngine.Random.State saved = UnityEngine.Random.state;
        try
        {
            int seed = world.GetSeed();
            List<float> forestFactors = new();
            foreach (ZoneSystem.ZoneVegetation veg in zones.m_vegetation)
            {
                // Entries are skipped before reseeding, which is harmless because each entry
                // reseeds by itself and so never depends on earlier entries' draws.
                if (!veg.m_enable || !veg.m_prefab || !ores.TryGetValue(veg.m_prefab.name, out string label) || !terrain.HaveBiome(veg.m_biome))
                    continue;

                // Integer arithmetic on the seed and zone coordinates. Example: zone (2, -1) adds
                // 8542 - 9187 = -645 plus the prefab name's hash.
                UnityEngine.Random.InitState(seed + zone.x * 4271 + zone.y * 9187 + veg.m_prefab.name.GetStableHashCode());

                // ZoneSystem.GenerateLocation2 decides how many of these there are before the placement attempts
                int count = 1;
                // A maximum below 1 is a chance: one draw, and the entry is dropped if it exceeds
                // m_max (m_max 0.3, draw 0.5 skips). Otherwise the integer Range excludes its
                // upper bound, so min 2 and max 4 gives 2, 3 or 4.
                if (veg.m_max < 1f)
                {
                    if (UnityEngine.Random.value > veg.m_max) continue;
                }
                else
                    count = UnityEngine.Random.Range((int)veg.m_min, (int)veg.m_max + 1);

                // Cosine falls as the angle grows, so the maximum tilt gives the lower bound on
                // normal.y (30° gives 0.866) and the minimum tilt the upper bound.
                float maxTilt = Mathf.Cos(Mathf.Deg2Rad * veg.m_maxTilt);
                float minTilt = Mathf.Cos(Mathf.Deg2Rad * veg.m_minTilt);
                // Keeps group centres groupRadius inside the zone edge; a radius of 4 leaves ±28 m
                // around the centre.
                float range = ZoneSize / 2f - veg.m_groupRadius;
                // The surround-check history is kept per vegetation entry.
                forestFactors.Clear();
                // Forced placement allows up to fifty tries per wanted group; the loop also stops
                // as soon as enough groups are placed.
                int attempts = veg.m_forcePlacement ? count * 50 : count;
                int placed = 0;
                for (int attempt = 0; attempt < attempts; ++attempt)
                {
                    // Two draws per attempt, x before z.
                    Vector3 p = new(UnityEngine.Random.Range(centre.x - range, centre.x + range), 0f, UnityEngine.Random.Range(centre.z - range, centre.z + range));
                    BiomeSector sector = world.GetBiomeSector(p, false);
                    // Rejecting on alt biomes here costs only the two position draws, before the
                    // group size is drawn.
                    if (veg.AltBiomeParent != null && !sector.AltBiomes.Any(x => x.m_name == veg.AltBiomeParent)) continue;
                    if (sector.AltBiomes.Any(x => x.m_blockVegetationNames.Contains(veg.m_name))) continue;

                    // Inclusive on both ends, like the count above.
                    int groupSize = UnityEngine.Random.Range(veg.m_groupSizeMin, veg.m_groupSizeMax + 1);
                    bool any = false;
                    for (int i = 0; i < groupSize; ++i)
                    {
                        // The first member sits at p; each other member costs two draws, angle
                        // then distance.
                        Vector3 q = i == 0 ? p : RandomPointInRadius(p, veg.m_groupRadius);
                        // the rotation, the scale and the two tilt axes are drawn here but not used, they are kept so the draws match
                        UnityEngine.Random.Range(0, 360);
                        UnityEngine.Random.Range(veg.m_scaleMin, veg.m_scaleMax);
                        UnityEngine.Random.Range(-veg.m_randTilt, veg.m_randTilt);
                        UnityEngine.Random.Range(-veg.m_randTilt, veg.m_randTilt);

                        // By this point every member has used its four draws, whether or not it is
                        // rejected below.
                        q.y = terrain.Height(q.x, q.z);
                        Vector3 normal = terrain.Normal(q.x, q.z);
                        // Both tests are bitmask overlaps; the biome area is Median or Edge for
                        // the whole zone.
                        if ((veg.m_biome & terrain.Biome(q)) == 0 || (veg.m_biomeArea & terrain.BiomeArea) == 0) continue;
                        // Example: ground at 45 m gives an altitude of 15.
                        float altitude = q.y - WaterLevel;
                        if (altitude < veg.m_minAltitude || altitude > veg.m_maxAltitude) continue;
                        // Equal bounds turn the vegetation-mask check off.
                        if (!veg.m_minVegetation.Equals(veg.m_maxVegetation))
                        {
                            float mask = terrain.VegetationMask(q);
                            if (mask > veg.m_maxVegetation || mask < veg.m_minVegetation) continue;
                        }
                        if (!veg.m_minOceanDepth.Equals(veg.m_maxOceanDepth))
                        {
                            float depth = terrain.OceanDepth(q);
                            if (depth < veg.m_minOceanDepth || depth > veg.m_maxOceanDepth) continue;
                        }
                        if (normal.y < maxTilt || normal.y > minTilt) continue;
                        // TerrainDelta draws ten more numbers, only for spots that survived the
                        // checks above, so where a spot is rejected changes every later draw.
                        if (veg.m_terrainDeltaRadius > 0f)
                        {
                            float delta = TerrainDelta(terrain, q, veg.m_terrainDeltaRadius);
                            if (delta > veg.m_maxTerrainDelta || delta < veg.m_minTerrainDelta) continue;
                        }
                        if (veg.m_minDistanceFromCenter > 0f || veg.m_maxDistanceFromCenter > 0f)
                        {
                            // Distance from the world origin in the XZ plane; a zero bound
                            // disables that side.
                            float distance = Utils.LengthXZ(q);
                            if (veg.m_minDistanceFromCenter > 0f && distance < veg.m_minDistanceFromCenter ||
                                veg.m_maxDistanceFromCenter > 0f && distance > veg.m_maxDistanceFromCenter) continue;
                        }
                        if (veg.m_inForest)
                        {
                            // A static terrain function; no random draws.
                            float forest = WorldGenerator.GetForestFactor(q);
                            if (forest < veg.m_forestTresholdMin || forest > veg.m_forestTresholdMax) continue;
                        }
                        if (veg.m_surroundCheckVegetation)
                        {
                            // an average weighted by distance, checked against where it sits between the worst and the
                            // average of the spots already seen
                            float surround = 0f;
                            for (int layer = 0; layer < veg.m_surroundCheckLayers; ++layer)
                            {
                                // Layers spread evenly out to the check distance: two layers over
                                // 20 m sample at 10 m and 20 m, six directions 60° apart each.
                                float distance = (float)(layer + 1) / veg.m_surroundCheckLayers * veg.m_surroundCheckDistance;
                                for (int j = 0; j < 6; ++j)
                                {
                                    float a = j / 6f * Mathf.PI * 2f;
                                    float mask = terrain.VegetationMask(q + new Vector3(Mathf.Sin(a) * distance, 0f, Mathf.Cos(a) * distance));
                                    surround += mask * ((1f - distance) / (veg.m_surroundCheckDistance * 2f));
                                }
                            }
                            forestFactors.Add(surround);
                            // The first nine spots of an entry only build the history and are
                            // rejected; comparison starts with the tenth.
                            if (forestFactors.Count < 10) continue;
                            float worst = forestFactors.Max();
                            float average = forestFactors.Average();
                            // Example: average 0.2, largest 0.6, factor 0.5 needs at least 0.4.
                            if (surround < average + (worst - average) * veg.m_surroundBetterThanAverage) continue;
                        }
                        // Tested last, after all of this spot's draws.
                        if (InsideClearArea(clear, q)) continue;
                        // One extra draw, only for passing spots; its value is discarded.
                        if (veg.m_chanceToUseGroundTilt > 0f) UnityEngine.Random.value.GetHashCode();

                        found.Add(new KeyValuePair<string, Vector3>(label, q));
                        any = true;
                    }
                    // placed counts groups with at least one member, not members.
                    if (any) ++placed;
                    if (placed >= count) break;
                }
            }
        }
        finally
        {
            UnityEngine.Random.state = saved;
        }
    }

    /// <summary>
    /// Distance is uniform along the radius, so points gather toward the centre.
    /// </summary>
    private static Vector3 RandomPointInRadius(Vector3 centre, float radius)
    {
        float a = UnityEngine.Random.value * Mathf.PI * 2f;
        float distance = UnityEngine.Random.Range(0f, radius);
        return centre + new Vector3(Mathf.Sin(a) * distance, 0f, Mathf.Cos(a) * distance);
    }

    /// <summary>
    /// GenerateLocation2 also rejects a spot whose ground varies too much around it.
    /// </summary>
    private static float TerrainDelta(ZoneTerrain terrain, Vector3 centre, float radius)
    {
        // Start values that any real height replaces.
        float min = 999999f, max = -999999f;
        for (int i = 0; i < 10; ++i)
        {
            // One insideUnitCircle draw per sample, ten in all.
            Vector2 offset = UnityEngine.Random.insideUnitCircle * radius;
            float h = terrain.Height(centre.x + offset.x, centre.z + offset.y);
            if (h < min) min = h;
            if (h > max) max = h;
        }
        return max - min;
    }

    /// <summary>
    /// Treated as a square of half-side Radius, not a circle.
    /// </summary>
    private struct Area
    {
        public Vector3 Centre;
        public float Radius;
    }

    /// <summary>
    /// Gives at most one area: the location instance stored for this zone, and only if that
    /// location clears its area, sized by its exterior radius.
    /// </summary>
    private static List<Area> ClearAreas(ZoneSystem zones, Vector2s zone)
    {
        List<Area> areas = new();
        if (zones.m_locationInstances.TryGetValue(zone, out ZoneSystem.LocationInstance location) && location.m_location.m_clearArea)
            areas.Add(new Area { Centre = location.m_position, Radius = location.m_location.m_exteriorRadius });
        return areas;
    }

    /// <summary>
    /// Strict comparisons, so a point exactly on an edge is outside; corners of the square beyond
    /// the circle still count as inside.
    /// </summary>
    private static bool InsideClearArea(List<Area> areas, Vector3 p)
    {
        foreach (Area area in areas)
            if (p.x > area.Centre.x - area.Radius && p.x < area.Centre.x + area.Radius && p.z > area.Centre.z - area.Radius && p.z < area.Centre.z + area.Radius)
                return true;
        return false;
    }

    /// The terrain of one zone, computed from the world generator.
    private class ZoneTerrain
    {
        private readonly WorldGenerator m_world;
        private readonly float m_minX, m_minZ;
        /// <summary>
        /// b0..b3 come from GetBiome and drive heights; s0..s3 are sector biomes and drive biome
        /// tests. Corners: 0 at min x and z, 1 at max x, 2 at max z, 3 at both maxima.
        /// </summary>
        private readonly Heightmap.Biome b0, b1, b2, b3, s0, s1, s2, s3;
        /// <summary>
        /// Ordered around the square: (0,0), (64,0), (64,64), (0,64); OceanDepth pairs them to
        /// match.
        /// </summary>
        private readonly float[] m_depth = new float[4];
        public readonly Heightmap.BiomeArea BiomeArea;

        public ZoneTerrain(WorldGenerator world, Vector3 centre)
        {
            m_world = world;
            m_minX = centre.x - ZoneSize / 2f;
            m_minZ = centre.z - ZoneSize / 2f;
            float maxX = m_minX + ZoneSize, maxZ = m_minZ + ZoneSize;
            b0 = world.GetBiome(m_minX, m_minZ, 0.02f, false);
            b1 = world.GetBiome(maxX, m_minZ, 0.02f, false);
            b2 = world.GetBiome(m_minX, maxZ, 0.02f, false);
            b3 = world.GetBiome(maxX, maxZ, 0.02f, false);
            s0 = world.GetBiomeSector(m_minX, m_minZ, false).Biome;
            s1 = world.GetBiomeSector(maxX, m_minZ, false).Biome;
            s2 = world.GetBiomeSector(m_minX, maxZ, false).Biome;
            s3 = world.GetBiomeSector(maxX, maxZ, false).Biome;
            // Median only when all four sector biomes agree.
            BiomeArea = s0 == s1 && s0 == s2 && s0 == s3 ? Heightmap.BiomeArea.Median : Heightmap.BiomeArea.Edge;
            m_depth[0] = Mathf.Max(0f, WaterLevel - Vertex(0, 0).Key);
            m_depth[1] = Mathf.Max(0f, WaterLevel - Vertex(64, 0).Key);
            m_depth[2] = Mathf.Max(0f, WaterLevel - Vertex(64, 64).Key);
            m_depth[3] = Mathf.Max(0f, WaterLevel - Vertex(0, 64).Key);
        }

        /// <summary>
        /// True when any corner sector carries any bit of the requested biome.
        /// </summary>
        public bool HaveBiome(Heightmap.Biome biome) => (s0 & biome) != 0 || (s1 & biome) != 0 || (s2 & biome) != 0 || (s3 & biome) != 0;

        /// <summary>
        /// Keyed by vertex index so each vertex is computed once.
        /// </summary>
        private readonly Dictionary<int, KeyValuePair<float, float>> m_vertices = new(); // height, vegetation mask

        private KeyValuePair<float, float> Vertex(int l, int k)
        {
            // Clamping makes points past the zone edge reuse edge vertices. Key example: l = 3, k
            // = 2 gives 133.
            l = Mathf.Clamp(l, 0, 64); k = Mathf.Clamp(k, 0, 64);
            int key = k * 65 + l;
            if (m_vertices.TryGetValue(key, out KeyValuePair<float, float> cached)) return cached;

            float x = m_minX + l, z = m_minZ + k;
            float height;
            Color mask;
            // One height call when the corners share a biome; otherwise four heights blended with
            // smoothstepped weights.
            if (b1 == b0 && b2 == b0 && b3 == b0)
                height = m_world.GetBiomeHeight(b0, x, z, out mask, false, true);
            else
            {
                // bilinear blend of the four corner biomes
                float v = DUtils.SmoothStep(0f, 1f, k / ZoneSize), h = DUtils.SmoothStep(0f, 1f, l / ZoneSize);
                float h0 = m_world.GetBiomeHeight(b0, x, z, out Color m0, false, true);
                float h1 = m_world.GetBiomeHeight(b1, x, z, out Color m1, false, true);
                float h2 = m_world.GetBiomeHeight(b2, x, z, out Color m2, false, true);
                float h3 = m_world.GetBiomeHeight(b3, x, z, out Color m3, false, true);
                height = DUtils.Lerp(DUtils.Lerp(h0, h1, h), DUtils.Lerp(h2, h3, h), v);
                mask = Color.Lerp(Color.Lerp(m0, m1, h), Color.Lerp(m2, m3, h), v);
            }
            // Only the alpha channel of the mask is kept.
            KeyValuePair<float, float> value = new(height, mask.a);
            m_vertices[key] = value;
            return value;
        }

        /// ZoneSystem.CalculateHeightAtLocalZone
        public float Height(float x, float z)
        {
            // Bilinear between the four surrounding vertices. Example: local (10.25, 3.5) uses
            // vertices 10–11 by 3–4 with t = 0.25, u = 0.5.
            float lx = x - m_minX, lz = z - m_minZ;
            int l = Mathf.FloorToInt(lx), k = Mathf.FloorToInt(lz);
            float t = lx - l, u = lz - k;
            float p = Mathf.Lerp(Vertex(l, k).Key, Vertex(l + 1, k).Key, t);
            float q = Mathf.Lerp(Vertex(l, k + 1).Key, Vertex(l + 1, k + 1).Key, t);
            return Mathf.Lerp(p, q, u);
        }

        /// ZoneSystem.GetNormal
        public Vector3 Normal(float x, float z)
        {
            // Central differences one metre apart; with y fixed at 1 before normalising, flat
            // ground gives normal.y = 1.
            float x0 = Height(x + 0.5f, z) - Height(x - 0.5f, z);
            float z0 = Height(x, z + 0.5f) - Height(x, z - 0.5f);
            return new Vector3(-x0, 1f, -z0).normalized;
        }

        /// ZoneSystem.GetVegetationMask
        public float VegetationMask(Vector3 p) => Vertex(Mathf.FloorToInt(p.x - 0.5f - m_minX + 0.5f), Mathf.FloorToInt(p.z - 0.5f - m_minZ + 0.5f)).Value;

        /// ZoneSystem.GetOceanDepth
        public float OceanDepth(Vector3 p)
        {
            // Fractions are clamped, so points outside the zone take the nearest edge's depth.
            float a = Mathf.Clamp01((p.x - m_minX) / ZoneSize), b = Mathf.Clamp01((p.z - m_minZ) / ZoneSize);
            return Mathf.Lerp(Mathf.Lerp(m_depth[0], m_depth[1], a), Mathf.Lerp(m_depth[3], m_depth[2], a), b);
        }

        /// WorldGenerator.GetBiomeWeights, for one spot, collapsed to the strongest biome
        public Heightmap.Biome Biome(Vector3 p)
        {
            // One sector biome needs no weighting.
            if (s0 == s1 && s0 == s2 && s0 == s3) return s0;
            float rx = (p.x - m_minX) / ZoneSize, rz = (p.z - m_minZ) / ZoneSize;
            Dictionary<Heightmap.Biome, float> weights = new();
            void Add(Heightmap.Biome biome, float weight) => weights[biome] = (weights.TryGetValue(biome, out float w) ? w : 0f) + weight;
            // Corners sharing a biome add their weights; the largest total wins.
            Add(s0, Weight(rx, rz, 0f, 0f));
            Add(s1, Weight(rx, rz, 1f, 0f));
            Add(s2, Weight(rx, rz, 0f, 1f));
            Add(s3, Weight(rx, rz, 1f, 1f));
            return weights.OrderByDescending(kv => kv.Value).First().Key;
        }

        /// <summary>
        /// 1.414 is about the unit diagonal, so the opposite corner weighs almost zero and the own
        /// corner about 2.83; at the middle each corner weighs about 0.354.
        /// </summary>
        private static float Weight(float x, float y, float rx, float ry)
        {
            float distance = Mathf.Sqrt((x - rx) * (x - rx) + (y - ry) * (y - ry));
            float f = 1.414f - distance;
            return f * f * f;
        }
    }
}
