/*
 * Scales the per-stack damage of a damage-over-time effect for the length of one AddDamage call,
 * then puts the original value back. The Prefix finds the dealer through the TeamHolder spawner
 * and the victim through the effect's private unit field. It reads both unit costs and multiplies
 * damagePerStack by the price multiplier, a stack-diminishing term and the victim's Durability
 * factor. The unscaled value travels in PatchState to the Finalizer, which restores it whether or
 * not AddDamage threw, so the scaling never carries over to a later call.
 */
using System;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace VelocityDamageRealistic
{
    // --- DOT DAMAGE SCALING ---
    [HarmonyLib.HarmonyPatch(typeof(DamageOverTimeEffect), "AddDamage")]
    public static class DoTScalingPatch
    {
        // Minél több stack van még hátra, annál kisebb az egy stackre jutó kár
        // (diminishing returns).
        private const float StackDiminishing = 0.25f;

        private static readonly bool DebugMode = false;
        private static readonly AccessTools.FieldRef<DamageOverTimeEffect, Unit>
            GetUnitRef = AccessTools.FieldRefAccess<DamageOverTimeEffect, Unit>("unit");
        private static readonly AccessTools.FieldRef<DamageOverTimeEffect, float>
            GetDamageToDoRef = AccessTools.FieldRefAccess<DamageOverTimeEffect, float>("damageToDo");
        private static readonly AccessTools.FieldRef<DamageOverTimeEffect, float>
            GetDamageDealtRef = AccessTools.FieldRefAccess<DamageOverTimeEffect, float>("damageDealtSinceLastStack");
        private static readonly AccessTools.FieldRef<DamageOverTimeEffect, float>
            GetDamageMultiplierRef = AccessTools.FieldRefAccess<DamageOverTimeEffect, float>("damageMultiplier");

        /// <summary>
        /// Carries the unscaled damagePerStack from Prefix to Finalizer; Modified tells the
        /// Finalizer whether there is anything to restore.
        /// </summary>
        public struct PatchState
        {
            public bool Modified;
            public float OriginalDamagePerStack;
        }

        [HarmonyPrefix]
        public static void Prefix(DamageOverTimeEffect __instance, out PatchState __state)
        {
            // Starting from default leaves Modified false, so any early return or caught exception
            // makes the Finalizer leave damagePerStack untouched.
            __state = default(PatchState);
            try
            {
                if (__instance == null) return;

                TeamHolder teamHolder = __instance.GetComponentInParent<TeamHolder>();
                Unit victim = GetUnitRef(__instance);
                if (teamHolder == null || teamHolder.spawner == null || victim == null) return;

                Unit dealer = teamHolder.spawner.GetComponent<Unit>();
                // Self-inflicted effects and effects without a spawner unit keep their normal
                // damage.
                if (dealer == null || dealer == victim) return;

                float dealerCost;
                float victimCost;
                // A unit whose cost is unknown or zero stops the scaling here, so the price
                // multiplier never sees a zero cost.
                if (!TryGetUnitCost(dealer, out dealerCost) || !TryGetUnitCost(victim, out victimCost)) return;

                float originalDamagePerStack = __instance.damagePerStack;
                // A non-positive per-stack value would make the remaining-stack division below
                // meaningless, so such effects are left alone.
                if (originalDamagePerStack <= 0f) return;

                float priceMultiplier = PriceScaling.Multiplier(dealerCost, victimCost, 0f);
                float damageToDo = GetDamageToDoRef(__instance);
                float damageDealtSinceLastStack = GetDamageDealtRef(__instance);
                float remainingDamage = Mathf.Max(0f, damageToDo - damageDealtSinceLastStack);
                // Example: damageToDo 100, already dealt 20 and damagePerStack 10 give 80
                // remaining, so 8 stacks and a stackScaling of 1 / (1 + 0.25 * 8) = 0.333.
                float remainingStacks = remainingDamage / originalDamagePerStack;
                float stackScaling = 1f / (1f + StackDiminishing * Mathf.Max(0f, remainingStacks));

                DataHandler victimData = victim.GetComponent<DataHandler>();
                float durabilityFactor = Durability.Factor(victim, victimCost, victimData);

                float scaleByUnitCost = priceMultiplier * stackScaling * durabilityFactor;

                // Both state fields are written before damagePerStack changes, so the Finalizer
                // always has the value it needs to undo the change.
                __state.OriginalDamagePerStack = originalDamagePerStack;
                __state.Modified = true;
                __instance.damagePerStack = originalDamagePerStack * scaleByUnitCost;
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so AddDamage still runs with its unscaled damage.
                if (DebugMode)
                    Debug.LogWarning("[VDR] DoT Error: " + ex);
            }
        }

        [HarmonyFinalizer]
        public static Exception Finalizer(DamageOverTimeEffect __instance, PatchState __state, Exception __exception)
        {
            if (__state.Modified && __instance != null)
                __instance.damagePerStack = __state.OriginalDamagePerStack;
            // Returning the incoming exception passes it on unchanged; a null result means the
            // call finished normally.
            return __exception;
        }

        private static bool TryGetUnitCost(Unit unit, out float cost)
        {
            cost = 0f;
            if (unit == null || unit.unitBlueprint == null) return false;
            try
            {
                uint unitCost = unit.unitBlueprint.GetUnitCost(true);
                // A zero cost counts as a failed lookup rather than a real price.
                if (unitCost == 0) return false;
                cost = unitCost;
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
