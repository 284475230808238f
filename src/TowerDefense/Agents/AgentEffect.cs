/*
 * Base class for agent status effects: it caches the Agent component on the same GameObject once,
 * either in Awake or on the first LazyLoad call.
 */
using UnityEngine;
using Settings;
using Core.Health;
using Core.Utilities;

namespace TowerDefense.Agents
{
    public abstract class AgentEffect : MonoBehaviour
    {
        protected Agent m_Agent;

        public virtual void Awake()
        {
            LazyLoad();
        }

        public virtual void LazyLoad()
        {
            if (m_Agent == null) m_Agent = GetComponent<Agent>();
        }
    }
}
