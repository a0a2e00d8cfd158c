// The small world the start builds, as the game has it loaded when a player stands in it: sloped
// terrain around the origin, a workbench, a few placed pieces, an item drop, the camera, the HUD, and a
// local player holding a hammer. Everything is made from the game stand-ins under stubs/Game.
using System.Collections.Generic;
using UnityEngine;

namespace QuaraVel.Example
{
    public sealed class World
    {
        /// <summary>The terrain rises 0.1 m per metre towards +x.</summary>
        public const float Slope = 0.1f;

        public Player Player;
        public ItemDrop.ItemData Hammer;
        public PieceTable PieceTable;
        public CraftingStation Workbench;
        public Hud Hud;
        public Shader PieceShader;
        /// <summary>
        /// Holds the last object spawned through Spawn for each prefab name. A second spawn of the
        /// same prefab replaces the entry.
        /// </summary>
        public readonly Dictionary<string, GameObject> Placed = new Dictionary<string, GameObject>();

        /// <summary>
        /// Depends only on x: at x = 20 the height is 2, and at x = -5 it is -0.5.
        /// </summary>
        public static float GroundHeight(float x) => x * Slope;

        /// <summary>
        /// Builds the world. The Hud stays inactive, so its Awake waits until the game shows it
        /// after the plug-ins have loaded.
        /// </summary>
        public static World Build()
        {
            var world = new World();
            new ZDOMan(1L);
            var managers = new GameObject("_GameMain");
            managers.AddComponent<ZNetScene>();
            managers.AddComponent<ZoneSystem>();
            managers.AddComponent<MaterialMan>();
            managers.AddComponent<EnvMan>();
            managers.AddComponent<WearNTearUpdater>();
            // Set up before any frame feeds input through ZInput.
            ZInput.Initialize();
            // When Find returns null, a new shader with that name is made.
            world.PieceShader = Shader.Find("Custom/Piece") ?? new Shader("Custom/Piece");

            // Builds nine tiles in a 3 by 3 grid centred on the origin: i = 0 sits at (-ZoneSize,
            // -ZoneSize), i = 4 at the origin and i = 8 at (+ZoneSize, +ZoneSize).
            for (int i = 0; i < 9; i++)
            {
                var terrain = new GameObject("Terrain" + i);
                terrain.transform.position = new Vector3((i % 3 - 1) * ZoneSystem.ZoneSize, 0f, (i / 3 - 1) * ZoneSystem.ZoneSize);
                Heightmap heightmap = terrain.AddComponent<Heightmap>();
                // Each side has m_width + 1 vertices, hence "<=". Every height comes from the
                // vertex's world x, so the slope runs on unbroken across tile edges.
                for (int z = 0; z <= heightmap.m_width; z++)
                {
                    for (int x = 0; x <= heightmap.m_width; x++)
                    {
                        heightmap.SetHeight(x, z, GroundHeight(heightmap.GetVertexWorldPos(x, z).x));
                    }
                }

                // Rebuilt only after all heights are set, so the colliders match the slope.
                heightmap.RebuildCollisionMesh();
            }

            ZNetScene scene = ZNetScene.instance;
            GameObject workbench = Prefab("piece_workbench", "Workbench", new Vector3(1.5f, 1f, 1f));
            workbench.AddComponent<CraftingStation>().m_name = "$piece_workbench";
            scene.AddPrefab(workbench);
            // World.Workbench is the spawned instance, not the prefab, and it stands at (3, 0.3,
            // -3).
            world.Workbench = Spawn(world, "piece_workbench", new Vector3(3f, 0f, -3f), 0f).GetComponent<CraftingStation>();

            var pieces = new List<GameObject>
            {
                Prefab("wood_floor", "Wood floor", new Vector3(2f, 0.5f, 2f)),
                Prefab("wood_wall", "Wood wall", new Vector3(2f, 2f, 0.25f)),
                Prefab("wood_roof_corner", "Wood corner roof", new Vector3(2f, 1f, 2f)),
            };
            foreach (GameObject piece in pieces)
            {
                // Each piece requires the spawned workbench instance as its crafting station, set
                // before the prefab is registered.
                piece.GetComponent<Piece>().m_craftingStation = world.Workbench;
                scene.AddPrefab(piece);
            }

            // This piece goes only into the hammer's piece table. It is not registered with the
            // scene and carries a TerrainOp instead of a ZNetView and collider.
            GameObject raise = new GameObject("raise");
            raise.SetActive(false);
            Piece raisePiece = raise.AddComponent<Piece>();
            raisePiece.m_name = "Raise ground";
            raisePiece.m_groundPiece = true;
            raise.AddComponent<TerrainOp>();
            pieces.Add(raise);

            Spawn(world, "wood_floor", new Vector3(-5f, 0f, 3f), 0f);
            Spawn(world, "wood_wall", new Vector3(0f, 0f, 6f), 0f);
            // The heights come from Spawn: the floor sits at y -0.5, the wall at 0 and the roof at
            // 0.5, with the roof turned 90° about y.
            Spawn(world, "wood_roof_corner", new Vector3(5f, 0f, 3f), 90f);

            GameObject wood = new GameObject("Wood");
            wood.SetActive(false);
            wood.layer = LayerMask.NameToLayer("item");
            wood.AddComponent<ZNetView>();
            wood.AddComponent<SphereCollider>().radius = 0.2f;
            ItemDrop drop = wood.AddComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_name = "$item_wood";
            drop.m_itemData.m_shared.m_maxStackSize = 50;
            drop.m_itemData.m_shared.m_weight = 2f;
            drop.m_itemData.m_stack = 5;
            scene.AddPrefab(wood);
            // Raised by the sphere radius 0.2 above the ground at x = -2 (-0.2), so it spawns at y
            // 0.
            scene.Spawn("Wood", new Vector3(-2f, GroundHeight(-2f) + 0.2f, -2f), Quaternion.identity);

            var camera = new GameObject("Main Camera");
            camera.AddComponent<GameCamera>();
            var messages = new GameObject("MessageHud");
            messages.AddComponent<MessageHud>();
            var hud = new GameObject("Hud");
            // Kept inactive so the Hud's Awake waits; Host.EnterWorld activates it.
            hud.SetActive(false);
            world.Hud = hud.AddComponent<Hud>();

            var tableObject = new GameObject("_HammerPieceTable");
            world.PieceTable = tableObject.AddComponent<PieceTable>();
            // The table holds the three wood pieces and "raise"; the workbench is not in it.
            world.PieceTable.m_pieces.AddRange(pieces);
            world.Hammer = new ItemDrop.ItemData();
            world.Hammer.m_shared.m_name = "$item_hammer";
            world.Hammer.m_shared.m_buildPieces = world.PieceTable;

            // The player comes last, so the hammer and its piece table exist when it is equipped.
            world.SpawnPlayer();
            return world;
        }

