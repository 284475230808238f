/*
 * Base for components that apply an effect around a unit. It stores which alignment the effect
 * belongs to and which layers it can reach. Subclasses read these values only after one of the
 * Initialize overloads has run.
 */
using Core.Health;
using UnityEngine;

namespace TowerDefense.Affectors {
    public abstract class Affector : MonoBehaviour {
        public string description;
        public IAlignmentProvider alignment { get; protected set; }
        public LayerMask enemyMask { get; protected set; }

        /// <summary>
        /// Starts the affector component
        /// </summary>
        /// <param name="affectorAlignment">The alignment of the affector</param>
        /// <param name="mask">The layer mask for affecting enemies</param>
        public virtual void Initialize(IAlignmentProvider affectorAlignment, LayerMask mask) {
            alignment = affectorAlignment;
            enemyMask = mask;
        }

        /// <summary>
        /// Starts the affector component
        /// </summary>
        /// <param name="affectorAlignment">The alignment of the affector</param>
        public virtual void Initialize(IAlignmentProvider affectorAlignment) {
            // ~0 sets every bit, so the mask covers all layers.
            Initialize(affectorAlignment, ~0);
        }
    }
}
