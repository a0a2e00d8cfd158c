// Stand-in for UnityEngine's Object: the base of every engine object, with Unity's "a destroyed object equals null"
// rules, instance ids, Instantiate (clones) and Destroy (deferred to the end of the frame), plus HideFlags,
// ScriptableObject and RequireComponent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Only one required type can be given; Unity's attribute also has m_Type1 and m_Type2 and
        /// constructors that take two or three types.
        /// </summary>
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    public class Object
    {
        private static int s_lastInstanceId;
        private static readonly List<Object> s_live = new List<Object>();
        private static bool s_liveHasDead;

        private int m_InstanceID;
        private string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_DestroyPending;
        internal bool m_DontDestroyOnLoad;
        internal bool m_Dying;

        public Object()
        {
            Register(this);
        }

        public string name
        {
            get => EngineGetName();
            set => EngineSetName(value);
        }

        public HideFlags hideFlags { get; set; }

        internal virtual string EngineGetName() => m_Name;

        internal virtual void EngineSetName(string value) => m_Name = value ?? "";

        public int GetInstanceID() => m_InstanceID;

        public override int GetHashCode() => m_InstanceID;

        public override bool Equals(object other)
        {
            if (other is Object otherObject)
            {
                return this == otherObject;
            }

            // A destroyed object equals null, as in Unity.
            return other == null && m_Destroyed;
        }

        public override string ToString() => m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";

        public static implicit operator bool(Object exists) => !IsNullOrDestroyed(exists);

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNullOrDestroyed(x);
            bool yNull = IsNullOrDestroyed(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }

            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        internal static bool IsNullOrDestroyed(Object o) => o is null || o.m_Destroyed;

        // ---- registry ----

        private static void Register(Object o)
        {
            // Ids count up from 1 for every object, whereas Unity gives objects created at runtime
            // negative ids, so code that tests an id's sign behaves differently here.
            o.m_InstanceID = ++s_lastInstanceId;
            s_live.Add(o);
            if (o is MonoBehaviour behaviour)
            {
                EngineLoop.s_behaviours.Add(behaviour);
            }
            else if (o is Collider collider)
            {
                Physics.s_colliders.Add(collider);
            }
            else if (o is Camera camera)
            {
                Camera.s_cameras.Add(camera);
            }
        }

        /// <summary>Every object not yet destroyed, in creation order.</summary>
        internal static List<Object> LiveObjects()
        {
            if (s_liveHasDead)
            {
                s_live.RemoveAll(o => o.m_Destroyed);
                s_liveHasDead = false;
            }

            return s_live;
        }

        /// <summary>Marks the object destroyed; subclasses run their own tear-down first.</summary>
        internal virtual void EngineDestroy()
        {
            EngineMarkDestroyed();
        }

        internal void EngineMarkDestroyed()
        {
            m_Destroyed = true;
            m_DestroyPending = false;
            s_liveHasDead = true;
        }

        // ---- destruction ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNullOrDestroyed(obj))
            {
                return;
            }

            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        /// <summary>
        /// allowDestroyingAssets is ignored, so every object is destroyed; Unity refuses to destroy
        /// an asset and logs an error unless the argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNullOrDestroyed(obj))
            {
                return;
            }

            obj.EngineDestroy();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNullOrDestroyed(target))
            {
                return;
            }

            GameObject gameObject = target as GameObject ?? (target as Component)?.gameObject;
            if (gameObject is null)
            {
                target.m_DontDestroyOnLoad = true;
                return;
            }

            if (gameObject.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            }

            gameObject.m_DontDestroyOnLoad = true;
        }

        // ---- finding ----

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var result = new List<T>();
            foreach (Object o in LiveObjects())
            {
                if (o is T match && (includeInactive || IsInActiveScene(o)))
                {
                    result.Add(match);
                }
            }

            return result.ToArray();
        }

        private static bool IsInActiveScene(Object o)
        {
            return o switch
            {
                GameObject gameObject => gameObject.activeInHierarchy,
                Component component => component.gameObject is not null && component.gameObject.activeInHierarchy,
                _ => true
            };
        }

        // ---- cloning ----

        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Instantiate(original, (position, rotation));
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        /// <summary>A shallow copy registered as a new live object.</summary>
        internal Object EngineCloneShallow()
        {
            var clone = (Object)MemberwiseClone();
            clone.m_Destroyed = false;
            clone.m_DestroyPending = false;
            clone.m_DontDestroyOnLoad = false;
            clone.m_Dying = false;
            Register(clone);
            return clone;
        }

        /// <summary>Clones a non-GameObject object (an asset): fields copied, collections copied.</summary>
        internal virtual Object EngineCloneAsset()
        {
            Object clone = EngineCloneShallow();
            Cloner.CopyFields(clone, null);
            clone.m_Name = m_Name + "(Clone)";
            return clone;
        }
    }

    /// <summary>Unity's ScriptableObject: a data object with Awake/OnEnable/OnDisable/OnDestroy messages.</summary>
    public class ScriptableObject : Object
    {
        internal bool m_EnabledDelivered;

        internal void Start()
        {
            UnityMessages.Table messages = UnityMessages.For(GetType());
            UnityMessages.Invoke(this, messages.Awake);
            m_EnabledDelivered = true;
            UnityMessages.Invoke(this, messages.OnEnable);
        }

        internal override void EngineDestroy()
        {
            if (m_Destroyed || m_Dying)
            {
                return;
            }

            m_Dying = true;
            UnityMessages.Table messages = UnityMessages.For(GetType());
            if (m_EnabledDelivered)
            {
                m_EnabledDelivered = false;
                UnityMessages.Invoke(this, messages.OnDisable);
            }

            UnityMessages.Invoke(this, messages.OnDestroy);
            EngineMarkDestroyed();
        }

        internal override Object EngineCloneAsset()
        {
            var clone = (ScriptableObject)base.EngineCloneAsset();
            clone.m_EnabledDelivered = false;
            clone.Start();
            return clone;
        }
    }

    /// <summary>Finds and calls Unity messages (Awake, Update, ...) by reflection, per concrete type.</summary>
    internal static class UnityMessages
    {
        internal sealed class Table
        {
            public MethodInfo Awake;
            public MethodInfo OnEnable;
            public MethodInfo OnDisable;
            public MethodInfo Start;
            public MethodInfo Update;
            public MethodInfo LateUpdate;
            public MethodInfo OnDestroy;
        }

        private static readonly Dictionary<Type, Table> s_tables = new Dictionary<Type, Table>();

        internal static Table For(Type type)
        {
            if (!s_tables.TryGetValue(type, out Table table))
            {
                Type stopAt = typeof(MonoBehaviour).IsAssignableFrom(type) ? typeof(MonoBehaviour) : typeof(ScriptableObject);
                table = new Table
                {
                    Awake = Find(type, "Awake", stopAt),
                    OnEnable = Find(type, "OnEnable", stopAt),
                    OnDisable = Find(type, "OnDisable", stopAt),
                    Start = Find(type, "Start", stopAt),
                    Update = Find(type, "Update", stopAt),
                    LateUpdate = Find(type, "LateUpdate", stopAt),
                    OnDestroy = Find(type, "OnDestroy", stopAt)
                };
                s_tables[type] = table;
            }

            return table;
        }

        private static MethodInfo Find(Type type, string name, Type stopAt)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                       BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != stopAt && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (method != null && !method.IsGenericMethodDefinition)
                {
                    return method;
                }
            }

            return null;
        }

        /// <summary>Calls the message; an exception is logged (as Unity does) and does not escape.</summary>
        internal static object Invoke(Object target, MethodInfo method)
        {
            if (method == null)
            {
                return null;
            }

            try
            {
                return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
                return null;
            }
        }
    }

    /// <summary>Object.Instantiate's work: GameObject hierarchies, components and assets.</summary>
    internal static class Cloner
    {
        /// <summary>
        /// Values nested deeper than this are shared with the original rather than copied; Unity's
        /// serialiser copies down to depth 10.
        /// </summary>
        private const int MaxCopyDepth = 8;

        /// <summary>The clone's root stands at the given pose, or where the original stands when none is given.</summary>
        internal static Object Instantiate(Object original, (Vector3 Position, Quaternion Rotation)? pose)
        {
            if (Object.IsNullOrDestroyed(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceObject is null)
            {
                return original.EngineCloneAsset();
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(sourceObject, map);
            root.name = sourceObject.name + "(Clone)";

            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Value is Component component && component is not Transform)
                {
                    CopyFields(component, map);
                    component.EngineResetAfterClone();
                }
            }

            Transform source = sourceObject.transform;
            root.transform.SetPositionAndRotation(pose?.Position ?? source.position, pose?.Rotation ?? source.rotation);

            GameObject.RefreshTree(root);
            return original is GameObject ? root : map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform)
            {
                layer = source.layer,
                tag = source.tag,
                hideFlags = source.hideFlags
            };
            clone.m_ActiveSelf = source.m_ActiveSelf;
            clone.transform.CopyLocalFrom(source.transform);
            map[source] = clone;
            map[source.transform] = clone.transform;

            foreach (Component component in source.m_Components)
            {
                if (component is Transform)
                {
                    continue;
                }

                var componentClone = (Component)component.EngineCloneShallow();
                componentClone.m_GameObject = clone;
                clone.m_Components.Add(componentClone);
                map[component] = componentClone;
            }

            foreach (Transform child in source.transform.m_Children)
            {
                GameObject childClone = CloneTree(child.gameObject, map);
                childClone.transform.AttachRaw(clone.transform);
            }

            return clone;
        }

        /// <summary>
        /// After a shallow copy: references to objects of the cloned hierarchy are pointed at their clones, arrays,
        /// lists and [Serializable] classes of the game are copied (so the clone does not share them with the
        /// original), and delegates are cleared (Unity does not serialise them).
        /// </summary>
        internal static void CopyFields(object target, Dictionary<Object, Object> map)
        {
            CopyFields(target, target.GetType(), map, 0);
        }

        private static void CopyFields(object target, Type type, Dictionary<Object, Object> map, int depth)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                       BindingFlags.DeclaredOnly;
            // Every instance field is copied, private and [NonSerialized] ones included; Unity's
            // Instantiate copies only serialised fields, so in Unity the others start from their
            // initialisers in the clone.
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    if (field.FieldType.IsValueType && !IsCopiedStruct(field.FieldType))
                    {
                        continue;
                    }

                    object value = field.GetValue(target);
                    object copy = CopyValue(value, map, depth);
                    if (!ReferenceEquals(copy, value) || field.FieldType.IsValueType)
                    {
                        field.SetValue(target, copy);
                    }
                }
            }
        }

        private static bool IsCopiedStruct(Type type)
        {
            return type.IsValueType && !type.IsPrimitive && !type.IsEnum && !IsEngineOrSystem(type);
        }

        private static bool IsCopiedClass(Type type)
        {
            return !type.IsValueType && Attribute.IsDefined(type, typeof(SerializableAttribute), false) &&
                   !typeof(IEnumerable).IsAssignableFrom(type) &&
                   type.Namespace?.StartsWith("System", StringComparison.Ordinal) != true;
        }

        private static bool IsEngineOrSystem(Type type)
        {
            string ns = type.Namespace ?? "";
            return ns == "UnityEngine" || ns.StartsWith("System", StringComparison.Ordinal);
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                // A null field stays null here; Unity's serialiser gives a field of a
                // [Serializable] class type a new instance instead of null.
                case null:
                case string:
                    return value;
                case Object unityObject:
                    return map != null && map.TryGetValue(unityObject, out Object mapped) ? mapped : value;
                case Delegate:
                    return null;
            }

            if (depth >= MaxCopyDepth)
            {
                return value;
            }

            Type type = value.GetType();
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                if (!type.GetElementType()!.IsPrimitive)
                {
                    for (int i = 0; i < copy.Length; i++)
                    {
                        copy.SetValue(CopyValue(copy.GetValue(i), map, depth + 1), i);
                    }
                }

                return copy;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type, value);
                for (int i = 0; i < list.Count; i++)
                {
                    list[i] = CopyValue(list[i], map, depth + 1);
                }

                return list;
            }

            if (IsCopiedStruct(type))
            {
                CopyFields(value, type, map, depth + 1);
                return value;
            }

            if (IsCopiedClass(type))
            {
                object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic)!
                    .Invoke(value, null);
                CopyFields(copy, type, map, depth + 1);
                return copy;
            }

            // Anything else, such as a Dictionary or a HashSet, stays shared between original and
            // clone; Unity does not serialise these, so its clone never shares them.
            return value;
        }
    }
}
