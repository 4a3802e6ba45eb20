// Stand-in for the game engine, not the engine: objects, game objects and components, with only the
// members that the scripts, the example and the tests call.
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        // A destroyed object equals null, as the scripts expect when they test pieces and robots.
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => EngineLoop.Copy(original, position, rotation);
        public static void Destroy(Object obj) => EngineLoop.Destroy(obj);

        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineLoop.SceneObjects().SelectMany(go => go.components.Cast<Object>().Prepend(go)).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isPrefab;
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(typeof(Transform));
            EngineLoop.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component
        {
            foreach (RequireComponent required in typeof(T).GetCustomAttributes<RequireComponent>(true))
                if (!components.Any(required.type.IsInstanceOfType)) Attach(required.type);
            return (T)Attach(typeof(T));
        }

        internal Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() =>
            transform.SelfAndDescendants().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();

        /// <summary>
        /// Matches by exact name only, with no path lookup; Unity's GameObject.Find also treats a
        /// name with slashes as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => EngineLoop.SceneObjects().FirstOrDefault(go => go.name == name);
        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, while Unity throws for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => EngineLoop.SceneObjects().Where(go => go.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public bool CompareTag(string tag) => gameObject.tag == tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>
        /// Returns nothing here, where Unity's StartCoroutine returns a Coroutine handle.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
    }

    public class ScriptableObject : Object
    {
    }

    public class Texture2D : Object
    {
    }
}
