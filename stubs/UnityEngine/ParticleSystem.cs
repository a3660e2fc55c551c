// Stand-in for UnityEngine's ParticleSystem: keeps its play state, particle count and main-module settings; simulates nothing.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public class ParticleSystem : Component
    {
        [SerializeField] MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        [SerializeField] MinMaxCurve m_StartRotation = new MinMaxCurve(0f);
        [NonSerialized] bool playing;
        [NonSerialized] int count;

        public bool isPlaying => playing;

        public MainModule main => new MainModule(this);

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                ps.playing = true;
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }

        // Particles already out would live on in Unity; here none are simulated, so the system stops at once.
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.count = 0;
            }
        }

        public void Clear() { Clear(true); }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.count = 0;
        }

        public void Emit(int count) { this.count += count; }

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient startColor
            {
                get { return system.m_StartColor; }
                set { system.m_StartColor = value; }
            }

            // Radians.
            public MinMaxCurve startRotation
            {
                get { return system.m_StartRotation; }
                set { system.m_StartRotation = value; }
            }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            /// <summary>
            /// Only a constant is kept; Unity's MinMaxCurve can also hold a curve, two constants or
            /// two curves, which this stub cannot.
            /// </summary>
            public float constant;

            public MinMaxCurve(float constant) { this.constant = constant; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            /// <summary>
            /// Only one color is kept; Unity's MinMaxGradient can also hold a gradient, two colors
            /// or two gradients, which this stub cannot.
            /// </summary>
            public Color color;

            public MinMaxGradient(Color color) { this.color = color; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
