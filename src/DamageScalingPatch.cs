/*
 * Rescales each damage amount that reaches HealthHandler.TakeDamage before the original method
 * runs, while leaving damage-over-time ticks alone. A hit with no damager counts as burn or
 * explosion: its amount picks a virtual attacker cost, which is weighed against the defender's
 * blueprint cost, capped, and combined with a durability factor. A hit from another unit is scaled
 * by PriceScaling using both costs and the same durability factor. A missing cost, a bad number or
 * an exception leaves the damage as it was.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace VelocityDamageRealistic
{
    [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.TakeDamage))]
    [HarmonyBefore("com.example.damageIndicator")]
    public static class DamageScalingPatch
    {
        private static readonly bool DebugMode = false;
        private static bool _hasLoggedVersion = false;

        private const float BurnDamageThreshold = 150f;
        private const float UnownedPriceExponent = 0.7f;
        private const float BurnRefHP = 1700f;
        private const float BurnHPExponent = 0.65f;
        private const float BurnDurabilityExponent = 2.0f;
        private const float MaxBurnMultiplier = 2.5f;
        private const float ExplosionVirtualCostMin = 600f;
        private const float ExplosionVirtualCostMax = 1200f;
        private const float MaxExplosionMultiplier = 1.5f;
        private const bool EnableSpecialBuffs = false; // Tắt hoàn toàn trừ khi có lý do test chiến thuật đặc biệt

        private static readonly Dictionary<string, float> SpecialUnitBuffs = new Dictionary<string, float>
        {
            { "crow", 2.5f }
        };

        /// <summary>
        /// A field reference to the handler's private data field, used to read max health; when it
        /// is null, the burn health factor stays at 1.
        /// </summary>
        private static readonly AccessTools.FieldRef<HealthHandler, DataHandler> GetDataHandlerRef =
            AccessTools.FieldRefAccess<HealthHandler, DataHandler>("data");

        [HarmonyPrefix]
        public static bool Prefix(HealthHandler __instance, ref float damage, Unit damager, DamageType damageType)
        {
            try
            {
                if (!_hasLoggedVersion && DebugMode)
                {
                    _hasLoggedVersion = true;
                    Debug.Log("[VDR 6.7] BURN EXP 2.0 INITIALIZED.");
                }

                // Damage that is zero, negative, NaN or infinite passes through unscaled.
                if (__instance == null || damage <= 0f) return true;
                if (float.IsNaN(damage) || float.IsInfinity(damage)) return true;

                // Trả lại quyền trừ máu cho Engine.
                // Nếu đây là đợt trừ máu do DoT, ta TUYỆT ĐỐI KHÔNG can thiệp (không đổi dmg).
                // Cho phép Engine tự tính toán và trừ máu qua luồng gốc.
                if (DoTExecutionContextPatch.IsProcessingDoT)
                {
                    return true;
                }

                Unit defenderUnit = __instance.GetComponentInParent<Unit>();
                if (defenderUnit == null) return true;
                // A defender without a blueprint, or with a cost of zero, is never scaled.
                if (!TryGetUnitCost(defenderUnit, out float targetCost)) return true;

                DataHandler dataHandler = GetDataHandlerRef(__instance);
                float initialDamage = damage;

                // ====================================================================
                // NHÁNH ENVIRONMENTAL
                // ====================================================================
                if (damager == null)
                {
                    // A damager filled in earlier by the collision owner prefix sends the hit to
                    // the unit-to-unit path instead of this one.
                    float maxHealth = dataHandler != null ? dataHandler.maxHealth : 0f;

                    float virtualCost;
                    float finalMultiplier;

                    if (initialDamage < BurnDamageThreshold)
                    {
                        float hpFactor = 1f;
                        
                        // Amounts from 20 to 300 map linearly onto virtual costs from 300 to 5000,
                        // but this path only sees amounts below 150, so the virtual cost tops out
                        // near 2482. For example, 50 damage gives about 804.
                        float t = Mathf.Clamp01((initialDamage - 20f) / 280f);
                        virtualCost = Mathf.Lerp(300f, 5000f, t);
                        if (virtualCost <= 0f || targetCost <= 0f) return true;

                        // Health above 1700 raises the factor; for example, 3400 max health gives
                        // 2^0.65, about 1.57.
                        if (maxHealth > 0f && !float.IsNaN(maxHealth) && !float.IsInfinity(maxHealth))
                            hpFactor = Mathf.Pow(maxHealth / BurnRefHP, BurnHPExponent);

                        float priceFactor = Mathf.Pow(virtualCost / targetCost, UnownedPriceExponent);
                        // Continuing the example, 804 against a defender costing 400 gives
                        // 2.01^0.7, about 1.63, which is then multiplied by the health factor and
                        // capped at 2.5 before durability is applied.
                        finalMultiplier = Mathf.Min(priceFactor * hpFactor, MaxBurnMultiplier);
                        
                        // Áp dụng Durability thống nhất
                        finalMultiplier *= Durability.Factor(defenderUnit, targetCost, dataHandler, BurnDurabilityExponent);
                    }
                    else
                    {
                        // Nhánh Explosion / Burn Nặng (damage >= 150)
                        float t = Mathf.Clamp01((initialDamage - BurnDamageThreshold) / 350f);
                        // Amounts from 150 to 500 map onto virtual costs from 600 to 1200, so 325
                        // damage gives 900. These costs stay below 6000, so PriceScaling adds no
                        // high-tier bonus here.
                        virtualCost = Mathf.Lerp(ExplosionVirtualCostMin, ExplosionVirtualCostMax, t);
                        if (virtualCost <= 0f || targetCost <= 0f) return true;

                        float explosionFactor = PriceScaling.Multiplier(virtualCost, targetCost, 0f);
                        finalMultiplier = Mathf.Min(explosionFactor, MaxExplosionMultiplier);

                        // Dùng Durability thống nhất
                        finalMultiplier *= Durability.Factor(defenderUnit, targetCost, dataHandler, UnownedPriceExponent);
                    }

                    float environmentalDamage = initialDamage * finalMultiplier;
                    if (float.IsNaN(environmentalDamage) || float.IsInfinity(environmentalDamage) || environmentalDamage < 0f) return true;

                    damage = environmentalDamage;

                    if (DebugMode)
                    {
                        string branch = initialDamage < BurnDamageThreshold ? "BURN" : "EXPLOSION";
                        Debug.Log($"[VDR 6.7][{branch}] {defenderUnit.name}(Cost:{targetCost:F0}, HP:{maxHealth:F0}) | Virtual:{virtualCost:F0} | Final x{finalMultiplier:F3} | Type:{damageType} | Final:{damage:F1}");
                    }
                    return true;
                }

                // ====================================================================
                // NHÁNH UNIT-TO-UNIT
                // ====================================================================
                if (defenderUnit == damager) return true;

                // Damage a unit deals to itself has already returned unscaled, and an attacker
                // without a usable cost also leaves the damage unchanged.
                if (!TryGetUnitCost(damager, out float attackerCost)) return true;

                // Passing the raw damage means a hard-hitting strike from a costly attacker gets
                // less of the high-tier bonus.
                float priceMult = PriceScaling.Multiplier(attackerCost, targetCost, initialDamage);

                // This value stays 1 on this path, so the result is damage times price times
                // durability.
                float specialMult = 1f;

                // Áp dụng độ bền của defender cho mọi attacker
                float durabilityMult = Durability.Factor(defenderUnit, targetCost, dataHandler, UnownedPriceExponent);

                float directDamage = initialDamage * priceMult * specialMult * durabilityMult;
                if (float.IsNaN(directDamage) || float.IsInfinity(directDamage) || directDamage < 0f) return true;

                damage = directDamage;
                
                if (DebugMode)
                {
                    string bonusLabel = specialMult > 1f ? $" | Special x{specialMult:F2}" : "";
                    string tierLabel = attackerCost >= PriceScaling.HighTierStart ? " | HIGH-TIER" : "";
                    Debug.Log($"[VDR 6.7][DIRECT] {damager.name}(Cost:{attackerCost:F0}, D:{initialDamage:F1}) -> {defenderUnit.name}(Cost:{targetCost:F0}) | Mult x{priceMult:F3}{bonusLabel}{tierLabel} | Dur x{durabilityMult:F3} | Type:{damageType} | Final:{damage:F1}");
                }
            }
            catch (Exception ex)
            {
                if (DebugMode) Debug.LogWarning("[VDR 6.7] Error: " + ex);
            }

            // Every path returns true, so the prefix only changes the amount and never cancels the
            // damage.
            return true;
        }

        private static bool TryGetUnitCost(Unit unit, out float cost)
        {
            cost = 0f;
            if (unit == null || unit.unitBlueprint == null) return false;
            try
            {
                // An exception from the cost lookup is caught below and counts as having no cost.
                uint rawCost = unit.unitBlueprint.GetUnitCost(true);
                if (rawCost == 0) return false;
                cost = rawCost;
                return true;
            }
            catch { return false; }
        }
    }
}
