/*
 * Runs one score marker in a player's score display. Awake chooses the marker sprite from the
 * active game mode unless the zone is custom. ActivatePoint fills the marker for a player and
 * slot. Static 4-by-20 tables, shared by every instance, keep the random jitter and the score type
 * chosen when a point is first earned, so a redraw with newPoint false puts it back the same way.
 * UpdateIcon eases scale and colour toward their targets each frame, and CancelPoint lays a copy
 * of the x prefab over the marker.
 */
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;
using TMPro;

public class ScoreZone : MonoBehaviour
{
    //Score Zone Variables
    [SerializeField]
    GameObject point;
    enum Phase { Empty, Active, Cancelled }
    Phase currentPhase;
    public Color startingColor;
    public float scaleLerp;
    public float colorLerp;
    public float gravScale;
    Color color;
    Image img;

    public Sprite ratStratIcon;
    public Sprite teamIcon;
    public Sprite freezeIcon;
    public Sprite cumulativeIcon;
    public Sprite hattrickSprite;
    public Sprite blitzSprite;
    public Sprite crownScore;

    TextMeshProUGUI cumulativeText;
    int playerNum;

    public GameObject x;
    int slot;
    /// <summary>
    /// Indexed [playerNum, slot]; values outside 0–3 or 0–19 throw.
    /// </summary>
    static Vector2[,] savedPositionOffsets = new Vector2[4, 20];
    static ScoreInfo[,] scoreTypes = new ScoreInfo[4, 20];
    static float[,] savedRotationOffsets = new float[4, 20];
    public bool custom;
    /// <summary>
    /// Until activation the marker eases toward scale 2; ActivatePoint sets 1, or 1.4 for the
    /// winning slot.
    /// </summary>
    float targetScale = 2;

    void Awake()
    {
        currentPhase = Phase.Empty;
        img = point.GetComponent<Image>();
        cumulativeText = GetComponentInChildren<TextMeshProUGUI>();
        cumulativeText.gameObject.SetActive(false);
        if (!custom)
        {
            if (ModManager.DeathmatchTimerActive(true))
            {
                cumulativeText.gameObject.SetActive(true);
                img.sprite = cumulativeIcon;
            }
            else if (ModManager.DeathmatchActive())
            {
                img.sprite = blitzSprite;
                img.GetComponent<RectTransform>().sizeDelta = new Vector2(180, 180);
            }
            else if (ModManager.TeamsActive())
            {
                if (ModManager.FreezeTagActive())
                {
                    img.sprite = freezeIcon;
                }
                else
                {
                    img.sprite = teamIcon;
                }
            }
            else if (ModManager.GetCurrentMode() == ModManager.GameMode.Ratstrats)
            {
                img.sprite = ratStratIcon;
            }
        }
    }


    void Start()
    {
        img.color = startingColor;
        if (custom)
        {
            color = startingColor;
        }
    }

    public void SetAsCrown()
    {
        GetComponent<Image>().sprite = crownScore;
    }

    void Update()
    {
        UpdateIcon();
    }

    public Vector3 ActivatePoint(int playerNum, int slot, bool newPoint, bool cancel = false, ScoreInfo type = null)
    {
        // When redrawing an existing point the stored type wins over the argument; otherwise the
        // argument is used, or a default ScoreInfo (Shot, numPoints -1).
        if (!newPoint && scoreTypes[playerNum, slot] != null)
        {
            type = scoreTypes[playerNum, slot];
        }
        else if (type == null)
        {
            type = new ScoreInfo();
        }

        this.slot = slot;
        this.playerNum = playerNum;
        // SetColor stores the colour with alpha lowered by 1, so an inactive marker fades out and
        // activation brings alpha back up.
        color += new Color(0, 0, 0, 1);
        if (!cancel)
        {
            if (newPoint)
            {
                // Jitter is rolled and stored only for a new point, so later redraws reuse the
                // same offset and tilt.
                savedPositionOffsets[playerNum, slot] = new Vector2((GameManager.instance.RandomFloat() * 40) - 20, (GameManager.instance.RandomFloat() * 40) - 20);
                savedRotationOffsets[playerNum, slot] = (GameManager.instance.RandomFloat() * 60) - 30;
                scoreTypes[playerNum, slot] = type;
            }

            // The offsets are added to the marker's current local position and rotation.
            point.transform.localPosition = new Vector3(point.transform.localPosition.x + savedPositionOffsets[playerNum, slot].x, point.transform.localPosition.y + savedPositionOffsets[playerNum, slot].y, point.transform.localPosition.z);
            point.transform.localEulerAngles = new Vector3(point.transform.localEulerAngles.x, point.transform.localEulerAngles.y, point.transform.localEulerAngles.z + savedRotationOffsets[playerNum, slot]);
            if (type.hatTrick)
            {
                img.sprite = hattrickSprite;
            }
        }

        currentPhase = Phase.Active;
        img.enabled = true;
        // -1 is the default meaning no count, and the text is left as it was.
        if (type.numPoints > -1)
        {
            cumulativeText.text = type.numPoints.ToString();
        }

        targetScale = 1;
        // Slots are zero-based, so slot + 1 == scoreToWin is the deciding point and is drawn
        // larger, except in deathmatch.
        if (slot + 1 == GameManager.instance.scoreToWin && !ModManager.DeathmatchActive())
        {
            targetScale = 1.4f;
        }
        return point.transform.position;
    }

    public void CancelPoint()
    {
        Debug.Log("Cancelled");
        currentPhase = Phase.Cancelled;
        // The x prefab must carry a ScoreZone. Its ActivatePoint call has cancel true, so it
        // reuses this slot's stored type without moving by the jitter again.
        GameObject off = Instantiate(x, transform.position, Quaternion.identity);
        off.transform.parent = transform;
        off.transform.position = transform.position;
        off.GetComponent<ScoreZone>().ActivatePoint(playerNum, slot, false, true);
        off.transform.localScale = new Vector3(2, 2, 1);
        RuntimeManager.PlayOneShot("event:/Point_LossX");
    }

    public void SetColor(Color c)
    {
        color = c - new Color(0, 0, 0, 1);
    }

    void UpdateIcon()
    {
        // Unscaled time keeps the easing going while timeScale is 0; each frame closes a fraction
        // of scaleLerp × delta of the remaining gap.
        point.transform.localScale = Vector3.Lerp(point.transform.localScale, new Vector3(targetScale, targetScale, 1), scaleLerp * Time.unscaledDeltaTime);
        img.color = Color.Lerp(img.color, color, colorLerp * Time.unscaledDeltaTime);
        // Doubling brightens the text relative to the icon; every channel is doubled, alpha too.
        cumulativeText.color = img.color * 2;
    }

    public bool Active()
    {
        return currentPhase == Phase.Active;
    }
}


/// <summary>
/// Describes one scored point; numPoints -1 means no count is shown.
/// </summary>
public class ScoreInfo
{
    public Player.ReasonForDeath deathType;
    public bool miniMe;
    public bool hatTrick;
    public int numPoints;
    public ScoreInfo(Player.ReasonForDeath type = Player.ReasonForDeath.Shot, bool hat = false, bool mini = false, int numPoints = -1)
    {
        deathType = type;
        miniMe = mini;
        hatTrick = hat;
        this.numPoints = numPoints;
    }
}
