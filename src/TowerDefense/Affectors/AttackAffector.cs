/*
 * A tower's gun: every 1 / fireRate seconds (stretched by reduceSpeed, 1 = full speed) it hits the
 * nearest target in its targetter's range for damage, unless the battle is paused or over.
 */
using Core.Utilities;
using TowerDefense.Game;
using TowerDefense.Targetting;
using UnityEngine;

namespace TowerDefense.Affectors
{
    public class AttackAffector : Affector
    {
        public float damage = 10;
        public float fireRate = 1;
        public float reduceSpeed = 1;
        public Targetter towerTargetter;

        float m_FireTimer;

        protected virtual void Start()
        {
            if (towerTargetter == null) towerTargetter = GetComponent<Targetter>();
            towerTargetter.alignment = alignment;
            m_FireTimer = 1f / fireRate;
        }

        protected virtual void Update()
        {
            if (Singleton<GameStateManager>.instanceExists && !Singleton<GameStateManager>.instance.isFighting)
            {
                return;
            }
            m_FireTimer -= Time.deltaTime * reduceSpeed;
            if (m_FireTimer > 0)
            {
                return;
            }
            var target = towerTargetter.GetTarget();
            if (target == null)
            {
                return;
            }
            m_FireTimer = 1f / fireRate;
            target.TakeDamage(damage, target.position, alignment, true);
        }
    }
}
