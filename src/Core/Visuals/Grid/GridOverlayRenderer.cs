/*
 * Draws a grid overlay around the local player while placing pieces or in a special build mode.
 * Each LateUpdate gathers configuration and build state into a GridBuildSpec and compares it with
 * the spec of the last built mesh. It rebuilds the cached mesh through a style-specific
 * GridMeshBuilder only when a relevant value changed, such as the focus moving into another cell.
 * The mesh is drawn every frame with a lazily created material. A static instance lets Cleanup and
 * MarkTerrainDirty reach the most recently awoken renderer.
 */
using UnityEngine;

namespace QuaraVel.Core.Visuals.Grid
{
    public sealed class GridOverlayRenderer : MonoBehaviour
    {
        /// <summary>
        /// The last Awake takes this slot; OnDestroy clears it only if it still refers to the
        /// instance being destroyed.
        /// </summary>
        private static GridOverlayRenderer _instance;

        private Mesh _gridMesh;
        private Material _material;
        private GridMeshBuilder.GridBuildSpec _builtSpec;
        /// <summary>
        /// False forces a rebuild on the next visible frame; MarkTerrainDirty also uses it as the
        /// flag to skip invalidation.
        /// </summary>
        private bool _hasValidMesh;
        /// <summary>
        /// Starts as the wireframe builder; RebuildMesh swaps it when the configured style differs.
        /// </summary>
        private GridMeshBuilder _meshBuilder = GridMeshBuilder.Create(Configuration.GridStyle.Wireframe);

        private void Awake()
        {
            _instance = this;
        }

        private void LateUpdate()
        {
            bool gridEnabled = Configuration.ModConfig.General.EnableMod.Value &&
                               Core.State.BuildStateManager.IsGridOverlayVisible;
            Player player = Player.m_localPlayer;
            bool placementActive = player &&
                                   (player.InPlaceMode() || Core.State.BuildStateManager.HasActiveSpecialMode);
            if (!gridEnabled || !placementActive)
            {
                // Hiding the grid discards the mesh's validity, so when the grid reappears it is
                // rebuilt from current state instead of showing the old mesh.
                _hasValidMesh = false;
                return;
            }

            Core.State.GridFrame frame = Core.State.BuildStateManager.ActiveGridFrame;
            Core.State.GridSurface surface = Core.State.BuildStateManager.ActiveGridSurface;
            float step = Core.State.BuildStateManager.GridCellSize;
            // The configured radius is forced into 4..64 whatever the setting holds.
            float radius = Mathf.Clamp(Configuration.ModConfig.Build.GridOverlayRadius.Value, 4f, 64f);
            float heightOffset = ResolveHeightOffset(frame, surface);
            Color baseColor = (frame == Core.State.GridFrame.Local
                ? Configuration.ModConfig.Build.LocalGridColor.Value
                : Configuration.ModConfig.Build.WorldGridColor.Value).linear;
            var lineWidths = new GridMeshBuilder.GridLineWidths(
                Configuration.ModConfig.Build.RibbonGridMinorWidth.Value,
                Configuration.ModConfig.Build.RibbonGridMajorWidth.Value,
                Configuration.ModConfig.Build.RibbonGridOriginWidth.Value);

            // A world grid is anchored at x = 0, z = 0 so its cells line up with world
            // coordinates, while its plane follows the player's height.
            Vector3 origin = frame == Core.State.GridFrame.Local
                ? Core.State.BuildStateManager.LocalGridOrigin
                : new Vector3(0f, player.transform.position.y, 0f);
            Quaternion rotation = frame == Core.State.GridFrame.Local
                ? Core.State.BuildStateManager.LocalGridRotation
                : Quaternion.identity;
            Vector3 focus = ResolveFocusPosition(player);
            // The focus is moved into grid-local space and rounded to the nearest cell; with step
            // 2 a local x of 5.1 gives 2.55 and cell 3. Movement inside a cell therefore triggers
            // no rebuild.
            Vector3 localFocus = Quaternion.Inverse(rotation) * (focus - origin);
            int focusCellX = Mathf.RoundToInt(localFocus.x / step);
            int focusCellZ = Mathf.RoundToInt(localFocus.z / step);
            var buildSpec = new GridMeshBuilder.GridBuildSpec(
                frame, surface,
                Configuration.ModConfig.Build.GridOverlayStyle.Value,
                step, radius, heightOffset, baseColor, lineWidths,
                origin, rotation, focusCellX, focusCellZ);
            if (NeedsRebuild(in buildSpec)) RebuildMesh(in buildSpec);
            // A builder that produced no geometry leaves nothing to draw this frame.
            if (!_gridMesh || !_meshBuilder.HasGeometry) return;
            Material material = GetOrCreateMaterial();
            if (!material) return;
            // Terrain-following meshes are built from world-space points, so they use identity.
            // Flat meshes are in grid-local space and are placed by the origin and rotation.
            Matrix4x4 matrix = buildSpec.FollowTerrain ? Matrix4x4.identity : Matrix4x4.TRS(origin, rotation, Vector3.one);
            Graphics.DrawMesh(_gridMesh, matrix, material, 0);
        }

        private void OnDestroy()
        {
            ReleaseResources();
            if (ReferenceEquals(_instance, this))
            {
                _instance = null;
            }
        }

        /// <summary>
        /// A renderer is added only if the player does not already have one, so repeated calls do
        /// not stack components.
        /// </summary>
        public static void EnsureRenderer(Player player)
        {
            if (!player.TryGetComponent(out GridOverlayRenderer _))
            {
                player.gameObject.AddComponent<GridOverlayRenderer>();
            }
        }

