// Stand-in for HarmonyX's Harmony.CreateAndPatchAll, handing on to Lib.Harmony.
using System.Reflection;

namespace HarmonyLib;

public static class HarmonyX
{
    extension(Harmony)
    {
        public static Harmony CreateAndPatchAll(Assembly assembly, string harmonyInstanceId)
        {
            Harmony harmony = new(harmonyInstanceId);
            harmony.PatchAll(assembly);
            return harmony;
        }
    }
}
