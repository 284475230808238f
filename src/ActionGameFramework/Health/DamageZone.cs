/*
 * Shared base for damage zones that holds the target damageable and a multiplier applied to
 * incoming damage.
 */
using UnityEngine;
using Core.Health;

namespace ActionGameFramework.Health
{
    [RequireComponent(typeof(Collider))]
    public abstract class DamageZone : MonoBehaviour
    {
        [Tooltip("If this is empty, DamageZone will try to use a DamageableBehaviour on the same object.")]
        public DamageableBehaviour damageableBehaviour;

        public float damageScale = 1f;

        protected float ScaleDamage(float damage)
        {
            return damageScale * damage;
        }

        /// <summary>
        /// Reads a DamageableBehaviour from this object only when the field is unset; if none
        /// exists, the field stays null and the lookup is repeated on the next call.
        /// </summary>
        protected void LazyLoad()
        {
            if(damageableBehaviour != null)
                return;

            damageableBehaviour = GetComponent<DamageableBehaviour>();
        }
    }
}
