/*
 * Deals poison damage over time to an agent while one or more poison effects are stacked on it.
 * Each Initialize call adds a per-tick damage factor and keeps the highest tick rate seen for that
 * factor. UpdateEffect then picks the largest factor and its rate, and Update deals that damage
 * every 1/rate seconds. DelayRemovePoison starts or restarts a per-factor timer that calls
 * RemovePoison for every application of that factor, and the component destroys itself once no
 * factors remain or the agent is removed.
 */
using UnityEngine;
using Core.Health;
using Core.Utilities;
using System.Collections.Generic;

namespace TowerDefense.Agents
{
    public class AgentPoison : AgentEffect
    {
        /// <summary>
        /// Holds one entry per Initialize call, so a factor applied twice must be removed twice
        /// (the delayed removal does so).
        /// </summary>
        protected List<float> m_CurrentEffects = new List<float>();
        protected GameObject m_PoisonFx;
        protected float m_PoisonRate;
        protected float m_PoisonFactor;
        protected float m_Duration;

        protected TimeCtrl m_TimeCtrl = new TimeCtrl(false);
        protected float m_PoisonTime;
        /// <summary>
        /// Keyed by poison factor: equal factors share one removal timer and one rate entry.
        /// </summary>
        protected Dictionary<float, Timer> m_TimerDic = new Dictionary<float, Timer>();
        protected Dictionary<float, float> m_EffectDics = new Dictionary<float, float>();

        public void Initialize(float poisonFactor, float poisonRate,float duration, GameObject poisonfxPrefab = null, Vector3 position = new Vector3(), float scale = 1)
        {
            LazyLoad();
            m_Duration = duration;
            m_CurrentEffects.Add(poisonFactor);
            float lastRate;
            if (m_EffectDics.TryGetValue(poisonFactor, out lastRate))
            {
                // The same factor was applied again, so keep the faster rate: rates 2 and 3 give 3
                // ticks per second.
                m_EffectDics[poisonFactor] = Mathf.Max(lastRate, poisonRate);
            }
            else
            {
                // First use of this factor sets the tick countdown: a rate of 2 gives 0.5 seconds.
                m_PoisonTime = 1.0f / poisonRate;
                m_EffectDics.Add(poisonFactor, poisonRate);
            }
            UpdateEffect();
            if (m_PoisonFx == null && poisonfxPrefab != null)
            {
                m_PoisonFx = Poolable.TryGetPoolable(poisonfxPrefab);
                m_PoisonFx.transform.parent = transform;
                m_PoisonFx.transform.localPosition = position;
                m_PoisonFx.transform.localScale *= scale;
            }
            m_Agent.removed += OnRemoved;
        }

        public void RemovePoison(float poisonFactor)
        {
            m_Agent.removed -= OnRemoved;
            m_CurrentEffects.Remove(poisonFactor);
            UpdateEffect();
            if (m_CurrentEffects.Count != 0)
            {
                return;
            }
            ResetAgent();
        }

        void OnRemoved(DamageableBehaviour targetable)
        {
            m_Agent.removed -= OnRemoved;
            ResetAgent();
        }

        void ResetAgent()
        {
            if (m_PoisonFx != null)
            {
                Poolable.TryPool(m_PoisonFx);
                m_PoisonFx.transform.localScale = Vector3.one;
                m_PoisonFx = null;
            }

            m_TimerDic.Clear();
            m_EffectDics.Clear();
            m_PoisonRate = 0.0f;
            // Destroys only this component; the agent itself stays.
            Destroy(this);
        }

        public void DelayRemovePoison(float poisonFactor)
        {
            Timer timer = GetTimer(poisonFactor);
            if (timer == null)
            {
                // The factor's one timer ends every application of it.
                timer = new Timer(m_Duration, () => { while (m_CurrentEffects.Contains(poisonFactor)) RemovePoison(poisonFactor); });
                m_TimerDic.Add(poisonFactor, timer);
                m_TimeCtrl.StartTimer(timer);
                return;
            }
            // An existing timer for this factor is restarted, so reapplying the poison extends it.
            timer.Reset();
        }

        void Update()
        {
            m_TimeCtrl.Update();
            if (m_PoisonRate >= 0)
            {
                m_PoisonTime -= Time.deltaTime;
                if (m_PoisonTime <= 0)
                {
                    OnPoisonTimer();
                    // The countdown restarts from the current rate: a rate of 4 deals damage every
                    // 0.25 seconds.
                    m_PoisonTime = 1.0f / m_PoisonRate;
                }
            }
        }

        protected Timer GetTimer(float poisonFactor)
        {
            Timer timer = null;
            m_TimerDic.TryGetValue(poisonFactor, out timer);
            return timer;
        }

        void UpdateEffect()
        {
            // The largest factor wins: factors 3 and 5 give 5, and 0.5 alone gives 0.5.
            float factor = 0f;
            foreach (float current in m_CurrentEffects)
            {
                factor = Mathf.Max(factor, current);
            }
            float rate = 0f;
            if (m_EffectDics.TryGetValue(factor, out rate))
            {
                m_PoisonTime = Mathf.Min(1.0f / rate, m_PoisonTime);
                m_PoisonRate = rate;
                m_PoisonFactor = factor;
            }
        }

        void OnPoisonTimer()
        {
            if (m_Agent != null && m_PoisonFactor > 0)
            {
                // Damage is credited to the first opponent alignment, and the cast requires the
                // alignment provider to be a SimpleAlignment.
                SimpleAlignment opponents = ((SimpleAlignment)m_Agent.configuration.alignmentProvider).opponents[0];
                m_Agent.TakeDamage(m_PoisonFactor, m_Agent.position, opponents, true);
            }
        }
    }
}
