// Stand-in for the AzuCraftyBoxes mod: its plugin and the container list it crafts from.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;

namespace AzuCraftyBoxes
{
    [BepInPlugin("Azumatt.AzuCraftyBoxes", "AzuCraftyBoxes", "1.0.0")]
    public class AzuCraftyBoxesPlugin : BaseUnityPlugin { }
}

namespace AzuCraftyBoxes.Util.Functions
{
    public static class Boxes
    {
        public static List<Container> Containers = new List<Container>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddContainer(Container container) => Containers.Add(container);
    }
}
