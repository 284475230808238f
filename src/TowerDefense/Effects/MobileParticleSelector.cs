/*
 * Picks which of two particle systems to show; it activates the mobile system and deactivates the
 * default one, unless both fields hold the same system.
 */
using UnityEngine;

namespace TowerDefense.Effects {
    public class MobileParticleSelector : MonoBehaviour {
        public ParticleSystem defaultParticles;
        public ParticleSystem mobileParticles;

        protected virtual void Awake() {
            var toShow = mobileParticles;
            defaultParticles.gameObject.SetActive(toShow == defaultParticles);
            mobileParticles.gameObject.SetActive(toShow == mobileParticles);
        }
    }
}
