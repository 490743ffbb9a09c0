/*
 * Patches ProjectileHit.AddForceToTarget so that the force put on a unit's rigidbody is multiplied
 * by the unit's projectile force multiplier. The unit's cost score is passed to the postfix, which
 * then scales the rigidbody's velocity. Hits on rigidbodies that belong to no unit are left
 * unchanged.
 */
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace VelocityDamageRealistic
{
    // Lövedék-találatnál a célpontra ható erőt a unit rezisztenciája szerint csökkentjük,
    // a találat utáni sebességet pedig a költség-pontszám szerint skálázzuk.
    [HarmonyLib.HarmonyPatch(typeof(ProjectileHit), "AddForceToTarget")]
    internal static class ProjectileHitResistancePatch
    {
        // Alap sebesség-csillapítás lövedék-találatnál.
        private const float OriginalVelocityDamping = 0.7f;
        private const float MaximumVelocityDamping = 1f;

        /// <summary>
        /// Harmony binds rig and m by name, so they must match the parameter names of
        /// AddForceToTarget; m is changed by reference before the original method uses it.
        /// </summary>
        private static void Prefix(Rigidbody rig, ref float m, out float __state)
        {
            __state = 0.0f;
            if (rig == null)
            {
                return;
            }

            Unit unit = rig.GetComponentInParent<Unit>();
            if (unit == null)
            {
                return;
            }

            // A unit költség-pontszámát a Postfix sebesség-skálázásához mentjük.
            __state = UnitResistanceCalculator.GetUnitCostScore(unit);

            float forceMultiplier = UnitResistanceProfile.GetForceMultiplier(unit, ResistanceSource.Projectile);
            m = m * forceMultiplier;
        }

        // A találat utáni sebességet a költség-pontszám szerint kevésbé csillapítjuk.
        private static void Postfix(Rigidbody rig, float __state)
        {
            // A score of 0 or less, also used when no unit was found, leaves the velocity as it
            // is.
            if (rig == null || __state <= 0.0f) {
                return;
            }

            // Example: a score of 1 multiplies the velocity by 1 / 0.7 ≈ 1.43, and a score of 0.5
            // by 0.85 / 0.7 ≈ 1.21; Lerp clamps the score to 0..1.
            float velocityScale = Mathf.Lerp(OriginalVelocityDamping, MaximumVelocityDamping, __state);
            rig.velocity *= velocityScale / OriginalVelocityDamping;
        }
    }
}
