/*
 * Works out a damage factor between MinFactor and 1 for a victim whose max health is low compared
 * with its cost. Factor wraps Compute and logs each victim once. Compute returns 1 for missing
 * data, riders, unusable health or cost, and for units whose health already reaches HPPerGold
 * times cost. Otherwise it raises the health-to-budget ratio to an exponent that grows from 0 to
 * the full exponent as cost goes from CostStart to CostFull.
 */
using System.Collections.Generic;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace VelocityDamageRealistic
{
    // --- UNIT-HP ALAPU TARTOSSAG ---
    // Ha a celpont HP-ja kicsi a koltsegehez kepest, a szorzo ezt az aranyt veszi alapul.
    // CostStart alatt nincs hatasa, CostStart es CostFull kozott fokozatosan
    // (smoothstep) lep be.
    public static class Durability
    {
        // Ennyi HP jar egy arany koltsegre; ha a unit HP-ja ennel nagyobb, nincs csokkentes.
        public const float HPPerGold = 0.5f;

        // Exponens: 1.0 = lineáris, 0.7 = lágyabb.
        public const float Exponent = 0.7f;

        // Ennyi alatt nem mehet le a szorzó (0.25 = legalább negyedére).
        public const float MinFactor = 0.25f;

        // Eddig a cost alatt nem bántjuk a unitokat; CostFull-nál lép be teljesen a szorzó.
        public const float CostStart = 1500f;
        public const float CostFull = 6000f;

        /// <summary>
        /// Holds the instance IDs already logged; the Count check below stops new entries after
        /// 400, so the set cannot grow without limit.
        /// </summary>
        private static readonly HashSet<int> logged = new HashSet<int>();

        public static float Factor(Unit victim, float victimCost, DataHandler data, float exponent = Exponent)
        {
            string reason;
            float hp;
            float factor = Compute(victim, victimCost, data, exponent, out reason, out hp);
            // HashSet.Add returns false for an ID already present, so each unit is logged only
            // once.
            if (victim != null && logged.Count < 400 && logged.Add(victim.GetInstanceID()))
            {
                UnityEngine.Debug.Log("[VDR][DUR] " + victim.name
                    + " cost=" + victimCost.ToString("F0") + " hp=" + hp.ToString("F0")
                    + " isRider=" + victim.IsRider + " factor=" + factor.ToString("F3") + " (" + reason + ")");
            }
            return factor;
        }

        private static float Compute(Unit victim, float cost, DataHandler data, float exponent, out string reason, out float hp)
        {
            hp = 0f;
            if (victim == null)
            {
                reason = "victim null";
                return 1f;
            }
            if (data == null)
            {
                reason = "data null";
                return 1f;
            }

            hp = data.maxHealth;

            if (victim.IsRider)
            {
                reason = "rider, skipped";
                return 1f;
            }

            if (hp <= 0f || float.IsInfinity(hp))
            {
                reason = "bad hp";
                return 1f;
            }

            // The health budget is half a health point per unit of cost, so a 6000-cost unit is
            // expected to have 3000 health.
            float healthBudget = HPPerGold * cost;
            if (healthBudget <= 0f)
            {
                reason = "bad cost";
                return 1f;
            }

            // Example: cost 6000 with 1500 health gives a ratio of 0.5; with 3000 or more health
            // the ratio reaches 1 and the factor stays 1.
            float ratio = hp / healthBudget;
            if (ratio >= 1f)
            {
                reason = "hp ok";
                return 1f;
            }

            // CostStart es CostFull kozott fokozatosan (smoothstep) erosodik a hatas.
            float t = Mathf.Clamp01((cost - CostStart) / (CostFull - CostStart));
            // Smoothstep keeps the ramp flat at both ends: cost 1500 or less gives 0, so the power
            // is 0 and the factor is 1; cost 3750 gives t 0.5 and smoothT 0.5.
            float smoothT = t * t * (3f - 2f * t);
            // Example with ratio 0.5: at cost 6000 the power is 0.7 and the result is about 0.616;
            // at cost 3750 the power is 0.35 and the result is about 0.785.
            float poweredRatio = Mathf.Pow(ratio, exponent * smoothT);

            if (float.IsNaN(poweredRatio) || float.IsInfinity(poweredRatio))
            {
                reason = "nan";
                return 1f;
            }

            reason = "applied";
            // The result is never below 0.25, however low the health ratio is.
            return Mathf.Max(MinFactor, poweredRatio);
        }
    }
}
