// Stand-in for UnityEngine's object model: Object, GameObject, Component, Transform, Behaviour and
// MonoBehaviour, with Unity's names and semantics for the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        internal bool destroyed;

        public static void Destroy(Object obj)
        {
            if (obj) Engine.destroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            GameObject root = go.transform.root.gameObject;
            root.scene.roots.Remove(root);
            root.scene = Engine.dontDestroyScene;
            root.scene.roots.Add(root);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, null, map);
            foreach (var pair in map.Where(p => p.Key is Component).ToList())
                CopyFields((Component)pair.Key, (Component)pair.Value, map);
            copy.name = source.name + "(Clone)";
            copy.transform.localPosition = position;
            copy.transform.rotation = rotation;
            copy.scene = SceneManager.GetActiveScene();
            copy.scene.roots.Add(copy);
            if (!Engine.building) Engine.AwakeTree(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, null);
            copy.tag = source.tag;
            copy.activeSelf = source.activeSelf;
            copy.components.Clear();
            foreach (Component c in source.components)
            {
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.gameObject = copy;
                copy.components.Add(clone);
                if (clone is Transform t) copy.transform = t;
                map[c] = clone;
            }
            map[source] = copy;
            if (parent != null) copy.transform.SetParent(parent, false);
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, copy.transform, map);
            return copy;
        }

        // Copies what Unity serializes (public or [SerializeField] fields), pointing references that
        // lie inside the cloned hierarchy at their clones.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from))
                f.SetValue(to, MapValue(f.GetValue(from), map));
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Component component)
        {
            for (Type t = component.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly)
                        yield return f;
        }

        internal static object MapValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array a:
                    Array array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(MapValue(a.GetValue(i), map), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(MapValue(item, map));
                    return copy;
                case Events.UnityEventBase e:
                    return e.CloneWith(map);
                // Other values are returned as they are, so a field holding a [Serializable] class
                // or a public Dictionary ends up shared by the original and the clone. Unity
                // deep-copies serializable classes instead, and leaves unserialized types such as
                // Dictionary at the clone's own initial value.
                default:
                    return value;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Engine.WorldObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (c is T found) return found;
            }
            return null;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene scene;
        public Transform transform { get; internal set; }
        public bool activeSelf { get; internal set; } = true;
        public string tag = "Untagged";
        public GameObject gameObject => this;

        public GameObject(string name) : this(name, SceneManager.GetActiveScene())
        {
        }

        internal GameObject(string name, Scene scene)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            this.scene = scene;
            scene?.roots.Add(this);
        }

        internal Scene rootScene => transform.root.gameObject.scene;

        internal bool inWorld => !destroyed && rootScene != null;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value && !Engine.building) Engine.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            InitializeSerialized(component);
            if (component is Transform t)
            {
                t.CopyPlace(transform);
                components[components.IndexOf(transform)] = t;
                transform = t;
            }
            else
            {
                components.Add(component);
            }
            if (inWorld && activeInHierarchy && !Engine.building) Engine.AwakeTree(this);
            return component;
        }

        // As Unity's serializer does, a serialized string, list or array field is never null.
        static void InitializeSerialized(Component component)
        {
            foreach (FieldInfo f in SerializedFields(component))
            {
                if (f.GetValue(component) != null) continue;
                Type type = f.FieldType;
                if (type == typeof(string)) f.SetValue(component, "");
                else if (type.IsArray) f.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(component, Activator.CreateInstance(type));
            }
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(this, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found)
        {
            if (!go.activeInHierarchy) return;
            found.AddRange(go.components.OfType<T>());
            foreach (Transform child in go.transform.children) Collect(child.gameObject, found);
        }

        /// <summary>
        /// Returns an empty array for a tag that was never defined, where Unity throws a
        /// UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.WorldObjects().Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        /// <summary>
        /// A plain field that is not combined with any parent's rotation. Unity's rotation is the
        /// world rotation, derived from the hierarchy.
        /// </summary>
        public Quaternion rotation = Quaternion.identity;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;

        /// <summary>
        /// worldPositionStays is ignored here, and localPosition, localScale and rotation are kept
        /// as they are. With true, Unity recomputes the local values so the world placement holds,
        /// and the parent setter, which passes true, has the same gap.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Scene scene = gameObject.rootScene;
            if (parentTransform == null) gameObject.scene?.roots.Remove(gameObject);
            else parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent == null)
            {
                gameObject.scene = scene;
                scene?.roots.Add(gameObject);
            }
            else
            {
                gameObject.scene = null;
                newParent.children.Add(this);
            }
        }

        /// <summary>
        /// Matches only a direct child by its exact name. Unity's Find also accepts a
        /// slash-separated path to deeper descendants.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal void CopyPlace(Transform old)
        {
            localPosition = old.localPosition;
            localScale = old.localScale;
            rotation = old.rotation;
            parentTransform = old.parentTransform;
            children.AddRange(old.children);
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
        }
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field, so changing it calls no OnEnable or OnDisable, as Unity's enabled
        /// property does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine);

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)method.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.stopped = true;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
