/*
 * The health of one unit and its side. TakeDamage refuses hits from a side that cannot harm this
 * one, and health never drops below zero; reaching zero raises died once.
 */
using System;
using UnityEngine;

namespace Core.Health
{
    [Serializable]
    public class Damageable
    {
        public float maxHealth = 100;
        public float startingHealth = 100;
        public SerializableIAlignmentProvider alignment = new SerializableIAlignmentProvider();

        public float currentHealth { get; private set; }
        public bool isDead => currentHealth <= 0f;

        public IAlignmentProvider alignmentProvider
        {
            get { return alignment.GetInterface(); }
            set { alignment.unityObjectReference = value as UnityEngine.Object; }
        }

        public event Action<float> damaged;
        public event Action died;

        public void Init()
        {
            currentHealth = startingHealth;
        }

        public void SetMaxHealth(float health)
        {
            maxHealth = startingHealth = health;
            Init();
        }

        /// <summary>Returns whether the hit landed.</summary>
        public bool TakeDamage(float damage, Vector3 damagePoint, IAlignmentProvider damageAlignment)
        {
            if (isDead || damage <= 0f)
            {
                return false;
            }
            if (damageAlignment != null && alignmentProvider != null && !damageAlignment.CanHarm(alignmentProvider))
            {
                return false;
            }
            currentHealth = Mathf.Max(0f, currentHealth - damage);
            damaged?.Invoke(damage);
            if (isDead)
            {
                died?.Invoke();
            }
            return true;
        }
    }
}
