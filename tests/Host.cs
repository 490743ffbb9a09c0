/*
 * The host's part for the tests, as the loader, the engine and the game do it: the plug-in on its
 * own GameObject, frames, the two mods loaded, and units. Harmony patches are process-wide, so the
 * tests run one at a time, and the start-up test, which needs the mods not loaded yet, runs first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using VelocityDamageRealistic;
using Xunit;
using Xunit.Abstractions;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Tests.StartUpFirst", "VelocityDamageRealistic.Tests")]

namespace Tests
{
    public class StartUpFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(collection => collection.DisplayName.Contains(nameof(StartUpTests)) ? 0 : 1);
        }
    }

    // Starts the plug-in with the mods loaded before each test and destroys it after; a cheap and
    // a costly unit to test on.
    public abstract class PluginTests : IDisposable
    {
        private readonly GameObject plugin = Host.StartPlugin(loadMods: true);
        protected readonly Unit cheap = Host.Spawn(200, 600f);
        protected readonly Unit costly = Host.Spawn(4000);

        public void Dispose()
        {
            Object.Destroy(plugin);
        }
    }

    internal static class Host
    {
        public const string HarmonyId = "com.velocitydamage.realistic";

        public static GameObject StartPlugin(bool loadMods)
        {
            if (loadMods)
                LoadMods();
            GameObject plugin = new GameObject("BepInEx_Manager");
            plugin.AddComponent<VelocityDamageRealisticPlugin>();
            Frame(plugin);
            return plugin;
        }

        public static void LoadMods()
        {
            Assembly.Load("TGCore");
            Assembly.Load("HiddenUnits");
        }

        public static void Frame(GameObject gameObject, float deltaTime = 0.02f, string message = "Update")
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            gameObject.SendMessage(message);
        }

        // A unit with its data, health and movement handlers, and a body as a child.
        public static Unit Spawn(uint cost, float maxHealth = 1500f)
        {
            GameObject gameObject = new GameObject("Unit " + cost);
            DataHandler data = gameObject.AddComponent<DataHandler>();
            data.maxHealth = maxHealth;
            data.health = maxHealth;
            gameObject.AddComponent<HealthHandler>();
            gameObject.AddComponent<MovementHandler>();
            gameObject.AddComponent<StandingHandler>();
            Unit unit = gameObject.AddComponent<Unit>();
            unit.unitBlueprint = new UnitBlueprint { cost = cost };
            Child(gameObject).AddComponent<Rigidbody>();
            return unit;
        }

        public static GameObject Child(GameObject parent)
        {
            GameObject child = new GameObject(parent.name + " child");
            child.transform.parent = parent.transform;
            return child;
        }

        public static T Attach<T>(Unit unit) where T : Component, new()
        {
            return Child(unit.gameObject).AddComponent<T>();
        }

        public static Rigidbody Body(Unit unit)
        {
            return unit.GetComponentInChildren<Rigidbody>();
        }

        public static float Damage(Unit unit, Action hit)
        {
            float before = unit.data.health;
            hit();
            return before - unit.data.health;
        }

        public static float Read(object instance, string field)
        {
            return Traverse.Create(instance).Field(field).GetValue<float>();
        }

        // The call with a postfix of the test's own that throws, so the plug-in's finalizers run
        // on an exception.
        public static void Throwing(MethodBase method, Action call)
        {
            Harmony harmony = new Harmony("tests.throwing");
            harmony.Patch(method, postfix: new HarmonyMethod(typeof(Host), nameof(Throw)));
            try
            {
                Assert.Throws<InvalidOperationException>(call);
            }
            finally
            {
                harmony.UnpatchAll(harmony.Id);
            }
        }

        private static void Throw()
        {
            throw new InvalidOperationException("the patched call failed");
        }
    }
}
