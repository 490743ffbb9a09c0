/*
 * Shrinks a stun by the unit's remaining-effect multiplier without compounding across repeated
 * DoEffect calls on the same StunEffect. The postfix multiplies stunTime by a multiplier clamped
 * to 0.01–1 and records it per instance. The next prefix divides by that recorded value first. As
 * a result, stunTime holds the base value while DoEffect runs and the scaled value between calls.
 * For example, base 2 with multiplier 0.5 leaves 1 after every call, not 0.5 and then 0.25.
 */
using HarmonyLib;
using Landfall.TABS;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace VelocityDamageRealistic
{
    [HarmonyPatch(typeof(StunEffect), "DoEffect")]
    internal static class StunEffectPatch
    {
        private sealed class AppliedResistanceState
        {
            public float Multiplier = 1f;
        }

        /// <summary>
        /// Entries are keyed weakly, so each one disappears once its StunEffect is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<StunEffect, AppliedResistanceState> States =
            new ConditionalWeakTable<StunEffect, AppliedResistanceState>();

        [HarmonyPrefix]
        public static void Prefix(StunEffect __instance, out float __state)
        {
            __state = 1f;

            if (__instance == null)
            {
                return;
            }

            Unit unit =
                __instance.GetComponentInParent<Unit>();

            if (unit == null)
            {
                return;
            }

            AppliedResistanceState state =
                States.GetValue(
                    __instance,
                    _ => new AppliedResistanceState());

            __state = state.Multiplier;

            // A stored 1 means nothing was reduced, so there is nothing to undo.
            if (__state > 0f && __state < 1f)
            {
                __instance.stunTime /= __state;
            }
        }

        [HarmonyPostfix]
        public static void Postfix(StunEffect __instance, float __state)
        {
            if (__instance == null)
            {
                return;
            }

            Unit unit =
                __instance.GetComponentInParent<Unit>();

            if (unit == null)
            {
                return;
            }

            float multiplier =
                EffectResistanceProfile.GetRemainingEffectMultiplier(unit);

            multiplier = Mathf.Clamp(multiplier, 0.01f, 1f);

            __instance.stunTime *= multiplier;

            AppliedResistanceState state =
                States.GetValue(
                    __instance,
                    _ => new AppliedResistanceState());

            state.Multiplier = multiplier;
        }
    }
}
