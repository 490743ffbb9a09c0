/*
 * Rewrites the IL of Explosion.Explode so that its two WilhelmPhysicsFunctions force calls and its
 * Rigidbody.velocity writes go through static helpers. The helpers take the same arguments in the
 * same order as the calls they replace, so the evaluation stack needs no other change. Each helper
 * finds the hit unit from the rigidbody, scales the force by the unit's explosion force multiplier
 * or the velocity by its cost score, and then makes the original call.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace VelocityDamageRealistic
{
    // Célzott robbanáslökés-csökkentés: az Explosion.Explode WilhelmPhysicsFunctions- és
    // Rigidbody.velocity-hívásait a saját, rezisztenciát figyelembe vevő helperekre irányítjuk.
    [HarmonyLib.HarmonyPatch(typeof(Explosion), "Explode")]
    internal static class ExplosionResistancePatch
    {
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo outwardMethod = AccessTools.Method(typeof(ExplosionResistanceHelpers),
                "AddExplosionForce");
            MethodInfo forwardMethod = AccessTools.Method(typeof(ExplosionResistanceHelpers),
                "AddForwardForce");
            MethodInfo velocityMethod = AccessTools.Method(typeof(ExplosionResistanceHelpers),
                "SetExplosionVelocity");

            // Only the call operands are swapped; every instruction is still yielded, so labels
            // and branch targets stay where they were.
            foreach (CodeInstruction instruction in instructions)
            {
                MethodInfo calledMethod = instruction.operand as MethodInfo;
                if (calledMethod != null)
                {
                    ParameterInfo[] parameters = calledMethod.GetParameters();
                    if (calledMethod.DeclaringType == typeof(WilhelmPhysicsFunctions))
                    {
                        // The parameter counts pick the intended overloads; other overloads of the
                        // same name keep their original call.
                        if (calledMethod.Name == "AddAxplosionForceWithMinWeight" && parameters.Length == 6)
                        {
                            instruction.operand = outwardMethod;
                        }
                        else if (calledMethod.Name == "AddForceWithMinWeight" && parameters.Length == 4)
                        {
                            instruction.operand = forwardMethod;
                        }
                    }
                    else if (calledMethod.DeclaringType == typeof(Rigidbody) && calledMethod.Name == "set_velocity")
                    {
                        // set_velocity is an instance call, so the rigidbody is already on the
                        // stack as the first argument that the static helper expects; the opcode
                        // becomes Call because the target is now static.
                        instruction.opcode = OpCodes.Call;
                        instruction.operand = velocityMethod;
                    }
                }
                yield return instruction;
            }
        }
    }

    internal static class ExplosionResistanceHelpers
    {
        private const float OriginalDamping = 0.9f;
        private const float MaximumDamping = 1f;

        private static float GetResistance(Unit unit)
        {
            return UnitResistanceCalculator.GetUnitCostScore(unit);
        }

        public static void AddExplosionForce(Rigidbody rig, float force, Vector3 position, float radius,
            ForceMode forceMode, float minWeight)
        {
            // A null rigidbody makes the helpers return without applying any force or velocity.
            if (rig == null)
                return;

            // Rigidbodies that are not part of a unit receive the unscaled force.
            Unit unit = rig.GetComponentInParent<Unit>();
            if (unit != null)
                force *= UnitResistanceProfile.GetForceMultiplier(unit, ResistanceSource.Explosion);

            WilhelmPhysicsFunctions.AddAxplosionForceWithMinWeight(rig, force, position, radius,
                forceMode, minWeight);
        }

        public static void AddForwardForce(Rigidbody rig, Vector3 force, ForceMode forceMode, float minWeight)
        {
            if (rig == null)
                return;

            Unit unit = rig.GetComponentInParent<Unit>();
            if (unit != null)
                force *= UnitResistanceProfile.GetForceMultiplier(unit, ResistanceSource.Explosion);

            WilhelmPhysicsFunctions.AddForceWithMinWeight(rig, force, forceMode, minWeight);
        }

        public static void SetExplosionVelocity(Rigidbody rig, Vector3 velocity)
        {
            if (rig == null)
                return;

            Unit unit = rig.GetComponentInParent<Unit>();
            if (unit != null)
            {
                float resistance = GetResistance(unit);
                // The cost score is the Lerp parameter, which Unity clamps to 0..1.
                float dampingForResistance = Mathf.Lerp(OriginalDamping, MaximumDamping, resistance);
                // Example: a score of 0 gives a multiplier of 1, a score of 0.5 gives 0.95 / 0.9 ≈
                // 1.056, and a score of 1 gives 1 / 0.9 ≈ 1.111.
                float velocityMultiplier = dampingForResistance / OriginalDamping;
                velocity *= velocityMultiplier;
            }

            rig.velocity = velocity;
        }
    }
}
