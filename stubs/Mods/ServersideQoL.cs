// Stand-in for the ServersideQoL mod: its plugin, per-container state with feed ranges, and prefab filtering.
using System.Runtime.CompilerServices;
using BepInEx;
using UnityEngine;

namespace ServersideQoL
{
    [BepInPlugin("ArgusMagnus.ServersideQoL", "ServersideQoL", "1.0.0")]
    public class ServersideQoLPlugin : BaseUnityPlugin { }

    public class PrefabInfo
    {
        public GameObject Prefab { get; }
        public string PrefabName { get; }
        public PrefabInfo(GameObject prefab) { Prefab = prefab; PrefabName = prefab.name; }
    }

    public abstract class Processor
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool InitializePrefabInfoInternal(PrefabInfo prefabInfo) => prefabInfo.Prefab && prefabInfo.Prefab.GetComponent<Container>();
    }
}

namespace ServersideQoL.Processors
{
    public class ContainerRegistryProcessor : Processor
    {
        public float AutoStorePickupRange = 10f, AutoProcessFeedRange = 10f, TameAssistFeedRange = 10f;

        public class ContainerState
        {
            public float AutoStorePickupRange { get; set; }
            public float AutoProcessFeedRange { get; set; }
            public float TameAssistFeedRange { get; set; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ContainerState GetStateCore(Container container) => new ContainerState
        {
            AutoStorePickupRange = AutoStorePickupRange,
            AutoProcessFeedRange = AutoProcessFeedRange,
            TameAssistFeedRange = TameAssistFeedRange
        };
    }
}

namespace ServersideQoL.AutoStore
{
    public class ContainerProcessor : Processor { }
}
