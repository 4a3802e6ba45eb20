// Stand-in for the game engine, not the engine: the host's part. It keeps the scene, copies prefabs,
// runs one frame at a time (Start, FixedUpdate, physics step, triggers, Update, coroutines, then the
// objects destroyed in the frame go) and sends the engine messages to the scripts by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int yieldedFrame;
            public double resumeAt;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static int frame;
        static double time;

        /// <summary>Empties the scene, the input and the clock, for a new run.</summary>
        public static void Clear()
        {
            objects.Clear();
            routines.Clear();
            destroyQueue.Clear();
            touching.Clear();
            frame = 0;
            time = 0;
            Input.Clear();
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        /// <summary>Takes an object and its children out of the scene: it only serves as a prefab.</summary>
        public static void MarkPrefab(GameObject root) => root.isPrefab = true;

        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(go => !go.transform.root.gameObject.isPrefab);

        public static void Frame()
        {
            frame++;
            time += Time.Step;
            List<MonoBehaviour> behaviours = SceneObjects().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            // FixedUpdate runs exactly once per frame here, with one physics step; Unity runs it
            // as many times, zero included, as fixed time steps fit into the frame's time.
            behaviours.ForEach(behaviour => Send(behaviour, "FixedUpdate"));
            foreach (Rigidbody body in SceneObjects().SelectMany(go => go.components.OfType<Rigidbody>()).ToList())
                body.Step(Time.Step);
            Triggers();
            behaviours.ForEach(behaviour => Send(behaviour, "Update"));
            ResumeRoutines();
            DestroyQueued();
            Input.EndFrame();
        }

        static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            if (!messages.TryGetValue((behaviour.GetType(), message), out MethodInfo method))
            {
                method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                messages[(behaviour.GetType(), message)] = method;
            }
            try
            {
                method?.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                // As in the engine, a script's exception is logged and the frame goes on.
                Debug.Log(e.InnerException);
            }
        }

        static void Triggers()
        {
            List<Collider> colliders = SceneObjects().SelectMany(go => go.components.OfType<Collider>())
                .Where(c => c.attachedRigidbody == null || c.attachedRigidbody.detectCollisions).ToList();
            List<Bounds> boxes = colliders.Select(c => c.worldBounds).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                    if ((colliders[i].isTrigger || colliders[j].isTrigger) && boxes[i].Intersects(boxes[j]))
                        now.Add((colliders[i], colliders[j]));
            foreach ((Collider a, Collider b) in now.Where(pair => !touching.Contains(pair)))
                SendPair(a, b, "OnTriggerEnter");
            foreach ((Collider a, Collider b) in touching.Where(pair => !now.Contains(pair) && pair.Item1 != null && pair.Item2 != null))
                SendPair(a, b, "OnTriggerExit");
            touching = now;
        }

        static void SendPair(Collider a, Collider b, string message)
        {
            foreach (MonoBehaviour behaviour in a.gameObject.components.OfType<MonoBehaviour>().ToList()) Send(behaviour, message, b);
            foreach (MonoBehaviour behaviour in b.gameObject.components.OfType<MonoBehaviour>().ToList()) Send(behaviour, message, a);
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var routine = new Routine { owner = owner, body = body };
            if (Advance(routine)) routines.Add(routine);
        }

        /// <summary>Runs a routine to its next yield; false once it has ended.</summary>
        static bool Advance(Routine routine)
        {
            if (!routine.body.MoveNext()) return false;
            routine.yieldedFrame = frame;
            routine.resumeAt = routine.body.Current is WaitForSeconds wait ? time + wait.seconds - 1e-6 : 0;
            return true;
        }

        static void ResumeRoutines()
        {
            foreach (Routine routine in routines.ToList())
            {
                if (routine.yieldedFrame == frame || time < routine.resumeAt) continue;
                bool running = false;
                try
                {
                    running = routine.owner != null && Advance(routine);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
                if (!running) routines.Remove(routine);
            }
        }

        internal static void Destroy(Object obj)
        {
            if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        static void DestroyQueued()
        {
            foreach (Object obj in destroyQueue)
            {
                obj.destroyed = true;
                if (obj is not GameObject gameObject) continue;
                gameObject.transform.Detach();
                foreach (Transform part in gameObject.transform.SelfAndDescendants().ToList())
                {
                    part.gameObject.destroyed = true;
                    part.gameObject.components.ForEach(component => component.destroyed = true);
                    objects.Remove(part.gameObject);
                }
            }
            destroyQueue.Clear();
        }

        /// <summary>
        /// Copies a prefab's hierarchy into the scene. Each component is a new instance whose serialized
        /// fields are copied; references into the copied hierarchy point at the copies.
        /// </summary>
        internal static GameObject Copy(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copies = new Dictionary<Object, Object>();
            GameObject root = CopyObject(original.transform, null, copies);
            foreach (KeyValuePair<Object, Object> pair in copies)
                if (pair.Key is Component source) CopyFields(source, (Component)pair.Value, copies);
            root.name = original.name + "(Clone)";
            root.transform.localPosition = position;
            root.transform.localRotation = rotation;
            return root;
        }

        static GameObject CopyObject(Transform source, Transform parent, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(source.name) { tag = source.gameObject.tag };
            copy.transform.SetParent(parent, false);
            copies[source.gameObject] = copy;
            copies[source] = copy.transform;
            foreach (Component component in source.gameObject.components.Where(c => c is not Transform))
                copies[component] = copy.Attach(component.GetType());
            foreach (Transform child in source) CopyObject(child, copy.transform, copies);
            return copy;
        }

        static void CopyFields(Component source, Component copy, Dictionary<Object, Object> copies)
        {
            for (Type type = source.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsDefined(typeof(NonSerializedAttribute)))
                        field.SetValue(copy, Remap(field.GetValue(source), copies));
        }

        static object Remap(object value, Dictionary<Object, Object> copies)
        {
            if (value is Object reference) return copies.TryGetValue(reference, out Object copy) ? copy : value;
            // Only generic lists of engine objects get a new list here; arrays, other lists and
            // plain serializable class values stay shared with the prefab, while Unity's
            // Instantiate gives the clone its own copy of each.
            if (value is IList list && value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
            {
                var copyList = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copyList.Add(Remap(item, copies));
                return copyList;
            }
            return value;
        }
    }
}
