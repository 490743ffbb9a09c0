/*
 * Reroutes the physics calls inside PushStick.Update so that push and pull effects act more weakly
 * on units. The transpiler replaces each AddForceWithMinWeight call with a helper that takes the
 * same arguments, choosing the helper by parameter count. It also replaces each Rigidbody velocity
 * set with a static helper that takes the body and the velocity, so the values already on the
 * stack still line up. Each helper finds the Unit above the struck body and then makes the
 * original call, either with the force scaled by that unit's PushPull multiplier or with the
 * velocity change damped by its cost score.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using Landfall.TABS;
using VelocityDamageRealistic;

// =========================================================================
// Push/Pull Resistance (PushStick)
// =========================================================================
[HarmonyPatch(typeof(PushStick), "Update")]
internal static class PushStickResistancePatch
{
    [HarmonyTranspiler]
    static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        // These are resolved once per transpile, and their signatures must match the replaced
        // calls exactly, because only the call target changes and the arguments already pushed are
        // reused.
        var forceWithPos = AccessTools.Method(typeof(PushStickResistanceHelpers), nameof(PushStickResistanceHelpers.AddPushForceWithPosition));
        var forceWithoutPos = AccessTools.Method(typeof(PushStickResistanceHelpers), nameof(PushStickResistanceHelpers.AddPushForce));
        var velocitySetter = AccessTools.Method(typeof(PushStickResistanceHelpers), nameof(PushStickResistanceHelpers.SetPushVelocity));

        foreach (var instruction in instructions)
        {
            if (instruction.operand is MethodInfo calledMethod)
            {
                var parameters = calledMethod.GetParameters();
                if (calledMethod.DeclaringType == typeof(WilhelmPhysicsFunctions) && calledMethod.Name == "AddForceWithMinWeight")
                {
                    // The 5-argument overload carries a position and the 4-argument one does not;
                    // a call with any other count keeps pointing at the original method.
                    if (parameters.Length == 5) instruction.operand = forceWithPos;
                    else if (parameters.Length == 4) instruction.operand = forceWithoutPos;
                }
                else if (calledMethod.DeclaringType == typeof(Rigidbody) && calledMethod.Name == "set_velocity")
                {
                    // The instance setter pops the body and then the value, which is the same
                    // stack layout as the static helper's (Rigidbody, Vector3) parameters, so only
                    // the opcode and the target change.
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = velocitySetter;
                }
            }
            yield return instruction;
        }
    }
}

internal static class PushStickResistanceHelpers
{
    /// <summary>
    /// Searches the body's own object and its parents, so a limb resolves to the Unit that owns it.
    /// </summary>
    private static Unit GetTargetUnit(Rigidbody rig) => rig == null ? null : rig.GetComponentInParent<Unit>();
    private static float GetResistance(Rigidbody rig)
    {
        Unit u = GetTargetUnit(rig);
        return u == null ? 0f : UnitResistanceCalculator.GetUnitCostScore(u);
    }

    public static void AddPushForceWithPosition(Rigidbody rig, Vector3 force, Vector3 position, ForceMode forceMode, float minWeight)
    {
        // A null body returns here, so no force is applied at all.
        if (rig == null) return;
        Unit u = GetTargetUnit(rig);
        if (u != null) force *= UnitResistanceProfile.GetForceMultiplier(u, ResistanceSource.PushPull);
        WilhelmPhysicsFunctions.AddForceWithMinWeight(rig, force, position, forceMode, minWeight);
    }

    public static void AddPushForce(Rigidbody rig, Vector3 force, ForceMode forceMode, float minWeight)
    {
        if (rig == null) return;
        Unit u = GetTargetUnit(rig);
        if (u != null) force *= UnitResistanceProfile.GetForceMultiplier(u, ResistanceSource.PushPull);
        WilhelmPhysicsFunctions.AddForceWithMinWeight(rig, force, forceMode, minWeight);
    }

    public static void SetPushVelocity(Rigidbody rig, Vector3 velocity)
    {
        if (rig == null) return;
        float res = GetResistance(rig);
        if (res > 0f)
        {
            // Blend toward the current velocity so that passive resistance never amplifies continuous push speed.
            Vector3 currentVelocity = rig.velocity;
            // With a current velocity of (0,0,0), a requested velocity of (10,0,0) and a score of
            // 0.25, the body gets (7.5,0,0). A score of 0 is skipped above, so the request passes
            // through unchanged.
            velocity = currentVelocity + (velocity - currentVelocity) * (1f - res);
        }
        rig.velocity = velocity;
    }
}
