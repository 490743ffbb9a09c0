/*
 * Checks how the plug-in scales status effects by the cost of the unit they land on, reading
 * private fields through Host.Read. Each test attaches the effect with Host.Attach, calls the
 * effect's own methods as the game would, and moves time by setting Time.time or through
 * Host.Frame. Several tests also check that a shortened or changed value is not scaled twice or
 * given back twice.
 */
using Landfall.TABS;
using UnityEngine;
using Xunit;

namespace Tests
{
    // On a costly unit (cost 4000) 0.576 of an effect gets through, on a cheap one (cost 200) 0.817.
    public class EffectTests : PluginTests
    {
        // Kept apart from the frost weapon's frame, so the direct call counts as of no known source.
        [Fact]
        public void FrostbiteDosesAreCutByTheirSourceAndCapped()
        {
            TGCore.Library.Effect_Frostbite frostbite = Host.Attach<TGCore.Library.Effect_Frostbite>(costly);
            frostbite.Data = costly.data;
            frostbite.HealthMultiplier = 2f;
            GameObject weapon = new GameObject("Frost sword");
            weapon.AddComponent<TGCore.Library.MeleeWeaponFreeze>();
            weapon.SendMessage("OnCollisionEnter", new Collision { rigidbody = Host.Body(costly) });
            // The weapon's 50 with HealthMultiplier 2 ends at 3.67; Amount is zeroed before each
            // later dose so each assertion reads one dose alone.
            Assert.Equal(3.67f, frostbite.Amount, 2);

            frostbite.Amount = 0f;
            frostbite.Add(50f);
            Assert.Equal(4.17f, frostbite.Amount, 2);

            frostbite.Amount = 0f;
            frostbite.Add(1000f);
            // A dose of 1000 stops at 45, where a cap holds the amount.
            Assert.Equal(45f, frostbite.Amount, 3);
        }

        [Fact]
        public void CharmsOnACostlyUnitAreShortAndBlockedDuringImmunity()
        {
            ChangeTargetingType costlyCharm = Host.Attach<ChangeTargetingType>(costly);
            ChangeTargetingType cheapCharm = Host.Attach<ChangeTargetingType>(Host.Spawn(500));
            costlyCharm.stopAttacks = true;
            costlyCharm.stopAttacksFor = 3f;
            float start = Time.time;
            costlyCharm.SetTargetFriendlyFor(4f);
            cheapCharm.SetTargetFriendlyFor(4f);
            // 4 seconds on the costly unit shrink to 0.192 and its 3-second attack stop to 0.144,
            // both 0.048 of the request; the unit from Host.Spawn(500) keeps the full 4.
            Assert.Equal(0.192f, costlyCharm.friendlyUntil - start, 3);
            Assert.Equal(0.144f, costlyCharm.stopAttacksFor, 3);
            Assert.Equal(4f, cheapCharm.friendlyUntil - start, 3);

            Time.time = start + 2f;
            costlyCharm.SetTargetFriendlyFor(4f);
            // A charm two seconds later leaves the first end time in place; at three seconds it
            // lands again at 3 plus 0.192, and stopAttacksFor is not cut a second time.
            Assert.Equal(0.192f, costlyCharm.friendlyUntil - start, 3);

            Time.time = start + 3f;
            costlyCharm.SetTargetFriendlyFor(4f);
            Assert.Equal(3.192f, costlyCharm.friendlyUntil - start, 3);
            Assert.Equal(0.144f, costlyCharm.stopAttacksFor, 3);
        }

