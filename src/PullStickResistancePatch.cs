/*
 * Rewrites the IL of PullStick.LateUpdate so that its four-parameter
 * WilhelmPhysicsFunctions.AddForceWithMinWeight calls and its Rigidbody.velocity writes go to the
 * static AddPullForce and SetPullVelocity methods. Before each replaced call it pushes the
 * PullStick instance, so each target method receives the original arguments followed by the
 * PullStick as its last parameter. All other instructions pass through unchanged.
 */
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace VelocityDamageRealistic
{
    [HarmonyLib.HarmonyPatch(typeof(PullStick), "LateUpdate")]
    internal static class PullStickResistancePatch
    {
        // A LateUpdate erő- és sebesség-hívásait IL transpilerrel a saját helperekre irányítjuk.
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            // Both targets are found by name on PullStickResistanceHelpers, so their parameter
            // lists must match the stack built here: the original arguments plus a trailing
            // PullStick.
            MethodInfo forceMethod = AccessTools.Method(typeof(PullStickResistanceHelpers),
                "AddPullForce");
            MethodInfo velocityMethod = AccessTools.Method(typeof(PullStickResistanceHelpers),
                "SetPullVelocity");

            foreach (CodeInstruction instruction in instructions)
            {
                MethodInfo calledMethod = instruction.operand as MethodInfo;
                if (calledMethod != null)
                {
                    if (calledMethod.DeclaringType == typeof(WilhelmPhysicsFunctions)
                        && calledMethod.Name == "AddForceWithMinWeight"
                        && calledMethod.GetParameters().Length == 4)
                    {
                        // A helper az eredeti argumentumok után a PullStick példányt is
                        // megkapja (ldarg.0), majd a hívás a statikus helperre cserélődik.
                        yield return new CodeInstruction(OpCodes.Ldarg_0);
                        // The opcode is set to Call because the target is static; for set_velocity
                        // the rigidbody already on the stack becomes the first argument.
                        instruction.opcode = OpCodes.Call;
                        instruction.operand = forceMethod;
                    }
                    else if (calledMethod.DeclaringType == typeof(Rigidbody)
                        && calledMethod.Name == "set_velocity")
                    {
                        // Ugyanígy: a PullStick példány utolsó argumentumként kerül a veremre.
                        yield return new CodeInstruction(OpCodes.Ldarg_0);
                        // Ldarg_0 is yielded right before the call, after the original arguments
                        // are already on the stack, so the PullStick lands in the last argument
                        // position.
                        instruction.opcode = OpCodes.Call;
                        instruction.operand = velocityMethod;
                    }
                }

                yield return instruction;
            }
        }
    }
}
