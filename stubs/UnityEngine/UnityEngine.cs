// Stand-in for the Unity engine (UnityEngine.dll), which can't be had here. It holds only the
// members that the plug-in and the host's part call. It keeps the live objects and runs their
// Awake, Start, Update, OnDisable and OnDestroy as the engine does; it draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
    public enum HideFlags
    {
        DontUnloadUnusedAsset = 32,
    }

    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        private bool _destroyed;

        public Object()
        {
            Live.Add(this);
        }

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        /// <summary>
        /// Copies the GameObject with its components and children. Value and string fields are
        /// copied; other fields stay as the new component makes them.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // The rotation argument is ignored here, though Unity sets it on the copy; private
            // value fields are copied too, which Unity does only for serialized fields.
            GameObject copy = Copy(original, null);
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            return copy;
        }

        private static GameObject Copy(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name);
            copy.transform.parent = parent;
            copy.transform.position = original.transform.position;
            foreach (Component source in original.components.Skip(1))
            {
                copy.AddComponent(source.GetType(), source);
            }

            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, copy.transform);
            }

            return copy;
        }

        public static void Destroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }

            // Destruction is immediate here, with OnDisable and OnDestroy sent before Destroy
            // returns, whereas Unity destroys the object at the end of the current frame.
            obj._destroyed = true;
            Live.Remove(obj);
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    Destroy(child.gameObject);
                }

                for (int i = go.components.Count - 1; i >= 0; i--)
                {
                    Destroy(go.components[i]);
                }
            }
            else if (obj is Component component)
            {
                if (component is Behaviour behaviour && behaviour.enabled)
                {
                    Engine.Send(component, "OnDisable");
                }

                Engine.Send(component, "OnDestroy");
                component.gameObject.components.Remove(component);
            }
        }

        /// <summary>
        /// As in the engine, a destroyed object equals null.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a._destroyed;
            bool bNull = ReferenceEquals(b, null) || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T), null);

        internal Component AddComponent(Type type, Component source)
        {
            Component component = (Component)Activator.CreateInstance(type);
            for (Type t = type; source != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.FieldType.IsValueType || field.FieldType == typeof(string))
                    {
                        field.SetValue(component, field.GetValue(source));
                    }
                }
            }

            component.gameObject = this;
            components.Add(component);
            Engine.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive) where T : Component =>
            GetComponent<T>() ?? transform.children
                .Select(child => child.gameObject.GetComponentInChildren<T>(includeInactive))
                .FirstOrDefault(found => found != null);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive) where T : Component =>
            gameObject.GetComponentInChildren<T>(includeInactive);
    }

    public sealed class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position { get; set; }

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                _parent?.children.Add(this);
            }
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Changing enabled here sends no OnEnable or OnDisable, as Unity does.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion
    {
        /// <summary>
        /// identity is the all-zero default here, unlike Unity's (0, 0, 0, 1).
        /// </summary>
        public static Quaternion identity => default(Quaternion);
    }

    public static class Random
    {
        private static readonly System.Random Rng = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => Rng.Next(minInclusive, maxExclusive);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    /// <summary>
    /// The engine's running part: the host calls Step once a frame.
    /// </summary>
    public static class Engine
    {
        private static readonly HashSet<MonoBehaviour> Started = new HashSet<MonoBehaviour>();

        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            foreach (MonoBehaviour behaviour in Resources.FindObjectsOfTypeAll<MonoBehaviour>())
            {
                if (behaviour == null || !behaviour.enabled)
                {
                    continue;
                }

                if (Started.Add(behaviour))
                {
                    Send(behaviour, "Start");
                }

                Send(behaviour, "Update");
            }
        }

        /// <summary>
        /// The engine's messages are private methods, found by name.
        /// </summary>
        internal static void Send(Component component, string message)
        {
            MethodInfo method = component.GetType().GetMethod(
                message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            method?.Invoke(component, null);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction _calls;

        public void AddListener(UnityAction call) => _calls += call;

        public void Invoke() => _calls?.Invoke();
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        /// <summary>
        /// The assets that the game registered, by key.
        /// </summary>
        public static readonly Dictionary<object, Object> Assets = new Dictionary<object, Object>();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            // An unknown key throws here at the call, whereas in Addressables the returned handle
            // fails and carries an InvalidKeyException instead.
            if (!Assets.TryGetValue(key, out Object asset))
            {
                throw new KeyNotFoundException($"No asset is registered under the key '{key}'.");
            }

            return new AsyncOperationHandle<T>((T)(object)asset);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<T>
    {
        private readonly T _result;

        public AsyncOperationHandle(T result)
        {
            _result = result;
        }

        public T WaitForCompletion() => _result;
    }
}
