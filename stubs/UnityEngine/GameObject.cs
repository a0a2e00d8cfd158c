// Stand-in for UnityEngine's GameObject: a named object holding a Transform and components, with active state
// (activeSelf/activeInHierarchy driving Awake/OnEnable/OnDisable), layer, tag and component look-ups.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [ThreadStatic]
        internal static GameObject s_constructing;

        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        private string m_Tag = "Untagged";
        private int m_Layer;

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components)
            : this(name, components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            if (components == null)
            {
                return;
            }

            foreach (Type componentType in components)
            {
                if (componentType != typeof(Transform) && componentType != typeof(RectTransform))
                {
                    AddComponent(componentType);
                }
            }
        }

        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            m_Components.Add(Constructing<Transform>(() => rectTransform ? new RectTransform() : new Transform()));
        }

        public Transform transform => (Transform)m_Components[0];

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf || m_Destroyed)
                {
                    return false;
                }

                Transform parent = transform.m_Parent;
                return parent is null || parent.gameObject.activeInHierarchy;
            }
        }

        public int layer
        {
            get => m_Layer;
            set
            {
                if (value < 0 || value > 31)
                {
                    Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                    return;
                }

                m_Layer = value;
            }
        }

        public string tag
        {
            get => m_Tag;
            // Any non-empty string is stored as the tag in this stub, while Unity rejects a tag
            // that is not defined in the project's tag list.
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        /// <summary>
        /// This stub does a plain string comparison, so a tag that was never defined just gives
        /// false, while Unity reports an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
            {
                return;
            }

            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            if (wasActive != activeInHierarchy)
            {
                RefreshTree(this);
            }
        }

        // ---- adding components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }

            if (componentType.IsAbstract || componentType.IsInterface)
            {
                Debug.LogError("Cannot add component of type '" + componentType.Name + "' because it is abstract.");
                return null;
            }

            if (componentType == typeof(RectTransform))
            {
                return transform is RectTransform existing ? existing : ConvertToRectTransform();
            }

            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                Debug.LogError("Can't add component 'Transform' to " + name + " because such a component is already added to the game object!");
                return null;
            }

            // This stub never checks DisallowMultipleComponent, so a second component of the same
            // type is always added, while Unity refuses to add one for types carrying that
            // attribute.
            AddRequiredComponents(componentType);

            Component component;
            try
            {
                component = Constructing(() => (Component)Activator.CreateInstance(componentType, true));
            }
            catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }

            component.m_GameObject = this;
            m_Components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                RefreshBehaviour(behaviour);
            }

            return component;
        }

        private void AddRequiredComponents(Type componentType)
        {
            foreach (RequireComponent requirement in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // This stub reads only the first type of each RequireComponent, while Unity also
                // adds the second and third types the attribute can name.
                Type required = requirement.m_Type0;
                if (required != null && GetComponent(required) == null)
                {
                    AddComponent(required);
                }
            }
        }

        private RectTransform ConvertToRectTransform()
        {
            Transform old = transform;
            RectTransform replacement = Constructing(() => new RectTransform());
            replacement.TakeOver(old);
            m_Components[0] = replacement;
            old.EngineMarkDestroyed();
            return replacement;
        }

        /// <summary>Runs create with this object as s_constructing, so a component's constructor finds its GameObject.</summary>
        private T Constructing<T>(Func<T> create)
        {
            GameObject previous = s_constructing;
            s_constructing = this;
            try
            {
                return create();
            }
            finally
            {
                s_constructing = previous;
            }
        }

        // ---- getting components ----

        public T GetComponent<T>()
        {
            foreach (Component component in m_Components)
            {
                if (component is T match)
                {
                    return match;
                }
            }

            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in m_Components)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }

            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            GetComponents(result);
            return result.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component component in m_Components)
            {
                if (component is T match)
                {
                    results.Add(match);
                }
            }
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                T own = GetComponent<T>();
                if (own != null)
                {
                    return own;
                }
            }

            foreach (Transform child in transform.m_Children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }

            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var results = new List<T>();
            GetComponentsInChildren(includeInactive, results);
            return results.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(includeInactive, results);
        }

        private void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (includeInactive || activeInHierarchy)
            {
                foreach (Component component in m_Components)
                {
                    if (component is T match)
                    {
                        results.Add(match);
                    }
                }
            }

            foreach (Transform child in transform.m_Children)
            {
                child.gameObject.CollectInChildren(includeInactive, results);
            }
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform current = transform; current is not null; current = current.m_Parent)
            {
                GameObject owner = current.gameObject;
                if (includeInactive || owner.activeInHierarchy)
                {
                    T found = owner.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return default;
        }

        // ---- life cycle ----

        /// <summary>
        /// Brings every behaviour under root in line with its object's activeInHierarchy: Awake on first activation,
        /// OnEnable/OnDisable on changes; deactivated objects' coroutines stop.
        /// </summary>
        internal static void RefreshTree(GameObject root)
        {
            if (root.m_Destroyed)
            {
                return;
            }

            bool active = root.activeInHierarchy;
            foreach (Component component in root.m_Components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    RefreshBehaviour(behaviour, active);
                    if (!active)
                    {
                        behaviour.StopAllCoroutines();
                    }
                }
            }

            foreach (Transform child in root.transform.m_Children.ToArray())
            {
                RefreshTree(child.gameObject);
            }
        }

        internal static void RefreshBehaviour(MonoBehaviour behaviour)
        {
            GameObject owner = behaviour.m_GameObject;
            RefreshBehaviour(behaviour, owner is not null && owner.activeInHierarchy);
        }

        private static void RefreshBehaviour(MonoBehaviour behaviour, bool objectActive)
        {
            if (behaviour.m_Destroyed || behaviour.m_GameObject is null)
            {
                return;
            }

            UnityMessages.Table messages = UnityMessages.For(behaviour.GetType());
            if (objectActive && !behaviour.m_Awoken)
            {
                behaviour.m_Awoken = true;
                UnityMessages.Invoke(behaviour, messages.Awake);
                if (behaviour.m_Destroyed)
                {
                    return;
                }

                objectActive = behaviour.m_GameObject.activeInHierarchy;
            }

            bool wanted = objectActive && behaviour.m_Enabled && behaviour.m_Awoken;
            if (wanted && !behaviour.m_EnabledDelivered)
            {
                behaviour.m_EnabledDelivered = true;
                UnityMessages.Invoke(behaviour, messages.OnEnable);
            }
            else if (!wanted && behaviour.m_EnabledDelivered)
            {
                behaviour.m_EnabledDelivered = false;
                UnityMessages.Invoke(behaviour, messages.OnDisable);
            }
        }

        /// <summary>Destroys the object, its components and its children (OnDisable, then OnDestroy).</summary>
        internal override void EngineDestroy()
        {
            if (m_Destroyed || m_Dying)
            {
                return;
            }

            m_Dying = true;
            var subtree = new List<GameObject>();
            CollectSubtree(this, subtree);
            foreach (GameObject gameObject in subtree)
            {
                foreach (Component component in gameObject.m_Components.ToArray())
                {
                    if (component is MonoBehaviour behaviour)
                    {
                        behaviour.StopAllCoroutines();
                        if (behaviour.m_EnabledDelivered && !behaviour.m_Destroyed)
                        {
                            behaviour.m_EnabledDelivered = false;
                            UnityMessages.Invoke(behaviour, UnityMessages.For(behaviour.GetType()).OnDisable);
                        }
                    }
                }
            }

            foreach (GameObject gameObject in subtree)
            {
                foreach (Component component in gameObject.m_Components.ToArray())
                {
                    if (component.m_Destroyed || component.m_Dying)
                    {
                        continue;
                    }

                    component.m_Dying = true;
                    if (component is MonoBehaviour behaviour && behaviour.m_Awoken)
                    {
                        UnityMessages.Invoke(behaviour, UnityMessages.For(behaviour.GetType()).OnDestroy);
                    }

                    component.EngineMarkDestroyed();
                }
            }

            transform.DetachRaw();
            foreach (GameObject gameObject in subtree)
            {
                gameObject.EngineMarkDestroyed();
            }
        }

        private static void CollectSubtree(GameObject root, List<GameObject> into)
        {
            into.Add(root);
            foreach (Transform child in root.transform.m_Children.ToArray())
            {
                CollectSubtree(child.gameObject, into);
            }
        }
    }
}
