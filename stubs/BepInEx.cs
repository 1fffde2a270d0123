// Stand-in for BepInEx.
using System;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin(string guid, string name, string version) : Attribute;

    public class BepInDependency(string guid, string minimumVersion) : Attribute;

    public class BepInProcess(string processName) : Attribute;

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected Logging.ManualLogSource Logger { get; } = new();
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Empty here, without BepInEx's logging methods such as LogInfo.
    /// </summary>
    public class ManualLogSource;
}
