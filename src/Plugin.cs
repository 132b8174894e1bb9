/*
 * Loads the mod: binds settings, applies the Harmony patches, adds a console command, and adds
 * compatibility patches later under a second Harmony id. When vanilla prefabs are ready, it builds
 * a wisp template from the demister ball and takes its particle material as the beam material,
 * keeping both in static fields. It then clones the incinerator once per beacon tier into a hammer
 * piece. Each clone loses its incinerator, switch, smelter and child containers, and it keeps one
 * root container of 6 by 3 slots. The clone is then tinted, given a Beacon component and
 * registered.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using System.Linq;
using UnityEngine;

namespace ScoutingBeacons
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Patch)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGUID = "TeldeLin.ScoutingBeacons";
        public const string PluginName = "Mimerex - Beacons that map";
        public const string PluginVersion = "1.0.7";

        /// <summary>
        /// every tier is cloned from this vanilla prefab.
        /// </summary>
        public const string BasePrefab = "incinerator";

        public static GameObject WispTemplate;
        public static Material BeamMaterial;

        void Awake()
        {
            Settings.Bind(Config);
            PrefabManager.OnVanillaPrefabsAvailable += AddPieces;
            new Harmony(PluginGUID).PatchAll();
            CommandManager.Instance.AddConsoleCommand(new OreCheckCommand());
            Jotunn.Logger.LogInfo(PluginName + " " + PluginVersion + " loaded");
        }

        void Start()
        {
            Harmony harmony = new Harmony(PluginGUID + ".compat");
            Compat.PatchServersideQoL(harmony);
            Compat.PatchOttoFuel(harmony);
            Compat.PatchAzumatt(harmony);
        }

        void AddPieces()
        {
            // unsubscribing first means the pieces are added only once, even if the event fires
            // again.
            PrefabManager.OnVanillaPrefabsAvailable -= AddPieces;

            WispTemplate = MakeWispTemplate();
            ParticleSystemRenderer glow = WispTemplate ? WispTemplate.GetComponentInChildren<ParticleSystemRenderer>(true) : null;
            BeamMaterial = glow ? glow.sharedMaterial : null;
            // the plain-light fallback has no particle renderer, so that path always ends here
            // with a null beam material.
            if (!BeamMaterial)
                Jotunn.Logger.LogWarning("No glow material found on the wisp; beacons get no light beam");

            foreach (BeaconTier tier in BeaconTiers.All)
                AddBeacon(tier);
        }

        static void AddBeacon(BeaconTier tier)
        {
            PieceConfig config = new PieceConfig
            {
                Name = tier.DisplayName,
                Description = tier.Description,
                PieceTable = PieceTables.Hammer,
                Category = PieceCategories.Misc,
                CraftingStation = CraftingStations.Workbench
            };
            // each tier cost entry becomes one build requirement.
            foreach (Requirement req in tier.Cost)
                config.AddRequirement(new RequirementConfig(req.Item, req.Amount, 0, true));

            CustomPiece piece = new CustomPiece(tier.PieceName, BasePrefab, config);
            GameObject prefab = piece.PiecePrefab;
            if (!prefab)
            {
                Jotunn.Logger.LogError("Couldn't clone incinerator for " + tier.DisplayName);
                return;
            }

            // DestroyImmediate is used because the clone is a template that is never updated in a
            // scene, so a deferred Destroy would not clear it before registration.
            foreach (Incinerator converter in prefab.GetComponentsInChildren<Incinerator>(true))
                Object.DestroyImmediate(converter);
            foreach (Switch toggle in prefab.GetComponentsInChildren<Switch>(true))
                Object.DestroyImmediate(toggle);
            // only the root is searched for smelters, unlike the other components.
            foreach (Smelter smelter in prefab.GetComponents<Smelter>())
                Object.DestroyImmediate(smelter);
            // child containers go and the root one stays, so the piece has a single inventory.
            foreach (Container container in prefab.GetComponentsInChildren<Container>(true))
                if (container.gameObject != prefab) Object.DestroyImmediate(container);

            Container prop = prefab.GetComponent<Container>();
            // if the root had no container of its own, one is added so there is always an
            // inventory to configure.
            if (!prop) prop = prefab.AddComponent<Container>();
            prop.m_name = tier.DisplayName;
            prop.m_width = 6;
            prop.m_height = 3;
            prop.m_privacy = Container.PrivacySetting.Public;
            prop.m_checkGuardStone = true;

            Piece beaconPiece = prefab.GetComponent<Piece>();
            // the setting is read only when the prefab is built, so later changes to it do not
            // reach this piece.
            beaconPiece.m_primaryTarget = Settings.MobsTargetBeacon.Value;
            beaconPiece.m_randomTarget = Settings.MobsTargetBeacon.Value;

            Tint(prefab, tier.Tint);
            prefab.AddComponent<Beacon>();
            PieceManager.Instance.AddPiece(piece);
        }

        // tints every material a child renderer uses. Particles keep their
        // own colours.
        static void Tint(GameObject prefab, Color tint)
        {
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer is ParticleSystemRenderer) continue;
                // sharedMaterials hands back an array that has to be assigned back, which happens
                // after the loop.
                Material[] mats = renderer.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    if (!mats[i]) continue;
                    // each slot gets its own copy, so tinting never alters the vanilla materials
                    // that other prefabs share.
                    Material copy = new Material(mats[i]);
                    if (copy.HasProperty("_Color"))
                        copy.color *= tint;
                    mats[i] = copy;
                }
                renderer.sharedMaterials = mats;
            }
        }

        // trimmed clone of the demister ball for the map wisps: renderers,
        // particles and light only, inactive so it stays a template
        static GameObject MakeWispTemplate()
        {
            GameObject source = PrefabManager.Instance.GetPrefab("demister_ball");
            GameObject wisp;
            if (source)
            {
                bool wasActive = source.activeSelf;
                // deactivating the source first makes the clone start inactive, so its components'
                // Awake does not run. The source's own state is then restored.
                source.SetActive(false);
                wisp = Object.Instantiate(source);
                source.SetActive(wasActive);
                // a component that another still depends on can't be destroyed first, so later
                // passes remove what an earlier pass had to leave behind. Walking in reverse also
                // handles later components before earlier ones.
                for (int pass = 0; pass < 4; pass++)
                    foreach (Component component in wisp.GetComponentsInChildren<Component>(true).Reverse())
                    {
                        if (component is Transform || component is Renderer
                            || component is MeshFilter || component is ParticleSystem
                            || component is Light) continue;
                        Object.DestroyImmediate(component);
                    }
            }
            else
            {
                Jotunn.Logger.LogWarning("demister_ball not found, beacons get a plain light instead of wisps");
                wisp = new GameObject();
                wisp.SetActive(false);
                Light light = wisp.AddComponent<Light>();
                light.color = new Color(0.6f, 0.9f, 1f);
                light.range = 6f;
                light.intensity = 1.5f;
            }
            wisp.name = "sb_wisp";
            // this keeps the template alive across scene loads, since it lives in no scene of its
            // own.
            Object.DontDestroyOnLoad(wisp);
            wisp.transform.localScale = Vector3.one * 0.6f;
            return wisp;
        }
    }
}
