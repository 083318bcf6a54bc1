// Stand-in for the engine's ScriptableObject: data objects made with CreateInstance (Awake/OnEnable called) or loaded by Resources.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.Wake();
            return so;
        }

        internal void Wake()
        {
            var m = World.MessagesOf(GetType());
            World.Call(this, m.Awake);
            World.Call(this, m.OnEnable);
        }
    }
}
