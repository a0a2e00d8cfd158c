// Stand-in for the game's Heightmap: a square terrain patch centred on its transform, with
// (m_width+1)^2 vertex heights relative to the transform's y (row z*(m_width+1)+x, cell size
// m_scale), a terrain collider that reads those heights, a biome, and cultivation/vegetation masks.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        BlackForest = 2,
        Swamp = 4,
        Mountain = 8,
        Plains = 16,
        Mistlands = 32,
        AshLands = 64,
        DeepNorth = 128,
        Ocean = 256
    }

    private static readonly List<Heightmap> s_heightmaps = new List<Heightmap>();

    public int m_width = 64;
    public float m_scale = 1f;
    public List<float> m_heights = new List<float>();

    /// <summary>Per-vertex cultivation (0..1, same layout as m_heights); empty means none.</summary>
    public List<float> m_cultivation = new List<float>();

    /// <summary>Per-vertex vegetation (0..1); empty means full vegetation.</summary>
    public List<float> m_vegetation = new List<float>();

    public Biome m_biome = Biome.Meadows;
    public bool m_isDistantLod;

    public bool IsDistantLod => m_isDistantLod;

    private TerrainCollider m_collider;

    public void Awake()
    {
        if (!s_heightmaps.Contains(this))
        {
            s_heightmaps.Add(this);
        }

        if (gameObject.layer == 0)
        {
            gameObject.layer = LayerMask.NameToLayer("terrain");
        }

        EnsureHeights();
        RebuildCollisionMesh();
    }

    public void OnDestroy()
    {
        s_heightmaps.Remove(this);
    }

    public static List<Heightmap> GetAllHeightmaps()
    {
        s_heightmaps.RemoveAll(h => !h);
        return s_heightmaps;
    }

    /// <summary>The heightmap (not a distant LOD) whose square covers the point in x/z, or null.</summary>
    public static Heightmap FindHeightmap(Vector3 point)
    {
        foreach (var heightmap in GetAllHeightmaps())
        {
            if (!heightmap.m_isDistantLod && heightmap.gameObject.activeInHierarchy && heightmap.IsPointInside(point))
            {
                return heightmap;
            }
        }

        return null;
    }

    public static Biome FindBiome(Vector3 point)
    {
        Heightmap heightmap = FindHeightmap(point);
        return heightmap ? heightmap.GetBiome(point) : Biome.None;
    }

    public bool IsPointInside(Vector3 point)
    {
        Vector3 centre = transform.position;
        float half = m_width * m_scale * 0.5f;
        return point.x >= centre.x - half && point.x <= centre.x + half &&
               point.z >= centre.z - half && point.z <= centre.z + half;
    }

    public Biome GetBiome(Vector3 point, float oceanLevel = 0.02f, bool waterAlwaysOcean = false) => m_biome;

    /// <summary>
    /// Points the terrain collider at the current heights and extent, and fills missing heights
    /// with 0. Call after changing m_heights, m_width, m_scale or the position.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void RebuildCollisionMesh()
    {
        EnsureHeights();
        if (!m_collider)
        {
            m_collider = GetComponent<TerrainCollider>();
            if (!m_collider)
            {
                m_collider = gameObject.AddComponent<TerrainCollider>();
            }
        }

        Vector3 centre = transform.position;
        float size = m_width * m_scale;
        m_collider.area = new Rect(centre.x - size * 0.5f, centre.z - size * 0.5f, size, size);
        m_collider.heightAt = (x, z) => GetWorldHeight(new Vector3(x, 0f, z), out float h) ? h : transform.position.y;
    }

    /// <summary>World height of the terrain surface at the point's x/z (false outside the patch).</summary>
    public bool GetWorldHeight(Vector3 worldPos, out float height)
    {
        Vector3 centre = transform.position;
        height = centre.y;
        if (!IsPointInside(worldPos) || m_width <= 0 || m_heights.Count < (m_width + 1) * (m_width + 1))
        {
            return false;
        }

        height = centre.y + SampleRelative(m_heights, worldPos, 0f);
        return true;
    }

    public float GetHeight(int x, int z) => m_heights[z * (m_width + 1) + x];

    public void SetHeight(int x, int z, float relativeHeight)
    {
        EnsureHeights();
        m_heights[z * (m_width + 1) + x] = relativeHeight;
    }

    /// <summary>World position of vertex (x, z).</summary>
    public Vector3 GetVertexWorldPos(int x, int z)
    {
        Vector3 centre = transform.position;
        float half = m_width * m_scale * 0.5f;
        return new Vector3(centre.x - half + x * m_scale, centre.y + GetHeight(x, z), centre.z - half + z * m_scale);
    }

    public bool IsCultivated(Vector3 worldPoint) => GetCultivationMask(worldPoint) > 0.5f;

    public float GetCultivationMask(Vector3 worldPos) => SampleRelative(m_cultivation, worldPos, 0f);

    public float GetVegetationMask(Vector3 worldPos) => SampleRelative(m_vegetation, worldPos, 1f);

    private void EnsureHeights()
    {
        int count = (m_width + 1) * (m_width + 1);
        while (m_heights.Count < count)
        {
            m_heights.Add(0f);
        }
    }

    // Interpolates a per-vertex list over the cell holding the point: each cell is split along its
    // (1,0)-(0,1) diagonal and the value is taken on the plane of the triangle holding the point.
    private float SampleRelative(List<float> values, Vector3 worldPos, float missing)
    {
        int stride = m_width + 1;
        if (m_width <= 0 || values.Count < stride * stride)
        {
            return missing;
        }

        Vector3 centre = transform.position;
        float half = m_width * m_scale * 0.5f;
        float u = Mathf.Clamp((worldPos.x - centre.x + half) / m_scale, 0f, m_width);
        float v = Mathf.Clamp((worldPos.z - centre.z + half) / m_scale, 0f, m_width);
        int x0 = Mathf.Min(Mathf.FloorToInt(u), m_width - 1);
        int z0 = Mathf.Min(Mathf.FloorToInt(v), m_width - 1);
        float fx = u - x0;
        float fz = v - z0;
        float h00 = values[z0 * stride + x0];
        float h10 = values[z0 * stride + x0 + 1];
        float h01 = values[(z0 + 1) * stride + x0];
        float h11 = values[(z0 + 1) * stride + x0 + 1];
        if (fx + fz <= 1f)
        {
            return h00 + (h10 - h00) * fx + (h01 - h00) * fz;
        }

        return h11 + (h01 - h11) * (1f - fx) + (h10 - h11) * (1f - fz);
    }
}
