/*
 * One of the player's monsters on the lane. It walks at speed toward the nearest tower and, once
 * within attackRange, hits it every attackInterval seconds; while the battle is paused or over it
 * stands still. Its own damage goes through AgentArmor and then AgentGuard where it has them, and
 * it hands its side to the affectors it carries when it starts.
 */
using ActionGameFramework.Health;
using Core.Health;
using TowerDefense.Affectors;
using Core.Utilities;
using TowerDefense.Game;
using TowerDefense.Towers;
using UnityEngine;

namespace TowerDefense.Agents
{
    public class Agent : Targetable
    {
        public Vector3 appliedEffectOffset = Vector3.up;
        public float appliedEffectScale = 1;
        public float speed = 1;
        public float attack = 10;
        public float attackRange = 1.5f;
        public float attackInterval = 1;

        float m_AttackTimer;

        protected virtual void Start()
        {
            foreach (var affector in GetComponentsInChildren<Affector>(true))
            {
                affector.Initialize(configuration.alignmentProvider);
            }
        }

        public override void TakeDamage(float damageValue, Vector3 damagePoint, IAlignmentProvider alignment, bool showFloat)
        {
            var armor = GetComponent<AgentArmor>();
            if (armor != null)
            {
                damageValue = armor.GetArmorDamage(damageValue);
            }
            var guard = GetComponent<AgentGuard>();
            if (guard != null && guard.CanGuard())
            {
                damageValue = guard.GetGuardDamageVal(damageValue);
                guard.GuardAttack();
            }
            base.TakeDamage(damageValue, damagePoint, alignment, showFloat);
        }

        Tower NearestTower()
        {
            Tower best = null;
            float bestDistance = float.MaxValue;
            foreach (var t in all)
            {
                var tower = t as Tower;
                if (tower == null || tower.isDead) continue;
                float d = Vector3.Distance(tower.position, position);
                if (d < bestDistance)
                {
                    best = tower;
                    bestDistance = d;
                }
            }
            return best;
        }

        protected virtual void Update()
        {
            if (Singleton<GameStateManager>.instanceExists && !Singleton<GameStateManager>.instance.isFighting)
            {
                return;
            }
            var target = NearestTower();
            if (target == null)
            {
                return;
            }
            if (Vector3.Distance(target.position, position) > attackRange)
            {
                transform.position = Vector3.MoveTowards(position, target.position, speed * Time.deltaTime);
                return;
            }
            m_AttackTimer -= Time.deltaTime;
            if (m_AttackTimer <= 0)
            {
                m_AttackTimer = attackInterval;
                target.TakeDamage(attack, target.position, configuration.alignmentProvider, true);
            }
        }
    }
}
