/*
 * Poisons the agent a homing projectile was aimed at when the projectile's trigger touches it.
 * Each hit attaches or reinitializes an AgentPoison and keeps one timer per agent, keyed by its
 * hash code. A repeat hit resets that timer instead of adding another, and the timer's callback
 * removes the poison. Update ticks the controller that holds the timers.
 */
using UnityEngine;
using Core;
using Core.Utilities;
using TowerDefense.Agents;
using ActionGameFramework.Projectiles;
using System.Collections.Generic;

namespace ActionGameFramework.Health
{
    public class PoisonDamager : DragonDamager
    {
        public string poisonFactorFormat = "<b>Poison Factor:</b> {0}";
        public float poisonRate = 1f;
        public GameObject poisonFxPrefab;
        public AudioSource audioSource;
        public float duration;

        protected TimeCtrl m_TimeCtrl = new TimeCtrl(false);
        protected IDictionary<int, Core.Utilities.Timer> m_TimerDic = new Dictionary<int, Core.Utilities.Timer>();

        protected void AttachPoisonComponent(Agent target)
        {
            // An existing AgentPoison is reused and reinitialized with the current values, so
            // repeat hits never stack components.
            var poison = target.GetComponent<AgentPoison>();

            if( poison == null )
                poison = target.gameObject.AddComponent<AgentPoison>();

            poison.Initialize(damage, poisonRate, duration, poisonFxPrefab, target.appliedEffectOffset, target.appliedEffectScale);

            if( collisionParticles != null )
                collisionParticles.Play();

            if(audioSource != null)
                audioSource.Play();
        }

        protected void RemovePoisonComponent(Agent target)
        {
            // The agent may have been destroyed before the timer callback runs, and Unity's null
            // comparison catches that case.
            if( target == null )
                return;

            AgentPoison poison = target.gameObject.GetComponent<AgentPoison>();
            if(poison != null)
                poison.RemovePoison(damage);
        }

        void OnTriggerEnter(Collider other)
        {
            // Searching the parents lets a hit on a child collider resolve to the agent. Non-Agent
            // targets, and projectiles without a HomingLinearProjectile, are ignored.
            var t = other.GetComponentInParent<Targetable>();
            var agent = t as Agent;
            var linearProj = GetComponent<HomingLinearProjectile>();
            if ((agent == null) || (linearProj == null))
                return;

            var target = linearProj.GetHomingTarget();
            // Only apply poison damage if the linear projectile hits its homing target
            if (t != target)
                return;

            AttachPoisonComponent(agent);

            Core.Utilities.Timer timer = GetTimer(agent);
            if(timer == null)
            {
                // The callback captures this agent, so when it runs, poison is removed from the
                // agent that was hit.
                timer = new Core.Utilities.Timer(duration, delegate { RemovePoisonComponent(agent); });

                m_TimerDic.Add(agent.GetHashCode(), timer);
                m_TimeCtrl.StartTimer(timer);
            }
            else
                timer.Reset();
        }

        void OnCollisionEnter(Collision other)
        {
        }

        private Core.Utilities.Timer GetTimer(Agent agent)
        {
            Core.Utilities.Timer timer = null;

            // A null agent, or one with no stored timer, yields null, and that makes the caller
            // start a new timer.
            if(agent != null)
                m_TimerDic.TryGetValue(agent.GetHashCode(), out timer);

            return timer;
        }

        void Update()
        {
            // Runs only while this component is enabled, because Unity skips Update on disabled
            // behaviours.
            m_TimeCtrl.Update();
        }

    }
}
