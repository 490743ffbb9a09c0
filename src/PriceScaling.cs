/*
 * Converts the ratio of attacker cost to victim cost into a softly bounded damage multiplier, with
 * an extra bonus for very costly attackers.
 */
using System;
using UnityEngine;

namespace VelocityDamageRealistic
{
    public static class PriceScaling
    {
        public const float Sensitivity = 0.6f;
        public const float MaxFactor = 2.5f;
        private static readonly float LogMaxFactor = Mathf.Log(MaxFactor);

        public const float HighTierStart = 6000f;
        public const float HighTierFull = 7000f;
        public const float HighTierBonus = 0.5f;
        public const float HighTierDamageRef = 0.10f;

        public static float Multiplier(float attackerCost, float victimCost, float baseDamage = 0f)
        {
            if (attackerCost <= 0f || victimCost <= 0f) return 1f;
            float logRatio = Sensitivity * Mathf.Log(attackerCost / victimCost);
            // The log ratio passes through tanh, which keeps this factor between 1/2.5 and 2.5.
            // For example, costs of 1000 against 250 give a scaled log ratio of about 0.83 and a
            // factor of about 1.93.
            float factor = Mathf.Exp(LogMaxFactor * (float)Math.Tanh(logRatio / LogMaxFactor));
            factor *= HighTier(attackerCost, baseDamage);
            return float.IsNaN(factor) || float.IsInfinity(factor) || factor <= 0f ? 1f : factor;
        }

        private static float HighTier(float cost, float baseDamage)
        {
            // The bonus ramps up from cost 6000 to 7000 along a smoothstep curve. At 6500 it is
            // 1.25, and a base damage of one tenth of the cost halves the bonus, giving 1.125.
            float t = Mathf.Clamp01((cost - HighTierStart) / (HighTierFull - HighTierStart));
            float smooth = t * t * (3f - 2f * t);
            if (smooth <= 0f) return 1f;
            float damageWeight = 1f;
            if (baseDamage > 0f)
            {
                float normalized = baseDamage / (HighTierDamageRef * cost);
                damageWeight = 1f / (1f + normalized * normalized);
            }
            return 1f + HighTierBonus * smooth * damageWeight;
        }
    }
}
