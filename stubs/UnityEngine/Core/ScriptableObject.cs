// Stand-in for the Unity engine: ScriptableObject, a data asset made in code or by a scene set-up.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            StandIn.Messages.SendAsset(instance, "Awake");
            StandIn.Messages.SendAsset(instance, "OnEnable");
            return instance;
        }
    }
}
