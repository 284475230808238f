/*
 * Something around a tower that reaches a radius, for range displays.
 */
using TowerDefense.Targetting;
using UnityEngine;

namespace TowerDefense.Towers
{
    public interface ITowerRadiusProvider
    {
        float effectRadius { get; }
        Color effectColor { get; }
        Targetter targetter { get; }
    }
}
