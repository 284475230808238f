/*
 * An enemy tower: a targetable with a child AttackAffector (and any other affectors) that it
 * hands its side to when it starts.
 */
using ActionGameFramework.Health;
using TowerDefense.Affectors;

namespace TowerDefense.Towers
{
    public class Tower : Targetable
    {
        protected virtual void Start()
        {
            foreach (var affector in GetComponentsInChildren<Affector>(true))
            {
                affector.Initialize(configuration.alignmentProvider);
            }
        }
    }
}
