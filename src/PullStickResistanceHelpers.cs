/*
 * Scales a PullStick's pull on the rigidbody it is stuck to by that unit's cost score. This
 * applies both to forces and to velocities that are set directly. The stick's target rig is read
 * by reflection through two non-public fields. A rig counts as the target only when it equals that
 * rig, and its Unit is found by walking up the rig's parents. Any other rig, or a target with no
 * Unit, gets the force or velocity unchanged.
 */
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace VelocityDamageRealistic
{
    internal static class PullStickResistanceHelpers
    {
        /// <summary>
        /// Both field lookups are resolved once. If either field cannot be found, its lookup stays
        /// null and GetTargetRig returns null, so no pull is ever reduced.
        /// </summary>
        private static readonly System.Reflection.FieldInfo StickField =
            AccessTools.Field(typeof(PullStick), "stick");

        private static readonly System.Reflection.FieldInfo TargetRigField =
            AccessTools.Field(typeof(ProjectileStick), "targetRig");

        private static Rigidbody GetTargetRig(PullStick pullStick)
        {
            if (pullStick == null || StickField == null || TargetRigField == null)
            {
                return null;
            }

            object stick = StickField.GetValue(pullStick);

            if (stick == null)
            {
                return null;
            }

            // Returns null when the stored value is not a Rigidbody.
            return TargetRigField.GetValue(stick) as Rigidbody;
        }

        private static bool IsTargetRig(PullStick pullStick, Rigidbody rig)
        {
            if (rig == null)
            {
                return false;
            }

            Rigidbody targetRig = GetTargetRig(pullStick);
            return targetRig == rig;
        }

        private static Unit GetTargetUnit(Rigidbody rig)
        {
            if (rig == null)
            {
                return null;
            }

            return rig.GetComponentInParent<Unit>();
        }

        public static void AddPullForce(
            Rigidbody rig,
            Vector3 force,
            ForceMode forceMode,
            float minWeight,
            PullStick pullStick)
        {
            if (rig == null)
            {
                return;
            }

            // Only the rig the stick holds is resisted. Its force is multiplied by 1 minus the
            // unit's cost score before the usual minimum-weight force call.
            if (IsTargetRig(pullStick, rig))
            {
                Unit unit = GetTargetUnit(rig);

                if (unit != null)
                {
                    float multiplier = UnitResistanceProfile.GetForceMultiplier(
                        unit,
                        ResistanceSource.PushPull);

                    force *= multiplier;
                }
            }

            WilhelmPhysicsFunctions.AddForceWithMinWeight(
                rig,
                force,
                forceMode,
                minWeight);
        }

        public static void SetPullVelocity(
            Rigidbody rig,
            Vector3 velocity,
            PullStick pullStick)
        {
            if (rig == null)
            {
                return;
            }

            if (IsTargetRig(pullStick, rig))
            {
                Unit unit = GetTargetUnit(rig);

                if (unit != null)
                {
                    float costScore = UnitResistanceCalculator.GetUnitCostScore(unit);
                    Vector3 currentVelocity = rig.velocity;

                    // Moves the velocity only part of the way from the current value toward the
                    // requested one. With score 0.7, current velocity 0 and requested 10, the rig
                    // ends up at 3.
                    velocity = currentVelocity +
                               (velocity - currentVelocity) *
                               (1f - costScore);
                }
            }

            rig.velocity = velocity;
        }
    }
}
