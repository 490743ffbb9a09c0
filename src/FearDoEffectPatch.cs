/*
 * Saves FearEffect's amount before DoEffect and, afterwards, scales the amount DoEffect added by
 * the owning unit's remaining effect multiplier through ApplyReducedAmount.
 */
using HarmonyLib;
using Landfall.TABS;

namespace VelocityDamageRealistic
{
    [HarmonyLib.HarmonyPatch(typeof(FearEffect), "DoEffect")]
    internal static class FearDoEffectPatch
    {
        [HarmonyLib.HarmonyPrefix]
        public static void Prefix(FearEffect __instance, out float __state)
        {
            __state = EffectPatchHelper.GetFloat(__instance, "amount");
        }

        [HarmonyLib.HarmonyPostfix]
        public static void Postfix(FearEffect __instance, float __state)
        {
            EffectPatchHelper.ApplyReducedAmount(__instance, __state);
        }
    }
}
