/*
 * Shortens charms from ChangeTargetingType on units whose blueprint cost is above 500, then blocks
 * further charms for a time. A Harmony prefix on SetTargetFriendlyFor reads the cost from the Unit
 * on the component's root object and scales the duration argument down along a cubic curve. It
 * adjusts the stop-attacks time to match and records in per-instance state when immunity ends.
 * Until that moment the prefix returns false, so the original method does not run; otherwise the
 * original runs with the shortened duration, and any error lets it run unchanged.
 */
using HarmonyLib;
using System;
using Landfall.TABS;
using UnityEngine;
using System.Runtime.CompilerServices;

namespace VelocityDamageRealistic
{
    [HarmonyPatch(typeof(ChangeTargetingType), "SetTargetFriendlyFor")]
    public static class CupidCharmScalingPatch
    {
        private static readonly bool DebugMode = false;

        // =========================================================
        // CONDITIONAL WEAK TABLE
        // =========================================================
        private static readonly ConditionalWeakTable<ChangeTargetingType, State> _states = new ConditionalWeakTable<ChangeTargetingType, State>();

        /// <summary>
        /// Holds one entry per component in the weak table; an entry goes away once its
        /// ChangeTargetingType object is garbage-collected.
        /// </summary>
        private class State
        {
            public float OriginalStopTime = 0f;
            /// <summary>
            /// This flag tells a captured zero apart from a value never captured. The original stop
            /// time is therefore saved only once, and each later charm scales that saved value
            /// instead of an already shortened one.
            /// </summary>
            public bool HasOriginalStopTime = false;
            public float ImmunityEndTime = 0f;
        }

        [HarmonyPrefix]
        public static bool Prefix(ChangeTargetingType __instance, ref float f)
        {
            try
            {
                if (__instance == null) return true;

                // Lấy Unit (thường Cupid nằm trên chính Projectile hoặc trên Unit sống)
                Unit unit = __instance.transform.root.GetComponent<Unit>();
                if (unit == null || unit.unitBlueprint == null) return true;

                float unitCost = unit.unitBlueprint.GetUnitCost(true);

                // Units at or below 500 pass through untouched, and no state is created for them.
                if (unitCost <= 500f) return true;

                var state = _states.GetValue(__instance, _ => new State());
                float currentTime = Time.time;

                // 1. CHẶN MIỄN NHIỄM DÍNH CUPID KHI ĐANG HỒI SỨC
                if (currentTime < state.ImmunityEndTime)
                {
                    if (DebugMode) Debug.Log($"[VDR][CHARM] {unit.name}(G:{unitCost:F0}) đang MIỄN NHIỄM. Đã chặn Charm!");
                    return false;
                }

                // 2. BIẾN ĐỔI TỐC ĐỘ HỒI SỨC SIÊU HARD (CUBIC COUPLING)
                float lerpFactor = Mathf.InverseLerp(500f, 6000f, unitCost);
                
                // Dùng mũ 3 tạo ra đường cong cực dốc.
                float cupidTimeMult = Mathf.Pow(1f - lerpFactor, 3f);
                // The 0.01 floor keeps units costing 6000 or more from getting a zero duration.
                // For example, a cost of 2000 gives a lerp factor of 0.273 and a multiplier of
                // about 0.385, so a 4 second charm lasts about 1.54 seconds.
                cupidTimeMult = Mathf.Max(cupidTimeMult, 0.01f); 

                // Áp dụng biến ngay lập tức vào tham số CC
                f = f * cupidTimeMult;

                if (__instance.stopAttacks)
                {
                    if (__instance.setStopToEffectTime)
                    {
                        __instance.stopAttacksFor = f;
                    }
                    else
                    {
                        if (!state.HasOriginalStopTime)
                        {
                            state.OriginalStopTime = __instance.stopAttacksFor;
                            state.HasOriginalStopTime = true;
                        }
                        __instance.stopAttacksFor = state.OriginalStopTime * cupidTimeMult;
                    }
                }

                // 3. MIỄN NHIỄM CƯỠNG CHẾ
                // Hệ số miễn nhiễm từ 1.5 (G500) đến 5.0 (G6000), tối thiểu 2s
                float baseImmunityTime = Mathf.Lerp(1.5f, 5.0f, lerpFactor);
                
                // Continuing the example, the base factor is about 2.45, so recovery lasts about
                // 3.78 seconds, which is above the 2 second floor.
                float hardImmunityTime = f * baseImmunityTime;
                hardImmunityTime = Mathf.Max(hardImmunityTime, 2.0f); 
                
                // Immunity covers the shortened charm plus recovery, about 5.3 seconds after this
                // call in the example.
                state.ImmunityEndTime = currentTime + f + hardImmunityTime;

                if (DebugMode)
                {
                    Debug.Log($"[VDR][CHARM] {unit.name}(G:{unitCost:F0}) | " +
                              $"Bị mê hoặc: {f:F2}s | Hồi phục: {hardImmunityTime:F2}s | " +
                              $"Tổng miễn nhiễm: {f + hardImmunityTime:F2}s");
                }
            }
            catch (Exception ex)
            {
                if (DebugMode) Debug.LogWarning("[VDR] Lỗi trong CupidCharmScalingPatch: " + ex);
            }

            // Every path that does not block ends here, including errors, so the original runs
            // with whatever value f holds at that point.
            return true;
        }
    }
}
