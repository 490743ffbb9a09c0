/*
 * Converts a unit's cost score into the fraction of force the unit still receives. The source
 * argument does not change the result.
 */
using Landfall.TABS;
using UnityEngine;

namespace VelocityDamageRealistic
{
    public static class UnitResistanceProfile
    {
        public static float GetMaxReduction(
            ResistanceSource source)
        {
            return 1f;
        }

        public static float GetForceMultiplier(
            Unit unit,
            ResistanceSource source)
        {
            float costScore =
                UnitResistanceCalculator.GetUnitCostScore(unit);

            // A score of 0.7 gives 0.3, so the unit takes 30% of the force.
            return Mathf.Clamp01(1f - costScore);
        }
    }
}
