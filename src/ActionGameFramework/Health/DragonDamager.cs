/*
 * Area damager that can spawn pooled impact particles on collision and hurt every Targetable
 * within a sphere around it. Both actions are limited by a hit count, which is exposed through
 * damagedCount and reset to zero whenever the component is disabled. Listeners subscribe to
 * hasDamaged to receive impact points.
 */
using System;
using UnityEngine;
using Core;
using Core.Health;
using Core.Utilities;
using TowerDefense.Agents;

namespace ActionGameFramework.Health
{
    /// <summary>
    /// A damager class that deals its damage to everything within an area of effect
    /// </summary>
    public class DragonDamager : MonoBehaviour
    {
        public float damage;
        /// <summary>
        /// A negative value means hits are unlimited; see CanDamage.
        /// </summary>
        public int maxDamageCount = -1;
        [Range(0f, 1f)]
        public float chanceToSpawnCollisionPrefab = 1f;
        public Action<Vector3> hasDamaged;

        public ParticleSystem collisionParticles;

        public SerializableIAlignmentProvider alignment;

        /// <summary>
        /// Shared scratch buffer for the overlap query, so at most 64 colliders are reported per
        /// call.
        /// </summary>
        private static readonly Collider[] s_Enemies = new Collider[64];    // single threaded game app, shared static should be safe

        protected int m_DamagedCount = 0;
        public int damagedCount
        {
            get { return m_DamagedCount; }
            set { m_DamagedCount = value; }
        }

        public IAlignmentProvider alignmentProvider
        {
            get { return alignment == null? null : alignment.GetInterface(); }
        }

        public void SetDamage(float damageAmount)
        {
            // Negative amounts are ignored, and the previous damage stays unchanged.
            if(damageAmount < 0f)
                return;

            damage = damageAmount;
        }

        public void HasDamaged(Vector3 point, IAlignmentProvider otherAlignment)
        {
            if(hasDamaged != null)
                hasDamaged(point);
        }

        void OnCollisionEnter(Collision other)
        {
            // Random.value lies in [0,1], so a chance of 1 always passes this roll.
            if(collisionParticles == null || UnityEngine.Random.value > chanceToSpawnCollisionPrefab || !CanDamage())
                return;

            var newCollisionFx = Poolable.TryGetPoolable<ParticleSystem>(collisionParticles.gameObject);
            newCollisionFx.transform.position = transform.position;
            newCollisionFx.Play();
        }

        void OnDisable()
        {
            m_DamagedCount = 0;
        }

        public bool CanDamage()
        {
            // With maxDamageCount set to 3, hits are allowed while the count is 0, 1 or 2.
            return maxDamageCount < 0 || damagedCount < maxDamageCount;
        }
        
        private void CauseDamage()
        {
            // Gathers the colliders overlapping a sphere of radius 5 around this object. Colliders
            // without a Targetable are skipped, and each Targetable is damaged at its own
            // position.
            int count = Physics.OverlapSphereNonAlloc(transform.position, 5, s_Enemies);

            for (int i = 0; i < count; ++i)
            {
                var t = s_Enemies[i].GetComponent<Targetable>();
                if (t == null)
                    continue;
                t.TakeDamage(damage, t.position, alignmentProvider, true);
                
            }
        }
    }
}
