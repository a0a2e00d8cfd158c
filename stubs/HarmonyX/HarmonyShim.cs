// Stand-in for BepInEx's HarmonyX additions: CreateAndPatchAll and UnpatchSelf, handed on to Lib.Harmony.
using System.Reflection;

namespace HarmonyLib
{
    public static class HarmonyXShim
    {
        extension(Harmony)
        {
            public static Harmony CreateAndPatchAll(Assembly assembly, string harmonyInstanceId)
            {
                var harmony = new Harmony(harmonyInstanceId);
                harmony.PatchAll(assembly);
                return harmony;
            }
        }

        extension(Harmony harmony)
        {
            public void UnpatchSelf() => harmony.UnpatchAll(harmony.Id);
        }
    }
}
