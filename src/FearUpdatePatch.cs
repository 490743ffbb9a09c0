/*
 * After each FearEffect Update, moves the effect's private counter forward faster for units with
 * resistance, so a resisting unit gets through the counter's range in less time.
 */
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace VelocityDamageRealistic
{
    [HarmonyLib.HarmonyPatch(typeof(FearEffect), "Update")]
    internal static class FearUpdatePatch
    {
        [HarmonyLib.HarmonyPostfix]
        public static void Postfix(FearEffect __instance)
        {
            if (__instance == null)
                return;

            Unit unit = EffectPatchHelper.GetUnit(__instance);
            if (unit == null)
                return;

            float multiplier = EffectPatchHelper.GetMultiplier(unit);
            if (multiplier >= 1f)
                return;

            float counter = EffectPatchHelper.GetFloat(__instance, "counter");
            // Extra time is added only while counter is below 7.
            if (counter < 7f)
            {
                // Example: a multiplier of 0.5 adds 2 * deltaTime per frame; a multiplier at the
                // 0.01 floor adds 198 * deltaTime.
                float extra = Time.deltaTime * 2f * ((1f / multiplier) - 1f);
                EffectPatchHelper.SetFloat(__instance, "counter", counter + extra);
            }
        }
    }
}
