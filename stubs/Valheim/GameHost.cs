// Stand-in for Valheim's start-up (stand-in only): loads plugins and vanilla content once, then starts worlds with a local player.
using System;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;

public static class GameHost
{
    static bool s_started;

    public static void Start(params Type[] plugins)
    {
        Chainloader.LoadPlugins(plugins);
        if (s_started) return;
        s_started = true;
        VanillaContent.Create();
        PrefabManager.InvokeOnVanillaPrefabsAvailable();
    }

    public static Player StartWorld(int seed, params WorldGenerator.Island[] islands)
    {
        Engine.NewScene();
        new GameObject("_ZNet").AddComponent<ZNet>();
        new ZRoutedRpc(ZNet.m_isServer);
        new ZDOMan(10500);
        ZoneSystem zones = new GameObject("_ZoneSystem").AddComponent<ZoneSystem>();
        zones.m_vegetation.Add(Ore("rock4_copper", Heightmap.Biome.BlackForest, 1f, 3f, 0f, 1000f));
        zones.m_vegetation.Add(Ore("MineRock_Tin", Heightmap.Biome.BlackForest, 1f, 2f, 0f, 4f));
        zones.m_vegetation.Add(Ore("silvervein", Heightmap.Biome.Mountain, 0f, 1f, 10f, 1000f));
        zones.m_vegetation.Add(Ore("MineRock_Obsidian", Heightmap.Biome.Mountain, 1f, 2f, 0f, 1000f));
        WorldGenerator.Initialize(seed, islands);
        new GameObject("_Minimap").AddComponent<Minimap>();
        new GameObject("_GUI", typeof(RectTransform)).AddComponent<InventoryGui>();
        ObjectDB.instance.Awake();
        new GameObject("_Game").AddComponent<Game>();
        new GameObject("_Console").AddComponent<Console>();
        Localization.instance = new Localization();
        GameObject player = new GameObject("Player");
        Vector2 centre = islands.Length > 0 ? islands[0].m_centre : Vector2.zero;
        player.transform.position = new Vector3(centre.x, WorldGenerator.instance.GetHeight(centre.x, centre.y), centre.y);
        Player local = player.AddComponent<Player>();
        Engine.Step(0f);
        return local;
    }

    static ZoneSystem.ZoneVegetation Ore(string prefab, Heightmap.Biome biome, float min, float max, float minAltitude, float maxAltitude) =>
        new ZoneSystem.ZoneVegetation
        {
            m_name = prefab, m_prefab = ZNetScene.instance.GetPrefab(prefab), m_biome = biome, m_min = min, m_max = max,
            m_minAltitude = minAltitude, m_maxAltitude = maxAltitude, m_maxTilt = 30f, m_randTilt = 5f, m_scaleMin = 0.8f, m_scaleMax = 1.2f
        };
}