        /// <summary>
        ///     Removes the global grid renderer and releases GPU resources.
        /// </summary>
        public static void Cleanup()
        {
            if (_instance)
            {
                _instance.ReleaseResources();
                Destroy(_instance);
                _instance = null;
            }
        }

        /// <summary>
        ///     Invalidates the cached world mesh when the given heightmap is within reach of the current focus.
        /// </summary>
        public static void MarkTerrainDirty(Heightmap heightmap)
        {
            // Only a valid, terrain-following mesh can be stale; flat grids and distant LOD
            // heightmaps never invalidate it.
            if (!_instance || !_instance._hasValidMesh || !_instance._builtSpec.FollowTerrain ||
                heightmap.IsDistantLod)
            {
                return;
            }

            Vector3 center = heightmap.transform.position;
            GridMeshBuilder.GridBuildSpec spec = _instance._builtSpec;
            // This only marks the mesh invalid; the actual rebuild happens in the next LateUpdate
            // through NeedsRebuild.
            if (GridTerrainSampler.IsWithinReach(center, spec.FocusWorldPosition, spec.Radius))
            {
                _instance._hasValidMesh = false;
            }
        }

        /// <summary>
        /// Uses the player's position when no build camera is active or no camera is found.
        /// </summary>
        private static Vector3 ResolveFocusPosition(Player player)
        {
            // Anchor the grid to the active camera rather than the character while a build camera is active.
            if (Core.State.BuildStateManager.IsBuildCameraActive)
            {
                UnityEngine.Camera camera = Utilities.CameraUtils.GetActiveCamera();
                if (camera)
                {
                    return camera.transform.position;
                }
            }

            return player.transform.position;
        }

        private static float ResolveHeightOffset(Core.State.GridFrame frame, Core.State.GridSurface surface)
        {
            if (surface == Core.State.GridSurface.Terrain)
            {
                return Configuration.ModConfig.Build.TerrainGridHeight.Value;
            }

            return frame == Core.State.GridFrame.Local
                ? Configuration.ModConfig.Build.LocalFlatGridHeight.Value
                : Configuration.ModConfig.Build.WorldFlatGridHeight.Value;
        }

        private bool NeedsRebuild(in GridMeshBuilder.GridBuildSpec buildSpec)
        {
            // Enum, colour, width and cell fields are compared exactly; step, radius and height
            // use Mathf.Approximately so float noise does not force rebuilds.
            if (!_hasValidMesh || !_gridMesh ||
                buildSpec.Frame != _builtSpec.Frame ||
                buildSpec.Surface != _builtSpec.Surface ||
                buildSpec.Style != _builtSpec.Style ||
                buildSpec.LineWidths != _builtSpec.LineWidths ||
                !Mathf.Approximately(buildSpec.Step, _builtSpec.Step) ||
                !Mathf.Approximately(buildSpec.Radius, _builtSpec.Radius) ||
                !Mathf.Approximately(buildSpec.HeightOffset, _builtSpec.HeightOffset) ||
                buildSpec.BaseColor != _builtSpec.BaseColor ||
                buildSpec.FocusCellX != _builtSpec.FocusCellX ||
                buildSpec.FocusCellZ != _builtSpec.FocusCellZ)
            {
                return true;
            }

            // A local grid that follows terrain has its origin and rotation baked into world-space
            // vertices, so small moves or turns require a rebuild. Flat grids apply them through
            // the draw matrix instead.
            if (buildSpec.FollowTerrain && buildSpec.Frame == Core.State.GridFrame.Local)
            {
                return (buildSpec.Origin - _builtSpec.Origin).sqrMagnitude > 0.0001f ||
                       Quaternion.Angle(buildSpec.Rotation, _builtSpec.Rotation) > 0.01f;
            }

            return false;
        }

        private void RebuildMesh(in GridMeshBuilder.GridBuildSpec buildSpec)
        {
            if (!_gridMesh)
            {
                // The mesh is created once and reused for every rebuild; 32-bit indices allow more
                // than 65535 vertices.
                _gridMesh = new Mesh
                {
                    name = "RENTERIA_GridOverlayMesh",
                    indexFormat = UnityEngine.Rendering.IndexFormat.UInt32,
                    hideFlags = HideFlags.HideAndDontSave
                };
                _gridMesh.MarkDynamic();
            }

            if (_meshBuilder.Style != buildSpec.Style)
            {
                _meshBuilder = GridMeshBuilder.Create(buildSpec.Style);
            }

            _meshBuilder.RebuildPlaneMesh(_gridMesh, in buildSpec);
            // The stored spec becomes the baseline that NeedsRebuild compares later frames
            // against.
            _builtSpec = buildSpec;
            _hasValidMesh = true;
        }

        private Material GetOrCreateMaterial()
        {
            if (!_material)
            {
                // If the shader is not found, nothing is cached and the lookup is tried again next
                // frame.
                Shader shader = OverlayShaderUtils.FindUnlitVertexColorShader();
                if (!shader)
                {
                    return null;
                }

                _material = new Material(shader)
                {
                    color = Color.white,
                    renderQueue = 3100,
                    hideFlags = HideFlags.HideAndDontSave
                };
            }

            return _material;
        }

        private void ReleaseResources()
        {
            if (_gridMesh)
            {
                Destroy(_gridMesh);
                _gridMesh = null;
            }

            if (_material)
            {
                Destroy(_material);
                _material = null;
            }

            // Clearing the flag makes the next visible frame rebuild into a freshly created mesh.
            _hasValidMesh = false;
        }
    }
}
