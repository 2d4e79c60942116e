// Stand-in for the Unity engine's animation, particle and audio parts: Animator, ParticleSystem
// (with its modules, Particle, Burst and ParticleSystemRenderer), AudioSource, AudioListener and
// UnityEngine.Audio's AudioMixer and AudioMixerGroup. They keep their state and draw or play
// nothing. A playing AudioSource counts its clip's time and stops at the clip's end unless it
// loops. ParticleSystem.Play emits particles up to main.maxParticles at once; they stay still.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.Audio;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [NonSerialized] private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        /// <summary>
        /// In this stub SetFloat stores a value under any name and always returns true. Unity
        /// returns false when the mixer exposes no parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) { return parameters.TryGetValue(name, out value); }
    }

    public class AudioMixerGroup : Object { }

    internal static class AudioAssets
    {
        // A saved scene holds its mixer and groups as assets: the inspector fills them like art.
#pragma warning disable CA2255
        [ModuleInitializer]
        internal static void Register()
        {
            Inspector.RegisterArtType(typeof(AudioMixer));
            Inspector.RegisterArtType(typeof(AudioMixerGroup));
        }
#pragma warning restore CA2255
    }
}

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [NonSerialized] private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] private readonly Dictionary<string, int> integers = new Dictionary<string, int>();

        public bool applyRootMotion { get; set; }

        public void SetTrigger(string name) { bools[name] = true; }
        public void ResetTrigger(string name) { bools[name] = false; }
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out bool value) && value; }
        public void SetInteger(string name, int value) { integers[name] = value; }
        public int GetInteger(string name) { return integers.TryGetValue(name, out int value) ? value : 0; }
        /// <summary>
        /// This stub's Play does nothing, and no state changes. Unity's Animator.Play switches to
        /// the named state.
        /// </summary>
        public void Play(string stateName) { }
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        private int m_MaxParticles = 1000;
        private Burst[] m_Bursts = new Burst[0];
        [NonSerialized] private readonly List<Particle> live = new List<Particle>();
        [NonSerialized] private bool playing;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public bool isPlaying { get { return playing; } }
        public int particleCount { get { return live.Count; } }

        public void Play()
        {
            playing = true;
            while (live.Count < m_MaxParticles)
            {
                live.Add(new Particle { startSize = 1f, startColor = new Color32(255, 255, 255, 255) });
            }
        }

        public void Stop()
        {
            playing = false;
            live.Clear();
        }

        public int GetParticles(Particle[] particles)
        {
            int count = Math.Min(particles.Length, live.Count);
            live.CopyTo(0, particles, 0, count);
            return count;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            live.Clear();
            live.AddRange(particles.Take(size));
        }

        /// <summary>
        /// This stub only moves each particle by velocity times t and ignores withChildren and
        /// restart. Unity's Simulate advances the whole system by t, and with restart set it starts
        /// again from the beginning.
        /// </summary>
        public void Simulate(float t, bool withChildren, bool restart)
        {
            for (int i = 0; i < live.Count; i++)
            {
                Particle p = live[i];
                p.position += p.velocity * t;
                live[i] = p;
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public int maxParticles
            {
                get { return system.m_MaxParticles; }
                set { system.m_MaxParticles = Math.Max(0, value); }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            /// <summary>
            /// The stored bursts never emit anything in this stub. Unity emits burst particles at
            /// their scheduled times.
            /// </summary>
            public void SetBursts(Burst[] bursts) { system.m_Bursts = (Burst[])bursts.Clone(); }
        }

        public struct Burst { }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }

            /// <summary>
            /// This stub returns startSize unchanged. Unity applies the size modules, such as size
            /// over lifetime, to the particle's current size.
            /// </summary>
            public float GetCurrentSize(ParticleSystem system) { return startSize; }
            public Vector3 GetCurrentSize3D(ParticleSystem system) { return new Vector3(startSize, startSize, startSize); }
            public Color32 GetCurrentColor(ParticleSystem system) { return startColor; }
        }
    }

    public class ParticleSystemRenderer : Renderer { }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour, IEngineFrameStep
    {
        private float m_Volume = 1f;
        [NonSerialized] private bool playing;
        [NonSerialized] private float delay;
        [NonSerialized] private float position;

        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public float time
        {
            get { return position; }
            set { position = value; }
        }

        public bool isPlaying { get { return playing && enabled && gameObject.activeInHierarchy; } }

        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float delay)
        {
            playing = clip != null;
            this.delay = delay;
            position = 0f;
        }

        public void Stop()
        {
            playing = false;
            position = 0f;
        }

        void IEngineFrameStep.FrameStep(float dt)
        {
            if (!playing || !enabled) return;
            float step = Time.unscaledDeltaTime;
            if (delay > 0f)
            {
                delay -= step;
                if (delay > 0f) return;
                step = -delay;
                delay = 0f;
            }
            position += step * Math.Abs(pitch);
            if (clip == null || position < clip.length) return;
            if (loop && clip.length > 0f) position %= clip.length;
            else Stop();
        }
    }
}
