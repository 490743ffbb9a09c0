/*
 * Cuts the ice arrow amount passed to Effect_IceArrow.Add by the owning unit's shared effect
 * resistance before Add runs; effects with no unit keep the full amount.
 */
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace VelocityDamageRealistic
{
    [HarmonyLib.HarmonyPatch(typeof(Effect_IceArrow), "Add")]
    internal static class IceArrowAddPatch
    {
        [HarmonyLib.HarmonyPrefix]
        public static bool Prefix(Effect_IceArrow __instance, ref float a)
        {
            Unit unit = EffectPatchHelper.GetUnit(__instance);
            if (unit == null)
                return true;

            float resistance = Mathf.Clamp01(EffectResistanceProfile.GetResistance(unit));
            if (resistance >= 1f)
                return false;

            // Example: an amount of 10 on a unit with resistance 0.338 becomes about 6.62.
            a = a * (1f - resistance);
            return true;
        }
    }
}
