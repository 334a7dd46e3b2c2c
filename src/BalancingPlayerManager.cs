/*
 * Keeps a balancing object spawned at the world point under a screen-space hook marker. It is
 * created when this component is enabled and destroyed when it is disabled.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

public class BalancingPlayerManager : MonoBehaviour {

    public Transform hookPoint;
    public GameObject balancingPrefab;

    private Vector2 hookPos;
    private GameObject balancing;

    private void Awake()
    {
        // The hook's position is treated as screen coordinates. It is worked out in Awake so that
        // OnEnable, which runs next, can spawn at it. If a player camera exists, its zoom and
        // position are reset.
        hookPos = ProCamera2D.Instance.GetComponent<Camera>().ScreenToWorldPoint(hookPoint.position);
        if(PlayerController.camera != null)
        {
            PlayerController.camera.orthographicSize = PlayerController.initialCameraZoom;
            ProCamera2D.Instance.MoveCameraInstantlyToPosition(Vector2.zero);
        }
    }

    void OnEnable()
    {
        balancing = Instantiate(balancingPrefab, hookPos, Quaternion.identity);
    }

    void OnDisable()
    {
        Destroy(balancing);
        balancing = null;
    }

    void Update()
    {
        // Recomputed every frame, so the object follows the marker while the camera moves.
        hookPos = ProCamera2D.Instance.GetComponent<Camera>().ScreenToWorldPoint(hookPoint.position);
        if (balancing != null)
        {
            balancing.transform.position = hookPos;
        }
    }
}
