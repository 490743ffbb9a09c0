/*
 * Sorts a Frostbite application by origin by searching the text of the current stack trace for
 * known type or method names. The first check that matches wins, and an empty trace or no match
 * gives Unknown.
 */
using System;

namespace VelocityDamageRealistic
{
    // Stack-trace alapú besorolás a Frostbite-hatásokhoz
    public static class FrostbiteSourceDetector
    {
        public static FrostbiteSource Detect(string stackTrace)
        {
            if (string.IsNullOrEmpty(stackTrace)) return FrostbiteSource.Unknown;

            if (stackTrace.Contains("MeleeWeaponFreeze")) return FrostbiteSource.MeleeWeapon;
            // This test comes before the projectile test, so a trace containing both an explosion
            // frame and a projectile frame counts as Skill.
            if (stackTrace.Contains("AddEffectToRandomUnits") || stackTrace.Contains("ExplosionAddFewEffects")
                || stackTrace.Contains("Explosion")) return FrostbiteSource.Skill;
            if (stackTrace.Contains("Projectile") || stackTrace.Contains("Bullet")) return FrostbiteSource.Projectile;

            return FrostbiteSource.Unknown;
        }

        public static string GetTag(FrostbiteSource source)
        {
            return "";
        }
    }
}
