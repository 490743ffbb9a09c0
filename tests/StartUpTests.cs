/*
 * Runs before every other collection so the mods are still unloaded, then follows the plug-in as
 * they load. With no mods it applies no patch and a 100-point hit deals 100. After TGCore loads,
 * the next frame patches and the same hit deals 241.28. HiddenUnits gets its own patch a frame
 * after loading, and destroying the plug-in removes them all.
 */
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class StartUpTests
    {
        [Fact]
        public void PatchesWaitForTheModsAndLeaveWithThePlugin()
        {
            // Fails if any test loaded TGCore first, which the StartUpFirst orderer prevents.
            Assert.Null(AccessTools.TypeByName("TGCore.Library.Effect_Frostbite"));
            Unit cheap = Host.Spawn(200, 600f);
            Unit costly = Host.Spawn(4000);
            float Hit() => Host.Damage(cheap, () => cheap.GetComponent<HealthHandler>().TakeDamage(100f, Vector3.zero, costly));
            GameObject plugin = Host.StartPlugin(loadMods: false);
            Host.Frame(plugin);
            Assert.False(Harmony.HasAnyPatches(Host.HarmonyId));
            Assert.Equal(100f, Hit(), 2);

            System.Reflection.Assembly.Load("TGCore");
            Host.Frame(plugin);
            Assert.True(Harmony.HasAnyPatches(Host.HarmonyId));
            Assert.Equal(241.28f, Hit(), 1);
            Assert.Null(AccessTools.TypeByName("HiddenUnits.ChickenSticks"));

            System.Reflection.Assembly.Load("HiddenUnits");
            Host.Frame(plugin);
            var chickenSticks = AccessTools.Method(AccessTools.TypeByName("HiddenUnits.ChickenSticks"), "OnCollisionEnter");
            Assert.Contains(Host.HarmonyId, Harmony.GetPatchInfo(chickenSticks).Owners);

            Object.Destroy(plugin);
            Assert.False(Harmony.HasAnyPatches(Host.HarmonyId));
            Assert.Equal(100f, Hit(), 2);
        }
    }
}
