// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour: components forward look-ups to their
// GameObject; Behaviour.enabled drives OnEnable/OnDisable; MonoBehaviour runs coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        /// <summary>
        /// The owner becomes whatever GameObject.s_constructing holds at construction. Unity
        /// instead refuses new on a MonoBehaviour and only attaches components through
        /// AddComponent.
        /// </summary>
        public Component()
        {
            m_GameObject = GameObject.s_constructing;
        }

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.transform;

        internal override string EngineGetName() => m_GameObject is null ? base.EngineGetName() : m_GameObject.name;

        internal override void EngineSetName(string value)
        {
            if (m_GameObject is null)
            {
                base.EngineSetName(value);
            }
            else
            {
                m_GameObject.name = value;
            }
        }

        public bool CompareTag(string tag) => m_GameObject is not null && m_GameObject.CompareTag(tag);

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);

        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) =>
            m_GameObject.GetComponentsInChildren(includeInactive, results);

        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);

        /// <summary>After a clone's fields were copied: engine state starts afresh.</summary>
        internal virtual void EngineResetAfterClone()
        {
        }

        /// <summary>Destroying one component: OnDisable/OnDestroy, then it leaves its GameObject.</summary>
        internal override void EngineDestroy()
        {
            if (m_Destroyed || m_Dying)
            {
                return;
            }

            if (this is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + name +
                               "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                m_DestroyPending = false;
                return;
            }

            m_Dying = true;
            if (this is MonoBehaviour behaviour)
            {
                behaviour.StopAllCoroutines();
                UnityMessages.Table messages = UnityMessages.For(GetType());
                if (behaviour.m_EnabledDelivered)
                {
                    behaviour.m_EnabledDelivered = false;
                    UnityMessages.Invoke(this, messages.OnDisable);
                }

                if (behaviour.m_Awoken)
                {
                    UnityMessages.Invoke(this, messages.OnDestroy);
                }
            }

            m_GameObject?.m_Components.Remove(this);
            EngineMarkDestroyed();
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }

                m_Enabled = value;
                if (this is MonoBehaviour behaviour)
                {
                    GameObject.RefreshBehaviour(behaviour);
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && m_GameObject is not null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_EnabledDelivered;
        internal List<Coroutine> m_Coroutines = new List<Coroutine>();

        /// <summary>
        /// Only the IEnumerator overload exists here; Unity also starts a coroutine from a method
        /// name given as a string.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }

            if (m_GameObject is null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }

            var coroutine = new Coroutine(this, routine);
            m_Coroutines.Add(coroutine);
            EngineLoop.s_coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null)
            {
                return;
            }

            if (routine.m_owner != this)
            {
                return;
            }

            routine.Stop();
        }

        public void StopAllCoroutines()
        {
            if (m_Coroutines.Count == 0)
            {
                return;
            }

            foreach (Coroutine coroutine in m_Coroutines.ToArray())
            {
                coroutine.Stop();
            }

            m_Coroutines.Clear();
        }

        internal override void EngineResetAfterClone()
        {
            m_Awoken = false;
            m_Started = false;
            m_EnabledDelivered = false;
            m_Coroutines = new List<Coroutine>();
        }
    }

    public class YieldInstruction
    {
    }

    /// <summary>Suspends a coroutine for the given number of seconds of Time.time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// A running coroutine. Yield values: null (or anything unknown) = next frame; WaitForSeconds = until Time.time
    /// passed; WaitForEndOfFrame = after LateUpdate; a Coroutine = until it finished; an IEnumerator = run nested
    /// until it ends.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            Coroutine
        }

        internal readonly MonoBehaviour m_owner;
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal WaitKind m_waitKind;
        internal int m_waitFrame;
        internal float m_resumeTime;
        internal Coroutine m_waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        internal void Stop()
        {
            m_done = true;
            m_stack.Clear();
            m_owner.m_Coroutines.Remove(this);
        }

        internal bool IsDue(bool endOfFrame)
        {
            if (m_done)
            {
                return false;
            }

            switch (m_waitKind)
            {
                case WaitKind.EndOfFrame:
                    return endOfFrame;
                case WaitKind.Coroutine:
                    return !endOfFrame && (m_waitFor == null || m_waitFor.m_done);
                case WaitKind.Seconds:
                    return !endOfFrame && Time.frameCount > m_waitFrame && Time.time >= m_resumeTime;
                default:
                    return !endOfFrame && Time.frameCount > m_waitFrame;
            }
        }

        /// <summary>Runs the coroutine up to its next yield.</summary>
        internal void Step()
        {
            while (!m_done && m_stack.Count > 0)
            {
                IEnumerator top = m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, m_owner);
                    Stop();
                    return;
                }

                if (m_done)
                {
                    return;
                }

                if (!moved)
                {
                    m_stack.Pop();
                    continue;
                }

                object yielded = top.Current;
                m_waitFrame = Time.frameCount;
                m_waitFor = null;
                switch (yielded)
                {
                    case WaitForSeconds wait:
                        m_waitKind = WaitKind.Seconds;
                        m_resumeTime = Time.time + wait.m_Seconds;
                        return;
                    case WaitForEndOfFrame:
                        m_waitKind = WaitKind.EndOfFrame;
                        return;
                    case Coroutine other:
                        m_waitKind = WaitKind.Coroutine;
                        m_waitFor = other;
                        return;
                    case IEnumerator nested:
                        m_stack.Push(nested);
                        continue;
                    default:
                        m_waitKind = WaitKind.NextFrame;
                        return;
                }
            }

            if (!m_done)
            {
                Stop();
            }
        }
    }
}
