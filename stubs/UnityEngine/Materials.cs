// Stand-in for UnityEngine's Shader, Material and MaterialPropertyBlock: shaders by name (a few built-in ones
// plus any the host creates), stable property ids, and materials/blocks that keep the values set on them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_propertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_builtIn = new Dictionary<string, Shader>();

        // The built-in shaders the code asks for, with their render queues.
        private static readonly Dictionary<string, int> s_builtInQueues = new Dictionary<string, int>
        {
            ["Sprites/Default"] = 3000,
            ["Hidden/Internal-Colored"] = 2000,
            ["UI/Default"] = 3000,
            ["Unlit/Color"] = 2000,
            ["Legacy Shaders/Particles/Alpha Blended"] = 3000
        };

        /// <summary>Not in Unity: lets the host create the game's own shaders (e.g. an asset bundle's).</summary>
        public Shader(string name) : this(name, 2000)
        {
        }

        private Shader(string name, int renderQueue)
        {
            this.name = name;
            this.renderQueue = renderQueue;
        }

        public int renderQueue { get; }

        /// <summary>A live shader of that name, else a built-in one, else null.</summary>
        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }

            foreach (Object o in LiveObjects())
            {
                if (o is Shader shader && shader.name == name)
                {
                    return shader;
                }
            }

            if (!s_builtInQueues.TryGetValue(name, out int queue))
            {
                return null;
            }

            if (!s_builtIn.TryGetValue(name, out Shader builtIn) || builtIn.m_Destroyed)
            {
                builtIn = new Shader(name, queue) { hideFlags = HideFlags.DontUnloadUnusedAsset };
                s_builtIn[name] = builtIn;
            }

            return builtIn;
        }

        /// <summary>The same id for the same name for the life of the process.</summary>
        public static int PropertyToID(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            lock (s_propertyIds)
            {
                if (!s_propertyIds.TryGetValue(name, out int id))
                {
                    id = s_propertyIds.Count + 1;
                    s_propertyIds[name] = id;
                }

                return id;
            }
        }
    }

    /// <summary>Property values keyed by Shader.PropertyToID, shared by Material and MaterialPropertyBlock.</summary>
    internal sealed class PropertyValues
    {
        internal readonly Dictionary<int, object> Values = new Dictionary<int, object>();

        public PropertyValues Copy()
        {
            var copy = new PropertyValues();
            foreach (KeyValuePair<int, object> pair in Values)
            {
                copy.Values[pair.Key] = pair.Value;
            }

            return copy;
        }

        public void Set(int id, object value) => Values[id] = value;

        public float GetFloat(int id)
        {
            Values.TryGetValue(id, out object value);
            return value switch
            {
                float f => f,
                _ => 0f
            };
        }

        public Color GetColor(int id, Color fallback)
        {
            if (!Values.TryGetValue(id, out object value))
            {
                return fallback;
            }

            return value switch
            {
                Color c => c,
                Vector4 v => new Color(v.x, v.y, v.z, v.w),
                _ => fallback
            };
        }
    }

    public class Material : Object
    {
        private static readonly int s_colorId = Shader.PropertyToID("_Color");

        private PropertyValues m_values = new PropertyValues();
        private int m_renderQueue = -1;

        public Material(Shader shader)
        {
            if (shader is null)
            {
                throw new ArgumentNullException(nameof(shader));
            }

            this.shader = shader;
        }

        public Shader shader { get; set; }

        /// <summary>The set queue, or the shader's own when none was set (Unity's -1).</summary>
        public int renderQueue
        {
            get => m_renderQueue >= 0 ? m_renderQueue : shader ? shader.renderQueue : 2000;
            set => m_renderQueue = value;
        }

        /// <summary>"_Color"; white until set (the usual shader default).</summary>
        public Color color
        {
            get => m_values.GetColor(s_colorId, Color.white);
            set => m_values.Set(s_colorId, value);
        }

        public void SetFloat(string name, float value) => m_values.Set(Shader.PropertyToID(name), value);

        public float GetFloat(string name) => m_values.GetFloat(Shader.PropertyToID(name));

        internal override Object EngineCloneAsset()
        {
            var clone = (Material)base.EngineCloneAsset();
            clone.m_values = m_values.Copy();
            return clone;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        private PropertyValues m_values = new PropertyValues();

        /// <summary>Not in Unity: a copy holding the same values (what a draw call keeps).</summary>
        public MaterialPropertyBlock Copy() => new MaterialPropertyBlock { m_values = m_values.Copy() };

        public void SetFloat(int nameID, float value) => m_values.Set(nameID, value);

        public void SetColor(int nameID, Color value) => m_values.Set(nameID, value);

        public float GetFloat(string name) => m_values.GetFloat(Shader.PropertyToID(name));

        public Color GetColor(string name) => m_values.GetColor(Shader.PropertyToID(name), default);
    }
}
