/*
 * Turns a unit's cost score and max health into one resistance value between 0.05 and 0.8, shared
 * by the frost, fear, potion and ice arrow patches. GetRemainingEffectMultiplier returns the share
 * of an effect that still gets through.
 */
using Landfall.TABS;
using UnityEngine;

namespace VelocityDamageRealistic
{
    // --- EFFEKT-REZISZTENCIA ---
    public static class EffectResistanceProfile
    {
        private const float MinResistance = 0.05f;  // Minimális rezisztencia.
        private const float MaxResistance = 0.8f;
        private const float CostExponent = 0.7f;
        private const float HPReference = 10000f;
        private const float HPFullPenalty = 16000f;
        private const float MaxHPPenalty = 0.001f;  // Magas életerejű unitoknál enyhén csökken a rezisztencia.
        

        // A rezisztencia a unit költség-pontszámából és max HP-jából számolódik
        // -> effekteknél egységes minőség-szorzó jön ki.
        public static float GetResistance(Unit unit)
        {
            float costScore = UnitResistanceCalculator.GetUnitCostScore(unit);
            // The concave curve makes low scores count more. Example: a score of 0.5 gives 1 -
            // 0.5^0.7 ≈ 0.384.
            float baseResistance = 1 - Mathf.Pow(1 - Mathf.Clamp01(costScore), CostExponent);

            float maxHp = 0f;
            if (unit != null && unit.data != null)
                maxHp = unit.data.maxHealth;
            float t = Mathf.Clamp01((maxHp - HPReference) / (HPFullPenalty - HPReference));
            // Up to 10000 health the factor is 1, and from 16000 health it is 0.999, so health
            // changes the result only very slightly.
            float hpFactor = 1f - MaxHPPenalty * t;

            // Example: base 0.384 with hpFactor 1 gives 0.05 + 0.75 * 0.384 ≈ 0.338, and the
            // remaining multiplier is then about 0.662.
            float resistance = MinResistance + (MaxResistance - MinResistance) * baseResistance * hpFactor;
            return Mathf.Clamp(resistance, MinResistance, MaxResistance);
        }

        public static float GetRemainingEffectMultiplier(Unit unit)
        {
            return (1f - GetResistance(unit));
        }
    }
}
