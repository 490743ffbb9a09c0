/*
 * Weakens telekinetic pull and strengthens its drag on units by rewriting Telekanesis.Pull and
 * Throw. The transpiler pushes the spell instance just before each 4-argument
 * AddForceWithMinWeight call and each 2-argument Rigidbody.AddForce call, then points that call at
 * a helper whose last parameter receives the instance. The force helper scales the force by the
 * unit's Telekinesis multiplier. The drag helper scales it by one plus the unit's cost score, so a
 * higher score means harder drag.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using Landfall.TABS;
using VelocityDamageRealistic;

// =========================================================================
// Telekinesis Resistance (Telekanesis)
// =========================================================================
[HarmonyPatch]
internal static class TelekinesisResistancePatch
{
    static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(Telekanesis), "Pull");
        yield return AccessTools.Method(typeof(Telekanesis), "Throw");
    }

    [HarmonyTranspiler]
    static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        var forceMethod = AccessTools.Method(typeof(TelekinesisResistanceHelpers), nameof(TelekinesisResistanceHelpers.AddTelekinesisForce));
        var dragMethod = AccessTools.Method(typeof(TelekinesisResistanceHelpers), nameof(TelekinesisResistanceHelpers.AddTelekinesisDrag));

        foreach (var instruction in instructions)
        {
            if (instruction.operand is MethodInfo calledMethod)
            {
                if (calledMethod.DeclaringType == typeof(WilhelmPhysicsFunctions) && calledMethod.Name == "AddForceWithMinWeight" && calledMethod.GetParameters().Length == 4)
                {
                    // Loading it right before the call places it after the original arguments,
                    // which matches the helpers' trailing Telekanesis parameter.
                    yield return new CodeInstruction(OpCodes.Ldarg_0); // Load 'this' (Telekanesis)
                    instruction.operand = forceMethod;
                }
                else if (calledMethod.DeclaringType == typeof(Rigidbody) && calledMethod.Name == "AddForce" && calledMethod.GetParameters().Length == 2)
                {
                    yield return new CodeInstruction(OpCodes.Ldarg_0); // Load 'this' (Telekanesis)
                    // Call replaces the instance call because the helper is static and takes the
                    // body as its first argument.
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = dragMethod;
                }
            }
            yield return instruction;
        }
    }
}

internal static class TelekinesisResistanceHelpers
{
    private static Unit GetTargetUnit(Rigidbody rig) => rig == null ? null : rig.GetComponentInParent<Unit>();
    private static float GetResistance(Rigidbody rig)
    {
        Unit u = GetTargetUnit(rig);
        // A body outside any Unit scores 0, which leaves the drag force unchanged.
        return u == null ? 0f : UnitResistanceCalculator.GetUnitCostScore(u);
    }

    public static void AddTelekinesisForce(Rigidbody rig, Vector3 force, ForceMode forceMode, float minWeight, Telekanesis spell)
    {
        if (rig == null) return;
        Unit u = GetTargetUnit(rig);
        if (u != null) force *= UnitResistanceProfile.GetForceMultiplier(u, ResistanceSource.Telekinesis);
        WilhelmPhysicsFunctions.AddForceWithMinWeight(rig, force, forceMode, minWeight);
    }

    public static void AddTelekinesisDrag(Rigidbody rig, Vector3 force, ForceMode forceMode, Telekanesis spell)
    {
        if (rig == null) return;
        float res = GetResistance(rig);
        // Anti-directional: resistance multiplies drag (opposite of Pull force path)
        force *= (1f + res);
        rig.AddForce(force, forceMode);
    }
}
