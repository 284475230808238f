/*
 * Turns physics collisions from Damager objects into scaled hits on the zone's damageable, applied
 * at the average contact point, reported back to the damager and counted against its hit limit.
 */
using UnityEngine;
using Core.Health;

namespace ActionGameFramework.Health
{
    [RequireComponent(typeof(Collider))]
    public class DamageCollider : DamageZone
    {
        protected void OnCollisionEnter(Collision c)
        {
            DragonDamager damager = c.gameObject.GetComponent<DragonDamager>();

            // Objects without a Damager, or whose damager has used up its hit limit, pass through
            // with no effect.
            if(damager == null || !damager.CanDamage())
                return;

            LazyLoad();

            float damage = ScaleDamage(damager.damage);

            Vector3 collisionPosition = ConvertContactsToPosition(c.contacts);

            damageableBehaviour.TakeDamage(damage, collisionPosition, damager.alignmentProvider, true);

            damager.HasDamaged(collisionPosition, damageableBehaviour.configuration.alignmentProvider);
            damager.damagedCount += 1;
        }

        protected Vector3 ConvertContactsToPosition(ContactPoint[] contacts)
        {
            Vector3 position = Vector3.zero;

            // Averages the contact points, so (0,0,0) and (2,0,4) give (1,0,2); with no contacts
            // the origin is returned, which avoids dividing by zero.
            int length = contacts.Length;

            if(length == 0)
                return position;

            for(int i = 0; i < length; ++i)
            {
                position += contacts[i].point;
            }

            position /= length;

            return position;
        }
    }
}
