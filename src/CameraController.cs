/*
 * Runs a follow camera. Each frame it works out a target point: x and y sit midway between the
 * outermost tracked positions, and z holds the negated horizontal half-size, which is the zoom. It
 * then eases the unshaken position and the CameraFit horizontal size toward that target using
 * unscaled time. Shake from ShakeManager is added after the easing, so it never builds up in the
 * eased position. A static instance and a static deep-fried flag let other scripts reach the
 * camera and choose its post-processing profile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.PostProcessing;
public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake. With several controllers, the last one to wake wins.
    /// </summary>
    public static CameraController instance;
    public CameraSettings settings, arenaSettings;
    private Camera cam;
    /// <summary>
    /// Holds the negated starting size. CalculateTarget's Mathf.Max against it means the camera
    /// never zooms out past its initial horizontal size.
    /// </summary>
    private float maxZoom;
    public Vector3 target, initPos;
    public Vector3 singlePlayerOffset;
    /// <summary>
    /// The starting x and y with z equal to the negated starting size. Both CheckBoundaries and
    /// UpdateBoundaries measure from this point, not from the current position.
    /// </summary>
    private Vector3 defaultTarget;
    private Vector3 posNoShake;
    public float orthographicRatio;
    private CameraFit camFit;
    /// <summary>
    /// Recomputed at the end of every Update from the size just written to CameraFit.
    /// </summary>
    [HideInInspector]
    public float maxX, minX, maxY, minY;
    /// <summary>
    /// When noTracking is true, Update skips player tracking and only eases toward whatever target
    /// holds, for example one set through SetTarget.
    /// </summary>
    public bool updateHorizontalSize = true, noTracking;
    /// <summary>
    /// Read only in the branch that tracks exactly one player. CameraZone writes them.
    /// </summary>
    public bool overrideX, overrideY, overrideZ;
    public Vector3 overridePosition;

    public Camera GUICam;

    private List<PlayerData> trackedPlayers;
    private bool multiplayer;
    public PostProcessingProfile regularPostProcessing, deepFriedPostProcessing;
    private PostProcessingBehaviour postProcessingBehaviour;

    /*Removed the offset due to the fact that bg parallax affected so it doesn't show empty space
     * but this value ensures some offset from the terrain boundaries
     */
    private float horizontalSizeNoOffset;
    public static float horizontalSizeOffsetVal;
    public static bool deepFriedMode;
    /// <summary>
    /// Needs Camera and CameraFit on the same object. The initial CameraFit size seeds maxZoom,
    /// defaultTarget and the eased size before any Update changes it.
    /// </summary>
    void Awake()
    {
        instance = this;
        cam = GetComponent<Camera>();
        trackedPlayers = new List<PlayerData>();
        cam.allowHDR = true;
        camFit = GetComponent<CameraFit>();
        maxZoom = -camFit.horizontalSize;
        initPos = transform.position;
        defaultTarget = new Vector3(transform.position.x, transform.position.y, -camFit.horizontalSize);
        horizontalSizeNoOffset = camFit.horizontalSize;
        target = defaultTarget;
        posNoShake = transform.position;
        postProcessingBehaviour = GetComponent<PostProcessingBehaviour>();
    }
    /// <summary>
    /// Picks the profile from the static flag. DeepFry below forces the deep-fried profile whatever
    /// the flag says.
    /// </summary>
    public void SetDeepFried()
    {
        if (deepFriedMode)
            postProcessingBehaviour.profile = deepFriedPostProcessing;
        else
            postProcessingBehaviour.profile = regularPostProcessing;
    }
    public void DeepFry()
    {
        postProcessingBehaviour.profile = deepFriedPostProcessing;
    }
    /// <summary>
    /// Falls back to Camera.main when no controller has woken yet or its camera is missing.
    /// </summary>
    public static Camera GetCamera()
    {
        if (instance != null && instance.cam != null)
            return instance.cam;
        return Camera.main;
    }
    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps a disabled camera from reacting to
    /// level initialization.
    /// </summary>
    void OnEnable()
    {
        EventManager.OnLevelInitialized += Initialize;
    }
    void OnDisable()
    {
        EventManager.OnLevelInitialized -= Initialize;
    }
    public void Initialize()
    {
        // Cached once per level and read by UpdatePositions every frame.
        multiplayer = ModManager.IsMultiplayerMode();
    }
    public void CaptureScreenshot()
    {
        /*to synthesize everything in a scene in one screenshot, capture a screenshot for every
         * individual theme i.e. create different names for the screenshot to use for differently themes levels
         * then in the editor combine them together 
        */

        ScreenCapture.CaptureScreenshot(SceneNameToScreenshotPath(Application.loadedLevelName));
        Debug.Log("SCREENSHOT CAPTURED!");
    }
    public static string SceneNameToScreenshotPath(string scenePath, bool resources = false)
    {
        // Example: "Level_Forest_12T.unity" splits into Level, Forest, 12T, unity. Because 12T
        // contains a capital T, this gives
        // "Assets/Resources/TargetScreenshots/Forest/screenshot12T.png". With resources set it
        // gives the same path without the folder prefix and extension, ready for Resources.Load.
        // Fewer than three parts throws IndexOutOfRangeException.
        string[] s = scenePath.Split(new char[] { '_', '.' });
        bool target = s[2].Contains("T");
        if (target)
        {
            if (resources)
                return "TargetScreenshots/" + s[1] + "/screenshot" + s[2];
            else
                return "Assets/Resources/TargetScreenshots/" + s[1] + "/screenshot" + s[2] + ".png";
        }
        if (resources)
            return "Screenshots/" + s[1] + "/screenshot" + s[2];
        else
            return "Assets/Resources/Screenshots/" + s[1] + "/screenshot" + s[2] + ".png";
    }
    void Start()
    {

        // In arena play with a playlist, the arena settings are used when assigned, and tracking
        // comes from the current level instead of from the settings.
        if(GameManager.instance.PlayingInArena() && GameManager.currentPlaylist)
        {
            if(arenaSettings != null)
            settings = arenaSettings;
            noTracking = !GameManager.currentPlaylist.GetCurrentLevel().cameraTracking;
            if(noTracking && ModManager.DeathmatchActive())
            {
                // Position and posNoShake move together so easing does not pull the camera back.
                // The target takes only x and y so the zoom is unchanged.
                transform.position += settings.stockModeOffset;
                posNoShake = transform.position;
                target += new Vector3(settings.stockModeOffset.x, settings.stockModeOffset.y, 0f);
            }
        }
        else
        {
            noTracking = settings.noTracking;
        }
        singlePlayerOffset = settings.singlePlayerOffset;
        if (TargetManager.instance != null)
        {
            // When a TargetManager exists, the camera is off for exactly one frame and
            // EnableCamera turns it back on.
            cam.enabled = false;
            StartCoroutine(EnableCamera());
        }

    }
    private IEnumerator EnableCamera()
    {
        yield return null;
        cam.enabled = true;
    }
	
    void Update()
    {
        if (!noTracking)
        {
            UpdatePositions();
            CalculateTarget();
        }
        // Lerp clamps its factor to 1. Example: scrollCoefX 5 and a 0.02 s frame close 10% of the
        // remaining gap each frame.
        posNoShake = Vector3.Lerp(posNoShake, target + settings.offset, settings.scrollCoefX * Time.unscaledDeltaTime);
        // Zoom comes from the CameraFit size, so the transform's z is kept unchanged.
        posNoShake = new Vector3(posNoShake.x, posNoShake.y, transform.position.z);
        transform.position = posNoShake + (Vector3)ShakeManager.instance.GetShakeVector();
        // Follows the same easing as position, with scrollCoefZ and toward the size encoded in
        // target.z.
        horizontalSizeNoOffset = Mathf.Lerp(horizontalSizeNoOffset, -target.z, settings.scrollCoefZ * Time.unscaledDeltaTime);
        if (updateHorizontalSize)
            camFit.horizontalSize = horizontalSizeNoOffset-horizontalSizeOffsetVal;
        UpdateBoundaries();
    }

    /// <summary>
    /// In deathmatch every active player is tracked. Single player uses the living-player list
    /// directly. Multiplayer copies the living players until the game is over, then keeps the last
    /// list so the framing holds.
    /// </summary>
    private void UpdatePositions()
    {
        
        if (ModManager.DeathmatchActive())
        {

            trackedPlayers = new List<PlayerData>(GameManager.instance.activePlayers);
        }
        else if(!multiplayer)
        {
            trackedPlayers = GameManager.instance.GetLivingPlayers();
            
        }
        else if(!GameManager.instance.GameOver())
        {
            trackedPlayers = new List<PlayerData>(GameManager.instance.GetLivingPlayers());
        }
    }

    /// <summary>
    /// With no tracked players, the target keeps its previous value.
    /// </summary>
    private void CalculateTarget()
    {
        Vector3 newTarget = Vector3.zero;
        if (trackedPlayers.Count > 1)
        {
            List<float> xPositions = new List<float>();
            List<float> yPositions = new List<float>();

            foreach (PlayerData p in trackedPlayers)
            {
                xPositions.Add(p.recentPlayerPosition.x);
                yPositions.Add(p.recentPlayerPosition.y);
            }

            // Item crates widen the framing only when more than one player is tracked.
            foreach (ItemCrate c in ItemCrate.crateList)
            {
                xPositions.Add(c.transform.position.x);
                yPositions.Add(c.transform.position.y);
            }

            xPositions.Sort();
            yPositions.Sort();
            // Example: x values -4, 2 and 10 give a centre of (-4 + 10) / 2 = 3.
            newTarget.x = (xPositions[0] + xPositions[xPositions.Count - 1]) * 0.5f;
            newTarget.y = (yPositions[0] + yPositions[yPositions.Count - 1]) * 0.5f;
            {
                // Vertical spread is scaled by aspect into horizontal units. Example: width 14 +
                // marginX 4 = 18 against height 6 × 16/9 + marginY 2 ≈ 12.7, so distance is 18.
                float distance = Mathf.Max(xPositions[xPositions.Count - 1] - xPositions[0] + settings.playerMarginX
                                                                        , (yPositions[yPositions.Count - 1] - yPositions[0]) * cam.aspect + settings.playerMarginY);
                newTarget.z = -distance * settings.zoomCoef;
                // Min against minZoom sets the smallest size, and Max against maxZoom sets the
                // largest. Example: maxZoom -20 turns -30 into -20.
                newTarget.z = Mathf.Min(newTarget.z, settings.minZoom);
                newTarget.z = Mathf.Max(newTarget.z, maxZoom);
                target = settings.stayWithinBoundaries ? CheckBoundaries(newTarget) : newTarget;
                if(ModManager.StockModeActive())
                {
                    // Added after the boundary check, so this offset, including its z, is not
                    // clamped.
                    target += settings.stockModeOffset;
                }
            }
        }
        else if (trackedPlayers.Count == 1)
        {
            newTarget = trackedPlayers[0].recentPlayerPosition + singlePlayerOffset;
            if (overrideX)
                newTarget.x = overridePosition.x;
            if (overrideY)
                newTarget.y = overridePosition.y;
            if (overrideZ)
                newTarget.z = overridePosition.z;
            target = settings.stayWithinBoundaries ? CheckBoundaries(newTarget) : newTarget;
        }
    }

    /// <summary>
    /// Walks from defaultTarget toward the requested point in steps of 0.1. The x loop runs while
    /// the view's edges (centre ± size) stay inside the terrain range, which is widened by the
    /// bounds offset and narrowed by the margin. The y loop does the same with size / aspect. Each
    /// check comes before its step, so the last step can cross the limit by up to 0.1. The safety
    /// value caps each axis at about 200 steps. If neither loop runs, z stays at defaultTarget.z.
    /// </summary>
    public Vector3 CheckBoundaries(Vector3 target)
    {
        Vector3 adjustedTarget = defaultTarget;
        float horizonalZoom = -target.z;
        float safety = 20f;
        while (adjustedTarget.x + horizonalZoom < TerrainManager.instance.xMax + TerrainManager.instance.xBoundsOffset - settings.margin && adjustedTarget.x - horizonalZoom > TerrainManager.instance.xMin - TerrainManager.instance.xBoundsOffset + settings.margin && adjustedTarget.x != target.x && safety > 0)
        {
            float newX = Mathf.MoveTowards(adjustedTarget.x, target.x, 0.1f);
            adjustedTarget.Set(newX, adjustedTarget.y, target.z);
            safety -= 0.1f;
        }

        safety = 20f;
        float verticalZoom = -target.z / (cam.aspect);
        while (adjustedTarget.y + verticalZoom < TerrainManager.instance.yMax + TerrainManager.instance.yBoundsOffset - settings.margin && adjustedTarget.y - verticalZoom > TerrainManager.instance.yMin - TerrainManager.instance.yBoundsOffset + settings.margin && adjustedTarget.y != target.y && safety > 0)
        {
            float newY = Mathf.MoveTowards(adjustedTarget.y, target.y, 0.1f);
            adjustedTarget.Set(adjustedTarget.x, newY, target.z);
            safety -= 0.1f;
        }

        return adjustedTarget;
    }

    /// <summary>
    /// Example: a default centre of x 0, size 20 and aspect 2 give an x range of -20 to 20 and a y
    /// range of -10 to 10.
    /// </summary>
    public void UpdateBoundaries()
    {
        Vector3 cameraEdges = defaultTarget;
        float horizontalZoom = camFit.horizontalSize;
        maxX = cameraEdges.x + horizontalZoom;
        minX = cameraEdges.x - horizontalZoom;

        float verticalZoom = horizontalZoom / cam.aspect;
        maxY = cameraEdges.y + verticalZoom;
        minY = cameraEdges.y - verticalZoom;

    }
    /// <summary>
    /// Without snap, only the target changes and Update eases toward it. With snap, position and
    /// size jump at once, and the next Update applies horizontalSizeOffsetVal.
    /// </summary>
    public void SetTarget(Vector3 vec,bool snap = false)
    {
        target = vec;
        if(snap)
        {
            transform.position = new Vector3(vec.x, vec.y, transform.position.z);
            posNoShake = transform.position;
            camFit.horizontalSize = -target.z;
            horizontalSizeNoOffset = -target.z;
        }
    }
}
