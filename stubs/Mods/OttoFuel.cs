// Stand-in for the OttoFuel mod: its plugin and the look-up of containers near a point that it takes fuel from.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;
using UnityEngine;

namespace OttoFuel
{
    [BepInPlugin("potto007.OttoFuel", "OttoFuel", "1.0.0")]
    public class OttoFuelPlugin : BaseUnityPlugin { }

    public static class TastyUtils
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Container> GetNearbyContainers(Vector3 center, float range)
        {
            List<Container> result = new List<Container>();
            foreach (Container container in Object.FindObjectsOfType<Container>())
                if (Utils.DistanceXZ(container.transform.position, center) <= range) result.Add(container);
            return result;
        }
    }
}
