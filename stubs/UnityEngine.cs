// Stand-in for the Unity engine: objects, components, transforms and particle systems, only the
// members that the plug-in, the example and the tests call. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; } = "";

        /// <summary>Copies the object with its components and children, named "name(Clone)".</summary>
        public static GameObject Instantiate(GameObject original) => original.Copy(original.name + "(Clone)");

        /// <summary>Calls OnDestroy on the object's components, as the engine does.</summary>
        public static void Destroy(Object obj)
        {
            // OnDestroy runs at once here and the object stays in use. Unity destroys the object
            // after the current frame, and destroys its children along with it.
            if (obj is GameObject gameObject)
            {
                gameObject.m_components.ForEach(component => component.SendMessage("OnDestroy"));
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new Transform(this);
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }

        /// <summary>Adds the component and calls its Awake, as the engine does.</summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true)!;
            component.gameObject = this;
            m_components.Add(component);
            component.SendMessage("Awake");
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T? GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            m_components.OfType<T>().Concat(transform.m_children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

        internal GameObject Copy(string copyName)
        {
            var copy = new GameObject(copyName);
            copy.transform.position = transform.position;
            copy.transform.localScale = transform.localScale;
            foreach (var component in m_components)
            {
                // MemberwiseClone is shallow, so a reference field such as an Aoe's
                // m_initiateEffect ends up shared between the prefab and its copy. Awake is not
                // called on the copy either. Unity's Instantiate gives serialized fields their own
                // copies and does call Awake.
                var clone = component.Clone();
                clone.gameObject = copy;
                copy.m_components.Add(clone);
            }

            foreach (var child in transform.m_children)
            {
                child.gameObject.Copy(child.gameObject.name).transform.SetParent(copy.transform);
            }

            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;

        public Transform transform => gameObject.transform;

        public T? GetComponent<T>() => gameObject.GetComponent<T>();

        internal Component Clone() => (Component)MemberwiseClone();

        internal void SendMessage(string methodName) =>
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class MonoBehaviour : Component
    {
    }

    /// <summary>Position follows the parent; rotation is left out.</summary>
    public sealed class Transform
    {
        internal readonly List<Transform> m_children = new();

        internal Transform(GameObject gameObject) => this.gameObject = gameObject;

        public GameObject gameObject { get; }

        public Transform? parent { get; private set; }

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = new(1f, 1f, 1f);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        /// <summary>Keeps the world position, as the engine does by default.</summary>
        public void SetParent(Transform? newParent)
        {
            var worldPosition = position;
            parent?.m_children.Remove(this);
            parent = newParent;
            newParent?.m_children.Add(this);
            position = worldPosition;
        }
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    }

    public record struct Color(float r, float g, float b, float a);

    public enum ParticleSystemGradientMode
    {
        Color,
        Gradient,
    }

    /// <summary>The particle array is replaced, never written in place, so copies stay apart.</summary>
    public sealed class ParticleSystem : Component
    {
        private MinMaxGradient m_startColor = new(new Color(1f, 1f, 1f, 1f));
        private const int MaxParticles = 1000;
        private Particle[] m_particles = Array.Empty<Particle>();

        public MainModule main => new(this);

        /// <summary>Adds live particles with the current start colour.</summary>
        public void Emit(int count) =>
            m_particles = m_particles.Concat(Enumerable.Repeat(new Particle { startColor = m_startColor.color }, count)).Take(MaxParticles).ToArray();

        public int GetParticles(Particle[] particles)
        {
            int count = Math.Min(particles.Length, m_particles.Length);
            Array.Copy(m_particles, particles, count);
            return count;
        }

        public void SetParticles(Particle[] particles, int size) => m_particles = particles.Take(size).ToArray();

        public struct MainModule
        {
            private readonly ParticleSystem m_system;

            internal MainModule(ParticleSystem system) => m_system = system;

            public MinMaxGradient startColor
            {
                get => m_system.m_startColor;
                set => m_system.m_startColor = value;
            }

            /// <summary>
            /// maxParticles is fixed at 1000 here. Unity also defaults to 1000 but lets the value
            /// be changed.
            /// </summary>
            public int maxParticles => MaxParticles;
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color;

            public MinMaxGradient(Color color)
            {
                mode = ParticleSystemGradientMode.Color;
                this.color = color;
            }
        }

        public struct Particle
        {
            public Color startColor;
        }
    }
}
