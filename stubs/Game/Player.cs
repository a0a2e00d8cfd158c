// Stand-in for the game's Player: the local player's look and walk, and build mode with a build tool
// (a hammer whose shared data holds a PieceTable): the placement ghost follows the camera ray, is
// turned with the wheel and checked against the placement rules; Place builds the piece through
// ZNetScene, Remove takes down the aimed piece, Copy selects the aimed piece's type and yaw.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : Humanoid
{
    public enum PlacementStatus
    {
        Valid,
        Invalid,
        BlockedbyPlayer,
        NoBuildZone,
        PrivateZone,
        MoreSpace,
        NoTeleportArea,
        ExtensionMissingStation,
        WrongBiome,
        NeedCultivated,
        NeedDirt,
        NotInDungeon,
        NoRayHits,
        TooHighToReachGround,
        NeedDeepSnow
    }

    public static Player m_localPlayer;
    public static bool m_enableAutoPickup = true;

    private static readonly Collider[] s_overlapBuffer = new Collider[128];

    // ---- build mode ----
    public PieceTable m_buildPieces;
    public GameObject m_placementGhost;
    public GameObject m_placementMarkerInstance;
    public Piece m_hoveringPiece;
    public PlacementStatus m_placementStatus = PlacementStatus.Invalid;

    /// <summary>Last value given to SetPlacementGhostValid.</summary>
    public bool m_placementGhostValid;

    public float m_maxPlaceDistance = 8f;
    public float m_placeRotationDegrees = 22.5f;
    public int m_placeRotation;
    public int m_manualSnapPoint = -1;
    public float m_deepSnowBuildHeight = 1f;

    public int m_placeRayMask = LayerMask.GetMask("Default", "static_solid", "piece", "piece_nonsolid", "terrain");
    public int m_placeWaterRayMask = LayerMask.GetMask("Default", "static_solid", "piece", "piece_nonsolid", "terrain", "Water");
    public int m_removeRayMask = LayerMask.GetMask("Default", "static_solid", "piece", "piece_nonsolid", "terrain");

    /// <summary>Colour MaterialMan gives the ghost when placement is valid / invalid.</summary>
    public Color m_ghostValidColor = new Color(0.3f, 1f, 0.3f, 0.5f);
    public Color m_ghostInvalidColor = new Color(1f, 0.2f, 0.2f, 0.5f);

    // ---- body ----
    public Transform m_eye;
    public float m_eyeHeight = 1.6f;
    public float m_walkSpeed = 4f;
    public float m_runSpeed = 7f;
    public float m_maxCarryWeight = 300f;
    public long m_playerID = 1L;

    /// <summary>Look angles in degrees (yaw about up, pitch down positive).</summary>
    public float m_lookYaw;
    public float m_lookPitch;

    public float m_teleportUntil = float.NegativeInfinity;

    static Player()
    {
        Game.RegisterHostDriven();
    }

    public override void Awake()
    {
        base.Awake();
        if (gameObject.layer == 0)
        {
            gameObject.layer = LayerMask.NameToLayer("character");
        }

        if (!m_eye)
        {
            var eye = new GameObject("EyePos");
            eye.transform.SetParent(transform, false);
            eye.transform.localPosition = new Vector3(0f, m_eyeHeight, 0f);
            m_eye = eye.transform;
        }

        ApplyLook();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnDestroy()
    {
        if (m_localPlayer == this)
        {
            m_localPlayer = null;
        }

        if (m_placementGhost)
        {
            Destroy(m_placementGhost);
        }

        if (m_placementMarkerInstance)
        {
            Destroy(m_placementMarkerInstance);
        }

        base.OnDestroy();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLocalPlayer()
    {
        m_localPlayer = this;
    }

    public long GetPlayerID() => m_playerID;

    /// <summary>
    /// Returns the field as it is, unlike the game, where status effects can raise the carry limit.
    /// </summary>
    public float GetMaxCarryWeight() => m_maxCarryWeight;

    public bool IsTeleporting() => Time.time < m_teleportUntil;

    /// <summary>Moves the player there; IsTeleporting stays true for the duration.</summary>
    public void TeleportTo(Vector3 position, Quaternion rotation, float duration = 1f)
    {
        // The move happens at once and IsTeleporting only runs out a timer, unlike the game, where
        // teleporting lasts until the target area is loaded.
        transform.position = position;
        m_lookYaw = rotation.eulerAngles.y;
        ApplyLook();
        m_teleportUntil = Time.time + duration;
    }

    public override void Die()
    {
        if (IsDead())
        {
            return;
        }

        HidePlacementGhost();
        base.Die();
    }

    /// <summary>Sets where the player looks (degrees) and turns the body and eye.</summary>
    public void SetLook(float yaw, float pitch)
    {
        m_lookYaw = yaw;
        m_lookPitch = pitch;
        ApplyLook();
    }

    // ---- frame ----

    /// <summary>The local player's frame: status effects, look and walk, hover, then build mode.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (m_localPlayer != this)
        {
            return;
        }

        float dt = Time.deltaTime;
        GetSEMan().Update(dt);
        if (IsDead())
        {
            return;
        }

        // The controller decides on walking and looking; building takes input whenever no menu,
        // delay or teleport has it.
        bool takeInput = PlayerController.GameInputFree() && !IsTeleporting();
        if (takeInput && PlayerController.TakeInput())
        {
            UpdateLookAndMove(dt);
        }

        UpdateWearNTearHover();
        UpdatePlacement(takeInput, dt);
    }

    /// <summary>Build mode: wheel rotation, the ghost, then Place / Remove / Copy.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePlacement(bool takeInput, float dt)
    {
        if (!InPlaceMode())
        {
            HidePlacementGhost();
            return;
        }

        if (takeInput)
        {
            float wheel = ZInput.GetMouseScrollWheel();
            if (wheel != 0f && CanRotatePiece())
            {
                int steps = Mathf.Max(1, Mathf.RoundToInt(360f / Mathf.Max(1f, m_placeRotationDegrees)));
                m_placeRotation = ((m_placeRotation + (wheel > 0f ? 1 : -1)) % steps + steps) % steps;
            }

            if (ZInput.GetButtonDown("JoyNextSnap"))
            {
                CycleSnapPoint(1);
            }
            else if (ZInput.GetButtonDown("JoyPrevSnap"))
            {
                CycleSnapPoint(-1);
            }
        }

        UpdatePlacementGhost(false);

        if (!takeInput)
        {
            return;
        }

        if (ZInput.GetButtonDown("Place") || ZInput.GetButtonDown("JoyPlace"))
        {
            TryPlacePiece();
        }
        else if (ZInput.GetButtonDown("Remove") || ZInput.GetButtonDown("JoyRemove"))
        {
            RemovePiece();
        }
        else if (ZInput.GetButtonDown("Copy"))
        {
            CopyPiece();
        }
    }

    /// <summary>
    /// Puts the ghost where the camera ray hits within reach, turned by m_placeRotation steps, and
    /// sets m_placementStatus from the placement rules; hides it when nothing is hit.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePlacementGhost(bool flashGuardStone)
    {
        if (!m_placementGhost)
        {
            SetupPlacementGhost();
            if (!m_placementGhost)
            {
                m_placementStatus = PlacementStatus.Invalid;
                HideMarker();
                return;
            }
        }

        Piece piece = m_placementGhost.GetComponent<Piece>();
        bool water = piece && (piece.m_waterPiece || piece.m_noInWater);
        if (!PieceRayTest(out Vector3 point, out Vector3 normal, out Piece hitPiece, out Heightmap heightmap, out Collider waterSurface, water))
        {
            m_placementStatus = PlacementStatus.NoRayHits;
            m_placementGhost.SetActive(false);
            HideMarker();
            SetPlacementGhostValid(false);
            return;
        }

        m_placementGhost.SetActive(true);
        m_placementGhost.transform.rotation = Quaternion.Euler(0f, m_placeRotationDegrees * m_placeRotation, 0f);
        // The ghost sits on the raw ray hit, unlike the game, which snaps it onto the aimed
        // piece's snap points; m_manualSnapPoint is cycled elsewhere but never applied to the pose
        // here.
        m_placementGhost.transform.position = point;
        ShowMarker(point, normal);

        m_placementStatus = CheckPlacement(piece, point, normal, heightmap, waterSurface, flashGuardStone);
        SetPlacementGhostValid(m_placementStatus == PlacementStatus.Valid);
    }

    /// <summary>Replaces the ghost with a fresh copy of the selected prefab (inactive until the ray places it).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupPlacementGhost()
    {
        if (m_placementGhost)
        {
            if (m_placementMarkerInstance && m_placementMarkerInstance.transform.IsChildOf(m_placementGhost.transform))
            {
                m_placementMarkerInstance.transform.SetParent(null, true);
            }

            m_placementGhost.SetActive(false);
            Destroy(m_placementGhost);
            m_placementGhost = null;
        }

        if (!m_buildPieces)
        {
            return;
        }

        GameObject prefab = m_buildPieces.GetSelectedPrefab();
        if (!prefab)
        {
            return;
        }

        GameObject ghost = Instantiate(prefab);
        ghost.name = prefab.name;
        ghost.SetActive(false);
        int ghostLayer = GhostLayer();
        var behaviours = new List<MonoBehaviour>();
        SetLayerRecursive(ghost.transform, ghostLayer);
        ghost.transform.GetComponentsInChildren(true, behaviours);
        foreach (var behaviour in behaviours)
        {
            // The ghost is only a preview: its station, ward, wear and other parts stay off.
            if (!(behaviour is Piece))
            {
                behaviour.enabled = false;
            }
        }

        m_placementGhost = ghost;
    }

    public void SetPlacementGhostValid(bool valid)
    {
        m_placementGhostValid = valid;
        if (m_placementGhost && MaterialMan.instance)
        {
            MaterialMan.instance.SetValue(m_placementGhost, ShaderProps._Color, valid ? m_ghostValidColor : m_ghostInvalidColor, true);
        }
    }

    /// <summary>Builds the selected piece at the ghost's pose when placement is valid and its station is in range of the player.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryPlacePiece()
    {
        if (!InPlaceMode() || !m_buildPieces)
        {
            return false;
        }

        Piece piece = m_buildPieces.GetSelectedPiece();
        if (!piece)
        {
            return false;
        }

        UpdatePlacementGhost(true);
        if (!m_placementGhost || !m_placementGhost.activeSelf || m_placementStatus != PlacementStatus.Valid)
        {
            ShowCenter(StatusMessage(m_placementStatus));
            return false;
        }

        if (!StationInRange(piece))
        {
            return false;
        }

        Transform ghost = m_placementGhost.transform;
        // Unlike the game, no build requirements are checked or consumed and no stamina is spent
        // before the piece is built.
        return PlacePiece(piece, ghost.position, ghost.rotation);
    }

    /// <summary>Creates the piece through ZNetScene (a ZDO with prefab hash and pose) and plays its place effect.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool PlacePiece(Piece piece, Vector3 pos, Quaternion rot)
    {
        GameObject prefab = piece.gameObject;
        string prefabName = Utils.GetPrefabName(prefab);
        GameObject placed;
        if (ZNetScene.instance && ZDOMan.instance != null)
        {
            if (!ZNetScene.instance.GetPrefab(prefabName.GetStableHashCode()))
            {
                ZNetScene.instance.AddPrefab(prefab);
            }

            ZDO zdo = ZDOMan.instance.CreateNewZDO(pos, prefabName.GetStableHashCode());
            zdo.SetRotation(rot);
            placed = ZNetScene.instance.CreateObject(zdo);
        }
        else
        {
            placed = Instantiate(prefab, pos, rot);
            placed.name = prefabName;
            placed.SetActive(true);
        }

        if (!placed)
        {
            return false;
        }

        if (placed.TryGetComponent(out Piece placedPiece))
        {
            placedPiece.SetCreator(GetPlayerID());
            placedPiece.m_placeEffect.Create(pos, rot, placed.transform, 1f, -1, GetZDOID());
        }

        if (placed.TryGetComponent(out WearNTear wear))
        {
            wear.OnPlaced();
        }

        if (placed.TryGetComponent(out TerrainOp terrainOp))
        {
            terrainOp.Apply();
        }

        ItemDrop.ItemData tool = GetRightItem();
        tool?.m_shared.m_buildEffect.Create(transform.position, Quaternion.identity, null, 1f, -1, GetZDOID());
        return true;
    }

    /// <summary>Takes down the piece the camera aims at within reach, when the rules allow it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemovePiece()
    {
        Piece piece = AimedPiece();
        if (!piece || !piece.CanBeRemoved())
        {
            return false;
        }

        Vector3 position = piece.transform.position;
        if (Location.IsInsideNoBuildLocation(position))
        {
            ShowCenter("$msg_nobuildzone");
            return false;
        }

        if (!PrivateArea.CheckAccess(position, 0f, true, false))
        {
            ShowCenter("$msg_privatezone");
            return false;
        }

        if (!CheckCanRemovePiece(piece))
        {
            return false;
        }

        ZNetView view = piece.m_nview;
        if (view && view.IsValid() && !view.IsOwner())
        {
            view.ClaimOwnership();
        }

        if (piece.TryGetComponent(out WearNTear wear))
        {
            wear.Remove();
        }
        else if (ZNetScene.instance)
        {
            ZNetScene.instance.Destroy(piece.gameObject);
        }
        else
        {
            Destroy(piece.gameObject);
        }

        piece.gameObject.SetActive(false);
        ClearSupportAround(position);
        return true;
    }

    /// <summary>Selects the aimed piece's type in the build tool and takes over its yaw.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CopyPiece()
    {
        Piece piece = AimedPiece();
        if (!piece || !m_buildPieces.GetPieceIndex(piece, out _, out _))
        {
            return false;
        }

        SetSelectedPiece(piece);
        float step = Mathf.Max(1f, m_placeRotationDegrees);
        int steps = Mathf.Max(1, Mathf.RoundToInt(360f / step));
        m_placeRotation = (Mathf.RoundToInt(piece.transform.rotation.eulerAngles.y / step) % steps + steps) % steps;
        return true;
    }

    /// <summary>True when the piece's crafting station (if it needs one) is in range of the player.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckCanRemovePiece(Piece piece) => piece && StationInRange(piece);

    /// <summary>False, with the game's message, when the piece needs a crafting station that is not in range of the player.</summary>
    private bool StationInRange(Piece piece)
    {
        if (piece.m_craftingStation &&
            !CraftingStation.HaveBuildStationInRange(piece.m_craftingStation.m_name, transform.position))
        {
            ShowCenter("$msg_missingstation");
            return false;
        }

        return true;
    }

    /// <summary>The camera ray against the placement masks, within m_maxPlaceDistance of the eye.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool PieceRayTest(out Vector3 point, out Vector3 normal, out Piece piece, out Heightmap heightmap, out Collider waterSurface, bool water)
    {
        point = Vector3.zero;
        normal = Vector3.up;
        piece = null;
        heightmap = null;
        waterSurface = null;
        if (!RaycastFromCamera(water ? m_placeWaterRayMask : m_placeRayMask, out RaycastHit hit))
        {
            return false;
        }

        point = hit.point;
        normal = hit.normal;
        piece = hit.collider.GetComponentInParent<Piece>();
        heightmap = hit.collider.GetComponent<Heightmap>();
        if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Water"))
        {
            waterSurface = hit.collider;
        }

        return true;
    }

    /// <summary>Sets m_hoveringPiece to the piece the camera aims at within m_maxPlaceDistance (build mode only).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateWearNTearHover()
    {
        m_hoveringPiece = AimedPiece();
    }

    /// <summary>False for terrain tools and when there is no ghost.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanRotatePiece()
    {
        return m_placementGhost && !m_placementGhost.GetComponent<TerrainOp>();
    }

    /// <summary>Selects slot p of the build tool and rebuilds the ghost.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSelectedPiece(Vector2Int p)
    {
        if (!m_buildPieces)
        {
            return;
        }

        m_buildPieces.SetSelected(p);
        m_manualSnapPoint = -1;
        SetupPlacementGhost();
    }

    public void SetSelectedPiece(Piece p)
    {
        if (m_buildPieces && m_buildPieces.GetPieceIndex(p, out Vector2Int index, out _))
        {
            SetSelectedPiece(index);
        }
    }

    /// <summary>Host helper: selects the build tool's piece with that prefab name.</summary>
    public bool SelectPieceByName(string prefabName)
    {
        if (!m_buildPieces)
        {
            return false;
        }

        for (int i = 0; i < m_buildPieces.m_pieces.Count; i++)
        {
            GameObject prefab = m_buildPieces.m_pieces[i];
            if (prefab && prefab.name == prefabName)
            {
                SetSelectedPiece(new Vector2Int(i, 0));
                return true;
            }
        }

        return false;
    }

    /// <summary>True while a build tool is in the right hand.</summary>
    public bool InPlaceMode() => m_buildPieces;

    /// <summary>True when some ghost collider overlaps another (non-terrain) collider deeper than maxPenetration.</summary>
    public bool TestGhostClipping(GameObject ghost, float maxPenetration)
    {
        var colliders = new List<Collider>();
        ghost.GetComponentsInChildren(colliders);
        if (colliders.Count == 0)
        {
            return false;
        }

        Transform root = ghost.transform;
        int count = Physics.OverlapSphereNonAlloc(root.position, 10f, s_overlapBuffer, m_placeRayMask);
        bool clipping = false;
        for (int i = 0; i < count && !clipping; i++)
        {
            Collider other = s_overlapBuffer[i];
            if (!other || other is TerrainCollider || other.isTrigger || other.transform.IsChildOf(root))
            {
                continue;
            }

            foreach (var own in colliders)
            {
                if (!own || !own.enabled || own.isTrigger)
                {
                    continue;
                }

                if (Physics.ComputePenetration(own, own.transform.position, own.transform.rotation,
                        other, other.transform.position, other.transform.rotation, out _, out float distance) &&
                    distance > maxPenetration)
                {
                    clipping = true;
                    break;
                }
            }
        }

        System.Array.Clear(s_overlapBuffer, 0, count);
        return clipping;
    }

    /// <summary>Moves the drop's item into the inventory and removes the drop.</summary>
    public bool Pickup(GameObject go, bool autoequip = true, bool autoPickupDelay = true)
    {
        // autoequip is ignored in this stub, unlike the game, which can equip the picked-up item.
        ItemDrop drop = go ? go.GetComponent<ItemDrop>() : null;
        if (!drop || !drop.CanPickup(autoPickupDelay))
        {
            return false;
        }

        drop.Load();
        ItemDrop.ItemData item = drop.m_itemData;
        if (!m_inventory.CanAddItem(item, item.m_stack) || !m_inventory.AddItem(item.Clone()))
        {
            return false;
        }

        if (ZNetScene.instance)
        {
            ZNetScene.instance.Destroy(go);
        }
        else
        {
            Destroy(go);
        }

        go.SetActive(false);
        if (MessageHud.instance)
        {
            MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, "$msg_added " + item.m_shared.m_name, item.m_stack);
        }

        return true;
    }

    protected override void OnEquipmentChanged()
    {
        PieceTable table = m_rightItem != null ? m_rightItem.m_shared.m_buildPieces : null;
        if (table == m_buildPieces)
        {
            return;
        }

        m_buildPieces = table;
        if (m_placementGhost)
        {
            m_placementGhost.SetActive(false);
            Destroy(m_placementGhost);
            m_placementGhost = null;
        }

        m_hoveringPiece = null;
        if (m_buildPieces)
        {
            SetupPlacementGhost();
        }
        else
        {
            HideMarker();
        }
    }

    // ---- helpers ----

    private PlacementStatus CheckPlacement(Piece piece, Vector3 point, Vector3 normal, Heightmap heightmap, Collider waterSurface, bool flashGuardStone)
    {
        if (!piece)
        {
            return PlacementStatus.Invalid;
        }

        if ((ZNetScene.instance && ZNetScene.instance.OutsideActiveArea(point)) ||
            (ZoneSystem.instance && !ZoneSystem.instance.IsZoneLoaded(point)))
        {
            return PlacementStatus.Invalid;
        }

        if (Location.IsInsideNoBuildLocation(point))
        {
            return PlacementStatus.NoBuildZone;
        }

        bool isWard = piece.TryGetComponent(out PrivateArea ownWard);
        if (!PrivateArea.CheckAccess(point, isWard ? ownWard.m_radius : 0f, flashGuardStone, isWard))
        {
            return PlacementStatus.PrivateZone;
        }

        if (piece.TryGetComponent(out StationExtension extension))
        {
            if (!extension.FindClosestStationInRange(point))
            {
                return PlacementStatus.ExtensionMissingStation;
            }

            if (extension.OtherExtensionInRange(piece.m_spaceRequirement))
            {
                return PlacementStatus.MoreSpace;
            }
        }

        if (piece.m_onlyInTeleportArea && !EffectArea.IsPointInsideArea(point, EffectArea.Type.Teleport))
        {
            return PlacementStatus.NoTeleportArea;
        }

        if (piece.m_onlyInBiome != Heightmap.Biome.None && (Heightmap.FindBiome(point) & piece.m_onlyInBiome) == 0)
        {
            return PlacementStatus.WrongBiome;
        }

        if (!piece.m_allowedInDungeons && Character.InInterior(point) &&
            !(EnvMan.instance && EnvMan.instance.CheckInteriorBuildingOverride()) &&
            !(ZoneSystem.instance && ZoneSystem.instance.GetGlobalKey(GlobalKeys.DungeonBuild)))
        {
            return PlacementStatus.NotInDungeon;
        }

        bool onWater = waterSurface;
        if (piece.m_waterPiece && !onWater && !ZInput.GetButton("AltPlace") && !ZInput.GetButton("JoyAltPlace"))
        {
            return PlacementStatus.Invalid;
        }

        if (piece.m_noInWater && onWater)
        {
            return PlacementStatus.Invalid;
        }

        if ((piece.m_groundOnly || piece.m_groundPiece) && !heightmap)
        {
            return PlacementStatus.Invalid;
        }

        if (piece.m_cultivatedGroundOnly && (!heightmap || !heightmap.IsCultivated(point)))
        {
            return PlacementStatus.NeedCultivated;
        }

        if (piece.m_vegetationGroundOnly && (!heightmap || heightmap.GetVegetationMask(point) < 0.25f))
        {
            return PlacementStatus.NeedDirt;
        }

        if (piece.m_notOnTiltingSurface && normal.y < 0.8f)
        {
            return PlacementStatus.Invalid;
        }

        if (piece.m_noClipping && TestGhostClipping(m_placementGhost, 0.2f))
        {
            return PlacementStatus.Invalid;
        }

        if (GhostTouchesCharacter())
        {
            return PlacementStatus.BlockedbyPlayer;
        }

        return PlacementStatus.Valid;
    }

    private bool GhostTouchesCharacter()
    {
        var colliders = new List<Collider>();
        m_placementGhost.GetComponentsInChildren(colliders);
        var characters = new List<Character>();
        Character.GetCharactersInRange(m_placementGhost.transform.position, 30f, characters);
        foreach (var character in characters)
        {
            Collider body = character.IsDead() ? null : character.GetCollider();
            if (!body || !body.enabled)
            {
                continue;
            }

            foreach (var own in colliders)
            {
                if (own && own.enabled && !own.isTrigger &&
                    Physics.ComputePenetration(own, own.transform.position, own.transform.rotation,
                        body, body.transform.position, body.transform.rotation, out _, out _))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>In build mode, the piece the camera aims at within m_maxPlaceDistance; else null.</summary>
    private Piece AimedPiece()
    {
        return InPlaceMode() && RaycastFromCamera(m_removeRayMask, out RaycastHit hit)
            ? hit.collider.GetComponentInParent<Piece>()
            : null;
    }

    private bool RaycastFromCamera(int mask, out RaycastHit hit)
    {
        hit = default;
        Transform view = GetViewTransform();
        if (!view || !m_eye)
        {
            return false;
        }

        float range = m_maxPlaceDistance + Vector3.Distance(view.position, m_eye.position);
        return Physics.Raycast(view.position, view.forward, out hit, range, mask) && hit.collider &&
               Vector3.Distance(m_eye.position, hit.point) <= m_maxPlaceDistance;
    }

    private Transform GetViewTransform()
    {
        if (GameCamera.instance)
        {
            return GameCamera.instance.transform;
        }

        Camera main = Camera.main;
        return main ? main.transform : m_eye;
    }

    private void UpdateLookAndMove(float dt)
    {
        Vector2 mouse = ZInput.GetMouseDelta() * PlayerController.m_mouseSens;
        float yaw = mouse.x;
        float pitch = PlayerController.m_invertMouse ? mouse.y : -mouse.y;
        if (ZInput.IsGamepadActive() && !ZInput.GetButton("JoyRotate"))
        {
            Vector2 stick = ZInput.GetJoyRightStick() * (110f * dt * PlayerController.m_gamepadSens);
            yaw += PlayerController.m_invertCameraX ? -stick.x : stick.x;
            pitch += PlayerController.m_invertCameraY ? stick.y : -stick.y;
        }

        if (yaw != 0f || pitch != 0f)
        {
            SetLook(m_lookYaw + yaw, Mathf.Clamp(m_lookPitch + pitch, -89f, 89f));
        }

        Quaternion body = Quaternion.Euler(0f, m_lookYaw, 0f);
        Vector3 move = Vector3.zero;
        if (ZInput.GetButton("Forward")) move += body * Vector3.forward;
        if (ZInput.GetButton("Backward")) move -= body * Vector3.forward;
        if (ZInput.GetButton("Right")) move += body * Vector3.right;
        if (ZInput.GetButton("Left")) move -= body * Vector3.right;
        move = Vector3.ClampMagnitude(move, 1f);
        if (ZInput.IsGamepadActive())
        {
            Vector2 stick = ZInput.GetJoyLeftStick();
            move = Vector3.ClampMagnitude(move + body * new Vector3(stick.x, 0f, stick.y), 1f);
        }

        if (move.sqrMagnitude <= 0f)
        {
            return;
        }

        bool run = ZInput.GetButton("Run") || ZInput.GetButton("JoyRun");
        Vector3 position = transform.position + move * ((run ? m_runSpeed : m_walkSpeed) * dt);
        if (ZoneSystem.instance && ZoneSystem.instance.GetGroundHeight(position, out float ground))
        {
            position.y = ground;
        }

        // The position is set directly and dropped to ground height, unlike the game, where the
        // character moves through its physics body.
        transform.position = position;
    }

    private void ApplyLook()
    {
        transform.rotation = Quaternion.Euler(0f, m_lookYaw, 0f);
        if (m_eye)
        {
            m_eye.rotation = Quaternion.Euler(m_lookPitch, m_lookYaw, 0f);
        }
    }

    private void CycleSnapPoint(int direction)
    {
        if (!m_placementGhost || !m_placementGhost.TryGetComponent(out Piece piece))
        {
            return;
        }

        var points = new List<Transform>();
        piece.GetSnapPoints(points);
        if (points.Count == 0)
        {
            m_manualSnapPoint = -1;
            return;
        }

        // -1 (none) and each point in turn.
        int next = m_manualSnapPoint + direction;
        if (next >= points.Count)
        {
            next = -1;
        }
        else if (next < -1)
        {
            next = points.Count - 1;
        }

        m_manualSnapPoint = next;
    }

    private void HidePlacementGhost()
    {
        if (m_placementGhost && m_placementGhost.activeSelf)
        {
            m_placementGhost.SetActive(false);
        }

        HideMarker();
        m_hoveringPiece = null;
    }

    private void ShowMarker(Vector3 point, Vector3 normal)
    {
        if (!m_placementMarkerInstance)
        {
            m_placementMarkerInstance = new GameObject("PlacementMarker");
        }

        if (!m_placementMarkerInstance.activeSelf)
        {
            m_placementMarkerInstance.SetActive(true);
        }

        if (!m_placementMarkerInstance.transform.parent)
        {
            m_placementMarkerInstance.transform.SetPositionAndRotation(point, Quaternion.FromToRotation(Vector3.up, normal));
        }
    }

    private void HideMarker()
    {
        if (m_placementMarkerInstance && m_placementMarkerInstance.activeSelf)
        {
            m_placementMarkerInstance.SetActive(false);
        }
    }

    private static void ClearSupportAround(Vector3 position)
    {
        int count = Physics.OverlapSphereNonAlloc(position, 4f, s_overlapBuffer, LayerMask.GetMask("piece", "piece_nonsolid"));
        for (int i = 0; i < count; i++)
        {
            WearNTear wear = s_overlapBuffer[i].GetComponentInParent<WearNTear>();
            if (wear)
            {
                wear.ClearCachedSupport();
            }
        }

        System.Array.Clear(s_overlapBuffer, 0, count);
    }

    private static void SetLayerRecursive(Transform t, int layer)
    {
        t.gameObject.layer = layer;
        foreach (Transform child in t)
        {
            SetLayerRecursive(child, layer);
        }
    }

    /// <summary>The layer ghosts live on, outside every placement and removal mask.</summary>
    private static int GhostLayer()
    {
        int layer = LayerMask.NameToLayer("ghost");
        return layer >= 0 ? layer : 31;
    }

    private static void ShowCenter(string text)
    {
        if (MessageHud.instance)
        {
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, text);
        }
    }

    private static string StatusMessage(PlacementStatus status)
    {
        switch (status)
        {
            case PlacementStatus.NoBuildZone: return "$msg_nobuildzone";
            case PlacementStatus.BlockedbyPlayer: return "$msg_blocked";
            case PlacementStatus.PrivateZone: return "$msg_privatezone";
            case PlacementStatus.MoreSpace: return "$msg_needspace";
            case PlacementStatus.NoTeleportArea: return "$msg_noteleportarea";
            case PlacementStatus.ExtensionMissingStation: return "$msg_extensionmissingstation";
            case PlacementStatus.WrongBiome: return "$msg_wrongbiome";
            case PlacementStatus.NeedCultivated: return "$msg_needcultivated";
            case PlacementStatus.NeedDirt: return "$msg_needdirt";
            case PlacementStatus.NotInDungeon: return "$msg_notindungeon";
            case PlacementStatus.TooHighToReachGround: return "$msg_snowtoodeep";
            case PlacementStatus.NeedDeepSnow: return "$msg_nosnow";
            default: return "$msg_invalidplacement";
        }
    }
}
