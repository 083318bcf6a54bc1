// Stand-in for the engine's ParticleSystem: keeps its settings and play state; no particles are simulated or drawn.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        bool m_Playing;

        // Module settings live on the system; the module structs are views onto it, as in the engine.
        float m_Duration = 5f;
        MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        MinMaxCurve m_StartSpeed = 5f, m_StartDelay = 0f;
        float m_StartLifetimeMultiplier = 1f;
        bool m_EmissionEnabled = true;
        MinMaxCurve m_RateOverTime = 10f;
        Mesh m_ShapeMesh;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }

            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
            public MinMaxGradient startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
            public MinMaxCurve startSpeed { get => m_System.m_StartSpeed; set => m_System.m_StartSpeed = value; }
            public MinMaxCurve startDelay { get => m_System.m_StartDelay; set => m_System.m_StartDelay = value; }
            public float startLifetimeMultiplier { get => m_System.m_StartLifetimeMultiplier; set => m_System.m_StartLifetimeMultiplier = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get => m_System.m_EmissionEnabled; set => m_System.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => m_System.m_RateOverTime; set => m_System.m_RateOverTime = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_System;
            internal ShapeModule(ParticleSystem system) { m_System = system; }

            public Mesh mesh { get => m_System.m_ShapeMesh; set => m_System.m_ShapeMesh = value; }
        }

        public bool isPlaying => m_Playing;

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            m_Playing = true;
            if (withChildren) ForChildren(p => p.Play(false));
        }

        public void Stop() => Stop(true);
        /// <summary>
        /// This is private here, while the engine's Stop(bool withChildren) is public, so outside
        /// code can only stop the system together with all its children.
        /// </summary>
        void Stop(bool withChildren)
        {
            m_Playing = false;
            if (withChildren) ForChildren(p => p.Stop(false));
        }

        public void Clear() => Clear(true);
        /// <summary>
        /// This only passes the call on to the children, because there are no particles to remove;
        /// unlike the engine's public Clear(bool withChildren), this overload is private.
        /// </summary>
        void Clear(bool withChildren)
        {
            if (withChildren) ForChildren(p => p.Clear(false));
        }

        public void Emit(int count) { }

        void ForChildren(System.Action<ParticleSystem> action)
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
                if (p != this) action(p);
        }
    }
}
