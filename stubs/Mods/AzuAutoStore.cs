// Stand-in for the AzuAutoStore mod: its plugin and the container list it stores into.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;

namespace AzuAutoStore
{
    [BepInPlugin("Azumatt.AzuAutoStore", "AzuAutoStore", "1.0.0")]
    public class AzuAutoStorePlugin : BaseUnityPlugin { }
}

namespace AzuAutoStore.Util
{
    public static class Boxes
    {
        public static List<Container> Containers = new List<Container>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddContainer(Container container) => Containers.Add(container);
    }
}
