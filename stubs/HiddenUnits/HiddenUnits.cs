/*
 * Stand-in for the HiddenUnits mod, its own assembly as in the game: the ChickenSticks weapon,
 * whose strike damages with no damager. The plug-in finds it by name and patches it by hand.
 */
using Landfall.TABS;
using UnityEngine;

namespace HiddenUnits
{
    public class ChickenSticks : MonoBehaviour
    {
        public float damage = 30f;

        private void OnCollisionEnter(Collision collision)
        {
            HealthHandler health = collision.rigidbody == null ? null : collision.rigidbody.GetComponentInParent<HealthHandler>();
            if (health != null)
                health.TakeDamage(damage, Vector3.zero);
        }
    }
}
