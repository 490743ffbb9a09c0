/*
 * Stand-in for the TGCore mod, its own assembly as in the game: the frostbite effect whose dose the
 * plug-in scales, and the frost weapon whose hit adds it. The plug-in waits for both types by name.
 */
using System.Runtime.CompilerServices;
using Landfall.TABS;
using UnityEngine;

namespace TGCore.Library
{
    public class Effect_Frostbite : MonoBehaviour
    {
        public DataHandler Data;
        public float HealthMultiplier = 1f;
        public bool Done;
        public float Amount;

        // Kept out of line so that a patch on it is reached from the weapon's hit too.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(float a)
        {
            Amount += a * HealthMultiplier;
        }
    }

    public class MeleeWeaponFreeze : MonoBehaviour
    {
        public float amount = 50f;

        private void OnCollisionEnter(Collision collision)
        {
            Unit unit = collision.rigidbody == null ? null : collision.rigidbody.GetComponentInParent<Unit>();
            Effect_Frostbite frostbite = unit == null ? null : unit.GetComponentInChildren<Effect_Frostbite>();
            if (frostbite != null)
                frostbite.Add(amount);
        }
    }
}
