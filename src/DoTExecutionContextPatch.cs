/*
 * Keeps a static flag that is true while a DamageOverTimeEffect.Update call is running. The Prefix
 * saves the previous value in ContextState and the Postfix puts it back, so a nested Update leaves
 * the outer call's flag intact instead of clearing it early.
 */
using HarmonyLib;
using Landfall.TABS;

namespace VelocityDamageRealistic
{
    // Jelzo: igaz, amig egy DoT-effekt Update-je fut.
    [HarmonyLib.HarmonyPatch(typeof(DamageOverTimeEffect), "Update")]
    internal static class DoTExecutionContextPatch
    {
        internal static bool IsProcessingDoT = false;

        private struct ContextState
        {
            public bool PreviousState;
        }

        [HarmonyPrefix]
        private static void Prefix(out ContextState __state)
        {
            __state = new ContextState { PreviousState = IsProcessingDoT };
            IsProcessingDoT = true;
        }

        [HarmonyPostfix]
        private static void Postfix(ContextState __state)
        {
            IsProcessingDoT = __state.PreviousState;
        }
    }
}
