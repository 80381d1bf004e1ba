/*
 * Drives a follow camera. Each frame the living character with ID 0 sets a target and an up
 * direction, and the unshaken position eases toward that target. The CameraFit horizontal size
 * eases toward the negated target z, and screen shake is added on top. Level initialization
 * records whether several players are alive, and SetTarget lets other code move or snap the
 * target.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EA_Camera_Override : MonoBehaviour {
    public static CameraController instance;
    public CameraSettings settings;
    Camera cam;
    float maxZoom;
    [HideInInspector]
    public Vector3 target;
    [HideInInspector]
    public Vector3 initPos;
    [HideInInspector]
    public Vector3 singlePlayerOffset;
    Vector3 defaultTarget;
    Vector3 posNoShake;
    public float orthographicRatio;
    CameraFit camFit;
    [HideInInspector]
    public float maxX;
    [HideInInspector]
    public float minX;
    [HideInInspector]
    public float maxY;
    [HideInInspector]
    public float minY;
    public bool noTracking;
    public bool overrideX;
    public bool overrideY;
    public bool overrideZ;
    public Camera GUICam;
    List<PlayerData> trackedPlayers;
    bool multiplayer;
    public Vector3 noZoomOffset;
    public Vector3 fullZoomOffset;
    public float scrollCoefX;
    public float scrollCoefZ;
    public float fixedScrollCoefX;
    public float fixedScrollCoefZ;
    public Vector3 fixedFramePosition;
    bool fixedFrame;
    public float rotationLerpSpeed = 3;
    public float rotationDotLerpSpeed = 3;
    public float zoomLerp = 1;
    public float zoomWait = 1;
    public float zoomLerpDuration = 3;

    void Awake() {
        cam = GetComponent<Camera>();
        trackedPlayers = new List<PlayerData>();
        cam.allowHDR = true;
        camFit = GetComponent<CameraFit>();
        // Depth along z stands for zoom: a target z of -horizontalSize means the current fit size,
        // and Update reads -target.z back as the size.
        maxZoom = -camFit.horizontalSize;
        initPos = transform.position;
        defaultTarget = new Vector3(transform.position.x, transform.position.y, -camFit.horizontalSize);
        target = defaultTarget;
        posNoShake = transform.position;
    }

    void OnEnable() {
        EventManager.OnLevelInitialized += Initialize;
    }

    void OnDisable() {
        EventManager.OnLevelInitialized -= Initialize;
    }

    public void Initialize() {
        // This is counted once per level. With more than one player alive, UpdatePositions stops
        // refreshing the list once the game is over.
        multiplayer = GameManager.instance.GetLivingPlayers().Count > 1;
    }

    void Start() {
        if (GameManager.instance.PlayingInArena() && GameManager.currentPlaylist) {
            noTracking = !GameManager.currentPlaylist.GetCurrentLevel().cameraTracking;
        } else {
            noTracking = settings.noTracking;
        }
        singlePlayerOffset = settings.singlePlayerOffset;
    }

    void Update() {
        if (!noTracking) {
            UpdatePositions();
            CalculateTarget();
        }
        // Keeps z current before easing, so z also eases toward target.z.
        posNoShake = new Vector3(posNoShake.x, posNoShake.y, transform.position.z);
        if (!fixedFrame) {
            posNoShake = Vector3.Lerp(posNoShake, target, scrollCoefX * Time.unscaledDeltaTime);
            camFit.horizontalSize = Mathf.Lerp(camFit.horizontalSize, -target.z, scrollCoefZ * Time.unscaledDeltaTime);
        } else {
            posNoShake = Vector3.Lerp(posNoShake, target, fixedScrollCoefX * Time.unscaledDeltaTime);
            camFit.horizontalSize = Mathf.Lerp(camFit.horizontalSize, -target.z, fixedScrollCoefZ * Time.unscaledDeltaTime);
        }
        // Shake is added only to the rendered position, and posNoShake stays unshaken so offsets
        // never build up from frame to frame.
        transform.position = posNoShake + (Vector3)ShakeManager.instance.GetShakeVector();
        UpdateBoundaries();
    }

    IEnumerator ZoomOut() {
        // A zoomLerp of 0 offsets the camera by fullZoomOffset. After zoomWait seconds it climbs
        // to 1 over zoomLerpDuration seconds, which returns the offset to singlePlayerOffset.
        zoomLerp = 0;
        yield return new WaitForSeconds(zoomWait);
        float t = 0;
        while (t < 1) {
            t += Time.deltaTime / zoomLerpDuration;
            zoomLerp = t;
            yield return null;
        }
        zoomLerp = 1;
    }

    void UpdatePositions() {
        if (!multiplayer || !GameManager.instance.GameOver()) {
            trackedPlayers = GameManager.instance.GetLivingPlayers();
        }
    }

    void CalculateTarget() {
        foreach (PlayerData pd in trackedPlayers) {
            // Only character ID 0 steers the camera, and if several match, the last one in the
            // list sets the target.
            if (pd.character.characterID == 0) {
                Vector3 upTarget = fixedFrame ? Vector3.up : pd.player.transform.up;
                // The step grows as the camera's up already matches the goal. With both speeds at
                // 3 and 0.016 s per frame, a dot of 1 gives 0.096, and a dot of 0 or less gives
                // 0.048.
                float rotationStep = Time.unscaledDeltaTime * rotationLerpSpeed + rotationDotLerpSpeed * Time.unscaledDeltaTime * Mathf.Clamp01(Vector3.Dot(transform.up, upTarget));
                transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.Lerp(transform.up, upTarget, rotationStep));

                Vector3 newTarget = pd.recentPlayerPosition + Vector3.Lerp(transform.rotation * singlePlayerOffset, transform.rotation * fullZoomOffset, 1 - zoomLerp);
                if (fixedFrame) {
                    target = fixedFramePosition;
                } else if (settings.stayWithinBoundaries) {
                    target = CheckBoundaries(newTarget);
                } else {
                    target = newTarget;
                }
            }
        }
    }

    public Vector3 CheckBoundaries(Vector3 target) {
        Vector3 result = defaultTarget;
        // Half size comes from target z and aspect and is used for both axes, so z of -10 with
        // aspect 2 gives 5.
        float halfSize = -target.z / cam.aspect;
        // Walks from the default position toward the target in 0.1 steps while both view edges
        // stay inside the terrain margin.
        while (result.x + halfSize < TerrainManager.instance.xMax - settings.margin && result.x - halfSize > TerrainManager.instance.xMin + settings.margin && result.x != target.x) {
            result.Set(Mathf.MoveTowards(result.x, target.x, 0.1f), result.y, target.z);
        }
        while (result.y + halfSize < TerrainManager.instance.yMax - settings.margin && result.y - halfSize > TerrainManager.instance.yMin + settings.margin && result.y != target.y) {
            result.Set(result.x, Mathf.MoveTowards(result.y, target.y, 0.1f), target.z);
        }
        return result;
    }

    public void UpdateBoundaries() {
        float horizontalSize = camFit.horizontalSize;
        // Bounds are measured around the default position, not the current one, so size 10 with
        // aspect 2 spans 20 wide and 10 tall.
        maxX = defaultTarget.x + horizontalSize;
        minX = defaultTarget.x - horizontalSize;
        float verticalSize = horizontalSize / cam.aspect;
        maxY = defaultTarget.y + verticalSize;
        minY = defaultTarget.y - verticalSize;
    }

    public void SetTarget(Vector3 vec, bool snap = false) {
        target = vec;
        // Snapping sets the position, the unshaken position and the size at once, and without it
        // Update eases toward the new target.
        if (snap) {
            transform.position = new Vector3(vec.x, vec.y, transform.position.z);
            posNoShake = transform.position;
            camFit.horizontalSize = -target.z;
        }
    }
}
