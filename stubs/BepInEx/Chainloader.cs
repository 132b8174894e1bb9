// Stand-in for BepInEx's plugin loader: adds the given plugin types once per process to a persistent object.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        static GameObject s_manager;

        /// <summary>
        /// Unlike BepInEx, which scans the plugin folder, this stub loads only the types it is
        /// given and ignores BepInDependency.
        /// </summary>
        public static void LoadPlugins(params Type[] pluginTypes)
        {
            if (!s_manager)
            {
                s_manager = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(s_manager);
            }
            foreach (Type type in pluginTypes)
            {
                BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                if (PluginInfos.ContainsKey(metadata.GUID)) continue;
                PluginInfo info = new PluginInfo { Metadata = metadata };
                PluginInfos[metadata.GUID] = info;
                info.Instance = (BaseUnityPlugin)s_manager.AddComponent(type);
            }
        }
    }
}
