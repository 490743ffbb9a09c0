/*
 * Stand-in for the battle game (Landfall.TABS, and Holdable in the global namespace): only the
 * members the plug-in reads, calls or patches. Each game method that a patch targets has the
 * plainest body that does what the patch acts on. There is no battle, AI or physics step: the host
 * calls these methods as the game would.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Landfall.TABS
{
    public class UnitBlueprint
    {
        public uint cost;

        public uint GetUnitCost(bool isAlive = true)
        {
            return cost;
        }
    }

    public class Unit : MonoBehaviour
    {
        public UnitBlueprint unitBlueprint;
        public DataHandler data;
        public bool IsRider;

        private void Awake()
        {
            data = GetComponent<DataHandler>();
            if (data != null)
                data.unit = this;
        }
    }

    public class DataHandler : MonoBehaviour
    {
        public Unit unit;
        public float maxHealth = 100f;
        public float health = 100f;
    }

    public enum DamageType
    {
        Default
    }

    public class HealthHandler : MonoBehaviour
    {
        private DataHandler data;

        private void Awake()
        {
            data = GetComponent<DataHandler>();
        }

        // Kept out of line so that a patch on it is reached from the game's own callers too.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TakeDamage(float damage, Vector3 direction, Unit damager = null, DamageType damageType = DamageType.Default)
        {
            data.health -= damage;
        }
    }

    public class TeamHolder : MonoBehaviour
    {
        public GameObject spawner;
    }

    public class MovementHandler : MonoBehaviour
    {
        public float multiplier = 1f;
    }

    public class StandingHandler : MonoBehaviour
    {
        public float selfOffset;
    }

    public static class WilhelmPhysicsFunctions
    {
        // A body lighter than minWeight moves as if it weighed minWeight.
        public static void AddForceWithMinWeight(Rigidbody rig, Vector3 force, ForceMode forceMode, float minWeight)
        {
            if (rig.mass < minWeight)
                force *= rig.mass / minWeight;
            rig.AddForce(force, forceMode);
        }

        public static void AddForceWithMinWeight(Rigidbody rig, Vector3 force, Vector3 position, ForceMode forceMode, float minWeight)
        {
            AddForceWithMinWeight(rig, force, forceMode, minWeight);
        }

        // Pushes the body away from position, fading out at radius.
        public static void AddAxplosionForceWithMinWeight(Rigidbody rig, float force, Vector3 position, float radius, ForceMode forceMode, float minWeight)
        {
            Vector3 offset = rig.position - position;
            float distance = offset.magnitude;
            if (distance > radius)
                return;
            Vector3 direction = distance > 0f ? offset / distance : Vector3.up;
            AddForceWithMinWeight(rig, direction * force * (1f - distance / radius), forceMode, minWeight);
        }
    }

    public class CollisionWeapon : MonoBehaviour
    {
        public Unit ownUnit;
        public DataHandler connectedData;
        public float damage = 50f;
        public Vector3 knockback;

        // A strike: damage with no damager, then the struck body moves at the strike's speed and
        // takes the knockback.
        private void OnCollisionEnter(Collision collision)
        {
            Rigidbody rig = collision.rigidbody;
            if (rig == null)
                return;
            HealthHandler health = rig.GetComponentInParent<HealthHandler>();
            if (health != null)
                health.TakeDamage(damage, knockback);
            rig.velocity = collision.relativeVelocity;
            WilhelmPhysicsFunctions.AddForceWithMinWeight(rig, knockback, ForceMode.Impulse, 1f);
        }
    }

    public class DamageOverTimeEffect : MonoBehaviour
    {
        public float damagePerStack = 10f;
        private Unit unit;
        private float damageToDo;
        private float damageDealtSinceLastStack;
        private float damageMultiplier = 1f;

        private void Awake()
        {
            unit = GetComponentInParent<Unit>();
        }

        // A new stack adds damagePerStack to what is still to do.
        public void AddDamage()
        {
            damageToDo = damageToDo - damageDealtSinceLastStack + damagePerStack;
            damageDealtSinceLastStack = 0f;
        }

        // Deals what is due, a stack a second, through the unit's health.
        private void Update()
        {
            float due = Mathf.Min(damageToDo - damageDealtSinceLastStack, damagePerStack * Time.deltaTime);
            if (due <= 0f)
                return;
            damageDealtSinceLastStack += due;
            unit.GetComponent<HealthHandler>().TakeDamage(due * damageMultiplier, Vector3.zero);
        }
    }

    public class Explosion : MonoBehaviour
    {
        public float damage = 200f;
        public float force = 10f;
        public float radius = 5f;
        public Vector3 forwardForce;
        public List<Rigidbody> targets = new List<Rigidbody>();

        // On each body it reaches: damage with no damager, the outward and forward pushes, and the
        // blast's damping of the body's speed.
        public void Explode()
        {
            foreach (Rigidbody rig in targets)
            {
                HealthHandler health = rig.GetComponentInParent<HealthHandler>();
                if (health != null)
                    health.TakeDamage(damage, rig.position - transform.position);
                WilhelmPhysicsFunctions.AddAxplosionForceWithMinWeight(rig, force, transform.position, radius, ForceMode.Impulse, 1f);
                WilhelmPhysicsFunctions.AddForceWithMinWeight(rig, forwardForce, ForceMode.Impulse, 1f);
                rig.velocity = rig.velocity * 0.9f;
            }
        }
    }

    public class ProjectileHit : MonoBehaviour
    {
        public void AddForceToTarget(Rigidbody rig, Vector3 direction, float m)
        {
            rig.AddForce(direction.normalized * m, ForceMode.Impulse);
        }
    }

    public class Whip : MonoBehaviour
    {
        public void AddForceToTarget(Rigidbody rig, Vector3 force)
        {
            WilhelmPhysicsFunctions.AddForceWithMinWeight(rig, force, ForceMode.Impulse, 1f);
        }
    }

    public class PushStick : MonoBehaviour
    {
        public Vector3 force;

        // Pushes the body it sticks in, at the stick and as a whole, and keeps it moving.
        private void Update()
        {
            Rigidbody rig = GetComponentInParent<Rigidbody>();
            if (rig == null)
                return;
            WilhelmPhysicsFunctions.AddForceWithMinWeight(rig, force, transform.position, ForceMode.Acceleration, 1f);
            WilhelmPhysicsFunctions.AddForceWithMinWeight(rig, force, ForceMode.Acceleration, 1f);
            rig.velocity = rig.velocity + force * Time.deltaTime;
        }
    }

    public class ProjectileStick : MonoBehaviour
    {
        // The body the projectile is stuck in.
        internal Rigidbody targetRig;
    }

    public class PullStick : MonoBehaviour
    {
        public Vector3 pull;
        private ProjectileStick stick;

        private void Awake()
        {
            stick = GetComponent<ProjectileStick>();
        }

        // Pulls the stuck body in, damping its speed, and the holder's body the other way.
        private void LateUpdate()
        {
            Rigidbody target = stick.targetRig;
            if (target == null)
                return;
            WilhelmPhysicsFunctions.AddForceWithMinWeight(target, pull, ForceMode.Acceleration, 1f);
            target.velocity = target.velocity * 0.9f;
            Rigidbody holder = GetComponentInParent<Rigidbody>();
            if (holder != null)
                WilhelmPhysicsFunctions.AddForceWithMinWeight(holder, -pull, ForceMode.Acceleration, 1f);
        }
    }

    public class Telekanesis : MonoBehaviour
    {
        public Rigidbody target;
        public Vector3 force;
        public float drag = 1f;

        // Pulls the target and drags against its motion.
        public void Pull()
        {
            WilhelmPhysicsFunctions.AddForceWithMinWeight(target, force, ForceMode.Acceleration, 1f);
            target.AddForce(-target.velocity * drag, ForceMode.Acceleration);
        }

        public void Throw()
        {
            WilhelmPhysicsFunctions.AddForceWithMinWeight(target, force, ForceMode.Impulse, 1f);
        }
    }

    public class ChangeTargetingType : MonoBehaviour
    {
        public bool stopAttacks;
        public bool setStopToEffectTime;
        public float stopAttacksFor;
        public float friendlyUntil;

        // Charms the unit: it takes the other side for f seconds.
        public void SetTargetFriendlyFor(float f)
        {
            friendlyUntil = Time.time + f;
        }
    }

    public class StunEffect : MonoBehaviour
    {
        public float stunTime = 2f;
        private float stunnedUntil;

        // Stuns the unit for stunTime from now.
        public void DoEffect()
        {
            stunnedUntil = Time.time + stunTime;
        }
    }

    public class FearEffect : MonoBehaviour
    {
        private float amount;
        private float counter;

        public void DoEffect()
        {
            amount += 1f;
        }

        public void Ping()
        {
            amount += 1f;
        }

        private void Update()
        {
            counter += Time.deltaTime;
        }
    }

    public class PotionEffect : MonoBehaviour
    {
        public float duration = 10f;
        private float amount;
        private float counter;
        private bool done;
        private float removedMove = 0.9f;
        private float removedStand = 0.025f;

        // Slows the unit and puts it off balance until the potion is done.
        public void Init()
        {
            counter = 0f;
            done = false;
            Transform root = transform.root;
            root.GetComponentInChildren<MovementHandler>().multiplier *= removedMove;
            root.GetComponentInChildren<StandingHandler>().selfOffset += removedStand;
        }

        public void DoEffect()
        {
            amount += 1f;
        }

        public void Ping()
        {
            amount += 1f;
        }

        private void Update()
        {
            counter += Time.deltaTime;
            if (counter >= duration)
                done = true;
        }
    }

    public class Effect_IceArrow : MonoBehaviour
    {
        private float amount;

        public void Add(float a)
        {
            amount += a;
        }
    }
}

public class Holdable : MonoBehaviour
{
    public Landfall.TABS.DataHandler holderData;
}
