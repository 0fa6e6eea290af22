// Stand-in for the Unity engine: Unity can't run here. It holds the members that the game's
// scripts and the example call, and does their work for real: objects, components, transforms,
// instantiation and destruction. EngineHost.cs runs the life cycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => $"{name} ({GetType().FullName})";
        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static void Destroy(Object obj, float t = 0f) => EngineHost.Destroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A child or its component marks the whole root hierarchy as kept here, whereas
            // Unity's DontDestroyOnLoad only works on root GameObjects and warns for others.
            if (go != null) go.transform.root.gameObject.keptOnLoad = true;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            // Unity also instantiates a Component by copying its GameObject and returning the
            // copy's matching component; here any non-GameObject throws.
            if (original is not GameObject go) throw new NotSupportedException("Only GameObjects are instantiated here.");
            return (T)(Object)Cloning.Clone(go, position, rotation);
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineHost.SceneObjects().SelectMany(go => go.components.Prepend<Object>(go)).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isAsset;
        internal bool keptOnLoad;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            EngineHost.objects.Add(this);
        }

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsAsset => transform.root.gameObject.isAsset;
        internal bool InScene => !destroyed && !IsAsset && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            activeSelfValue = value;
            EngineHost.ActiveChanged(this);
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            Attach(component);
            Cloning.FillSerialized(component);
            EngineHost.Added(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour) EngineHost.behaviours.Add(behaviour);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T found && !c.destroyed) return found;
            return default;
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(this, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, List<T> found)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components)
                if (c is T t && !c.destroyed) found.Add(t);
            foreach (Transform child in go.transform.children)
                Collect(child.gameObject, found);
        }

        public static GameObject Find(string name) => EngineHost.SceneObjects().FirstOrDefault(go => go.name == name);

        public static GameObject[] FindGameObjectsWithTag(string tag) => EngineHost.SceneObjects().Where(go => go.tag == tag).ToArray();
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        /// <summary>
        /// The setter only stores the flag here, whereas Unity calls OnEnable or OnDisable when
        /// enabled changes on an active object.
        /// </summary>
        public bool enabled { get => enabledValue; set => enabledValue = value; }
        public bool isActiveAndEnabled => enabledValue && !destroyed && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            EngineHost.coroutines.Add(coroutine);
            EngineHost.Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            EngineHost.coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineHost.coroutines.Where(c => c.owner == this).ToList())
                StopCoroutine(c);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            EngineHost.invocations.Add(new EngineHost.Invocation(this, methodName, EngineHost.time + time, repeatRate));

        public void CancelInvoke(string methodName) =>
            EngineHost.invocations.RemoveAll(i => i.owner == this && i.method == methodName);
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Transform root => parentTransform == null ? this : parentTransform.root;
        public Transform GetChild(int index) => children[index];

        // The world pose stays where it was, as Unity's parent setter does.
        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            // Only position and rotation are restored: localScale stays as it was, so the world
            // scale changes under a scaled parent, whereas Unity adjusts localScale to keep it.
            position = worldPosition;
            rotation = worldRotation;
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 scale = lossyScale;
            return new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
        }

        private static float Divide(float value, float by) => by == 0f ? 0f : value / by;

        // A child by name, or a path of names joined by '/'; inactive children are found too.
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }
    }

    // Unity's serialization, as far as Instantiate and loading need it.
    internal static class Cloning
    {
        // Copies the hierarchy with its components' field values; references into the copied
        // hierarchy point into the copy, arrays and lists are copied, other references are kept.
        internal static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            EngineHost.deferAwake++;
            GameObject clone;
            try
            {
                clone = CloneTree(original, null, map, pairs);
                clone.name = original.name + "(Clone)";
                foreach (var (from, to) in pairs)
                    CopyFields(from, to, map);
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            finally
            {
                EngineHost.deferAwake--;
            }
            EngineHost.AwakeTree(clone);
            return clone;
        }

        private static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(original.name)
            {
                tag = original.tag,
                layer = original.layer,
                activeSelfValue = original.activeSelfValue
            };
            map[original] = copy;
            map[original.transform] = copy.transform;
            if (parent != null) copy.transform.SetParent(parent);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components.Where(c => c is not Transform && !c.destroyed))
            {
                var twin = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(twin);
                if (component is Behaviour b) ((Behaviour)twin).enabledValue = b.enabledValue;
                map[component] = twin;
                pairs.Add((component, twin));
            }
            foreach (Transform child in original.transform.children)
                CloneTree(child.gameObject, copy.transform, map, pairs);
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo field in Fields(from.GetType()))
            {
                // Private fields without SerializeField are copied too here, whereas Unity's
                // Instantiate copies only serialized fields and leaves the others at their
                // defaults.
                if (field.IsNotSerialized) continue;
                field.SetValue(to, Map(field.GetValue(from), map));
            }
        }

        private static object Map(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(Map(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) listCopy.Add(Map(item, map));
                    return listCopy;
                default:
                    // Instances of [Serializable] classes are kept by reference here, so the
                    // original and the copy share them, whereas Unity gives the copy its own
                    // instances.
                    return value;
            }
        }

        // Loading gives a serialized field of array, List, string or [Serializable] class type
        // that is null an empty value.
        internal static void FillSerialized(Component component)
        {
            foreach (FieldInfo field in Fields(component.GetType()))
            {
                if (field.IsNotSerialized || field.GetValue(component) != null) continue;
                if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                Type type = field.FieldType;
                if (type.IsArray)
                    field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
                else if (type == typeof(string))
                    field.SetValue(component, "");
                else if ((type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                         || (type.IsSerializable && type.IsClass && !typeof(Object).IsAssignableFrom(type)
                             && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null))
                    field.SetValue(component, Activator.CreateInstance(type));
            }
        }

        // The instance fields of a component's own classes, below the engine's base classes.
        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }
    }
}
