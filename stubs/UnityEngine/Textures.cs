// Stand-in for UnityEngine's Texture, Texture2D (SetPixels checks the data's size; the pixels are not kept),
// Sprite (a rectangle of a texture) and Resources.FindObjectsOfTypeAll.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Textures here hold only their size and sampling settings; format, mipmaps and pixel data are
    /// not kept, so nothing can be read back from a texture as it can in Unity.
    /// </summary>
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        RG16 = 62,
        R8 = 63
    }

    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        /// <summary>Counts the uploads (Apply calls).</summary>
        public uint updateCount { get; internal set; }
    }

    public sealed class Texture2D : Texture
    {
        private readonly int m_width;
        private readonly int m_height;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false)
        {
        }

        /// <summary>
        /// textureFormat, mipChain and linear are accepted but ignored, whereas Unity records them,
        /// for example as the texture's format and mipmap count.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width <= 0 || height <= 0)
            {
                throw new UnityException("Failed to create texture because of invalid parameters.");
            }

            m_width = width;
            m_height = height;
        }

        public override int width
        {
            get => m_width;
            set => throw new UnityException("Texture2D size can't be changed by setting width; use Reinitialize.");
        }

        public override int height
        {
            get => m_height;
            set => throw new UnityException("Texture2D size can't be changed by setting height; use Reinitialize.");
        }

        public void SetPixels(Color[] colors) => SetPixels(colors, 0);

        /// <summary>
        /// miplevel is ignored, so the array must always match the full width x height, whereas
        /// Unity expects the smaller size of the chosen mip level.
        /// </summary>
        public void SetPixels(Color[] colors, int miplevel)
        {
            if (colors == null || colors.Length != m_width * m_height)
            {
                throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data provided.");
            }
        }

        public void Apply() => Apply(true, false);

        /// <summary>
        /// Both flags are ignored: nothing is uploaded and mipmaps are not rebuilt, unlike Unity.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
            updateCount++;
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        /// <summary>The sprite's rectangle on the texture, in pixels.</summary>
        public Rect rect { get; private set; }

        /// <summary>The pivot in pixels from the rectangle's lower-left corner.</summary>
        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; }

        /// <summary>Left, bottom, right, top borders in pixels (for sliced drawing).</summary>
        public Vector4 border { get; private set; }

        public SpriteMeshType meshType { get; private set; }

        public uint extrude { get; private set; }

        /// <summary>pivot is given relative to the rectangle (0..1) and kept in pixels.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default, bool generateFallbackPhysicsShape = false)
        {
            if (Object.IsNullOrDestroyed(texture))
            {
                Debug.LogError("Sprite.Create: the texture is null.");
                return null;
            }

            if (rect.x < 0f || rect.y < 0f || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError("Could not create sprite: the rectangle lies outside the texture.");
                return null;
            }

            if (pixelsPerUnit <= 0f)
            {
                Debug.LogError("Could not create sprite: pixelsPerUnit must be positive.");
                return null;
            }

            // generateFallbackPhysicsShape is ignored and no sprite mesh or physics shape is
            // built, though Unity builds both; meshType and extrude are only stored.
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                extrude = extrude,
                meshType = meshType,
                border = border
            };
        }
    }

    public static class Resources
    {
        /// <summary>Every object of type T not yet destroyed (scene objects, assets, hidden ones, inactive ones).</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var result = new List<T>();
            foreach (Object o in Object.LiveObjects())
            {
                if (o is T match)
                {
                    result.Add(match);
                }
            }

            return result.ToArray();
        }
    }
}
