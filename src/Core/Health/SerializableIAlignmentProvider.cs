/*
 * An Inspector slot for an alignment: it holds the object and hands it out as IAlignmentProvider.
 */
using System;

namespace Core.Health
{
    [Serializable]
    public class SerializableIAlignmentProvider
    {
        public UnityEngine.Object unityObjectReference;

        public IAlignmentProvider GetInterface()
        {
            return unityObjectReference as IAlignmentProvider;
        }
    }
}
