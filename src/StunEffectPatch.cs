/*
 * Shrinks a stun by the unit's remaining-effect multiplier without compounding across repeated
 * DoEffect calls on the same StunEffect. The prefix divides stunTime by the multiplier recorded at
 * the last call, then multiplies it by a multiplier clamped to 0.01–1, which the postfix records
 * per instance. As a result, stunTime holds the scaled value while DoEffect runs and between calls.
 * For example, base 2 with multiplier 0.5 gives 1 on every call, not 0.5 and then 0.25.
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

            // A stored 1 means nothing was reduced, so there is nothing to undo.
            if (state.Multiplier > 0f && state.Multiplier < 1f)
            {
                __instance.stunTime /= state.Multiplier;
            }

            __state = EffectPatchHelper.GetMultiplier(unit);

            __instance.stunTime *= __state;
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

            AppliedResistanceState state =
                States.GetValue(
                    __instance,
                    _ => new AppliedResistanceState());

            state.Multiplier = __state;
        }
    }
}
