/*
 * Turns a unit's cost into a resistance score from 0 to 1. Costs up to 6000 map onto 0–0.7 by
 * mixing a flattened linear position with a logarithmic ratio. Costs above 6000 rise from 0.7
 * toward 1 along an exponential curve.
 */
using Landfall.TABS;
using UnityEngine;

namespace VelocityDamageRealistic
{
    public static class UnitResistanceCalculator
    {
        public const float MinCost = 30f;
        public const float MaxCost = 6000f;

        private const float ThresholdResistance = 0.7f;
        private const float RemainingResistance = 0.3f;

        private const float AbsoluteWeight = 0.7f;
        private const float RatioWeight = 0.3f;

        private const float AbsoluteExponent = 0.3f;

        private const float HighCostScale = 6000f;

        public static float CalculateCostScore(float unitCost)
        {
            if (float.IsNaN(unitCost) || float.IsInfinity(unitCost))
            {
                return 0f;
            }

            // Negative or tiny costs count as 30 and score 0. NaN and infinity also give 0.
            float cost = Mathf.Max(unitCost, MinCost);

            // 6000 为阈值
            if (cost <= MaxCost)
            {
                float normalizedAbsolute =
                    (cost - MinCost) /
                    (MaxCost - MinCost);

                float pressedAbsolute =
                    Mathf.Pow(normalizedAbsolute, AbsoluteExponent);

                // 成本相对 MinCost 的对数比例也影响降抗，降低固定门槛的影响
                float ratio =
                    Mathf.Log(cost / MinCost) /
                    Mathf.Log(MaxCost / MinCost);

                // Both parts are 0 at cost 30 and 1 at cost 6000, because 6000/30 is 200. At cost
                // 600 they give about 0.49 and 0.57, which mix to 0.52 and scale to a score near
                // 0.36.
                float thresholdScore =
                    pressedAbsolute * AbsoluteWeight +
                    ratio * RatioWeight;

                return Mathf.Clamp01(
                    thresholdScore * ThresholdResistance);
            }

            // 超出 6000 后，70% → 100% 单调渐近
            float above = cost - MaxCost;

            // HighCostScale = 6000，即 12000 时已追加 63.2%
            float approachProgress =
                1f - Mathf.Exp(-above / HighCostScale);

            // Meets the lower branch at 0.7 when cost is exactly 6000. Far above 6000 the float
            // result rounds to exactly 1.
            float highCostScore =
                ThresholdResistance +
                RemainingResistance * approachProgress;

            return Mathf.Clamp01(highCostScore);
        }

        public static float GetUnitCostScore(Unit unit)
        {
            if (unit == null || unit.unitBlueprint == null)
            {
                return 0f;
            }

            float unitCost =
                unit.unitBlueprint.GetUnitCost();

            return CalculateCostScore(unitCost);
        }
    }
}
