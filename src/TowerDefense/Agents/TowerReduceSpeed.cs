/*
 * Slows a tower's attacks while one or more slow effects are applied to it. Each Initialize call
 * adds a slow factor, and UpdateEffect writes the smallest factor, at most 1, into the tower's
 * child AttackAffector as reduceSpeed. DelayRemoveSlow starts or restarts a per-factor timer that
 * calls RemoveSlow for every application of that factor, which recomputes the factor. Once no
 * factors remain or the tower is removed, the component returns its pooled effect and destroys
 * itself.
 */
using UnityEngine;
using Core.Health;
using Core.Utilities;
using TowerDefense.Towers;
using System.Collections.Generic;
using TowerDefense.Affectors;

namespace TowerDefense.Agents
{
    public class TowerReduceSpeed : MonoBehaviour
    {
        /// <summary>
        /// One entry per Initialize call, so a repeated factor needs one RemoveSlow for each time
        /// it was applied (the delayed removal does so).
        /// </summary>
        protected List<float> m_CurrentEffects = new List<float>();
        protected GameObject m_SlowFx;
        protected TimeCtrl m_TimeCtrl = new TimeCtrl(false);

        protected Tower m_Agent;
        protected float m_Duration;
        protected Dictionary<float, Timer> m_TimerDic = new Dictionary<float, Timer>();

        public virtual void Awake()
        {
            LazyLoad();
        }

        public virtual void LazyLoad()
        {
            if (m_Agent == null) m_Agent = GetComponent<Tower>();
        }

        public void Initialize(float duration, float slowFactor, GameObject slowfxPrefab = null, Vector3 position = new Vector3(), float scale = 1)
        {
            LazyLoad();
            m_CurrentEffects.Add(slowFactor);
            UpdateEffect();
            // Timers created after this call use this duration; timers already running keep the
            // value they were built with.
            m_Duration = duration;
            if (m_SlowFx == null && slowfxPrefab != null)
            {
                m_SlowFx = Poolable.TryGetPoolable(slowfxPrefab);
                m_SlowFx.transform.parent = transform;
                m_SlowFx.transform.localPosition = position;
                m_SlowFx.transform.localScale *= scale;
            }
            m_Agent.removed += OnRemoved;
        }

        public void RemoveSlow(float slowFactor)
        {
            m_Agent.removed -= OnRemoved;
            m_CurrentEffects.Remove(slowFactor);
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
            if (m_SlowFx != null)
            {
                Poolable.TryPool(m_SlowFx);
                // Scale is reset after pooling because Initialize multiplied it by the scale
                // argument.
                m_SlowFx.transform.localScale = Vector3.one;
                m_SlowFx = null;
            }

            m_TimerDic.Clear();
            Destroy(this);
        }

        public void DelayRemoveSlow(float slowFactor)
        {
            Timer timer = GetTimer(slowFactor);
            if (timer == null)
            {
                // The factor's one timer ends every application of it.
                timer = new Timer(m_Duration, () => { while (m_CurrentEffects.Contains(slowFactor)) RemoveSlow(slowFactor); });
                m_TimerDic.Add(slowFactor, timer);
                m_TimeCtrl.StartTimer(timer);
                return;
            }
            // Reapplying a known factor restarts its timer instead of adding a second one.
            timer.Reset();
        }

        void Update()
        {
            // Advances the removal timers every frame.
            m_TimeCtrl.Update();
        }

        protected Timer GetTimer(float slowFactor)
        {
            Timer timer = null;
            m_TimerDic.TryGetValue(slowFactor, out timer);
            return timer;
        }

        void UpdateEffect()
        {
            // Starting at 1 caps the result at 1: factors 0.5 and 0.8 give 0.5, and an empty list
            // gives 1.
            float factor = 1.0f;
            foreach (float current in m_CurrentEffects)
            {
                factor = Mathf.Min(factor, current);
            }
            if (m_Agent != null)
            {
                AttackAffector attack = m_Agent.GetComponentInChildren<AttackAffector>();
                if (attack != null)
                {
                    attack.reduceSpeed = factor;
                }
            }
        }
    }
}
