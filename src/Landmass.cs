/*
 * Works out lazily which grid cells of land lie in each ring around a beacon, once per beacon
 * position and ring width. Each cell is packed into one long. A walk over the eight neighbours
 * queues unseen cells by their circular ring in m_pending. Build drains that queue ring by ring,
 * tests each cell for land and expands only from land. Every public query calls Build first, so
 * rings are built only as far as asked, and the cache keeps that work for later callers with the
 * same key.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ScoutingBeacons
{
    // The land around a beacon, split into grid cells and grouped into rings by their
    // distance from the beacon. Only land is walked, so scouting follows the coast and
    // stops where the land runs out.
    public class Landmass
    {
        // One landmass per beacon location and ring width.
        private static readonly Dictionary<string, Landmass> s_cache = new Dictionary<string, Landmass>();

        /// <summary>
        /// The key is the origin rounded to whole metres on x and z plus the current width: origin
        /// (100.4, 7, -20.6) with width 32 gives "100_-21_32". Beacons within rounding of each
        /// other share one landmass, and a new width setting starts a new one.
        /// </summary>
        public static Landmass For(Vector3 origin)
        {
            float width = Settings.RingWidth.Value;
            string key = string.Format("{0}_{1}_{2}",
                Mathf.RoundToInt(origin.x), Mathf.RoundToInt(origin.z), width);

            if (!s_cache.TryGetValue(key, out Landmass land))
            {
                s_cache[key] = land = new Landmass(origin, width);
            }
            return land;
        }

        /// <summary>
        /// Holds every cell ever queued, land or not, so a cell is queued at most once and a cell
        /// found to be water is never tested again.
        /// </summary>
        private readonly HashSet<long> m_seen = new HashSet<long>();

        // Keyed by the ring they belong to: the biome query is the slow part and is only
        // needed when that ring is built, so a far ring found early waits here.
        private readonly SortedDictionary<int, List<long>> m_pending = new SortedDictionary<int, List<long>>();

        public readonly Vector3 Origin;
        public readonly float Width; // metres per cell

        /// <summary>
        /// m_rings[n] holds the land cells of ring n and m_ringOf maps each back to its ring. A
        /// ring gains no cells once m_builtTo passes it, because late cells always join the ring
        /// being built.
        /// </summary>
        private readonly List<List<long>> m_rings = new List<List<long>>();
        private readonly Dictionary<long, int> m_ringOf = new Dictionary<long, int>();
        private int m_builtTo = -1;

        private Landmass(Vector3 origin, float width)
        {
            Origin = origin;
            Width = width;

            // The beacon's own cell is ring 0 and is taken as land without asking the biome.
            long seed = Key(0, 0);
            m_seen.Add(seed);
            m_rings.Add(new List<long> { seed });
            m_ringOf[seed] = 0;
            m_builtTo = 0;

            Expand(0, 0);
        }

        /// <summary>
        /// i fills the high 32 bits and j the low 32. Casting j to uint keeps a negative j from
        /// sign-extending over i, so Key(1, -1) is 0x00000001FFFFFFFF and J gives back -1.
        /// </summary>
        private static long Key(int i, int j)
        {
            return ((long)i << 32) | (uint)j;
        }

        private static int I(long key) { return (int)(key >> 32); }
        private static int J(long key) { return (int)(uint)key; }

        public Vector3 CellCentre(long key)
        {
            return Origin + new Vector3(I(key) * Width, 0f, J(key) * Width);
        }

        // Circular distance from the beacon, in cells.
        private int RingOf(int i, int j)
        {
            // Rounded Euclidean distance: cell (3, 4) is ring 5, (1, 1) is ring 1 and (2, 1) is
            // ring 2.
            return Mathf.RoundToInt(Mathf.Sqrt(i * i + j * j));
        }

        private bool IsLand(int i, int j)
        {
            Vector3 p = Origin + new Vector3(i * Width, 0f, j * Width);
            // The biome is sampled only at the cell centre. With no world generator, every cell
            // counts as land.
            return WorldGenerator.instance == null || WorldGenerator.instance.GetBiome(p) != Heightmap.Biome.Ocean;
        }

        // Every neighbour is queued; whether it is land is asked only when its ring is
        // built, because that query is the slow part and most neighbours are never reached.
        private void Expand(int i, int j)
        {
            for (int di = -1; di <= 1; di++)
                for (int dj = -1; dj <= 1; dj++)
                {
                    if (di == 0 && dj == 0) continue;
                    long key = Key(i + di, j + dj);
                    if (m_seen.Add(key))
                    {
                        int ring = RingOf(i + di, j + dj);
                        if (!m_pending.TryGetValue(ring, out List<long> list))
                        {
                            m_pending[ring] = list = new List<long>();
                        }
                        list.Add(key);
                    }
                }
        }

        // Builds the rings up to n. A cell first reached while building a ring, but
        // nearer to the beacon than that ring, joins the ring being built.
        public void Build(int n)
        {
            while (m_builtTo < n)
            {
                int next = m_builtTo + 1;
                while (m_rings.Count <= next) m_rings.Add(new List<long>());

                // Land cells of ring next can queue more cells of ring next, so its list is
                // fetched again until none is left. Removing it first makes Expand start a new
                // list rather than grow the one being enumerated.
                while (m_pending.TryGetValue(next, out List<long> list))
                {
                    m_pending.Remove(next);
                    foreach (long key in list)
                    {
                        int i = I(key), j = J(key);
                        if (!IsLand(i, j)) continue;
                        m_rings[next].Add(key);
                        m_ringOf[key] = next;
                        Expand(i, j);
                    }
                }

                // Collects queued rings nearer than next; SortedDictionary enumerates keys in
                // ascending order, so the scan stops at the first one that isn't. The keys are
                // copied because the loop below changes m_pending. A ring-2 cell reached only
                // around a bay while building ring 4 is added to ring 4.
                List<int> stale = new List<int>();
                foreach (var pending in m_pending)
                {
                    if (pending.Key >= next) break;
                    stale.Add(pending.Key);
                }
                foreach (int ring in stale)
                {
                    List<long> cells = m_pending[ring];
                    m_pending.Remove(ring);
                    foreach (long key in cells)
                    {
                        int i = I(key), j = J(key);
                        if (!IsLand(i, j)) continue;
                        m_rings[next].Add(key);
                        m_ringOf[key] = next;
                        Expand(i, j);
                    }
                }

                // Cells the stale ones reached can belong to this ring or a nearer one: build it again.
                if (m_pending.Count > 0 && m_pending.Keys.First() <= next) continue;
                // An empty ring still counts as built, so building goes on past a gap in the land.
                m_builtTo = next;
            }
        }

        public int CellsInRing(int n)
        {
            Build(n);
            return n < m_rings.Count ? m_rings[n].Count : 0;
        }

        /// <summary>
        /// Queued cells beyond n+1 count before their land test has run.
        /// </summary>
        public bool HasMoreAfter(int n)
        {
            Build(n + 1);
            if (CellsInRing(n + 1) > 0) return true;
            foreach (var pending in m_pending)
            {
                if (pending.Key > n + 1 && pending.Value.Count > 0) return true;
            }
            return false;
        }

        // A point counts as scouted when its cell or a neighbouring one is in a ring
        // up to n.
        public bool Scouted(Vector3 p, int n)
        {
            Build(n);
            // The point is rounded to the nearest cell index: with origin x 0 and width 32, x 70
            // gives 2.19, cell 2. The eight neighbours are checked as well.
            int i = Mathf.RoundToInt((p.x - Origin.x) / Width);
            int j = Mathf.RoundToInt((p.z - Origin.z) / Width);
            for (int di = -1; di <= 1; di++)
                for (int dj = -1; dj <= 1; dj++)
                {
                    if (m_ringOf.TryGetValue(Key(i + di, j + dj), out int ring) && ring <= n) return true;
                }
            return false;
        }

        public IEnumerable<long> CellsOfRing(int n)
        {
            Build(n);
            return n < m_rings.Count ? m_rings[n] : new List<long>();
        }

        /// <summary>
        /// Being an iterator, Build and the walk run only when the result is first enumerated.
        /// </summary>
        public IEnumerable<long> CellsUpTo(int n)
        {
            Build(n);
            for (int ring = 0; ring <= n && ring < m_rings.Count; ring++)
            {
                foreach (long key in m_rings[ring]) yield return key;
            }
        }
    }
}
