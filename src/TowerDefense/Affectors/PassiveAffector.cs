/*
 * Abstract affector that exposes its required Targetter's radius and a chosen tint through
 * ITowerRadiusProvider, so range displays can draw it.
 */
using TowerDefense.Targetting;
using TowerDefense.Towers;
using UnityEngine;

namespace TowerDefense.Affectors {
    [RequireComponent(typeof(Targetter))]
    public abstract class PassiveAffector : Affector, ITowerRadiusProvider {
        public Color radiusEffectColor;
        public Targetter towerTargetter;

        public float effectRadius => towerTargetter.effectRadius;
        public Color effectColor => radiusEffectColor;
        public Targetter targetter => towerTargetter;
    }
}
