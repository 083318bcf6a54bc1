// Stand-in for the engine's animation: Animator keeps parameters and the state played, Animation keeps clips and play state
// and sends its clips' events as their times pass; nothing moves.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public string stringParameter { get; set; } = "";
        public float time { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly Dictionary<int, bool> m_Triggers = new Dictionary<int, bool>();
        readonly Dictionary<int, int> m_States = new Dictionary<int, int>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        // CRC-32 of the name, so a name always gives the same hash.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (char ch in name ?? "")
            {
                crc ^= (byte)ch;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        /// <summary>
        /// Any id is stored here, even one the controller does not define, while Unity logs a
        /// warning for a parameter that does not exist.
        /// </summary>
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out float v) ? v : 0f;

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => m_Ints[id] = value;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => m_Bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_Bools.TryGetValue(id, out bool v) && v;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        /// <summary>
        /// A trigger stays set here, since nothing reads or resets it; in Unity a trigger is
        /// cleared when a transition consumes it.
        /// </summary>
        public void SetTrigger(int id) => m_Triggers[id] = true;

        // The state last played on each layer.
        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        /// <summary>
        /// A layer of -1 is taken as layer 0 here, whereas Unity then plays the first state of that
        /// name on any layer; the normalized time is ignored here, while Unity starts the state at
        /// that point.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) => m_States[layer < 0 ? 0 : layer] = StringToHash(stateName);
    }


    [System.Serializable]
    public sealed class AnimationState
    {
        internal float m_StartClock;
        internal bool m_Playing;
        internal float m_EventTime; // the clip's time up to which its events have been sent

        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public float speed { get; set; } = 1f;
        public float length => clip != null ? clip.length : 0f;

        public float time
        {
            get => m_Playing ? Mathf.Clamp((Time.time - m_StartClock) * speed, 0f, length) : 0f;
            set => m_StartClock = Time.time - (speed != 0f ? value / speed : 0f);
        }

        // A state plays until its clip's length has run at its speed on the scaled clock.
        internal bool Running => m_Playing && (Time.time - m_StartClock) * speed < length;
        internal float EndClock => speed > 0f ? m_StartClock + length / speed : float.PositiveInfinity;
    }

    public sealed class Animation : Behaviour
    {
        static readonly List<Animation> s_Playing = new List<Animation>();
        readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
        AnimationClip m_Clip;

        static Animation() => EngineLoop.OnUpdate += SendEvents;

        // The default clip, also playable by its name.
        public AnimationClip clip
        {
            get => m_Clip;
            set
            {
                m_Clip = value;
                if (value != null && !m_States.ContainsKey(value.name))
                    m_States[value.name] = new AnimationState { clip = value, name = value.name };
            }
        }

        public AnimationState this[string name] => m_States.TryGetValue(name, out AnimationState s) ? s : null;

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in m_States.Values) if (s.Running) return true;
                return false;
            }
        }

        public AnimationClip GetClip(string name) => this[name]?.clip;
        public void AddClip(AnimationClip clip, string newName) => m_States[newName] = new AnimationState { clip = clip, name = newName };

        public bool Play() => m_Clip != null && Play(m_Clip.name);
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null) return false;
            foreach (AnimationState s in m_States.Values) s.m_Playing = false;
            state.m_Playing = true;
            state.m_StartClock = Time.time;
            Playing(state);
            return true;
        }

        // Starts when everything playing now has finished.
        public AnimationState PlayQueued(string animation)
        {
            // The same state is reused, so queuing a clip again only moves its start; Unity plays
            // a queued clip on a new copy of its state.
            AnimationState state = this[animation];
            if (state == null) return null;
            float start = Time.time;
            foreach (AnimationState s in m_States.Values)
                if (s != state && s.Running) start = Mathf.Max(start, s.EndClock);
            state.m_Playing = true;
            state.m_StartClock = start;
            Playing(state);
            return state;
        }

        public void Stop()
        {
            foreach (AnimationState s in m_States.Values) s.m_Playing = false;
        }

        void Playing(AnimationState state)
        {
            state.m_EventTime = float.NegativeInfinity;
            if (!s_Playing.Contains(this)) s_Playing.Add(this);
        }

        // Each frame, as a playing state's time passes an event's time, the event calls the method of that name on the
        // scripts of the animated object, as the engine's SendMessage does.
        static void SendEvents()
        {
            foreach (Animation animation in s_Playing.ToArray())
            {
                if (!animation) { s_Playing.Remove(animation); continue; }
                if (!animation.isActiveAndEnabled) continue;
                bool playing = false;
                foreach (AnimationState state in new List<AnimationState>(animation.m_States.Values))
                {
                    if (!state.m_Playing || Time.time < state.m_StartClock) { playing |= state.m_Playing; continue; }
                    float from = state.m_EventTime, to = state.time;
                    state.m_EventTime = to;
                    foreach (AnimationEvent e in state.clip.events)
                        if (e.time > from && e.time <= to) animation.Send(e, state);
                    playing |= state.Running;
                }
                if (!playing) s_Playing.Remove(animation);
            }
        }

        void Send(AnimationEvent e, AnimationState state)
        {
            bool received = false;
            foreach (Component c in gameObject.m_Components.ToArray())
                if (c is MonoBehaviour script && !script.m_Destroyed && World.FindMethod(script.GetType(), e.functionName, 0) is { } method)
                {
                    received = true;
                    World.Call(script, method);
                }
            if (!received) Debug.LogError($"AnimationEvent '{e.functionName}' on animation '{state.name}' has no receiver! Are you missing a component?");
        }
    }
}
