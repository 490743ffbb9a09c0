/*
 * Installs the mod's Harmony patches lazily from Update, once the game content they depend on can
 * be found by type name, and removes them when the plugin is destroyed. Awake only creates the
 * Harmony instance. Each frame, Update first tries the main group of patch classes, which waits
 * until both frost-related types resolve. It then tries the ChickenSticks patch, which waits for
 * its type and methods. Each group sets its flag after either success or failure, so a group is
 * attempted at most once after its prerequisites appear. A missing prerequisite just makes the
 * next frame try again.
 */
using BepInEx;
using HarmonyLib;

namespace VelocityDamageRealistic
{
    [BepInPlugin(
        "com.tacticaldamage.scaling",
        "Tactical Damage Scaling",
        "1.0.0")]
    public class VelocityDamageRealisticPlugin : BaseUnityPlugin
    {
        private Harmony harmony;
        /// <summary>
        /// Set after an install attempt, whether it succeeded or not, so the main group is never
        /// patched twice.
        /// </summary>
        private bool patchesInstalled;
        private bool chickenSticksPatched;

        private void Awake()
        {
            Logger.LogInfo("[VDR] Plugin initialized.");
            // UnpatchSelf later uses this id to remove every patch added here.
            harmony = new Harmony("com.velocitydamage.realistic");
        }

        private void Update()
        {
            if (!patchesInstalled)
            {
                System.Type frostType =
                    AccessTools.TypeByName(
                        "TGCore.Library.Effect_Frostbite");

                System.Type freezeType =
                    AccessTools.TypeByName(
                        "TGCore.Library.MeleeWeaponFreeze");

                if (frostType == null || freezeType == null)
                {
                    // Returning here also skips the ChickenSticks step, so nothing is patched
                    // until both types are loaded.
                    return;
                }

                try
                {
                    Logger.LogInfo("[VDR] Installing Groups A-C...");

                    // Each class is patched explicitly and in this order. If one throws, the
                    // classes before it stay applied and the rest are skipped.
                    harmony.CreateClassProcessor(
                        typeof(CollisionWeaponContextPatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(CollisionDamageOwnerPatch)).Patch();
                    harmony.CreateClassProcessor(
                        typeof(CollisionWeaponResistancePatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(DamageScalingPatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(DoTScalingPatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(DoTExecutionContextPatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(PushStickResistancePatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(PullStickResistancePatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(TelekinesisResistancePatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(WhipResistancePatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(ExplosionResistancePatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(ProjectileHitResistancePatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(FrostbiteResistancePatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(CupidCharmScalingPatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(FearDoEffectPatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(FearPingPatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(FearUpdatePatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(IceArrowAddPatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(PotionInitPatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(PotionDoEffectPatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(PotionPingPatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(PotionUpdatePatch)).Patch();

                    harmony.CreateClassProcessor(
                        typeof(StunEffectPatch)).Patch();

                    patchesInstalled = true;

                    Logger.LogInfo(
                        "[VDR] Groups A-C installed successfully.");
                }
                catch (System.Exception exception)
                {
                    // Marked done even on failure, so a failing install is not retried and logged
                    // again on every frame.
                    patchesInstalled = true;

                    Logger.LogError(
                        "[VDR] Group A-C installation failed! " +
                        "Stopped to prevent lag.");

                    Logger.LogError(exception.ToString());
                }
            }

            if (!chickenSticksPatched)
            {
                try
                {
                    System.Type chickenSticksType =
                        AccessTools.TypeByName(
                            "HiddenUnits.ChickenSticks");

                    if (chickenSticksType == null)
                    {
                        // Leaves the flag false, so the lookup repeats on the next frame until the
                        // type is loaded.
                        return;
                    }

                    System.Reflection.MethodBase original =
                        AccessTools.Method(
                            chickenSticksType,
                            "OnCollisionEnter");

                    System.Reflection.MethodInfo prefix =
                        AccessTools.Method(
                            typeof(ChickenSticksContextPatch),
                            "Prefix");

                    System.Reflection.MethodInfo finalizer =
                        AccessTools.Method(
                            typeof(ChickenSticksContextPatch),
                            "Finalizer");

                    if (original == null || prefix == null || finalizer == null)
                    {
                        return;
                    }

                    // Patched by hand because the target type is only known by name at run time.
                    // The finalizer runs even when OnCollisionEnter throws.
                    harmony.Patch(
                        original,
                        prefix: new HarmonyMethod(prefix),
                        finalizer: new HarmonyMethod(finalizer));

                    chickenSticksPatched = true;

                    Logger.LogInfo(
                        "[VDR] ChickenSticks installed.");
                }
                catch (System.Exception exception)
                {
                    chickenSticksPatched = true;

                    Logger.LogError(
                        "[VDR] ChickenSticks installation failed!");

                    Logger.LogError(exception.ToString());
                }
            }
        }

        private void OnDestroy()
        {
            if (harmony != null)
            {
                // Removes every patch made with this Harmony id, including those left by a partly
                // failed install.
                harmony.UnpatchSelf();
            }
        }
    }
}
