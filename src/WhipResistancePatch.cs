/*
 * Reduces whip knockback on units according to their cost score. The transpiler rewrites
 * Whip.AddForceToTarget so that each call to the four-argument
 * WilhelmPhysicsFunctions.AddForceWithMinWeight goes to AddWhipForce instead. AddWhipForce takes
 * the same parameters, scales the force, and then makes the original call.
 */
using HarmonyLib;
using Landfall.TABS;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Reflection;
using UnityEngine;

namespace VelocityDamageRealistic
{
    [HarmonyPatch(typeof(Whip), "AddForceToTarget")]
    internal static class WhipResistancePatch
    {
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Transpiler(
            IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo replacementMethod =
                AccessTools.Method(
                    typeof(WhipResistanceHelpers),
                    nameof(WhipResistanceHelpers.AddWhipForce));

            foreach (CodeInstruction instruction in instructions)
            {
                MethodInfo calledMethod =
                    instruction.operand as MethodInfo;

                // Matching on declaring type, name and parameter count leaves other overloads and
                // calls untouched. Because the replacement takes the same four arguments, the
                // stack needs no change.
                if (calledMethod != null &&
                    calledMethod.DeclaringType ==
                    typeof(WilhelmPhysicsFunctions) &&
                    calledMethod.Name ==
                    nameof(WilhelmPhysicsFunctions.AddForceWithMinWeight) &&
                    calledMethod.GetParameters().Length == 4)
                {
                    // The replacement is static, so a plain call is used.
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = replacementMethod;
                }

                yield return instruction;
            }
        }
    }

    internal static class WhipResistanceHelpers
    {
        public static void AddWhipForce(
            Rigidbody rig,
            Vector3 force,
            ForceMode forceMode,
            float minWeight)
        {
            if (rig == null)
            {
                return;
            }

            Unit unit =
                rig.GetComponentInParent<Unit>();

            // Unlike the pull helper, this scales any rig under a Unit, with no target check. A
            // cost score of 0.7 leaves 30% of the force.
            if (unit != null)
            {
                float multiplier =
                    UnitResistanceProfile.GetForceMultiplier(
                        unit,
                        ResistanceSource.Whip);

                force *= multiplier;
            }

            WilhelmPhysicsFunctions.AddForceWithMinWeight(
                rig,
                force,
                forceMode,
                minWeight);
        }
    }
}
