// Stand-in for Jotunn's logger, main class and network-compatibility attribute: log lines go to standard output.
using System;

namespace Jotunn
{
    public static class Logger
    {
        /// <summary>
        /// Writes to standard output in this stub, while Jotunn's Logger writes through a BepInEx
        /// log source.
        /// </summary>
        public static void LogInfo(object data) => System.Console.WriteLine("[Info] " + data);
        public static void LogWarning(object data) => System.Console.WriteLine("[Warning] " + data);
        public static void LogError(object data) => System.Console.WriteLine("[Error] " + data);
    }

    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, EveryoneMustHaveMod }

    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceMod, VersionStrictness enforceVersion)
        {
            EnforceModOnClients = enforceMod;
            EnforceSameVersion = enforceVersion;
        }
    }
}