        [Fact]
        public void FearRisesLessAndRunsOutFasterOnACostlyUnit()
        {
            FearEffect costlyFear = Host.Attach<FearEffect>(costly);
            FearEffect cheapFear = Host.Attach<FearEffect>(cheap);
            costlyFear.DoEffect();
            cheapFear.DoEffect();
            Assert.Equal(0.576f, Host.Read(costlyFear, "amount"), 3);
            Assert.Equal(0.817f, Host.Read(cheapFear, "amount"), 3);
            costlyFear.Ping();
            // A Ping adds about 0.575 more, close to the scaled first dose.
            Assert.Equal(1.151f, Host.Read(costlyFear, "amount"), 3);

            Host.Frame(costlyFear.gameObject, 0.1f);
            Host.Frame(cheapFear.gameObject, 0.1f);
            Assert.Equal(0.247f, Host.Read(costlyFear, "counter"), 3);
            // In 0.1 seconds the counter moves 0.247 on the costly unit and 0.145 on the cheap
            // one, so fear on the costly unit runs out sooner.
            Assert.Equal(0.145f, Host.Read(cheapFear, "counter"), 3);
        }

        [Fact]
        public void IceArrowsAddLessOnACostlyUnitAndAllWithNoUnit()
        {
            Effect_IceArrow onUnit = Host.Attach<Effect_IceArrow>(costly);
            Effect_IceArrow alone = new GameObject("Ice").AddComponent<Effect_IceArrow>();
            onUnit.Add(10f);
            alone.Add(10f);
            // 10 becomes 5.76, the costly factor of 0.576; an effect on no unit keeps all 10.
            Assert.Equal(5.76f, Host.Read(onUnit, "amount"), 2);
            Assert.Equal(10f, Host.Read(alone, "amount"), 3);
        }

        [Fact]
        public void PotionsPenaliseACostlyUnitLessAndGiveItsHandlersBackOnce()
        {
            PotionEffect potion = Host.Attach<PotionEffect>(costly);
            MovementHandler move = costly.GetComponent<MovementHandler>();
            StandingHandler stand = costly.GetComponent<StandingHandler>();
            potion.Init();
            potion.DoEffect();
            // The stub's 0.9 speed and 0.025 balance penalties are cut by 0.576: 1 minus 0.1 times
            // 0.576 is 0.9424, and 0.025 times 0.576 is 0.0144.
            Assert.Equal(0.9424f, move.multiplier, 4);
            Assert.Equal(0.0144f, stand.selfOffset, 4);
            Assert.Equal(0.576f, Host.Read(potion, "amount"), 3);

            for (int frame = 0; frame < 7; frame++)
                Host.Frame(potion.gameObject, 1f);
            Assert.Equal(1f, move.multiplier);
            Assert.Equal(0f, stand.selfOffset);

            move.multiplier = 0.5f;
            Host.Frame(potion.gameObject, 1f);
            // Once the potion has given its penalty back, a later frame leaves a multiplier set by
            // other code alone.
            Assert.Equal(0.5f, move.multiplier);

            // Two overlapping potions: each gives back only its own penalty.
            move.multiplier = 1f;
            PotionEffect first = Host.Attach<PotionEffect>(costly);
            PotionEffect second = Host.Attach<PotionEffect>(costly);
            first.Init();
            second.Init();
            for (int frame = 0; frame < 7; frame++)
                Host.Frame(first.gameObject, 1f);
            Assert.Equal(0.9424f, move.multiplier, 4);
            Assert.Equal(0.0144f, stand.selfOffset, 4);
            for (int frame = 0; frame < 7; frame++)
                Host.Frame(second.gameObject, 1f);
            Assert.Equal(1f, move.multiplier, 4);
            Assert.Equal(0f, stand.selfOffset, 4);
        }

        [Fact]
        public void StunsOnACostlyUnitAreShortenedWithoutCompounding()
        {
            StunEffect stun = Host.Attach<StunEffect>(costly);
            stun.DoEffect();
            // stunTime 2 times 0.576 gives about 1.151; the repeat DoEffect keeps 1.151 rather
            // than scaling the shortened stunTime again to about 0.663.
            Assert.Equal(1.151f, Host.Read(stun, "stunnedUntil") - Time.time, 3);
            stun.DoEffect();
            Assert.Equal(1.151f, Host.Read(stun, "stunnedUntil") - Time.time, 3);
            Assert.Equal(1.151f, stun.stunTime, 3);
        }
    }
}
