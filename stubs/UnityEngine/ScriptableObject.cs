// Stand-in for UnityEngine.ScriptableObject: a data object made with CreateInstance (serialized fields filled, Awake/OnEnable sent).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.FillSerializedFields(so, 0);
            Host.Call(so, "Awake");
            Host.Call(so, "OnEnable");
            return so;
        }
    }
}
