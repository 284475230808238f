/*
 * Watches the targetables within effectRadius that its alignment can harm, and raises
 * targetEntersRange and targetExitsRange as they come and go (a unit that is removed leaves too).
 */
using System;
using System.Collections.Generic;
using ActionGameFramework.Health;
using Core.Health;
using UnityEngine;

namespace TowerDefense.Targetting
{
    public class Targetter : MonoBehaviour
    {
        public float effectRadius = 5;
        public IAlignmentProvider alignment;

        public event Action<Targetable> targetEntersRange;
        public event Action<Targetable> targetExitsRange;

        /// <summary>
        /// Holds each target counted in range at most once, in the order it entered; targetsInRange
        /// hands out this same list, not a copy.
        /// </summary>
        readonly List<Targetable> m_InRange = new List<Targetable>();

        public List<Targetable> targetsInRange => m_InRange;

        /// <summary>The nearest live target in range, or null.</summary>
        public Targetable GetTarget()
        {
            Targetable best = null;
            float bestDistance = float.MaxValue;
            foreach (var t in m_InRange)
            {
                // Skips null and dead entries; because the comparison is strict, a tie in distance
                // keeps the entry that entered first, and an empty or all-dead list gives null.
                if (t == null || t.isDead) continue;
                float d = Vector3.Distance(t.position, transform.position);
                if (d < bestDistance)
                {
                    best = t;
                    bestDistance = d;
                }
            }
            return best;
        }

        protected virtual void Update()
        {
            // Iterates a copy so that entries can be removed inside the loop; each frame, exits
            // are raised before entries, and a destroyed target is still passed to
            // targetExitsRange.
            foreach (var t in m_InRange.ToArray())
            {
                if (t == null || t.isDead || !InRange(t))
                {
                    m_InRange.Remove(t);
                    targetExitsRange?.Invoke(t);
                }
            }
            foreach (var t in Targetable.all.ToArray())
            {
                // A null alignment lets every live target in range enter; otherwise, only targets
                // whose alignment this one can harm enter.
                if (!m_InRange.Contains(t) && !t.isDead && InRange(t) && (alignment == null || alignment.CanHarm(t.configuration.alignmentProvider)))
                {
                    m_InRange.Add(t);
                    targetEntersRange?.Invoke(t);
                }
            }
        }

        bool InRange(Targetable t)
        {
            // The radius is inclusive, so a target exactly effectRadius away counts as in range,
            // while a target on an inactive object never does.
            return t != null && t.gameObject.activeInHierarchy && Vector3.Distance(t.position, transform.position) <= effectRadius;
        }
    }
}
