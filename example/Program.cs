/*
 * Starts the plug-in and does its host's part with the stand-ins in stubs/: the loader adds it to a
 * GameObject, the engine runs frames, the game loads the two mods it waits for, and a cheap and a
 * costly unit trade a strike each way and are caught in one explosion. Then the plug-in is
 * destroyed and the same strike lands unscaled.
 */
using System;
using System.Reflection;
using Landfall.TABS;
using UnityEngine;
using VelocityDamageRealistic;
using Object = UnityEngine.Object;

// The loader: the plug-in on its own GameObject, which runs its Awake.
GameObject plugin = new GameObject("BepInEx_Manager");
plugin.AddComponent<VelocityDamageRealisticPlugin>();

// The engine: a frame's Update; the game loads the mods after the first frames.
for (int frame = 1; frame <= 5; frame++)
{
    if (frame == 3)
        Assembly.Load("TGCore");
    if (frame == 5)
        Assembly.Load("HiddenUnits");
    Console.WriteLine("Frame " + frame + (frame < 3 ? ": TGCore not loaded yet" : frame < 5 ? ": TGCore loaded" : ": HiddenUnits loaded"));
    Time.time += Time.deltaTime;
    plugin.SendMessage("Update");
}

// The game: two units trade a strike each way, then one explosion catches both.
Unit cheap = Spawn("Cheap unit", 200, 600f);
Unit costly = Spawn("Costly unit", 4000, 1500f);
Show("Before", cheap, costly);
Strike(cheap, costly);
Strike(costly, cheap);
Show("After the strikes", cheap, costly);
GameObject blast = new GameObject("Explosion");
Explosion explosion = blast.AddComponent<Explosion>();
explosion.targets.Add(Body(cheap));
explosion.targets.Add(Body(costly));
explosion.Explode();
Show("After the explosion", cheap, costly);

// The plug-in destroyed: its patches are gone, and the same strike lands unscaled.
Object.Destroy(plugin);
Unit target = Spawn("Costly unit 2", 4000, 1500f);
Strike(cheap, target);
Show("Unpatched strike", target);

static Unit Spawn(string name, uint cost, float health)
{
    GameObject gameObject = new GameObject(name);
    DataHandler data = gameObject.AddComponent<DataHandler>();
    data.maxHealth = health;
    data.health = health;
    gameObject.AddComponent<HealthHandler>();
    Unit unit = gameObject.AddComponent<Unit>();
    unit.unitBlueprint = new UnitBlueprint { cost = cost };
    GameObject body = new GameObject(name + " body");
    body.transform.parent = gameObject.transform;
    body.AddComponent<Rigidbody>();
    body.transform.position = new Vector3(cost / 1000f, 0f, 1f);
    return unit;
}

static Rigidbody Body(Unit unit)
{
    return unit.GetComponentInChildren<Rigidbody>();
}

static void Strike(Unit attacker, Unit target)
{
    GameObject sword = new GameObject("Sword");
    sword.transform.parent = attacker.transform;
    sword.AddComponent<CollisionWeapon>().knockback = new Vector3(0f, 0f, 4f);
    sword.SendMessage("OnCollisionEnter", new Collision { rigidbody = Body(target), relativeVelocity = new Vector3(0f, 2f, 0f) });
}

static void Show(string stage, params Unit[] units)
{
    foreach (Unit unit in units)
        Console.WriteLine(stage + ": " + unit.name + " health " + unit.data.health.ToString("F1") + ", velocity " + Body(unit).velocity);
}
