/*
 * A BepInEx plugin. On Awake it keeps the logger, applies every Harmony patch in this assembly and
 * registers the plugin's own folder with OtherLoader to load the "ak47_beast" assets directly.
 */
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using FistVR;
using HarmonyLib;
using OtherLoader;
using UnityEngine;

namespace EvroNix.AK47BeastPrototype
{
    [BepInPlugin("EvroNix.AK47BeastPrototype", "AK47BeastPrototype", "0.1.3")]
    [BepInDependency("h3vr.otherloader", "1.3.0")]
    [BepInProcess("h3vr.exe")]
    [System.ComponentModel.Description("Built with MeatKit")]
    public class AK47BeastPrototypePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// The folder holding this plugin's assembly, worked out once when the type is initialized.
        /// </summary>
        private static readonly string BasePath = Path.GetDirectoryName(
            Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// A static field that hides the base instance Logger, so other code can log without a
        /// plugin reference.
        /// </summary>
        internal static new ManualLogSource Logger;

        private void Awake()
        {
            Logger = base.Logger;
            LoadAssets();
        }

        private void LoadAssets()
        {
            Harmony.CreateAndPatchAll(
                Assembly.GetExecutingAssembly(), "EvroNix.AK47BeastPrototype");
            OtherLoader.OtherLoader.RegisterDirectLoad(
                BasePath, "EvroNix.AK47BeastPrototype", "", "",
                "ak47_beast", "");
        }
    }
}
