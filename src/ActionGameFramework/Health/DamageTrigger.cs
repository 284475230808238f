/*
 * Applies a scaled hit to the zone's damageable whenever a collider carrying a Damager enters this
 * trigger, then tells the damager where it struck.
 */
using UnityEngine;
using Core.Health;

namespace ActionGameFramework.Health
{
    [RequireComponent(typeof(Collider))]
    public class DamageTrigger : DamageZone
    {
        protected void OnTriggerEnter(Collider triggeredCollider)
        {
            DragonDamager damager = triggeredCollider.GetComponent<DragonDamager>();

            if(damager == null)
                return;

            LazyLoad();

            float damage = ScaleDamage(damager.damage);

            // The hit point is where the entering collider lies nearest to the damager's own
            // position.
            Vector3 damagePosition = triggeredCollider.ClosestPoint(damager.transform.position);

            damageableBehaviour.TakeDamage(damage, damagePosition, damager.alignmentProvider, true);
            damager.HasDamaged(damagePosition, damageableBehaviour.configuration.alignmentProvider);
        }

    }
}
