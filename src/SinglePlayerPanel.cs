/*
 * Runs a single-player character-select panel. It slides down while assigned, lets the player
 * cycle characters with the horizontal UI axis while the break-the-targets screen is current, and
 * animates a portrait slide and palette blend on each change. The chosen index is kept in the
 * static singlePlayerChar, so it carries over to later panel instances, and the first Awake picks
 * it at random. Each frame, Update refreshes position and portrait before reading input.
 * UpdatePortrait compares oldCharNum with charNum to decide between starting the PortraitSwap
 * coroutine and snapping with SetPortrait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired;
using TANKS;

public class SinglePlayerPanel : MonoBehaviour
{
    /// <summary>
    /// Static flag: once it is true, later Awake calls keep the stored choice instead of picking a
    /// new random character. ChangeCharacter also sets it.
    /// </summary>
    public static bool changed;

    /// <summary>
    /// Static index into GameManager.instance.characters. Awake writes it on the first run and
    /// every ChangeCharacter writes it after that.
    /// </summary>
    public static int singlePlayerChar;


    /// <summary>
    /// Distance in anchored units that the panel sits below its default position while assigned.
    /// </summary>
    public float dropDownAmount;
    public float dropOutTime;
    public LobbyManager manager;
    private Vector3 target;
    private Vector3 defaultPos;


    private int charNum;
    /// <summary>
    /// A value of -1 means no change has happened yet, so UpdatePortrait snaps through SetPortrait
    /// every frame instead of animating.
    /// </summary>
    private int oldCharNum = -1;
    private bool lockSpawn;



    public TextMeshProUGUI playerName;

    public LobbyArrow left;
    public LobbyArrow right;

    public Image portrait;
    public Image portraitShadow;
    public Image portrait2;
    public Image portraitShadow2;
    public Image hull;
    private Color hullColor;
    public Transform portraitHolder1;
    public Transform portraitHolder2;
    public Image camoBack;
    public RawImage camoMid;
    public RawImage camoTop;
    public RawImage background;
    public Transform spawnPoint;
    public Palette emptyPalette;
    [HideInInspector]

    public int num;
    private bool isReady;

    private bool active;

    [HideInInspector]
    public int playerID;



    private float dropOutAmount;

    /// <summary>
    /// Both curves are sampled with t running from 0 to 1. cycleCurve times the slide in
    /// PortraitSwap and readyCurve times the white flash in ReadySwap.
    /// </summary>
    public AnimationCurve cycleCurve;
    public AnimationCurve readyCurve;

    /// <summary>
    /// Its lock state decides whether the random pick in Awake can land on index 4.
    /// </summary>
    public Character santi;

    /// <summary>
    /// When false, the panel returns to its default position, hides the portraits and shows
    /// emptyPalette colours.
    /// </summary>
    [HideInInspector]
    public bool assigned = true;


    /// <summary>
    /// True while PortraitSwap is running. SetPortrait clears it.
    /// </summary>
    private bool lerping;


    private const string dropIn = "DROP IN";
    private const string confirm = "CONFIRM";
    private const string ready = "DROP IN";

    /// <summary>
    /// FMOD event paths indexed by character number. There are five entries, so the index passed to
    /// MouseOverChirpPrivate must stay below five.
    /// </summary>
    private string[] mouseOverPathArray = new string[]{
        "event:/MouseOver_Nalani",
        "event:/MouseOver_Rohan",
        "event:/MouseOver_Momo",
        "event:/MouseOver_Wagner",
        "event:/MouseOver_Santi"
    };

    private void Awake()
    {
        // Cached so UpdatePosition can always compute its target from the original spot.
        defaultPos = GetComponent<RectTransform>().anchoredPosition;
        target = defaultPos;
        hullColor = hull.color;


        // Only the first Awake picks a character. When santi is locked the range is one smaller,
        // which keeps index 4 out of the pick.
        if (!changed)
        {
            changed = true;
            if (santi.IsLocked())
            {
                singlePlayerChar = GameManager.instance.random.Next(0, 4);
            }
            else
            {
                singlePlayerChar = GameManager.instance.random.Next(0, 5);
            }
        }

        charNum = singlePlayerChar;
        UpdatePortrait();
    }

    /// <summary>
    /// Input uses the active value from the previous frame, because active is recomputed only after
    /// HandleInput has run.
    /// </summary>
    void Update()
    {

        UpdatePosition();
        UpdatePortrait();

        if (active && !SceneLoader.loading)
        {
            HandleInput();

        }

        active = MainMenuManager.currentScreen == MainMenuManager.Screens.breakTheTargets && !ExpMenu.LevellingUp;
    }

    void UpdatePosition()
    {
        if (!assigned)
        {
            target = defaultPos;
        }
        else { 
            target = defaultPos + Vector3.down * dropDownAmount;
        }

        // Eases toward the target by a fraction of the gap each frame. At 60 fps the factor is
        // 12/60 = 0.2, so each frame closes 20% of the remaining distance. Unscaled time keeps it
        // moving when timeScale is 0.
        GetComponent<RectTransform>().anchoredPosition = Vector3.Lerp(GetComponent<RectTransform>().anchoredPosition, target, 12 * Time.unscaledDeltaTime);
    }

    void UpdatePortrait()
    {
        portrait.gameObject.SetActive(assigned);
        portraitShadow.gameObject.SetActive(assigned);
        portrait2.gameObject.SetActive(assigned);
        portraitShadow2.gameObject.SetActive(assigned);
        if (!assigned)
        {
            background.color = emptyPalette.baseColor;
            camoBack.color = emptyPalette.baseColor;
            camoMid.color = emptyPalette.midColor;
            camoTop.color = emptyPalette.topColor;
            playerName.text = string.Empty;
            portrait.sprite = null;
            portraitShadow.sprite = null;
        }
        else
        {
            // Runs once per change: the old sprite goes into holder 1 and the new one into holder
            // 2. If a slide is already in progress, the panel snaps to the final state instead of
            // stacking another slide. Setting oldCharNum afterwards stops the next frame from
            // retriggering.
            if (oldCharNum != -1)
            {
                if (oldCharNum != charNum)
                {

                    portrait.sprite = GameManager.instance.characters[oldCharNum].GetPortrait();
                    portraitShadow.sprite = GameManager.instance.characters[oldCharNum].GetPortrait();
                    portrait2.sprite = GameManager.instance.characters[charNum].GetPortrait();
                    portraitShadow2.sprite = GameManager.instance.characters[charNum].GetPortrait();
                    StopCoroutine(PortraitSwap(oldCharNum));

                    if (!lerping)
                        StartCoroutine(PortraitSwap(oldCharNum));
                    else
                    {
                        lerping = false;
                        SetPortrait();
                    }
                    oldCharNum = charNum;
                }
            }
            else
            {
                SetPortrait();
            }

            // Locked characters show the text LOCKED instead of their name.
            playerName.text = GameManager.instance.characters[charNum].IsLocked() ? "LOCKED" : GameManager.instance.characters[charNum].characterName;
            camoMid.texture = GameManager.instance.characters[charNum].camoTexture;
            camoTop.texture = GameManager.instance.characters[charNum].camoTexture;
        }
    }

    /// <summary>
    /// Flashes the palette toward white and back. t grows by 2 per second, so the effect lasts
    /// about half a second. The hull starts from the cached colour and is re-blended from its own
    /// current value each frame.
    /// </summary>
    IEnumerator ReadySwap()
    {

        SetPortrait();

        var newPalette = GameManager.instance.characters[charNum].GetPalette();
        hull.color = hullColor;

        float t = 0;

        while (t < 1)
        {

            t += Time.unscaledDeltaTime * 2;

            float curveT = readyCurve.Evaluate(t);

            background.color = Color.Lerp(newPalette.baseColor, Color.white, curveT);
            camoMid.color = Color.Lerp(newPalette.midColor, Color.white, curveT);
            camoTop.color = Color.Lerp(newPalette.topColor, Color.white, curveT);
            hull.color = Color.Lerp(Color.Lerp(hull.color, GameManager.instance.characters[charNum].color, t), Color.white, curveT);
            yield return null;
        }

        // The loop can overshoot t = 1, so the exact palette values are written at the end.
        background.color = newPalette.baseColor;
        camoMid.color = newPalette.midColor;
        camoTop.color = newPalette.topColor;
        hull.color = GameManager.instance.characters[charNum].color;

    }

    /// <summary>
    /// Slides the old portrait out and the new one in over about a third of a second (t grows by 3
    /// per second), while blending the old palette into the new one.
    /// </summary>
    IEnumerator PortraitSwap(int oldCharNum)
    {

        lerping = true;
        float t = 0;

        float dir = Mathf.Sign(charNum - oldCharNum);

        // A jump of more than one step means the index wrapped, so the direction flips. Example:
        // going from 4 to 0 gives a difference of -4, a sign of -1, and is flipped to +1, the same
        // direction as stepping forward.
        if (Mathf.Abs(charNum - oldCharNum) > 1) {
            dir = -dir;
        }

        portraitHolder1.transform.localPosition = Vector3.zero;
        portraitHolder2.transform.localPosition = new Vector3(200 * dir, 0, 0);
        // Shadows copy the x position of their holder but keep their own y.
        portraitShadow.transform.localPosition = new Vector3(portraitHolder1.transform.localPosition.x, portraitShadow.transform.localPosition.y, 0);
        portraitShadow2.transform.localPosition = new Vector3(portraitHolder2.transform.localPosition.x, portraitShadow2.transform.localPosition.y, 0);

        var palette = GameManager.instance.characters[oldCharNum].GetPalette();
        var newPalette = GameManager.instance.characters[charNum].GetPalette();

        background.color = palette.baseColor;
        camoMid.color = palette.midColor;
        camoTop.color = palette.topColor;

        while (t < 1)
        {

            t += Time.unscaledDeltaTime * 3;

            float curveT = cycleCurve.Evaluate(t);

            portraitHolder1.transform.localPosition = Vector3.Lerp(Vector3.zero, new Vector3(-200 * dir, 0, 0), curveT);
            portraitHolder2.transform.localPosition = Vector3.Lerp(new Vector3(200 * dir, 0, 0), Vector3.zero, curveT);
            portraitShadow.transform.localPosition = new Vector3(portraitHolder1.transform.localPosition.x, portraitShadow.transform.localPosition.y, 0);
            portraitShadow2.transform.localPosition = new Vector3(portraitHolder2.transform.localPosition.x, portraitShadow2.transform.localPosition.y, 0);

            background.color = Color.Lerp(palette.baseColor, newPalette.baseColor, curveT);
            camoMid.color = Color.Lerp(palette.midColor, newPalette.midColor, curveT);
            camoTop.color = Color.Lerp(palette.topColor, newPalette.topColor, curveT);

            yield return null;
        }

        SetPortrait();

    }

    /// <summary>
    /// Sets the resting layout: all four images get the current sprite and palette, holder 2 sits
    /// at centre and holder 1 is parked at -200. This matches the end of the slide.
    /// </summary>
    private void SetPortrait()
    {

        lerping = false;
        var portraitSprite = GameManager.instance.characters[charNum].GetPortrait();
        portrait.sprite = portraitSprite;
        portraitShadow.sprite = portraitSprite;
        portrait2.sprite = portraitSprite;
        portraitShadow2.sprite = portraitSprite;

        var newPalette = GameManager.instance.characters[charNum].GetPalette();
        background.color = newPalette.baseColor;
        camoMid.color = newPalette.midColor;
        camoTop.color = newPalette.topColor;

        portraitHolder1.transform.localPosition = new Vector3(-200, 0, 0);
        portraitHolder2.transform.localPosition = Vector3.zero;
        portraitShadow.transform.localPosition = new Vector3(portraitHolder1.transform.localPosition.x, portraitShadow.transform.localPosition.y, 0);
        portraitShadow2.transform.localPosition = new Vector3(portraitHolder2.transform.localPosition.x, portraitShadow2.transform.localPosition.y, 0);

    }
    private void HandleInput()
    {
        if (assigned)
        {
            // The positive press of UIHorizontal means right and the negative press means left.
            // The else-if allows at most one step per frame.
            if (UIControls.instance.controls.GetButtonDown("UIHorizontal"))
            {
                Right();
                right.Blep();
            }
            else if (UIControls.instance.controls.GetNegativeButtonDown("UIHorizontal"))
            {
                Left();
                left.Blep();
            }
        }

    }

    private void UnlockSpawn()
    {
        lockSpawn = false;
    }

    private void Right()
    {
        ChangeCharacter(1);
    }

    private void Left()
    {
        ChangeCharacter(-1);
    }
    /// <summary>
    /// Example with maxCharacters of 5: stepping from index 4 by +1 gives 5, which wraps to 0.
    /// Stepping from 0 by -1 gives -1, which wraps to 4.
    /// </summary>
    private void ChangeCharacter(int dir)
    {
        changed = true;
        oldCharNum = charNum;
        charNum += dir;

        if (charNum >= GameManager.instance.maxCharacters)
        {
            charNum = 0;
        }
        else if (charNum <= -1)
        {
            charNum = GameManager.instance.maxCharacters - 1;
        }

        // The sound is played for each index stepped onto, including any that are skipped below.
        MouseOverChirpPrivate((byte)charNum);

        // If another panel already holds this index, the method recurses in the same direction to
        // move past it.
        foreach (LobbyPanel lp in manager.panels)
        {
            if (lp != this && lp.charNum == charNum)
            {
                ChangeCharacter(dir);
            }
        }
        singlePlayerChar = charNum;
    }

    private void SetArrowVisibility(bool setting)
    {
        // Both arrows are always shown or hidden together.
        left.gameObject.SetActive(setting);
        right.gameObject.SetActive(setting);
    }
    private void MouseOverChirpPrivate(byte fedID)
    {
        FMODUnity.RuntimeManager.PlayOneShot(mouseOverPathArray[fedID], new Vector3());
    }


}
