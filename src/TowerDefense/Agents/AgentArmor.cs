/*
 * Reduces damage by a flat armour amount, clamped at zero: damage 5 with armour 8 gives 0.
 */
using UnityEngine;
using Core.Health;

namespace TowerDefense.Agents
{
    public class AgentArmor : AgentEffect
    {
        public float armorNum;

        public float GetArmorDamage(float damage)
        {
            return Mathf.Max(damage - armorNum, 0);
        }
    }
}
