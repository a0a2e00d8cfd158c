// Stand-in for Unity's player loop, Time and Debug (with Application's log). EngineLoop is not Unity API: it is
// the tick the host calls (BeginFrame, then RunBehaviours) in place of the engine's own frame loop.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Object> s_pendingDestroys = new List<Object>();
        private static readonly List<KeyValuePair<Object, float>> s_timedDestroys = new List<KeyValuePair<Object, float>>();

        /// <summary>Types whose Start/Update/LateUpdate the host calls itself (a type's subclasses too).</summary>
        public static readonly HashSet<Type> HostDriven = new HashSet<Type>();

        /// <summary>Starts a frame: Time advances by dt, Input moves to the new frame.</summary>
        public static void BeginFrame(float dt)
        {
            Time.s_deltaTime = dt;
            Time.s_time += dt;
            Time.s_frameCount++;
            Input.NextFrame();
        }

        /// <summary>
        /// Start (first time) and Update of every enabled MonoBehaviour on an active object whose type is not host
        /// driven, then due coroutines, then LateUpdate likewise, then WaitForEndOfFrame coroutines, then the
        /// destroys requested during the frame.
        /// </summary>
        public static void RunBehaviours()
        {
            MonoBehaviour[] behaviours = LiveBehaviours();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!IsRunnable(behaviour))
                {
                    continue;
                }

                UnityMessages.Table messages = UnityMessages.For(behaviour.GetType());
                if (!behaviour.m_Started)
                {
                    behaviour.m_Started = true;
                    if (UnityMessages.Invoke(behaviour, messages.Start) is System.Collections.IEnumerator routine &&
                        IsRunnable(behaviour))
                    {
                        behaviour.StartCoroutine(routine);
                    }

                    if (!IsRunnable(behaviour))
                    {
                        continue;
                    }
                }

                UnityMessages.Invoke(behaviour, messages.Update);
            }

            RunCoroutines(false);

            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (behaviour.m_Started && IsRunnable(behaviour))
                {
                    UnityMessages.Invoke(behaviour, UnityMessages.For(behaviour.GetType()).LateUpdate);
                }
            }

            RunCoroutines(true);
            ProcessDestroys();
        }

        /// <summary>Carries out the destroys requested so far (Object.Destroy defers them to the frame's end).</summary>
        public static void ProcessDestroys()
        {
            for (int i = s_timedDestroys.Count - 1; i >= 0; i--)
            {
                if (s_timedDestroys[i].Value <= Time.time)
                {
                    Object due = s_timedDestroys[i].Key;
                    s_timedDestroys.RemoveAt(i);
                    if (!due.m_Destroyed)
                    {
                        ScheduleDestroy(due, 0f);
                    }
                }
            }

            // OnDestroy may ask for more destroys; they are carried out in the same pass.
            for (int round = 0; round < 100 && s_pendingDestroys.Count > 0; round++)
            {
                Object[] batch = s_pendingDestroys.ToArray();
                s_pendingDestroys.Clear();
                foreach (Object o in batch)
                {
                    if (!o.m_Destroyed)
                    {
                        o.EngineDestroy();
                    }
                }
            }
        }

        /// <summary>
        /// Destroys every live GameObject whose root was not marked with Object.DontDestroyOnLoad (with OnDestroy),
        /// carries out pending destroys, forgets destroyed colliders and clears the Graphics log. With
        /// includeDontDestroyOnLoad the marked ones go too, as when the application quits.
        /// </summary>
        public static void DestroyAll(bool includeDontDestroyOnLoad = false)
        {
            ProcessDestroys();
            var roots = new List<GameObject>();
            foreach (Object o in Object.LiveObjects())
            {
                if (o is GameObject gameObject && gameObject.transform.m_Parent is null &&
                    (includeDontDestroyOnLoad || !gameObject.m_DontDestroyOnLoad))
                {
                    roots.Add(gameObject);
                }
            }

            foreach (GameObject root in roots)
            {
                root.EngineDestroy();
            }

            ProcessDestroys();
            s_timedDestroys.RemoveAll(pair => pair.Key.m_Destroyed);
            Object.LiveObjects();
            LiveBehaviours();
            Physics.LiveColliders();
            s_coroutines.RemoveAll(c => c.m_done);
            Graphics.ClearCalls();
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (delay > 0f)
            {
                s_timedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
                return;
            }

            if (!obj.m_DestroyPending)
            {
                obj.m_DestroyPending = true;
                s_pendingDestroys.Add(obj);
            }
        }

        private static MonoBehaviour[] LiveBehaviours()
        {
            s_behaviours.RemoveAll(b => b.m_Destroyed);
            return s_behaviours.ToArray();
        }

        private static bool IsRunnable(MonoBehaviour behaviour)
        {
            return !behaviour.m_Destroyed && behaviour.m_EnabledDelivered && !IsHostDriven(behaviour.GetType());
        }

        private static bool IsHostDriven(Type type)
        {
            if (HostDriven.Count == 0)
            {
                return false;
            }

            for (Type t = type; t != null; t = t.BaseType)
            {
                if (HostDriven.Contains(t))
                {
                    return true;
                }
            }

            return false;
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine coroutine in s_coroutines.ToArray())
            {
                if (coroutine.m_done)
                {
                    continue;
                }

                MonoBehaviour owner = coroutine.m_owner;
                if (owner.m_Destroyed || owner.m_GameObject is null || !owner.m_GameObject.activeInHierarchy)
                {
                    coroutine.Stop();
                    continue;
                }

                if (coroutine.IsDue(endOfFrame))
                {
                    coroutine.Step();
                }
            }

            s_coroutines.RemoveAll(c => c.m_done);
        }
    }

    public static class Time
    {
        internal static float s_time;
        internal static float s_deltaTime;
        internal static int s_frameCount;

        /// <summary>Seconds of game time at the start of this frame (the sum of the frames' dt).</summary>
        public static float time => s_time;

        public static float deltaTime => s_deltaTime;

        public static int frameCount => s_frameCount;
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Application
    {
        internal static void Log(LogType type, string condition)
        {
            string prefix = type switch
            {
                LogType.Warning => "[Unity Warning] ",
                LogType.Error => "[Unity Error] ",
                LogType.Assert => "[Unity Assert] ",
                LogType.Exception => "[Unity Exception] ",
                _ => "[Unity] "
            };
            System.Console.Error.WriteLine(prefix + condition);
        }
    }

    /// <summary>Unity's Debug log: writes to standard error.</summary>
    public static class Debug
    {
        public static void LogWarning(object message) => Application.Log(LogType.Warning, Text(message));

        public static void LogError(object message) => Application.Log(LogType.Error, Text(message));

        public static void LogException(Exception exception) =>
            Application.Log(LogType.Exception, exception.GetType().Name + ": " + exception.Message);

        public static void LogException(Exception exception, Object context) => LogException(exception);

        private static string Text(object message) => message?.ToString() ?? "Null";
    }
}
