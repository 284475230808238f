/*
 * A projectile that flies straight at its homing target, following it as it moves.
 */
using ActionGameFramework.Health;
using UnityEngine;

namespace ActionGameFramework.Projectiles
{
    public class HomingLinearProjectile : MonoBehaviour
    {
        /// <summary>
        /// Distance per second: Update moves the shot speed * Time.deltaTime each frame, e.g. 10 *
        /// 0.02 = 0.2 units.
        /// </summary>
        public float speed = 10;
        protected Targetable m_HomingTarget;

        public void SetHomingTarget(Targetable target)
        {
            m_HomingTarget = target;
        }

        public Targetable GetHomingTarget()
        {
            return m_HomingTarget;
        }

        protected virtual void Update()
        {
            // A destroyed target also compares equal to null here, so the shot halts where it is
            // once its target is gone.
            if (m_HomingTarget == null)
            {
                return;
            }
            // MoveTowards stops at the target's current position instead of passing it, and the
            // target is re-read every frame.
            transform.position = Vector3.MoveTowards(transform.position, m_HomingTarget.position, speed * Time.deltaTime);
        }
    }
}
