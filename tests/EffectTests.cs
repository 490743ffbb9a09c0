using Landfall.TABS;
using UnityEngine;
using Xunit;

namespace Tests
{
    // On a costly unit (cost 4000) 0.576 of an effect gets through, on a cheap one (cost 200) 0.817.
    public class EffectTests : PluginTests
    {
        private readonly Unit cheap = Host.Spawn(200, 600f);
        private readonly Unit costly = Host.Spawn(4000);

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
            Assert.Equal(1.151f, Host.Read(costlyFear, "amount"), 3);

            Host.Frame(costlyFear.gameObject, 0.1f);
            Host.Frame(cheapFear.gameObject, 0.1f);
            Assert.Equal(0.247f, Host.Read(costlyFear, "counter"), 3);
            Assert.Equal(0.145f, Host.Read(cheapFear, "counter"), 3);
        }

        [Fact]
        public void IceArrowsAddLessOnACostlyUnitAndAllWithNoUnit()
        {
            Effect_IceArrow onUnit = Host.Attach<Effect_IceArrow>(costly);
            Effect_IceArrow alone = new GameObject("Ice").AddComponent<Effect_IceArrow>();
            onUnit.Add(10f);
            alone.Add(10f);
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
            Assert.Equal(0.9424f, move.multiplier, 4);
            Assert.Equal(0.0144f, stand.selfOffset, 4);
            Assert.Equal(0.576f, Host.Read(potion, "amount"), 3);

            for (int frame = 0; frame < 7; frame++)
                Host.Frame(potion.gameObject, 1f);
            Assert.Equal(1f, move.multiplier);
            Assert.Equal(0f, stand.selfOffset);

            move.multiplier = 0.5f;
            Host.Frame(potion.gameObject, 1f);
            Assert.Equal(0.5f, move.multiplier);
        }

        [Fact]
        public void StunsOnACostlyUnitAreShortenedWithoutCompounding()
        {
            StunEffect stun = Host.Attach<StunEffect>(costly);
            stun.DoEffect();
            Assert.Equal(1.151f, stun.stunTime, 3);
            stun.DoEffect();
            Assert.Equal(1.151f, stun.stunTime, 3);
        }
    }
}
