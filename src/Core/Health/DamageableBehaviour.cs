/*
 * A unit in the scene with health. A landed hit can float its number over the unit through
 * GameController; at zero health the unit is removed: removed is raised and the object destroyed.
 */
using System;
using UnityEngine;

namespace Core.Health
{
    public class DamageableBehaviour : MonoBehaviour
    {
        public Damageable configuration = new Damageable();

        public event Action<DamageableBehaviour> removed;
        public event Action<DamageableBehaviour> died;

        public bool isDead => configuration.isDead;
        public virtual Vector3 position => transform.position;

        protected virtual void Awake()
        {
            configuration.Init();
        }

        public virtual void TakeDamage(float damageValue, Vector3 damagePoint, IAlignmentProvider alignment, bool showFloat)
        {
            if (!configuration.TakeDamage(damageValue, damagePoint, alignment))
            {
                return;
            }
            if (showFloat && GameController.instance != null)
            {
                GameController.instance.FloatHpChgInfo(damagePoint, -damageValue);
            }
            if (configuration.isDead)
            {
                died?.Invoke(this);
                Remove();
            }
        }

        public virtual void Remove()
        {
            removed?.Invoke(this);
            removed = null;
            Destroy(gameObject);
        }
    }
}
