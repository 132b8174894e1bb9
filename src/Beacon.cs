/*
 * Drives a fuel-fed scouting beacon that works outward through numbered rings of cells on its
 * landmass and keeps all of its state in its ZDO, the game's networked object data. Only the ZDO
 * owner advances it: Update calls Tick about once a second, and Tick turns the network time since
 * the last stamp into ring progress, paying each ring's fuel cost before scouting it. Feed turns
 * container items into fuel, and SnapshotKnownMap marks rings already explored on the local
 * minimap so they cost nothing and take no time. Predict and the fuel helpers replay the same
 * rules without writing anything, TransferMap reveals minimap fog around scouted cells, and every
 * peer draws orbiting wisps and a beam while the beacon is active.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ScoutingBeacons
{
    public class Beacon : MonoBehaviour
    {
        /// <summary>
        /// Result of Predict: where a given amount of fuel would take the beacon if scouting ran
        /// with no time limit.
        /// </summary>
        public struct Forecast
        {
            /// <summary>
            /// Last ring the forecast completes; it starts at the current Ring, so it equals Ring
            /// when nothing more can be paid for.
            /// </summary>
            public int Ring;
            /// <summary>
            /// Cells in the rings the forecast adds; known rings contribute 0.
            /// </summary>
            public int Cells;
            /// <summary>
            /// Scouting time for those rings at the tier's area rate, less the progress already
            /// made on the next ring.
            /// </summary>
            public double Seconds;
            public float Leftover;
            /// <summary>
            /// Set when the landmass has no ring beyond the forecast Ring.
            /// </summary>
            public bool Coast;
            /// <summary>
            /// Cost of the first ring the fuel could not pay for; stays 0 if the forecast ended at
            /// the coast or hit its ring cap.
            /// </summary>
            public float NextCost;
        }

        /// <summary>
        /// Keys of the values kept in the ZDO; the properties below read them back with 0 or false
        /// when the ZDO is missing.
        /// </summary>
        private const string FuelKey = "sb_fuel";
        private const string RingKey = "sb_ring";
        private const string PaidKey = "sb_paid";
        private const string ProgressKey = "sb_prog";
        /// <summary>
        /// Network time in whole seconds of the last tick; 0 means the clock has not started yet.
        /// </summary>
        private const string LastKey = "sb_last";
        private const string ActiveKey = "sb_active";
        private const string CoastKey = "sb_coast";
        /// <summary>
        /// Local interval between ticks; how much gets scouted depends on network time, not on
        /// this.
        /// </summary>
        private const float TickSeconds = 1f;
        /// <summary>
        /// Set once the first fuel is fed, so the lit message shows only once per beacon.
        /// </summary>
        private const string LitKey = "sb_lit";
        private const string LitMessage = "The beacon is lit, hope remains.";
        private const string ChestButlerManualOnly = "psort_manual";

        private ZNetView m_nview;
        private Container m_container;
        private BeaconTier m_tier;
        private float m_timer;
        private const string KnownKey = "sb_known";
        /// <summary>
        /// Bitset of known rings, loaded from the ZDO on first use; bit n&amp;7 of byte n&gt;&gt;3
        /// stands for ring n.
        /// </summary>
        private byte[] m_known;
        /// <summary>
        /// Every live beacon, registered in Awake and removed in OnDestroy.
        /// </summary>
        public static readonly List<Beacon> Instances = new List<Beacon>();

        private readonly List<Transform> m_wisps = new List<Transform>();
        /// <summary>
        /// Colour the current wisps were made with; null until the first UpdateWisps, so that call
        /// always counts as a change.
        /// </summary>
        private Color? m_wispColour;
        private static readonly Color PastLimitColor = new Color(1f, 0.15f, 0.1f);
        private const float BeamHeight = 60f;

        private LineRenderer m_beam;

        public bool JustLit { get; private set; }

        public BeaconTier Tier
        {
            get
            {
                // Resolved from the prefab name and cached; a null result is looked up again on
                // the next access.
                return this.m_tier ?? (this.m_tier = BeaconTiers.ForPiece(Utils.GetPrefabName(base.gameObject)));
            }
        }
        public Container Container
        {
            get
            {
                return this.m_container;
            }
        }
        public Landmass Land
        {
            get
            {
                // Found again from the current position on every access.
                return Landmass.For(base.transform.position);
            }
        }
        private ZDO Zdo
        {
            get
            {
                // Null when the view is missing or invalid; every reader treats that as no state.
                if (!this.m_nview || !this.m_nview.IsValid())
                {
                    return null;
                }
                return this.m_nview.GetZDO();
            }
        }

        public float Fuel
        {
            get
            {
                ZDO zdo = this.Zdo;
                return (zdo != null) ? zdo.GetFloat(FuelKey, 0f) : 0f;
            }
        }
        /// <summary>
        /// Number of rings fully scouted; the ring being worked on is Ring + 1.
        /// </summary>
        public int Ring
        {
            get
            {
                ZDO zdo = this.Zdo;
                return (zdo != null) ? zdo.GetInt(RingKey, 0) : 0;
            }
        }
        /// <summary>
        /// Whether the fuel for ring Ring + 1 has already been taken.
        /// </summary>
        public bool Paid
        {
            get
            {
                ZDO zdo = this.Zdo;
                return zdo != null && zdo.GetInt(PaidKey, 0) == 1;
            }
        }
        /// <summary>
        /// Square metres already scouted of ring Ring + 1.
        /// </summary>
        public float Progress
        {
            get
            {
                ZDO zdo = this.Zdo;
                return (zdo != null) ? zdo.GetFloat(ProgressKey, 0f) : 0f;
            }
        }
        /// <summary>
        /// Written by Tick as paid and not at the coast, so it is off both while waiting for fuel
        /// and once the land runs out.
        /// </summary>
        public bool Active
        {
            get
            {
                ZDO zdo = this.Zdo;
                return zdo != null && zdo.GetInt(ActiveKey, 0) == 1;
            }
        }
        public bool CoastReached
        {
            get
            {
                ZDO zdo = this.Zdo;
                return zdo != null && zdo.GetInt(CoastKey, 0) == 1;
            }
        }

        private void Awake()
        {
            this.m_nview = base.GetComponent<ZNetView>();
            this.m_container = base.GetComponent<Container>();
            Instances.Add(this);
        }
        private void OnDestroy()
        {
            Instances.Remove(this);
        }
        private void Update()
        {
            // Visuals update on every peer; only the ZDO owner advances the simulation.
            this.UpdateWisps();
            if (this.Zdo == null || !this.m_nview.IsOwner() || this.Tier == null)
            {
                return;
            }
            this.m_timer += Time.deltaTime;
            if (this.m_timer < TickSeconds)
            {
                return;
            }
            // Resetting to 0 drops any overshoot, which is harmless because Tick measures elapsed
            // network time itself.
            this.m_timer = 0f;
            this.Tick();
        }
        /// <summary>
        /// Advances the beacon by the network time since the last stamp, paying for and scouting
        /// rings in order, then writes all state back in one pass.
        /// </summary>
        private void Tick()
        {
            ZDO zdo = this.Zdo;
            // While ChestButler is reported installed, mirrors BlockAutoFeeding into that ZDO
            // bool, writing only when it differs.
            if (Compat.ChestButlerInstalled && zdo.GetBool(ChestButlerManualOnly, false) != Settings.BlockAutoFeeding.Value)
            {
                zdo.Set(ChestButlerManualOnly, Settings.BlockAutoFeeding.Value);
            }
            double now = ZNet.instance.GetTimeSeconds();
            long last = zdo.GetLong(LastKey, 0L);
            // The stamp is written before any early return, so time spent with too little fuel to
            // pay for a ring is not banked for later.
            zdo.Set(LastKey, (long)now);
            // The first tick only starts the clock.
            if (last == 0L)
            {
                return;
            }
            // Whole seconds on both sides: the fraction the stamp drops is counted on a later tick.
            double elapsed = (long)now - last;
            if (elapsed <= 0.0)
            {
                return;
            }
            float fuel = this.Fuel;
            float progress = this.Progress;
            int ring = this.Ring;
            bool paid = this.Paid;
            bool coast = false;
            float squareMetresPerSecond = this.Tier.SquareMetresPerSecond;
            // Each cell is a square Width metres on a side, e.g. Width 64 gives 4096 m².
            float cellArea = this.Land.Width * this.Land.Width;
            // Caps the rings finished in one tick at 500; any elapsed time left after that is
            // dropped, as the stamp has already moved on.
            for (int i = 0; i < 500; i++)
            {
                // No ring beyond the current one: the beacon has reached the coast and stops here.
                if (!this.Land.HasMoreAfter(ring))
                {
                    coast = true;
                    break;
                }
                int next = ring + 1;
                // A ring is paid for once, before scouting starts; with too little fuel the loop
                // stops and the ring stays unpaid.
                if (!paid)
                {
                    float cost = this.RingCost(next);
                    if (fuel < cost)
                    {
                        break;
                    }
                    fuel -= cost;
                    paid = true;
                }
                // Example: 8 cells of 4096 m² with 1000 m² done leave 31768 m², which at 100 m²/s
                // takes 317.68 s. A known ring has 0 cells, so remaining is 0 or less and it
                // completes at once.
                float remaining = this.RingCells(next) * cellArea - progress;
                double seconds = remaining / squareMetresPerSecond;
                // Not enough time left: bank the partial area and stop; e.g. 1 s at 100 m²/s adds
                // 100 m².
                if (elapsed < seconds)
                {
                    progress += (float)(elapsed * squareMetresPerSecond);
                    break;
                }
                // Finishing a ring spends its time and carries the rest into the next ring, which
                // must then be paid for.
                elapsed -= seconds;
                ring = next;
                progress = 0f;
                paid = false;
            }
            zdo.Set(FuelKey, fuel);
            zdo.Set(RingKey, ring);
            zdo.Set(PaidKey, paid ? 1 : 0);
            zdo.Set(ProgressKey, progress);
            zdo.Set(CoastKey, coast ? 1 : 0);
            // Active means the next ring is paid for and land remains.
            zdo.Set(ActiveKey, (paid && !coast) ? 1 : 0);
        }

        /// <summary>
        /// True when ring n is set in the bitset; ring 10 is bit 2 of byte 1. Zero or negative n,
        /// and rings past the stored bytes, count as unknown. The cache is loaded once and
        /// afterwards replaced only by SnapshotKnownMap.
        /// </summary>
        public bool IsKnown(int n)
        {
            if (this.m_known == null)
            {
                ZDO zdo = this.Zdo;
                this.m_known = ((zdo != null) ? zdo.GetByteArray(KnownKey, null) : null) ?? new byte[0];
            }
            int index = n >> 3;
            return n > 0 && index < this.m_known.Length && (this.m_known[index] & 1 << (n & 7)) != 0;
        }
        /// <summary>
        /// Known rings are free; others cost what the tier charges for ring n.
        /// </summary>
        public float RingCost(int n)
        {
            return this.IsKnown(n) ? 0f : this.Tier.RingCost(n);
        }
        /// <summary>
        /// Known rings report 0 cells, which makes Tick and Predict pass them with no time spent.
        /// </summary>
        public int RingCells(int n)
        {
            return this.IsKnown(n) ? 0 : this.Land.CellsInRing(n);
        }

        /// <summary>
        /// Marks each ring up to twice the tier's limit whose every cell centre is already explored
        /// on the local minimap, stopping where the land ends, then stores the bitset in both the
        /// ZDO and the cache.
        /// </summary>
        public void SnapshotKnownMap()
        {
            Minimap minimap = Minimap.instance;
            if (!minimap || this.Zdo == null || this.Tier == null)
            {
                return;
            }
            int maxRing = this.Tier.LimitRing * 2;
            // One byte per eight rings plus one, so bit maxRing always fits; LimitRing 10 gives
            // maxRing 20 and 3 bytes.
            byte[] known = new byte[maxRing / 8 + 1];
            int skipped = 0;
            for (int i = 1; i <= maxRing; i++)
            {
                if (!this.Land.HasMoreAfter(i - 1))
                {
                    break;
                }
                bool explored = true;
                // A single unexplored cell centre leaves the ring unmarked.
                foreach (long cell in this.Land.CellsOfRing(i))
                {
                    if (!minimap.IsExplored(this.Land.CellCentre(cell)))
                    {
                        explored = false;
                        break;
                    }
                }
                if (explored)
                {
                    known[i >> 3] |= (byte)(1 << (i & 7));
                    skipped++;
                }
            }
            // Replaces any earlier bitset rather than merging with it.
            this.Zdo.Set(KnownKey, known);
            this.m_known = known;
            if (skipped > 0)
            {
                Jotunn.Logger.LogInfo(string.Format("{0}: {1} rings already on the builder's map, skipped", this.Tier.DisplayName, skipped));
            }
        }

        /// <summary>
        /// Share of cells in rings 1 to LimitRing that are scouted or known, weighted by each
        /// ring's real cell count, so known rings count in full; e.g. 300 of 400 cells gives 0.75.
        /// With no cells at all it returns 1.
        /// </summary>
        public float OptimalExplored()
        {
            int limitRing = this.Tier.LimitRing;
            int covered = 0;
            int total = 0;
            for (int i = 1; i <= limitRing; i++)
            {
                int cells = this.Land.CellsInRing(i);
                total += cells;
                if (i <= this.Ring || this.IsKnown(i))
                {
                    covered += cells;
                }
            }
            return (total != 0) ? ((float)covered / total) : 1f;
        }
        /// <summary>
        /// Fuel still needed to pay for every ring from Ring + 1 up to LimitRing, stopping where
        /// the land ends; the next ring is left out if already paid, and known rings add nothing.
        /// </summary>
        public float FuelToFinishOptimal()
        {
            float total = 0f;
            int limitRing = this.Tier.LimitRing;
            for (int i = this.Ring + 1; i <= limitRing; i++)
            {
                if (!this.Land.HasMoreAfter(i - 1))
                {
                    break;
                }
                if (i != this.Ring + 1 || !this.Paid)
                {
                    total += this.RingCost(i);
                }
            }
            return total;
        }
        /// <summary>
        /// Cost of every ring from 1 to LimitRing, ignoring current progress and where the land
        /// ends; known rings still count as free.
        /// </summary>
        public float FuelToLimit()
        {
            float total = 0f;
            for (int i = 1; i <= this.Tier.LimitRing; i++)
            {
                total += this.RingCost(i);
            }
            return total;
        }

        /// <summary>
        /// Burns every fuel item in the container into the ZDO fuel total and returns the amount
        /// added; with dropOthers every other item is thrown to the ground. JustLit is cleared
        /// first and set only by the call that feeds the beacon for the first time.
        /// </summary>
        public float Feed(bool dropOthers)
        {
            Inventory inventory = this.m_container ? this.m_container.GetInventory() : null;
            this.JustLit = false;
            if (inventory == null || this.Zdo == null)
            {
                return 0f;
            }
            // Ownership is claimed before the ZDO is written.
            if (!this.m_nview.IsOwner())
            {
                this.m_nview.ClaimOwnership();
            }
            float added = 0f;
            // Iterates a copy because items are removed from the inventory inside the loop.
            foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(inventory.GetAllItems()))
            {
                float value = Settings.FuelValue(item);
                if (value > 0f)
                {
                    // Whole stacks are consumed: 20 items worth 2 each add 40.
                    added += value * item.m_stack;
                    inventory.RemoveItem(item);
                }
                else if (dropOthers)
                {
                    // Dropped 1.5 m in front of the beacon and 1 m up.
                    ItemDrop.DropItem(item, item.m_stack, base.transform.position + base.transform.forward * 1.5f + Vector3.up, Quaternion.identity);
                    inventory.RemoveItem(item);
                }
            }
            if (added > 0f)
            {
                this.Zdo.Set(FuelKey, this.Fuel + added);
                // Starting the clock here lets the next tick count elapsed time instead of only
                // stamping.
                if (this.Zdo.GetLong(LastKey, 0L) == 0L)
                {
                    this.Zdo.Set(LastKey, (long)ZNet.instance.GetTimeSeconds());
                }
                // Forces a tick on the next owner Update rather than up to a second later.
                this.m_timer = TickSeconds;
                // LitKey lives in the ZDO, so the message appears once per beacon, not once per
                // session.
                if (this.Zdo.GetInt(LitKey, 0) == 0)
                {
                    this.Zdo.Set(LitKey, 1);
                    this.JustLit = true;
                    Player.m_localPlayer?.Message(MessageHud.MessageType.Center, LitMessage, 0, null, false);
                }
            }
            return added;
        }
        /// <summary>
        /// Values the container contents as Feed does without removing anything, and lists each
        /// other stack as its count and localized name.
        /// </summary>
        public float PendingFuel(out List<string> nonFuel)
        {
            nonFuel = new List<string>();
            float result = 0f;
            Inventory inventory = this.m_container ? this.m_container.GetInventory() : null;
            if (inventory == null)
            {
                return 0f;
            }
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            {
                float value = Settings.FuelValue(item);
                if (value > 0f)
                {
                    result += value * item.m_stack;
                }
                else
                {
                    nonFuel.Add(string.Format("{0} {1}", item.m_stack, Localization.instance.Localize(item.m_shared.m_name)));
                }
            }
            return result;
        }
        /// <summary>
        /// Replays Tick's ring rules with the given fuel but no time limit, starting from the
        /// current ring, progress and paid flag, and writes nothing. It stops at the coast, at the
        /// first ring the fuel cannot pay for, or after 2000 rings.
        /// </summary>
        public Forecast Predict(float fuel)
        {
            Forecast result = new Forecast
            {
                Ring = this.Ring
            };
            float progress = this.Progress;
            float squareMetresPerSecond = this.Tier.SquareMetresPerSecond;
            float cellArea = this.Land.Width * this.Land.Width;
            bool paid = this.Paid;
            for (int i = 0; i < 2000; i++)
            {
                if (!this.Land.HasMoreAfter(result.Ring))
                {
                    result.Coast = true;
                    break;
                }
                int next = result.Ring + 1;
                float cost = this.RingCost(next);
                // Only an already paid next ring skips payment; every later ring must be paid for.
                if (!paid)
                {
                    if (fuel < cost)
                    {
                        result.NextCost = cost;
                        break;
                    }
                    fuel -= cost;
                }
                int cells = this.RingCells(next);
                // Current progress is subtracted only for the first ring, since it is reset to 0
                // afterwards.
                result.Seconds += (cells * cellArea - progress) / squareMetresPerSecond;
                result.Cells += cells;
                result.Ring = next;
                progress = 0f;
                paid = false;
            }
            result.Leftover = fuel;
            return result;
        }
        /// <summary>
        /// Reveals minimap fog over every cell up to the current ring plus a margin of CoastBuffer
        /// cell widths, and returns how many pixels Explore returned true for.
        /// </summary>
        public int TransferMap()
        {
            Minimap minimap = Minimap.instance;
            if (!minimap || this.Tier == null)
            {
                return 0;
            }
            float width = this.Land.Width;
            float buffer = Settings.CoastBuffer.Value * width;
            float reach = width * 0.5f + buffer;
            // Example: width 64, CoastBuffer 0.5 and 12 m pixels give reach 64 and step 6, so 22
            // samples per axis and 484 per cell; the floor of 1 keeps the step positive.
            float step = Mathf.Max(1f, Mathf.Min(width, minimap.m_pixelSize) * 0.5f);
            HashSet<long> pixels = new HashSet<long>();
            foreach (long cell in this.Land.CellsUpTo(this.Ring))
            {
                Vector3 centre = this.Land.CellCentre(cell);
                for (float dx = -reach; dx <= reach; dx += step)
                {
                    for (float dz = -reach; dz <= reach; dz += step)
                    {
                        minimap.WorldToPixel(centre + new Vector3(dx, 0f, dz), out int x, out int y);
                        // x goes in the high 32 bits and y, as unsigned, in the low 32, so samples
                        // landing on the same pixel are kept once.
                        pixels.Add((long)x << 32 | (uint)y);
                    }
                }
            }
            int explored = 0;
            foreach (long pixel in pixels)
            {
                if (minimap.Explore((int)(pixel >> 32), (int)((uint)pixel)))
                {
                    explored++;
                }
            }
            if (explored > 0)
            {
                // The fog texture is uploaded once after all pixels rather than per pixel, and not
                // at all when nothing changed.
                minimap.m_fogTexture.Apply();
            }
            return explored;
        }

        /// <summary>
        /// Keeps Tier.Wisps wisps orbiting the beacon while it is active and a template exists, and
        /// none otherwise, then drives the beam with the same colour and pulse.
        /// </summary>
        private void UpdateWisps()
        {
            bool active = this.Active && Plugin.WispTemplate;
            int count = (active && this.Tier != null) ? this.Tier.Wisps : 0;
            // Past the limit once the ring being worked on exceeds LimitRing; the colour turns red
            // and the wisps pulse.
            bool pastLimit = active && this.Ring + 1 > this.Tier.LimitRing;
            Color color = pastLimit ? PastLimitColor : ((this.Tier != null) ? this.Tier.Glow : Color.white);
            // Recolour runs only on new wisps, so a colour change destroys them all and the loop
            // below rebuilds them.
            if (this.m_wispColour != color)
            {
                this.m_wispColour = color;
                foreach (Transform wisp in this.m_wisps)
                {
                    UnityEngine.Object.Destroy(wisp.gameObject);
                }
                this.m_wisps.Clear();
            }
            while (this.m_wisps.Count > count)
            {
                UnityEngine.Object.Destroy(this.m_wisps[this.m_wisps.Count - 1].gameObject);
                this.m_wisps.RemoveAt(this.m_wisps.Count - 1);
            }
            while (this.m_wisps.Count < count)
            {
                GameObject wisp = UnityEngine.Object.Instantiate(Plugin.WispTemplate, base.transform);
                Recolour(wisp, color);
                wisp.SetActive(true);
                this.m_wisps.Add(wisp.transform);
            }
            // Pulse swings between 0.4 and 1.1 at 6 radians per second; otherwise it stays at 1.
            float pulse = pastLimit ? (0.75f + 0.35f * Mathf.Sin(Time.time * 6f)) : 1f;
            for (int i = 0; i < this.m_wisps.Count; i++)
            {
                this.m_wisps[i].localScale = Plugin.WispTemplate.transform.localScale * pulse;
                foreach (Light light in this.m_wisps[i].GetComponentsInChildren<Light>())
                {
                    light.intensity = 1.5f * pulse;
                }
                // Evenly spaced on a 1.4 m circle turning at 0.8 rad/s, each bobbing 0.25 m around
                // a height of 2.2 m with its own phase.
                float angle = Time.time * 0.8f + i * Mathf.PI * 2f / this.m_wisps.Count;
                this.m_wisps[i].position = base.transform.position + new Vector3(Mathf.Cos(angle) * 1.4f, 2.2f + Mathf.Sin(Time.time * 1.7f + (float)i) * 0.25f, Mathf.Sin(angle) * 1.4f);
            }
            this.UpdateBeam(active && Settings.ShowBeam.Value, color, pulse);
        }
        /// <summary>
        /// Hides the beam when not shown; otherwise creates it once the material exists and draws a
        /// 60 m vertical line from 2 m above the beacon, narrowing to 35 % of its width and fading
        /// from alpha 0.9 to 0.
        /// </summary>
        private void UpdateBeam(bool show, Color colour, float pulse)
        {
            if (!show)
            {
                if (this.m_beam)
                {
                    this.m_beam.enabled = false;
                }
                return;
            }
            // Without a material no beam is made, and creation is tried again on the next frame.
            if (!this.m_beam)
            {
                Material beamMaterial = Plugin.BeamMaterial;
                if (!beamMaterial)
                {
                    return;
                }
                GameObject beam = new GameObject("sb_beam");
                beam.transform.SetParent(base.transform, false);
                this.m_beam = beam.AddComponent<LineRenderer>();
                this.m_beam.sharedMaterial = beamMaterial;
                this.m_beam.useWorldSpace = true;
                this.m_beam.positionCount = 2;
                this.m_beam.textureMode = LineTextureMode.Stretch;
                this.m_beam.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                this.m_beam.receiveShadows = false;
            }
            this.m_beam.enabled = true;
            Vector3 start = base.transform.position + Vector3.up * 2f;
            this.m_beam.SetPosition(0, start);
            this.m_beam.SetPosition(1, start + Vector3.up * BeamHeight);
            float width = 0.9f * pulse;
            this.m_beam.startWidth = width;
            this.m_beam.endWidth = width * 0.35f;
            // Brightened 1.6 times; alpha is set separately at each end.
            Color tinted = colour * 1.6f;
            this.m_beam.startColor = new Color(tinted.r, tinted.g, tinted.b, 0.9f);
            this.m_beam.endColor = new Color(tinted.r, tinted.g, tinted.b, 0f);
        }

        /// <summary>
        /// Tints every light, particle start colour and material colour property on the wisp,
        /// including inactive children; emission is doubled.
        /// </summary>
        private static void Recolour(GameObject wisp, Color color)
        {
            foreach (Light light in wisp.GetComponentsInChildren<Light>(true))
            {
                light.color = color;
            }
            foreach (ParticleSystem particleSystem in wisp.GetComponentsInChildren<ParticleSystem>(true))
            {
                ParticleSystem.MainModule main = particleSystem.main;
                main.startColor = color;
            }
            foreach (Renderer renderer in wisp.GetComponentsInChildren<Renderer>(true))
            {
                // Renderer.materials gives this wisp its own material copies, so the template's
                // shared materials keep their colour.
                foreach (Material material in renderer.materials)
                {
                    if (material.HasProperty("_Color"))
                    {
                        material.color = color;
                    }
                    if (material.HasProperty("_TintColor"))
                    {
                        material.SetColor("_TintColor", color);
                    }
                    if (material.HasProperty("_EmissionColor"))
                    {
                        material.SetColor("_EmissionColor", color * 2f);
                    }
                }
            }
        }

        /// <summary>
        /// Coast reached outranks Scouting, and Needs fuel covers every other case; fuel shows at
        /// most one decimal.
        /// </summary>
        public string GetHoverText(string vanilla)
        {
            string status = this.CoastReached ? "Coast reached" : (this.Active ? "Scouting" : "Needs fuel");
            return vanilla + string.Format("\n<size=80%>{0}  |  ring {1}  |  fuel {2:0.#}</size>", status, this.Ring, this.Fuel);
        }
    }
}
