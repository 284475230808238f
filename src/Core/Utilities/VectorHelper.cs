/*
 * Averages the world positions or the Rigidbody velocities of a group of components, with one
 * overload pair for arrays and one for lists. Each method adds up the values of the non-null
 * entries and divides the total by the collection's size. For example, two components at (0,0,0)
 * and (2,4,0) average to (1,2,0). These are static helpers that keep no state between calls.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core.Utilities
{
    public static class VectorHelper
    {
        public static Vector3 FindAveragePosition<TComponent>(TComponent[] components) where TComponent : Component
        {
            Vector3 Averagepos = Vector3.zero;
            foreach (TComponent component in components)
            {
                if (component == null)
                {
                    continue;
                }
                // transform.position is the world-space position, so the average is a world point
                // whatever the objects' parents are.
                Averagepos += component.transform.position;
            }
            return Averagepos / components.Length;
        }

        public static Vector3 FindAverageVelocity<TComponent>(TComponent[] components) where TComponent : Component
        {
            Vector3 Averagevel = Vector3.zero;
            foreach (TComponent component in components)
            {
                if (component == null)
                {
                    continue;
                }
                // The velocity comes from a Rigidbody on the component's own GameObject. Entries
                // without one add nothing to the sum.
                Rigidbody rb = component.GetComponent<Rigidbody>();
                if (rb == null)
                {
                    continue;
                }
                Averagevel += rb.velocity;
            }
            // For example, velocities (2,0,0) and (4,0,0) give a sum of (6,0,0), which divided by
            // 2 is (3,0,0).
            return Averagevel / components.Length;
        }

        public static Vector3 FindAveragePosition<TComponent>(List<TComponent> components) where TComponent : Component
        {
            Vector3 Averagepos = Vector3.zero;
            foreach (TComponent component in components)
            {
                if (component == null)
                {
                    continue;
                }
                Averagepos += component.transform.position;
            }
            // This overload works the same as the array version but divides by the list's Count.
            return Averagepos / components.Count;
        }

        public static Vector3 FindAverageVelocity<TComponent>(List<TComponent> components) where TComponent : Component
        {
            Vector3 Averagevel = Vector3.zero;
            foreach (TComponent component in components)
            {
                if (component == null)
                {
                    continue;
                }
                Rigidbody rb = component.GetComponent<Rigidbody>();
                if (rb == null)
                {
                    continue;
                }
                Averagevel += rb.velocity;
            }
            return Averagevel / components.Count;
        }
    }
}
