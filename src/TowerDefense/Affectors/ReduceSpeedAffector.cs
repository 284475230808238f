/*
 * Slows towers in the targetter's range by attaching a TowerReduceSpeed to each tower that enters.
 * On exit the slow is removed at once, and a per-tower timer of the set duration is started (a new
 * entry stops it); when it fires, it runs the removal again. Update ticks the shared TimeCtrl for
 * these timers. Disabling or destroying the component sends every tracked slow to delayed
 * removal. Awake replaces the effect prefab with one loaded from Resources.
 */
using ActionGameFramework.Health;
using System.Collections.Generic;
using TowerDefense.Agents;
using Core.Utilities;
using TowerDefense.Towers;
using UnityEngine;

namespace TowerDefense.Affectors {
    public class ReduceSpeedAffector : PassiveAffector {
        public string slowFactorFormat = "<b>Slow Factor:</b> {0}";
        /// <summary>
        /// Fraction from 0 to 1, passed both when attaching and when removing, so the same amount
        /// is taken back off.
        /// </summary>
        [Range(0, 1)] public float slowFactor;
        public ParticleSystem enterParticleSystem;
        public GameObject slowFxPrefab;
        public AudioSource audioSource;

        public float duration;

        protected TimeCtrl m_TimeCtrl = new TimeCtrl(false);
        protected List<TowerReduceSpeed> slowers = new List<TowerReduceSpeed>();
        /// <summary>
        /// Timers keyed by the tower's hash code, so a tower that leaves again reuses its timer;
        /// OnDestroy clears them.
        /// </summary>
        protected Dictionary<int, Timer> m_TimerDic = new Dictionary<int, Timer>();

        protected void Awake() {
            LazyLoad();
        }

        protected void Start() {
            towerTargetter.alignment = alignment;
            towerTargetter.targetEntersRange += OnTargetEntersRange;
            towerTargetter.targetExitsRange += OnTargetExitsRange;
        }

        private void OnDestroy() {
            towerTargetter.targetEntersRange -= OnTargetEntersRange;
            towerTargetter.targetExitsRange -= OnTargetExitsRange;

            RemoveSlowers();
            m_TimerDic.Clear();
        }

        protected void Update() {
            m_TimeCtrl.Update();
        }

        private void OnDisable() {
            // Unity calls OnDisable before OnDestroy, so destroying the affector runs
            // RemoveSlowers twice; the second pass finds an empty list.
            RemoveSlowers();
        }

        protected void AttachSlowComponent(Tower target) {
            var existComponent = target.GetComponent<TowerReduceSpeed>();
            if (existComponent == null) {
                existComponent = target.gameObject.AddComponent<TowerReduceSpeed>();
            }
            // Towers get no offset and a scale of 1 for the effect, while agents supply their own
            // values.
            existComponent.Initialize(duration, slowFactor, slowFxPrefab, Vector3.zero, 1f);
            slowers.Add(existComponent);

            if (enterParticleSystem != null) {
                enterParticleSystem.Play();
            }

            if (audioSource != null) {
                audioSource.Play();
            }
        }

        protected void RemoveSlowComponent(Tower target) {
            if (target == null) {
                return;
            }

            var component = target.gameObject.GetComponent<TowerReduceSpeed>();
            // Only a slow this affector still holds is removed, so a repeat removal does nothing.
            if (component != null && slowers.Remove(component)) {
                component.RemoveSlow(slowFactor);
            }
        }

        protected void OnTargetEntersRange(Targetable other) {
            var tower = other as Tower;
            if (tower == null) {
                return;
            }

            // Back in range, the exit timer no longer runs.
            var timer = GetTimer(tower);
            if (timer != null) {
                m_TimeCtrl.StopTimer(timer);
            }
            AttachSlowComponent(tower);
        }

        protected void OnTargetExitsRange(Targetable other) {
            var tower = other as Tower;
            if (tower == null) {
                return;
            }

            // The slow is removed immediately here; the timer below only repeats the removal
            // later, which finds nothing left unless the tower has come back.
            RemoveSlowComponent(tower);

            var timer = GetTimer(tower);

            if (timer == null) {
                timer = new Timer(duration, () => RemoveSlowComponent(tower));
                m_TimerDic.Add(tower.GetHashCode(), timer);
            }
            m_TimeCtrl.StartTimer(timer);
        }

        protected void RemoveSlowers() {
            int length = slowers.Count;
            TowerReduceSpeed towerReduceSpeed = null;
            for (int i = 0; i < length; i++) {
                towerReduceSpeed = slowers[i];
                if (towerReduceSpeed != null) {
                    towerReduceSpeed.DelayRemoveSlow(slowFactor);
                }
            }

            slowers.Clear();
        }

        protected Timer GetTimer(Tower tower) {
            Timer timer = null;
            if (tower != null) {
                m_TimerDic.TryGetValue(tower.GetHashCode(), out timer);
            }
            return timer;
        }

        protected void LazyLoad() {
            // If no prefab exists at this path, effect is null and Awake throws on the next line.
            var effect = Resources.Load<GameObject>("Prefabs/Enemies/SlowFx");
            // Overwrites any slowFxPrefab set in the inspector with the loaded prefab's child
            // named Fx.
            slowFxPrefab = effect.transform.Find("Fx").gameObject;
        }
    }
}
