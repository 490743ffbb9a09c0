/*
 * Tracks which unit is striking with a collision weapon, so that the damage it deals can be
 * credited, and weakens melee knockback on units. While CollisionWeapon.OnCollisionEnter runs, a
 * prefix finds the owning unit and stores it in a per-thread slot. A finalizer restores the
 * earlier value even when the method throws, so an attacker never outlives its hit. A TakeDamage
 * prefix running first fills a null damager from that slot, which lets later TakeDamage prefixes
 * treat the hit as unit-to-unit. A transpiler on the same method routes its force and velocity
 * calls through helpers that scale them by the struck unit's resistance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace VelocityDamageRealistic
{
    internal static class CollisionDamageContext
    {
        /// <summary>
        /// Thread-static, so a value set on one thread is never seen by another.
        /// </summary>
        [ThreadStatic]
        private static Unit currentAttacker;

        public static Unit CurrentAttacker => currentAttacker;

        /// <summary>
        /// Returns the value held before the call so the caller can restore it; a null attacker
        /// leaves the current one in place rather than clearing it.
        /// </summary>
        public static Unit Set(Unit attacker)
        {
            Unit previous = currentAttacker;
            if (attacker != null) currentAttacker = attacker;
            return previous;
        }

        public static void Restore(Unit previous)
        {
            currentAttacker = previous;
        }
    }

    internal static class ChickenSticksContextPatch
    {
        /// <summary>
        /// Saves the outer attacker in __state before overwriting it, so the finalizer can put it
        /// back. The owner is read only from the root object of the instance.
        /// </summary>
        private static void Prefix(object __instance, out Unit __state)
        {
            __state = CollisionDamageContext.CurrentAttacker;
            Component instance = __instance as Component;
            if (instance == null) return;
            Unit owner = instance.transform.root.GetComponent<Unit>();
            if (owner != null) CollisionDamageContext.Set(owner);
        }

        /// <summary>
        /// Harmony runs a finalizer after the original even when it throws, and returning the
        /// exception unchanged rethrows it instead of swallowing it.
        /// </summary>
        private static Exception Finalizer(Exception __exception, Unit __state)
        {
            CollisionDamageContext.Restore(__state);
            return __exception;
        }
    }

    [HarmonyPatch(typeof(CollisionWeapon), "OnCollisionEnter")]
    internal static class CollisionWeaponContextPatch
    {
        /// <summary>
        /// Members are looked up by name; any of them may be null when the type lacks that member,
        /// and the matching lookup below is then skipped.
        /// </summary>
        private static readonly FieldInfo OwnUnitField = AccessTools.Field(typeof(CollisionWeapon), "ownUnit");
        private static readonly FieldInfo ConnectedDataField = AccessTools.Field(typeof(CollisionWeapon), "connectedData");
        private static readonly Type HoldableType = AccessTools.TypeByName("Holdable");
        private static readonly FieldInfo HolderDataField = HoldableType == null ? null : AccessTools.Field(HoldableType, "holderData");

        /// <summary>
        /// Tries owner sources in a fixed order and stops at the first one found: the ownUnit
        /// field, the Unit above a TeamHolder's spawner, the unit in connectedData, the unit in a
        /// Holdable's holder data, and finally any Unit above the weapon itself.
        /// </summary>
        private static void Prefix(CollisionWeapon __instance, out Unit __state)
        {
            __state = CollisionDamageContext.CurrentAttacker;
            Unit owner = null;

            if (OwnUnitField != null)
            {
                owner = OwnUnitField.GetValue(__instance) as Unit;
            }

            if (owner == null)
            {
                TeamHolder teamHolder = __instance.GetComponent<TeamHolder>();
                if (teamHolder != null && teamHolder.spawner != null)
                {
                    owner = teamHolder.spawner.GetComponentInParent<Unit>();
                }
            }

            if (owner == null && ConnectedDataField != null)
            {
                DataHandler connectedData = ConnectedDataField.GetValue(__instance) as DataHandler;
                if (connectedData != null) owner = connectedData.unit;
            }

            if (owner == null && HoldableType != null && HolderDataField != null)
            {
                Component holdable = __instance.GetComponent(HoldableType);
                if (holdable != null)
                {
                    DataHandler holderData = HolderDataField.GetValue(holdable) as DataHandler;
                    if (holderData != null) owner = holderData.unit;
                }
            }

            if (owner == null)
            {
                owner = __instance.GetComponentInParent<Unit>();
            }

            // If no owner is found, the slot keeps the outer attacker, and the finalizer restores
            // that same value anyway.
            if (owner != null) CollisionDamageContext.Set(owner);
        }

        private static Exception Finalizer(Exception __exception, Unit __state)
        {
            CollisionDamageContext.Restore(__state);
            return __exception;
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "TakeDamage")]
    internal static class CollisionDamageOwnerPatch
    {
        /// <summary>
        /// Running first means every later TakeDamage prefix, including the price scaling one, sees
        /// the filled-in damager.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        private static void Prefix(ref Unit damager)
        {
            // An explicit damager is never overwritten; only hits that have none receive the
            // tracked attacker.
            if (damager != null) return;
            Unit attacker = CollisionDamageContext.CurrentAttacker;
            if (attacker != null) damager = attacker;
        }
    }

    [HarmonyPatch(typeof(CollisionWeapon), "OnCollisionEnter")]
    internal static class CollisionWeaponResistancePatch
    {
        [HarmonyTranspiler]
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var forceMethod = AccessTools.Method(typeof(CollisionWeaponResistanceHelpers), nameof(CollisionWeaponResistanceHelpers.AddMeleeForce));
            var velocityMethod = AccessTools.Method(typeof(CollisionWeaponResistanceHelpers), nameof(CollisionWeaponResistanceHelpers.SetMeleeVelocity));

            foreach (var instruction in instructions)
            {
                if (instruction.operand is MethodInfo calledMethod)
                {
                    if (calledMethod.DeclaringType == typeof(WilhelmPhysicsFunctions) &&
                        calledMethod.Name == "AddForceWithMinWeight" &&
                        calledMethod.GetParameters().Length == 4)
                    {
                        // Call replaces the original opcode because the helper is static, and the
                        // arguments already on the stack match its parameters.
                        instruction.opcode = OpCodes.Call;
                        instruction.operand = forceMethod;
                    }
                    else if (calledMethod.DeclaringType == typeof(Rigidbody) &&
                             calledMethod.Name == "set_velocity")
                    {
                        instruction.opcode = OpCodes.Call;
                        instruction.operand = velocityMethod;
                    }
                }

                yield return instruction;
            }
        }
    }

    internal static class CollisionWeaponResistanceHelpers
    {
        public static void AddMeleeForce(Rigidbody rig, Vector3 force, ForceMode forceMode, float minWeight)
        {
            if (rig == null) return;

            Unit u = rig.GetComponentInParent<Unit>();
            if (u != null)
            {
                float forceMult = UnitResistanceProfile.GetForceMultiplier(u, ResistanceSource.Melee);
                force *= forceMult;
            }

            WilhelmPhysicsFunctions.AddForceWithMinWeight(rig, force, forceMode, minWeight);
        }

        public static void SetMeleeVelocity(Rigidbody rig, Vector3 velocity)
        {
            if (rig == null) return;

            Unit u = rig.GetComponentInParent<Unit>();
            if (u != null)
            {
                // Passive return-to-feel: only reduces the change relative to the current velocity.
                float res = UnitResistanceCalculator.GetUnitCostScore(u);
                Vector3 cur = rig.velocity;
                // For example, a cost score of 0.5 halves the change, so a body at rest that is
                // asked to move at speed 8 moves at 4.
                velocity = cur + (velocity - cur) * (1f - res);
            }

            rig.velocity = velocity;
        }
    }
}
