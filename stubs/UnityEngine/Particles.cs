// Stand-in for Unity's ParticleSystem (with its module structs, MinMaxGradient and Particle),
// ParticleSystemRenderer, and UnityEngine.Pool.ObjectPool: play state and module settings are held on the system;
// particles exist only as set by SetParticles; nothing moves or draws. The pool is a real pool.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, Custom }

    public class ParticleSystemRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;
            public MinMaxGradient(Color color) { this.color = color; gradient = null; }
            public MinMaxGradient(Gradient gradient) { this.gradient = gradient; color = Color.white; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Particle
        {
            public Vector3 position, velocity;
            public float remainingLifetime, startLifetime;
        }

        // Module structs: each holds its system, and every setter stores into it, so later reads see the value.
        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.m_simulationSpace; set => s.m_simulationSpace = value; }
            public Transform customSimulationSpace { get => s.m_customSpace; set => s.m_customSpace = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_emissionEnabled; set => s.m_emissionEnabled = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal ColorOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_colorEnabled; set => s.m_colorEnabled = value; }
            public MinMaxGradient color { get => s.m_colorOverLifetime; set => s.m_colorOverLifetime = value; }
        }

        // Module state (copied by Instantiate like a prefab's settings).
        ParticleSystemSimulationSpace m_simulationSpace;
        Transform m_customSpace;
        bool m_emissionEnabled = true;
        bool m_colorEnabled;
        MinMaxGradient m_colorOverLifetime = Color.white;

        [NonSerialized] bool playing;
        [NonSerialized] List<Particle> particles;
        List<Particle> Parts => particles ??= new List<Particle>();

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public int particleCount => particles?.Count ?? 0;

        // As in Unity, Play acts on the child systems too.
        public void Play() => ForAll(p => p.playing = true);

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, particleCount);
            for (int i = 0; i < n; i++) particles[i] = this.particles[i];
            return n;
        }
        public void SetParticles(Particle[] particles, int size)
        {
            Parts.Clear();
            for (int i = 0; i < size && i < particles.Length; i++) Parts.Add(particles[i]);
        }

        void ForAll(Action<ParticleSystem> act)
        {
            act(this);
            if (gameObject != null) foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) act(p);
        }
    }
}

namespace UnityEngine.Pool
{
    /// <summary>
    /// A real small pool. Get takes an inactive element (or makes one with createFunc) and calls actionOnGet;
    /// Release calls actionOnRelease and keeps the element for reuse, or calls actionOnDestroy when maxSize are kept
    /// already; with collectionCheck, releasing an element that is already in the pool throws. Clear destroys the
    /// kept elements.
    /// </summary>
    public class ObjectPool<T> where T : class
    {
        readonly Stack<T> inactive;
        readonly Func<T> createFunc;
        readonly Action<T> actionOnGet, actionOnRelease, actionOnDestroy;
        readonly bool collectionCheck;
        readonly int maxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null) throw new ArgumentNullException(nameof(createFunc));
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            inactive = new Stack<T>(defaultCapacity);
            this.createFunc = createFunc;
            this.actionOnGet = actionOnGet;
            this.actionOnRelease = actionOnRelease;
            this.actionOnDestroy = actionOnDestroy;
            this.collectionCheck = collectionCheck;
            this.maxSize = maxSize;
        }

        public int CountAll { get; private set; }

        public T Get()
        {
            T element;
            if (inactive.Count == 0) { element = createFunc(); CountAll++; }
            else element = inactive.Pop();
            actionOnGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            if (collectionCheck && inactive.Count > 0 && inactive.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            actionOnRelease?.Invoke(element);
            if (inactive.Count < maxSize) inactive.Push(element);
            else { CountAll--; actionOnDestroy?.Invoke(element); }
        }

        public void Clear()
        {
            CountAll -= inactive.Count;
            if (actionOnDestroy != null) foreach (var e in inactive) actionOnDestroy(e);
            inactive.Clear();
        }
    }
}
