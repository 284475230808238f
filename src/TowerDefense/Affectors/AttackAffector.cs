/*
 * A tower's gun: every 1 / fireRate seconds (stretched by reduceSpeed, 1 = full speed) it fires its
 * projectile at the nearest target in its targetter's range, unless the battle is paused or over.
 * The shot homes on the target and carries damage in its damager; the target's damage zones take
 * the hit.
 */
using ActionGameFramework.Health;
using ActionGameFramework.Projectiles;
using Core.Health;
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
        public GameObject projectile;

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
            GameObject shot = Instantiate(projectile, transform.position, Quaternion.identity, transform);
            shot.GetComponent<HomingLinearProjectile>().SetHomingTarget(target);
            var damager = shot.GetComponent<DragonDamager>();
            damager.alignment = new SerializableIAlignmentProvider { unityObjectReference = alignment as Object };
            damager.SetDamage(damage);
            shot.GetComponent<ProjectileMover>().SetDestination(target.position);
        }
    }
}
