/*
 * Shared helpers for the effect patches. They find the unit that owns an effect component, turn
 * that unit's resistance into a multiplier, read and write private float fields by name, and scale
 * back the change an effect call made to its amount. Units and FieldInfos are cached, so the
 * per-frame patches avoid repeated lookups.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace VelocityDamageRealistic
{
    internal static class EffectPatchHelper
    {
        /// <summary>
        /// A ConditionalWeakTable does not keep the component alive, so entries go away with
        /// destroyed components.
        /// </summary>
        private static readonly
            System.Runtime.CompilerServices.ConditionalWeakTable<Component, Unit> UnitCache =
                new System.Runtime.CompilerServices.ConditionalWeakTable<Component, Unit>();

        // A FieldInfo-kat (tipus, mezonev) kulcs szerint cache-eljuk, hogy ne kelljen
        // minden GetFloat/SetFloat hivasnal ujra reflectiont vegezni.

        private static readonly Dictionary<string, FieldInfo> FieldCache =
            new Dictionary<string, FieldInfo>();

        public static Unit GetUnit(Component component)
        {
            if (component == null)
                return null;

            Unit cachedUnit;
            // The Unity null check means a cached unit that has been destroyed is looked up again
            // instead of being returned.
            if (UnitCache.TryGetValue(component, out cachedUnit) && cachedUnit != null)
                return cachedUnit;

            Transform root = component.transform.root;
            // The unit is the first Unit found anywhere under the component's root transform.
            Unit unit = root == null ? null : root.GetComponentInChildren<Unit>();
            if (unit != null)
            {
                // ConditionalWeakTable.Add throws on an existing key, so a stale entry is removed
                // first.
                UnitCache.Remove(component);
                UnitCache.Add(component, unit);
            }

            return unit;
        }

        public static float GetMultiplier(Unit unit)
        {
            // The floor of 0.01 keeps the 1 / multiplier terms in the Update patches finite; with
            // at most 1 as the ceiling, an effect never gets stronger.
            return Mathf.Clamp(EffectResistanceProfile.GetRemainingEffectMultiplier(unit), 0.01f, 1f);
        }

        public static FieldInfo GetField(Type type, string name)
        {
            if (type == null || string.IsNullOrEmpty(name))
                return null;

            // The key joins the assembly-qualified type name and the field name, so fields of the
            // same name on different types are cached separately.
            string key = type.AssemblyQualifiedName + "|" + name;
            lock (FieldCache)
            {
                FieldInfo field;
                if (FieldCache.TryGetValue(key, out field))
                    return field;

                // A null result for a missing field is cached too, so the lookup is not repeated.
                field = AccessTools.Field(type, name);
                FieldCache.Add(key, field);
                return field;
            }
        }

        public static float GetFloat(object instance, string name)
        {
            if (instance == null)
                return 0f;
            FieldInfo field = GetField(instance.GetType(), name);
            if (field == null)
                return 0f;
            // The field has to hold a float; a missing field or a null instance reads as 0.
            return (float)field.GetValue(instance);
        }

        public static void SetFloat(object instance, string name, float value)
        {
            if (instance == null)
                return;
            FieldInfo field = GetField(instance.GetType(), name);
            if (field != null)
                field.SetValue(instance, value);
        }

        public static void ApplyReducedAmount(Component instance, float originalAmount)
        {
            Unit unit = GetUnit(instance);
            if (unit == null)
                return;

            float multiplier = GetMultiplier(unit);
            float currentAmount = GetFloat(instance, "amount");
            // Only the change made by the call is scaled. Example: amount 2 before and 5 after,
            // with a multiplier of 0.6, gives 2 + 3 * 0.6 = 3.8.
            SetFloat(instance, "amount", originalAmount + (currentAmount - originalAmount) * multiplier);
        }
    }
}
