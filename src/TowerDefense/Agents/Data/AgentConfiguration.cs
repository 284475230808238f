/*
 * Asset holding an enemy type's display name, multi-line description and the agent prefab to
 * spawn.
 */
using UnityEngine;

namespace TowerDefense.Agents.Data {
    [CreateAssetMenu(fileName = "AgentConfiguration.asset", menuName = "TowerDefense/Agent Configuration", order = 1)]
    public class AgentConfiguration : ScriptableObject {
        public string agentName;
        [Multiline] public string agentDescription;
        public Agent agentPrefab;
    }
}
