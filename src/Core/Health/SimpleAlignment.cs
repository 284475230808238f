/*
 * An alignment that can harm the alignments listed as its opponents.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core.Health
{
    public class SimpleAlignment : ScriptableObject, IAlignmentProvider
    {
        public List<SimpleAlignment> opponents = new List<SimpleAlignment>();

        /// <summary>
        /// Harm is one-way: A listing B lets A harm B, but B can harm A only if B also lists A.
        /// </summary>
        public bool CanHarm(IAlignmentProvider other)
        {
            // A side with no alignment can always be harmed, while an alignment of another
            // IAlignmentProvider type never can.
            if (other == null)
            {
                return true;
            }
            var otherAlignment = other as SimpleAlignment;
            return otherAlignment != null && opponents.Contains(otherAlignment);
        }
    }
}
