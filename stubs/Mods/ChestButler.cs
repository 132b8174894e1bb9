// Stand-in for the ChestButler mod: only its plugin, so its GUID is among the loaded plugins.
using BepInEx;

namespace ChestButler
{
    [BepInPlugin("eksolutions.chestbutler", "ChestButler", "1.0.0")]
    public class ChestButlerPlugin : BaseUnityPlugin { }
}
