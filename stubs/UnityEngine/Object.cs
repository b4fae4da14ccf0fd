// Stand-in for the Unity engine, not Unity itself: the object model (Object, GameObject, components,
// transforms) and the frame loop that calls the scripts' OnEnable, Start and Update, with only the
// members that src/ and stubs/Host use.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        internal Object Clone()
        {
            return (Object)MemberwiseClone();
        }

        /// <summary>
        /// Only a GameObject can be copied here: any other Object fails the cast with an
        /// InvalidCastException, while Unity also instantiates components and assets. The copy
        /// keeps the original's name, where Unity appends "(Clone)".
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)(Object)((GameObject)(Object)original).CopyTree(new Dictionary<Object, Object>(), null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, position, rotation, null);
        }

        /// <summary>
        /// The rotation argument is ignored, since transforms here have no rotation, while Unity
        /// applies it.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            GameObject copy = (GameObject)(Object)Instantiate(original);
            copy.transform.SetParent(parent);
            copy.transform.position = position;
            return (T)(Object)copy;
        }

        // The scripts destroy only GameObjects. As in Unity, the object stays until the frame ends
        // (or, between frames, until the next one starts), then leaves its parent and the scene.
        public static void Destroy(Object obj)
        {
            Engine.doomed.Add((GameObject)obj);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Engine.objects)
            {
                T found = go.activeInHierarchy ? go.GetComponent<T>() : null;
                if (!(found is null))
                {
                    return found;
                }
            }
            return null;
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        // Prefabs are kept out of the scene: they and their children get no calls.
        internal bool inScene = true;
        bool active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform))
                {
                    AddComponent(type);
                }
            }
            Engine.objects.Add(this);
        }

        public Transform transform { get; private set; }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return !destroyed && active && (transform.parent is null ? inScene : transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Deactivating calls nothing, where Unity calls OnDisable; activating calls OnEnable and,
        /// for a behaviour not yet started, Start at once inside this call, while Unity defers
        /// Start until just before that behaviour's first Update.
        /// </summary>
        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (!was && activeInHierarchy)
            {
                Engine.Enable(this);
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            return Attach((Component)Activator.CreateInstance(type));
        }

        /// <summary>
        /// Attaching calls neither Awake nor OnEnable: a new behaviour first runs when the next
        /// Frame starts it or when Engine.Enable reaches it. Unity calls Awake and, on an active
        /// object, OnEnable from within AddComponent.
        /// </summary>
        Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour behaviour)
            {
                behaviour.started = false;
                Engine.behaviours.Add(behaviour);
            }
            return c;
        }

        internal void Drop()
        {
            destroyed = true;
            Engine.objects.Remove(this);
            foreach (Component c in components)
            {
                c.destroyed = true;
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.Drop();
            }
        }

        // Copies this object with its children and components; fields of the copied components that
        // point into the original's hierarchy are pointed into the copy once the whole tree exists.
        internal GameObject CopyTree(Dictionary<Object, Object> map, Transform parent)
        {
            GameObject copy = new GameObject(name, transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.active = active;
            copy.transform.SetParent(parent);
            copy.transform.localPosition = transform.localPosition;
            if (transform is RectTransform rect)
            {
                ((RectTransform)copy.transform).sizeDelta = rect.sizeDelta;
            }
            map[this] = copy;
            map[transform] = copy.transform;
            foreach (Component c in components)
            {
                if (c != transform)
                {
                    // MemberwiseClone copies fields shallowly, so a list or array held by a
                    // component is shared between the original and the copy, while Unity copies
                    // serialized fields into new instances; only fields pointing at Objects of the
                    // copied tree are redirected, by Engine.Remap.
                    map[c] = copy.Attach((Component)c.Clone());
                }
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.CopyTree(map, copy.transform);
            }
            if (parent is null)
            {
                foreach (Object o in map.Values)
                {
                    if (o is Component c && !(c is Transform))
                    {
                        Engine.Remap(c, map);
                    }
                }
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            T found = gameObject.GetComponent<T>();
            for (int i = 0; found == null && i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                if (child.gameObject.activeSelf)
                {
                    found = child.GetComponentInChildren<T>();
                }
            }
            return found;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field rather than Unity's property: changing it calls neither OnEnable nor
        /// OnDisable and only decides whether Frame and Engine.Enable call the behaviour.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    public class Transform : Component
    {
        Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();

        // Relative to the parent; there is no rotation or scale.
        public Vector3 localPosition;

        public Vector3 position
        {
            get { return parentTransform is null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform is null ? value : value - parentTransform.position; }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        // Keeps the world position, as Unity does by default.
        public void SetParent(Transform newParent)
        {
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            position = world;
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    // The frame loop and the scene's bookkeeping, driven by stubs/Host.
    public static class Engine
    {
        internal static readonly HashSet<GameObject> objects = new HashSet<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<GameObject> doomed = new List<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, List<FieldInfo>> fields = new Dictionary<Type, List<FieldInfo>>();

        // Empties the scene before a new one is built.
        public static void Reset()
        {
            objects.Clear();
            behaviours.Clear();
            doomed.Clear();
            Input.Clear();
            Application.QuitRequested = false;
        }

        public static void MakePrefab(GameObject go)
        {
            go.inScene = false;
        }

        // One frame: Start for any behaviour not yet started, then Update on every active, enabled
        // one, in creation order; presses last one frame, and what was destroyed goes at its end.
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            DropDoomed();
            behaviours.RemoveAll(b => b.destroyed);
            MonoBehaviour[] now = behaviours.ToArray();
            foreach (MonoBehaviour b in now)
            {
                if (Runs(b) && !b.started)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in now)
            {
                if (Runs(b))
                {
                    Call(b, "Update");
                }
            }
            Input.Clear();
            DropDoomed();
        }

        static void DropDoomed()
        {
            foreach (GameObject go in doomed)
            {
                go.transform.SetParent(null);
                go.Drop();
            }
            doomed.Clear();
        }

        static bool Runs(MonoBehaviour b)
        {
            return b.enabled && b.gameObject.activeInHierarchy;
        }

        // What has just become active in the hierarchy gets OnEnable, and Start right after the first.
        internal static void Enable(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour b && b.enabled && go.activeInHierarchy)
                {
                    Call(b, "OnEnable");
                    if (!b.started)
                    {
                        b.started = true;
                        Call(b, "Start");
                    }
                }
            }
            for (int i = 0; i < go.transform.childCount; i++)
            {
                GameObject child = go.transform.GetChild(i).gameObject;
                if (child.activeInHierarchy)
                {
                    Enable(child);
                }
            }
        }

        static void Call(MonoBehaviour b, string name)
        {
            Type type = b.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo method))
            {
                method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                methods[(type, name)] = method;
            }
            method?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal static void Remap(Component c, Dictionary<Object, Object> map)
        {
            Type type = c.GetType();
            if (!fields.TryGetValue(type, out List<FieldInfo> list))
            {
                list = new List<FieldInfo>();
                for (Type t = type; t != typeof(Component); t = t.BaseType)
                {
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                }
                fields[type] = list;
            }
            foreach (FieldInfo field in list)
            {
                if (field.GetValue(c) is Object value && map.TryGetValue(value, out Object copy))
                {
                    field.SetValue(c, copy);
                }
            }
        }
    }
}
