/*
 * Checks the plug-in's rules on fixed inputs: price scaling between two costs, the durability
 * factor, the cost score, effect resistance and the source of frostbite. The plug-in is not
 * started here; units come straight from Host.Spawn, so only their cost and health matter.
 */
using Landfall.TABS;
using VelocityDamageRealistic;
using Xunit;

namespace Tests
{
    public class RuleTests
    {
        [Fact]
        public void PriceScalingIsBoundedWithAHighTierBonusThatHardHitsGetLessOf()
        {
            // Equal costs give 1 and a 4:1 ratio about 1.93, while extreme ratios stay between
            // 2.45 and 2.5 or 0.39 and 0.41. A zero first cost gives exactly 1. Equal costs of
            // 6500 and 7000 give 1.25 and 1.5, and a third argument of 650 halves the 0.25 bonus
            // to 1.125.
            Assert.Equal(1f, PriceScaling.Multiplier(500f, 500f), 4);
            Assert.Equal(1.93f, PriceScaling.Multiplier(1000f, 250f), 2);
            Assert.InRange(PriceScaling.Multiplier(5000f, 0.001f), 2.45f, 2.5f);
            Assert.InRange(PriceScaling.Multiplier(0.001f, 5000f), 0.39f, 0.41f);
            Assert.Equal(1f, PriceScaling.Multiplier(0f, 250f));
            Assert.Equal(1.25f, PriceScaling.Multiplier(6500f, 6500f), 3);
            Assert.Equal(1.125f, PriceScaling.Multiplier(6500f, 6500f, 650f), 3);
            Assert.Equal(1.5f, PriceScaling.Multiplier(7000f, 7000f), 3);
        }

        [Fact]
        public void DurabilityRampsInWithCostDownToItsFloorAndSkipsRidersAndHealthyUnits()
        {
            // Cost 6000 with 1500 health gives 0.616, and 3750 with 937.5 gives 0.785. Health of 1
            // hits the 0.25 floor. Cost 1500 or max health 3000 gives 1, as do riders, even with
            // null data.
            Assert.Equal(0.616f, Factor(Host.Spawn(6000, 1500f)), 3);
            Assert.Equal(0.785f, Factor(Host.Spawn(3750, 937.5f)), 3);
            Assert.Equal(0.25f, Factor(Host.Spawn(6000, 1f)), 3);
            Assert.Equal(1f, Factor(Host.Spawn(1500, 100f)));
            Assert.Equal(1f, Factor(Host.Spawn(6000, 3000f)));
            Unit rider = Host.Spawn(6000, 1500f);
            rider.IsRider = true;
            Assert.Equal(1f, Factor(rider));
            Assert.Equal(1f, Durability.Factor(rider, 6000f, null));
        }

        /// <summary>
        /// The cost comes from GetUnitCost and the health from the unit's own DataHandler.
        /// </summary>
        private static float Factor(Unit unit)
        {
            return Durability.Factor(unit, unit.unitBlueprint.GetUnitCost(), unit.data);
        }

        [Fact]
        public void CostScoresReachSevenTenthsAt6000AndApproachOneAbove()
        {
            // Negative, NaN and infinite costs and a null unit score 0; 600 gives 0.361, 6000
            // gives 0.7, 12000 gives 0.8896, and 1e9 reaches 1.
            Assert.Equal(0f, UnitResistanceCalculator.CalculateCostScore(-5f));
            Assert.Equal(0.361f, UnitResistanceCalculator.CalculateCostScore(600f), 3);
            Assert.Equal(0.7f, UnitResistanceCalculator.CalculateCostScore(6000f), 4);
            Assert.Equal(0.8896f, UnitResistanceCalculator.CalculateCostScore(12000f), 4);
            Assert.Equal(1f, UnitResistanceCalculator.CalculateCostScore(1e9f));
            Assert.Equal(0f, UnitResistanceCalculator.CalculateCostScore(float.NaN));
            Assert.Equal(0f, UnitResistanceCalculator.CalculateCostScore(float.PositiveInfinity));
            Assert.Equal(0f, UnitResistanceCalculator.GetUnitCostScore(null));
        }

        [Fact]
        public void EffectResistanceRunsFromItsFloorToItsCapAndEasesWithVeryHighHealth()
        {
            // A null unit gets the 0.05 floor and uint.MaxValue the 0.8 cap; 16000 health lowers a
            // 4000-cost unit only from 0.4243 to 0.4239.
            Assert.Equal(0.05f, EffectResistanceProfile.GetResistance(null), 4);
            Assert.Equal(0.4243f, EffectResistanceProfile.GetResistance(Host.Spawn(4000)), 4);
            Assert.Equal(0.4239f, EffectResistanceProfile.GetResistance(Host.Spawn(4000, 16000f)), 4);
            Assert.Equal(0.8f, EffectResistanceProfile.GetResistance(Host.Spawn(uint.MaxValue)), 4);
        }

        [Fact]
        public void FrostbiteSourcesAreCheckedMeleeFirstThenSkillThenProjectile()
        {
            // A trace naming both a melee freeze and an explosion counts as melee; a trace with no
            // known frame, or a null one, gives Unknown.
            Assert.Equal(FrostbiteSource.MeleeWeapon, FrostbiteSourceDetector.Detect("at MeleeWeaponFreeze.Hit\nat Explosion.Go"));
            Assert.Equal(FrostbiteSource.Skill, FrostbiteSourceDetector.Detect("at Explosion.Go\nat Projectile.Hit"));
            Assert.Equal(FrostbiteSource.Skill, FrostbiteSourceDetector.Detect("at AddEffectToRandomUnits"));
            Assert.Equal(FrostbiteSource.Projectile, FrostbiteSourceDetector.Detect("at Bullet.Hit"));
            Assert.Equal(FrostbiteSource.Unknown, FrostbiteSourceDetector.Detect("at Sword.Hit"));
            Assert.Equal(FrostbiteSource.Unknown, FrostbiteSourceDetector.Detect(null));
        }
    }
}
