/*
 * Weakens potion effects on resistant units through five patches that share per-effect state in
 * PotionPenaltyStorage. Init's prefix stores the unit's MovementHandler and StandingHandler
 * together with their starting values. Init's postfix applies a movement and standing penalty
 * scaled by the remaining effect multiplier. The DoEffect and Ping patches scale back amount
 * increases. Update's postfix speeds up the effect's counter and, once done is true, takes the
 * effect's own penalty back off the handlers a single time, so an overlapping potion keeps its own.
 */
using HarmonyLib;
using Landfall.TABS;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace VelocityDamageRealistic
{
    // --- POTION EFFECT PENALTIES (multiplier-based) ---
    // Szerkezet:
    //   1. Prefix a PotionEffect.Init() előtt: a unit MovementHandler- és StandingHandler-
    //      referenciáját és eredeti értékét elmentjük (ConditionalWeakTable cache).
    //   2. Postfix az Init() után: a saját handlereken a lassítást és az offsetet
    //      a rezisztencia szerint csökkentett mértékre állítjuk.
    //   3. Postfix a PotionEffect.DoEffect/Ping után: az amount változását
    //      a rezisztenciával skálázzuk.
    //   4. Postfix az Update() végén: a hatás idejét rövidítjük, és done == true után
    //      a saját lassítását és offsetjét vesszük vissza a handlerekről.
    internal static class PotionPenaltyStorage
    {
        /// <summary>
        /// One state per PotionEffect, held weakly so that destroyed effects drop their entries.
        /// </summary>
        public static readonly ConditionalWeakTable<PotionEffect, PotionPenaltyState> States =
            new ConditionalWeakTable<PotionEffect, PotionPenaltyState>();

        public sealed class PotionPenaltyState
        {
            public MovementHandler Move;
            public float OriginalMoveMultiplier;
            public StandingHandler Stand;
            public float OriginalStandOffset;
            /// <summary>
            /// Set after the restore in Update so that the penalty is taken back only once, not on
            /// every frame after done.
            /// </summary>
            public bool Restored;
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(PotionEffect), "Init")]
    internal static class PotionInitPatch
    {
        [HarmonyLib.HarmonyPrefix]
        public static void Prefix(PotionEffect __instance, out PotionPenaltyStorage.PotionPenaltyState __state)
        {
            __state = null;
            if (__instance == null)
                return;

            Unit unit = EffectPatchHelper.GetUnit(__instance);
            if (unit == null)
                return;

            // GetValue runs the factory only the first time, so a repeated Init keeps the values
            // stored the first time instead of storing ones that already carry the penalty.
            __state = PotionPenaltyStorage.States.GetValue(__instance, _ =>
            {
                Transform root = __instance.transform.root;
                MovementHandler move = root.GetComponentInChildren<MovementHandler>();
                StandingHandler stand = root.GetComponentInChildren<StandingHandler>();
                // Missing handlers are stored as null with neutral originals (multiplier 1, offset
                // 0), and the later steps skip them.
                return new PotionPenaltyStorage.PotionPenaltyState
                {
                    Move = move,
                    OriginalMoveMultiplier = move != null ? move.multiplier : 1f,
                    Stand = stand,
                    OriginalStandOffset = stand != null ? stand.selfOffset : 0f,
                };
            });
        }

        [HarmonyLib.HarmonyPostfix]
        public static void Postfix(PotionEffect __instance, PotionPenaltyStorage.PotionPenaltyState __state)
        {
            // A null state, from a missing instance or unit in the prefix, means no penalty is
            // applied.
            if (__instance == null || __state == null)
                return;

            Unit unit = EffectPatchHelper.GetUnit(__instance);
            if (unit == null)
                return;

            float multiplier = EffectPatchHelper.GetMultiplier(unit);
            // Example: a multiplier of 1 leaves 0.9 of the movement, and a multiplier of 0.5
            // leaves 0.95.
            float removedMove = 1f - 0.1f * multiplier;          // teljes hatásnál 0.9
            float removedStand = 0.025f * multiplier;            // teljes hatásnál 0.025

            if (__state.Move != null)
            {
                // The penalty is applied to the stored original rather than the current value, so
                // running Init again does not stack it.
                __state.Move.multiplier = __state.OriginalMoveMultiplier * removedMove;
            }
            if (__state.Stand != null)
            {
                __state.Stand.selfOffset = __state.OriginalStandOffset + removedStand;
            }

            // The effect's own removedMove and removedStand fields get the same scaled values.
            EffectPatchHelper.SetFloat(__instance, "removedMove", removedMove);
            EffectPatchHelper.SetFloat(__instance, "removedStand", removedStand);
            // Clearing the flag lets Update restore the handlers again once this run of the effect
            // is done.
            __state.Restored = false;
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(PotionEffect), "DoEffect")]
    internal static class PotionDoEffectPatch
    {
        [HarmonyLib.HarmonyPrefix]
        public static void Prefix(PotionEffect __instance, out float __state)
        {
            __state = EffectPatchHelper.GetFloat(__instance, "amount");
        }

        [HarmonyLib.HarmonyPostfix]
        public static void Postfix(PotionEffect __instance, float __state)
        {
            EffectPatchHelper.ApplyReducedAmount(__instance, __state);
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(PotionEffect), "Ping")]
    internal static class PotionPingPatch
    {
        [HarmonyLib.HarmonyPrefix]
        public static void Prefix(PotionEffect __instance, out float __state)
        {
            __state = EffectPatchHelper.GetFloat(__instance, "amount");
        }

        [HarmonyLib.HarmonyPostfix]
        public static void Postfix(PotionEffect __instance, float __state)
        {
            EffectPatchHelper.ApplyReducedAmount(__instance, __state);
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(PotionEffect), "Update")]
    internal static class PotionUpdatePatch
    {
        [HarmonyLib.HarmonyPostfix]
        public static void Postfix(PotionEffect __instance)
        {
            if (__instance == null)
                return;

            Unit unit = EffectPatchHelper.GetUnit(__instance);
            if (unit == null)
                return;

            float multiplier = EffectPatchHelper.GetMultiplier(unit);

            // --- Base lifetime scaling ---
            if (multiplier < 1f)
            {
                float counter = EffectPatchHelper.GetFloat(__instance, "counter");
                // Extra time is added only while counter is 10 or less.
                if (counter <= 10f) // Csak az első 10 másodpercben gyorsítjuk a számlálót.
                {
                    // Example: a multiplier of 0.5 adds one extra deltaTime per frame, so the
                    // counter runs at double speed.
                    float extra = Time.deltaTime * ((1f / multiplier) - 1f);
                    EffectPatchHelper.SetFloat(__instance, "counter", counter + extra);
                }
            }

            // --- Take this effect's penalty back off the handlers once it is done ---
            System.Reflection.FieldInfo doneField = EffectPatchHelper.GetField(typeof(PotionEffect), "done");
            if (doneField == null)
                return;
            // The done field is read through reflection and has to be a bool.
            bool done = (bool)doneField.GetValue(__instance);
            if (!done)
                return;

            PotionPenaltyStorage.PotionPenaltyState state;
            // Effects whose Init prefix stored no state have nothing to restore.
            if (!PotionPenaltyStorage.States.TryGetValue(__instance, out state))
            {
                return;
            }
            if (state.Restored)
                return;

            if (state.Move != null)
            {
                state.Move.multiplier /= EffectPatchHelper.GetFloat(__instance, "removedMove");
            }
            if (state.Stand != null)
            {
                state.Stand.selfOffset -= EffectPatchHelper.GetFloat(__instance, "removedStand");
            }
            state.Restored = true;
        }
    }
}
