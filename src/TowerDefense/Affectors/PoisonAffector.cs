/*
 * Poisons agents while they are in the targetter's range and keeps the poison for a set time after
 * they leave. The targetter's enter event attaches or reinitializes an AgentPoison on the agent.
 * The exit event starts a per-agent timer whose callback removes that poison, and a new entry
 * stops it. Update ticks the shared TimeCtrl so those timers advance, and OnDestroy unhooks the
 * events and sends every tracked poison to delayed removal.
 */
using ActionGameFramework.Health;
using System.Collections.Generic;
using TowerDefense.Agents;
using Core.Utilities;
using UnityEngine;

namespace TowerDefense.Affectors {
    public class PoisonAffector : PassiveAffector {
        public string poisonFactorFormat = "<b>Poison Factor:</b> {0}";
        public float poisonFactor;
        public ParticleSystem enterParticleSystem;
        public GameObject poisonFxPrefab;
        public AudioSource audioSource;

        public float duration;
        public float poisonRate;

        protected TimeCtrl m_TimeCtrl = new TimeCtrl(false);
        protected List<AgentPoison> poisons = new List<AgentPoison>();
        /// <summary>
        /// Exit timers keyed by the agent's hash code; entries stay until OnDestroy clears them, so
        /// an agent that leaves again reuses its timer.
        /// </summary>
        protected IDictionary<int, Timer> m_TimerDic = new Dictionary<int, Timer>();

        protected void Awake() {
        }

        protected void Start() {
            // Alignment is only set by Initialize, so Initialize must run before Start or the
            // targetter gets no alignment.
            towerTargetter.alignment = alignment;
            towerTargetter.targetEntersRange += OnTargetEntersRange;
            towerTargetter.targetExitsRange += OnTargetExitsRange;
        }

        private void OnDestroy() {
            towerTargetter.targetEntersRange -= OnTargetEntersRange;
            towerTargetter.targetExitsRange -= OnTargetExitsRange;

            RemovePoisons();
            m_TimerDic.Clear();
        }

        protected void Update() {
            m_TimeCtrl.Update();
        }

        protected void AttachPoisonComponent(Agent target) {
            var existComponent = target.GetComponent<AgentPoison>();
            if (existComponent == null) {
                existComponent = target.gameObject.AddComponent<AgentPoison>();
            }

            // An existing component is reinitialized rather than a second AgentPoison being added
            // to the agent.
            existComponent.Initialize(poisonFactor,
                                       poisonRate,
                                       duration,
                                       poisonFxPrefab,
                                       target.appliedEffectOffset,
                                       target.appliedEffectScale);

            // Added on every entry, so an agent that re-enters appears more than once in the list.
            poisons.Add(existComponent);

            if (enterParticleSystem != null) {
                enterParticleSystem.Play();
            }

            if (audioSource != null) {
                audioSource.Play();
            }
        }

        protected void RemovePoisonComponent(Agent target) {
            // The agent may have been destroyed before its timer fires, and Unity's null check
            // catches that case.
            if (target == null) {
                return;
            }

            var component = target.gameObject.GetComponent<AgentPoison>();
            // One removal for each time this affector poisoned the agent.
            while (component != null && poisons.Remove(component)) {
                component.RemovePoison(poisonFactor);
            }
        }

        protected void OnTargetEntersRange(Targetable other) {
            var agent = other as Agent;
            if (agent == null) {
                return;
            }

            // Back in range, the exit timer no longer runs.
            var timer = GetTimer(agent);
            if (timer != null) {
                m_TimeCtrl.StopTimer(timer);
            }
            AttachPoisonComponent(agent);
        }

        protected void OnTargetExitsRange(Targetable other) {
            var agent = other as Agent;
            if (agent == null) {
                return;
            }

            var timer = GetTimer(agent);

            if (timer == null) {
                // Poison is not removed on exit; it lasts another duration, and a later exit starts
                // the same timer again instead.
                timer = new Timer(duration, () => RemovePoisonComponent(agent));
                m_TimerDic.Add(agent.GetHashCode(), timer);
            }
            m_TimeCtrl.StartTimer(timer);
        }

        protected void RemovePoisons() {
            int length = poisons.Count;
            AgentPoison agentPoison = null;
            for (int i = 0; i < length; i++) {
                agentPoison = poisons[i];
                if (agentPoison != null) {
                    // Uses delayed removal because this affector's timers stop ticking once it is
                    // gone.
                    agentPoison.DelayRemovePoison(poisonFactor);
                }
            }

            poisons.Clear();
        }

        protected Timer GetTimer(Agent agent) {
            Timer timer = null;
            if (agent != null) {
                m_TimerDic.TryGetValue(agent.GetHashCode(), out timer);
            }
            return timer;
        }
    }
}
