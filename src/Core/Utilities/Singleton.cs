/*
 * A scene script of which one copy is live: the first to wake becomes instance, and it lets go
 * when destroyed.
 */
using UnityEngine;

namespace Core.Utilities
{
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T instance { get; protected set; }

        public static bool instanceExists
        {
            get { return instance != null; }
        }

        protected virtual void Awake()
        {
            if (instanceExists)
            {
                Destroy(gameObject);
            }
            else
            {
                instance = (T)this;
            }
        }

        protected virtual void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
