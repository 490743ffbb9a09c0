/*
 * Stand-in for the one call of the loader's Harmony build (HarmonyX) that Lib.Harmony lacks:
 * UnpatchSelf, which removes every patch made under the instance's own id.
 */
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
