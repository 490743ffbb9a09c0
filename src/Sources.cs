/*
 * Labels for which kind of effect a resistance or frostbite adjustment comes from.
 */
namespace VelocityDamageRealistic
{
    public enum ResistanceSource
    {
        Melee,
        Projectile,
        Explosion,
        PushPull,
        Telekinesis,
        Whip
    }

    public enum FrostbiteSource
    {
        Unknown,
        MeleeWeapon,
        Skill,
        Projectile
    }
}
