/*
 * Checks the plug-in's knockback handling for each path the game uses: a melee collision, an
 * explosion, a projectile hit, push and pull sticks, telekinesis and a whip. Each test builds its
 * game object and passes the call to AssertCostlySlower. That method runs the call on the body of
 * the 200-cost unit and then the 4000-cost unit, both from PluginTests, and compares the speeds
 * they end with.
 */
using System;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Under the same game call, a costly unit's body ends slower than a cheap one's.
    public class KnockbackTests : PluginTests
    {
        /// <summary>
        /// A shove of 10 along z, used as knockback, force, pull and, in the drag case, as the
        /// body's starting velocity.
        /// </summary>
        private readonly Vector3 push = new Vector3(0f, 0f, 10f);

        /// <summary>
        /// Acts on the first Rigidbody under the unit, its body child, and reads speed, not
        /// direction, so pushes and drags compare alike.
        /// </summary>
        private float Speed(Unit unit, Action<Rigidbody> call)
        {
            Rigidbody body = Host.Body(unit);
            call(body);
            return body.velocity.magnitude;
        }

        /// <summary>
        /// The cheap unit runs first; on failure the message shows both speeds.
        /// </summary>
        private void AssertCostlySlower(Action<Rigidbody> call)
        {
            float cheapSpeed = Speed(cheap, call);
            float costlySpeed = Speed(costly, call);
            Assert.True(costlySpeed < cheapSpeed, costlySpeed + " against " + cheapSpeed);
        }

        [Fact]
        public void MeleeStrike()
        {
            CollisionWeapon sword = new GameObject("Sword").AddComponent<CollisionWeapon>();
            sword.knockback = push;
            // The engine's collision message, carrying the struck body and the push as relative
            // velocity.
            AssertCostlySlower(body => sword.gameObject.SendMessage("OnCollisionEnter", new Collision { rigidbody = body, relativeVelocity = push }));
        }

        [Fact]
        public void Explosion()
        {
            AssertCostlySlower(body =>
            {
                Explosion explosion = new GameObject("Explosion").AddComponent<Explosion>();
                // One unit behind the bodies, which stay at the origin.
                explosion.transform.position = new Vector3(0f, 0f, -1f);
                explosion.forwardForce = push;
                explosion.targets.Add(body);
                explosion.Explode();
            });
        }

        [Fact]
        public void ProjectileHit()
        {
            ProjectileHit hit = new GameObject("Arrow").AddComponent<ProjectileHit>();
            AssertCostlySlower(body => hit.AddForceToTarget(body, push, 10f));
        }

        [Fact]
        public void PushStick()
        {
            AssertCostlySlower(body =>
            {
                // Parented to the struck body so PushStick acts on it during one Update frame.
                GameObject stick = Host.Child(body.gameObject);
                stick.AddComponent<PushStick>().force = push;
                Host.Frame(stick);
            });
        }

        [Fact]
        public void PullStickResistsOnlyOnTheStuckBody()
        {
            // A separate costly unit holds the stick; its body is zeroed before each run, so the
            // final check sees only the last run.
            Unit holder = Host.Spawn(4000);
            AssertCostlySlower(body =>
            {
                Host.Body(holder).velocity = Vector3.zero;
                GameObject stick = Host.Child(Host.Body(holder).gameObject);
                // The private targetRig field pins the stick into the tested body.
                Traverse.Create(stick.AddComponent<ProjectileStick>()).Field("targetRig").SetValue(body);
                stick.AddComponent<PullStick>().pull = push;
                Host.Frame(stick, 1f, "LateUpdate");
            });
            // The holder recoils at the full -10, so cost resistance applies only to the stuck
            // body.
            Assert.Equal(-10f, Host.Body(holder).velocity.z, 3);
        }

        [Fact]
        public void TelekinesisPullsWeakerAndDragsHarder()
        {
            Telekanesis spell = new GameObject("Spell").AddComponent<Telekanesis>();
            // Set directly because Pull runs outside any frame.
            Time.deltaTime = 0.1f;
            spell.force = push;
            AssertCostlySlower(body =>
            {
                spell.target = body;
                spell.Pull();
            });

            // With no force, each body starts moving at push, so only the spell's drag decides,
            // and the costly body must end slower.
            spell.force = Vector3.zero;
            AssertCostlySlower(body =>
            {
                body.velocity = push;
                spell.target = body;
                spell.Pull();
            });
        }

        [Fact]
        public void Whip()
        {
            Whip whip = new GameObject("Whip").AddComponent<Whip>();
            AssertCostlySlower(body => whip.AddForceToTarget(body, push));
        }
    }
}
