// Stand-in for the game's GameCamera: a third-person camera that follows the local player's eye,
// behind and above it along the look direction, with wheel zoom unless the wheel turns a shown build ghost.
// It comes in towards the eye where the terrain or a piece would stand closer to it than m_clearance.
using System.Runtime.CompilerServices;
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private static readonly int s_blockingMask = LayerMask.GetMask("terrain", "piece", "static_solid", "Default");

    public Camera m_camera;

    /// <summary>Distance change per unit of wheel.</summary>
    public float m_zoomSens = 10f;

    public float m_distance = 4f;
    public float m_minDistance = 1f;
    public float m_maxDistance = 8f;

    /// <summary>Height of the camera above the line through the eye.</summary>
    public float m_height = 0.5f;

    /// <summary>Room kept between the camera and the terrain or the pieces.</summary>
    public float m_clearance = 0.35f;

    public float m_nearClipPlaneMin = 0.1f;
    public float m_nearClipPlaneMax = 0.5f;

    static GameCamera()
    {
        Game.RegisterHostDriven();
    }

    public void Awake()
    {
        instance = this;
        if (!m_camera)
        {
            m_camera = GetComponent<Camera>();
            if (!m_camera)
            {
                m_camera = gameObject.AddComponent<Camera>();
            }
        }
    }

    public void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>Follows the local player; the host calls it once a frame after Player.Update.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCamera(float dt)
    {
        Player player = Player.m_localPlayer;
        if (!player || !player.m_eye)
        {
            return;
        }

        float wheel = ZInput.GetMouseScrollWheel();
        bool ghostShown = player.InPlaceMode() && player.m_placementGhost && player.m_placementGhost.activeSelf;
        if (wheel != 0f && !ghostShown && PlayerController.TakeInput())
        {
            m_distance -= wheel * m_zoomSens * 0.1f;
        }

        m_distance = Mathf.Clamp(m_distance, m_minDistance, m_maxDistance);

        Transform eye = player.m_eye;
        Quaternion look = eye.rotation;
        Vector3 position = eye.position + Vector3.up * m_height - look * Vector3.forward * m_distance;
        Vector3 back = (position - eye.position).normalized;
        if (Physics.SphereCast(eye.position, m_clearance, back, out RaycastHit hit, Vector3.Distance(position, eye.position), s_blockingMask, QueryTriggerInteraction.Ignore))
        {
            position = eye.position + back * Mathf.Max(0f, hit.distance - 0.01f);
        }

        transform.SetPositionAndRotation(position, look);
        if (m_camera)
        {
            m_camera.nearClipPlane = Mathf.Clamp(m_distance * 0.05f, m_nearClipPlaneMin, m_nearClipPlaneMax);
        }
    }
}
