/*
 * A unit that targetters can see; the live ones are listed for them.
 */
using System.Collections.Generic;
using Core.Health;
using UnityEngine;

namespace ActionGameFramework.Health
{
    public class Targetable : DamageableBehaviour
    {
        public static readonly List<Targetable> all = new List<Targetable>();

        protected virtual void OnEnable()
        {
            all.Add(this);
        }

        protected virtual void OnDisable()
        {
            all.Remove(this);
        }
    }
}
