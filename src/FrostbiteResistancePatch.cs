/*
 * Scales each Frostbite dose in the Add method of TGCore's Effect_Frostbite before the method
 * runs. The type is named by string, so this patch needs that assembly to be loaded. The prefix
 * reads the target unit and max health from the effect's Data object and finds the source from the
 * stack trace. It multiplies the dose by the unit's shared effect resistance, a source multiplier
 * and cost and health penalties, caps it at MaxSingleHit and writes it back into the argument.
 */
using HarmonyLib;
using Landfall.TABS;
using System;
using System.Reflection.Emit;
using UnityEngine;

namespace VelocityDamageRealistic
{
    // stack-trace-alapú besorolás (FrostbiteSourceDetector),
    // unit-költség + HP csillapítás, rögzített felső korlát a nettó hatásra
    [HarmonyLib.HarmonyPatch("TGCore.Library.Effect_Frostbite, TGCore", "Add")]
    public static class FrostbiteResistancePatch
    {

        // Forrásmultiplikátorok
        private const float MultiplierMelee = 0.22f;
        private const float MultiplierSkill = 2.0f;
        private const float MultiplierDefault = 0.25f;

        private const float BaselinePenalty = 0.85f;           // 15% alapcsökkentés
        private const float CostStart = 500f;
        private const float CostMax = 6000f;
        private const float MinCostPenalty = 0.5f;

        private const float HpStart = 2000f;
        private const float HpMax = 8000f;
        private const float MinHpPenalty = 0.6f;

        // Skill-forrásnál ezzel a szorzóval nyomjuk el a dózist (0.08 = 92% elnyomás)
        private const float SkillPerHitMultiplier = 0.08f;

        // Rögzített felső korlát a nettó Frostbite-dózisra
        private const float MaxSingleHit = 45f;

        [HarmonyLib.HarmonyPrefix]
        public static void Prefix(object __instance, ref float a, float ___HealthMultiplier, bool ___Done, object ___Data)
        {
            // Effects without data or a positive HealthMultiplier, and effects already done, are
            // left unchanged.
            if (___Data == null || ___HealthMultiplier <= 0f || ___Done)
                return;

            // Unit kiolvasása Data-ból (Traverse + try/catch)
            Unit unit = null;
            float maxHealth = 0f;
            try
            {
                // Traverse reads Data's private fields by name; a failed read leaves unit null and
                // the dose unchanged.
                Traverse data = Traverse.Create(___Data);
                unit = data.Field("unit").GetValue<Unit>();
                maxHealth = data.Field("maxHealth").GetValue<float>();
            }
            catch { }

            if (unit == null)
                return;

            // Forrás + költség + HP alapú dinamikus csökkentő szorzó
            float originalDose = a;

            string stackTrace = Environment.StackTrace;
            FrostbiteSource source = FrostbiteSourceDetector.Detect(stackTrace);
            float sourceMultiplier = GetSourceMultiplier(source);

            float cost = GetUnitCost(unit);
            // If the unit has no cost, 80% of its max health stands in for the cost: 5000 health
            // counts as cost 4000.
            if (cost <= 0f && maxHealth > 0f)
                cost = maxHealth * 0.8f;

            float costPenalty = 1f;
            if (cost > CostStart)
            {
                // Example: cost 3250 gives t = 2750 / 5500 = 0.5 and a cost penalty of 0.75; the
                // penalty never drops below 0.5.
                float t = Mathf.Clamp01((cost - CostStart) / (CostMax - CostStart));
                costPenalty = Mathf.Lerp(1f, MinCostPenalty, t);
            }

            float hpPenalty = 1f;
            if (maxHealth > HpStart)
            {
                float t = Mathf.Clamp01((maxHealth - HpStart) / (HpMax - HpStart));
                hpPenalty = Mathf.Lerp(1f, MinHpPenalty, t);
            }

            // Even with no cost or health penalty, every dose is cut to 85%.
            float combinedPenalty = BaselinePenalty * costPenalty * hpPenalty;

            // Az EffectResistanceProfile rezisztenciája skálázza a dózist (ugyanaz a
            // bázis, mint a Fear/Potion/IceArrow — egységes minőség-szorzó)...
            float resistance = EffectResistanceProfile.GetResistance(unit);
            // Example: a dose of 100 from a melee weapon on a unit with resistance 0.3, cost at
            // most 500 and health at most 2000 gives 100 * 0.7 * 0.22 * 0.85 ≈ 13.1.
            float dose = originalDose * (1f - resistance) * sourceMultiplier * combinedPenalty;

            // ...skill-forrásnál pluszban a skill-szorzó is (*0.08),
            // a felső korlát rögzített érték.
            if (source == FrostbiteSource.Skill)
                dose *= SkillPerHitMultiplier;
            // The cap applies to the dose before the HealthMultiplier division below.
            if (dose > MaxSingleHit)
                dose = MaxSingleHit;

            // HealthMultiplier was checked to be positive at the top, so this division is always
            // defined.
            a = dose / ___HealthMultiplier;
        }

        private static float GetUnitCost(Unit unit)
        {
            if (unit == null || unit.unitBlueprint == null)
                return 0f;
            try
            {
                // isAlive paraméter: UnitBlueprint.GetUnitCost(bool)
                return unit.unitBlueprint.GetUnitCost(true);
            }
            catch
            {
                return 0f;
            }
        }

        private static float GetSourceMultiplier(FrostbiteSource source)
        {
            switch (source)
            {
                case FrostbiteSource.MeleeWeapon: return MultiplierMelee;
                case FrostbiteSource.Skill: return MultiplierSkill;
                default: return MultiplierDefault;
            }
        }
    }
}