        /// <summary>A player at the start point, looking ahead and down, holding the hammer.</summary>
        public Player SpawnPlayer()
        {
            var playerObject = new GameObject("Player");
            // Starts at the origin, where the ground height is 0.
            playerObject.transform.position = new Vector3(0f, GroundHeight(0f), 0f);
            playerObject.AddComponent<CapsuleCollider>();
            Player = playerObject.AddComponent<Player>();
            Player.SetLook(0f, 30f);
            Player.EquipItem(Hammer);
            return Player;
        }

        /// <summary>The game's respawn: the dead player is destroyed, and a new one becomes the local player.</summary>
        public void Respawn()
        {
            // The old player is destroyed immediately, before the new one is spawned. SpawnPlayer
            // then replaces Player, and the other world objects stay as they are.
            Object.DestroyImmediate(Player.gameObject);
            SpawnPlayer().SetLocalPlayer();
        }

        /// <summary>An inactive prefab: a solid box piece standing on its pivot.</summary>
        private static GameObject Prefab(string name, string displayName, Vector3 size)
        {
            var prefab = new GameObject(name);
            // Inactive, so Unity runs no Awake on the template itself.
            prefab.SetActive(false);
            prefab.layer = LayerMask.NameToLayer("piece");
            prefab.AddComponent<ZNetView>();
            BoxCollider box = prefab.AddComponent<BoxCollider>();
            box.size = size;
            // The box sits on the pivot: the wall's height of 2 gives a centre of 1, so it spans y
            // 0 to 2.
            box.center = new Vector3(0f, size.y / 2f, 0f);
            prefab.AddComponent<Piece>().m_name = displayName;
            prefab.AddComponent<WearNTear>();
            return prefab;
        }

        private static GameObject Spawn(World world, string prefab, Vector3 at, float yaw)
        {
            // The given y is always replaced by the ground height at x.
            at.y = GroundHeight(at.x);
            GameObject placed = ZNetScene.instance.Spawn(prefab, at, Quaternion.Euler(0f, yaw, 0f));
            world.Placed[prefab] = placed;
            return placed;
        }
    }
}
