/*
 * Gives an agent a limited number of shield blocks and a flat reduction of incoming damage, and
 * shows a pooled shield effect while blocks remain. GuardAttack uses up one block and refreshes
 * the effect. UpdFx mounts the effect under Visuals/FiringPoint while CanGuard holds, and returns
 * it to the pool once the count reaches guardCount. Disabling the component resets the count and
 * releases the effect, so a reused agent starts again with all its blocks.
 */
using UnityEngine;
using Settings;
using Core.Health;
using Core.Utilities;

namespace TowerDefense.Agents
{
    public class AgentGuard : AgentEffect
    {
        public int guardCount;
        public float maxGuardVal;
        protected int m_GuardedCount;
        protected GameObject m_FxPrefab;
        protected GameObject m_MountFxPrefab;

        public void GuardAttack()
        {
            if (CanGuard())
            {
                m_GuardedCount++;
                UpdFx();
            }
        }

        public bool CanGuard()
        {
            return m_GuardedCount < guardCount;
        }

        /// <summary>
        /// Subtracts maxGuardVal and clamps at zero: damage 12 with maxGuardVal 5 gives 7.
        /// </summary>
        public float GetGuardDamageVal(float damage)
        {
            return Mathf.Max(damage - maxGuardVal, 0);
        }

        private void ResetAgent()
        {
            m_GuardedCount = 0;
            RemoveGuardFx();
        }

        private void OnDisable()
        {
            ResetAgent();
        }

        void AttachGuardFx()
        {
            // An effect is already mounted, so a second one is not attached.
            if (m_MountFxPrefab != null)
            {
                return;
            }

            GameObject fx = Poolable.TryGetPoolable(m_FxPrefab);
            if (fx == null)
            {
                return;
            }

            fx.transform.SetParent(transform.Find("Visuals/FiringPoint"), false);
            fx.transform.localPosition = Vector3.zero;
            fx.transform.localScale = Vector3.one;

            m_MountFxPrefab = fx;
        }

        void RemoveGuardFx()
        {
            if (m_MountFxPrefab != null)
            {
                Poolable.TryPool(m_MountFxPrefab);
                m_MountFxPrefab = null;
            }
        }

        public override void LazyLoad()
        {
            base.LazyLoad();
            m_FxPrefab = Resources.Load<GameObject>("Fx/Tower_fx/prefabs/Soldier_shield");
        }

        public void UpdFx()
        {
            if (CanGuard())
            {
                AttachGuardFx();
            }
            else
            {
                RemoveGuardFx();
            }
        }
    }
}
