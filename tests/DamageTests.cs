/*
 * Checks the damage that reaches a unit's health through HealthHandler.TakeDamage, each amount
 * measured by Host.Damage around one action. Hit calls TakeDamage directly with an optional
 * damager. Strike sends OnCollisionEnter to a weapon object with the target's body, so the
 * weapon's own code makes the call without a damager. After each weapon strike, a plain Hit checks
 * that the strike's credit is gone, and it checks again after Host.Throwing runs the strike with
 * the weapon's method.
 */
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DamageTests : PluginTests
    {
        private static float Hit(Unit victim, float damage, Unit damager = null)
        {
            return Host.Damage(victim, () => victim.GetComponent<HealthHandler>().TakeDamage(damage, Vector3.zero, damager));
        }

        private static void Strike(GameObject weapon, Unit target)
        {
            weapon.SendMessage("OnCollisionEnter", new Collision { rigidbody = Host.Body(target) });
        }

        [Fact]
        public void UnitToUnitDamageFollowsThePriceRatioAndDurability()
        {
            // A costly damager multiplies damage on the cheap unit by about 2.413, a cheap one
            // cuts damage on the costly unit to about 0.369, and a unit hitting itself takes the
            // raw amount.
            Assert.Equal(241.28f, Hit(cheap, 100f, costly), 1);
            Assert.Equal(36.86f, Hit(costly, 100f, cheap), 1);
            Assert.Equal(100f, Hit(costly, 100f, costly), 2);
        }

        [Fact]
        public void BurnDamageIsScaledByVirtualCostHealthAndDurabilityUpToItsCap()
        {
            // With no damager the costly unit takes 10.71 of 50; the second unit's 125 is two and
            // a half times the raw dose, the cap the test name speaks of.
            Assert.Equal(10.71f, Hit(costly, 50f), 1);
            Assert.Equal(125f, Hit(Host.Spawn(30, 3400f), 50f), 1);
        }

        [Fact]
        public void ExplosionDamageIsCappedBeforeDurability()
        {
            Explosion explosion = new GameObject("Explosion").AddComponent<Explosion>();
            explosion.damage = 325f;
            explosion.targets.Add(Host.Body(cheap));
            explosion.targets.Add(Host.Body(costly));
            float costlyBefore = costly.data.health;

            Assert.Equal(487.5f, Host.Damage(cheap, explosion.Explode), 1);
            // Host.Damage measures only the cheap unit, so the costly unit's loss in the same
            // explosion is read from its health; the cheap unit's 487.5 is 1.5 times the 325.
            Assert.Equal(145.1f, costlyBefore - costly.data.health, 1);
        }

        [Fact]
        public void DamageOverTimeTicksAreNotScaled()
        {
            DamageOverTimeEffect effect = Host.Attach<DamageOverTimeEffect>(cheap);
            effect.AddDamage();

            Assert.Equal(5f, Host.Damage(cheap, () => Host.Frame(effect.gameObject, 0.5f)), 3);
        }

        [Fact]
        public void DamageOverTimeStacksFromACostlyDealerAreScaledForTheCallOnly()
        {
            GameObject effectObject = Host.Child(cheap.gameObject);
            effectObject.AddComponent<TeamHolder>().spawner = costly.gameObject;
            DamageOverTimeEffect effect = effectObject.AddComponent<DamageOverTimeEffect>();
            effect.AddDamage();

            // 24.13 is the 10 scaled by the same 2.413 a costly damager gives, while
            // damagePerStack reads 10 again once the call returns.
            Assert.Equal(24.13f, Host.Read(effect, "damageToDo"), 2);
            Assert.Equal(10f, effect.damagePerStack);

            Host.Throwing(AccessTools.Method(typeof(DamageOverTimeEffect), "AddDamage"), effect.AddDamage);
            Assert.Equal(10f, effect.damagePerStack);
        }

        [Fact]
        public void CollisionWeaponStrikesAreCreditedToTheirOwnerForTheStrikeOnly()
        {
            GameObject sword = Host.Child(costly.gameObject);
            sword.AddComponent<CollisionWeapon>();

            // The sword's default 50 becomes 120.64, the costly damager's 2.413 factor; the next
            // plain 50 gets the no-damager 67.27.
            Assert.Equal(120.64f, Host.Damage(cheap, () => Strike(sword, cheap)), 1);
            Assert.Equal(67.27f, Hit(cheap, 50f), 1);

            Host.Throwing(AccessTools.Method(typeof(CollisionWeapon), "OnCollisionEnter"), () => Strike(sword, cheap));
            Assert.Equal(67.27f, Hit(cheap, 50f), 1);
        }

        [Fact]
        public void ChickenSticksStrikesAreCreditedToTheRootUnitForTheStrikeOnly()
        {
            GameObject sticks = Host.Child(Host.Child(costly.gameObject));
            sticks.AddComponent<HiddenUnits.ChickenSticks>();

            // The sticks' 30 becomes 72.38, the same factor, though the costly unit is two levels
            // up.
            Assert.Equal(72.38f, Host.Damage(cheap, () => Strike(sticks, cheap)), 1);
            Assert.Equal(67.27f, Hit(cheap, 50f), 1);

            Host.Throwing(AccessTools.Method(typeof(HiddenUnits.ChickenSticks), "OnCollisionEnter"), () => Strike(sticks, cheap));
            Assert.Equal(67.27f, Hit(cheap, 50f), 1);
        }
    }
}
