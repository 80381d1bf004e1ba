/*
 * Drives the map options screen, a grid of MapOption toggles for the playlist chosen in
 * MapSelector. InitializeMaps lays the playlist's maps into the child HorizontalLayoutGroup rows
 * and hides unused rows and slots. Each frame Update either handles grid navigation and toggling
 * while active or, on the maps screen, watches ContextAction1 to open this menu; it then slides
 * the menu and a separate prompt UI, moves the selector, and syncs active and visible from
 * MainMenuManager's current screen. SaveLoad.Save runs on leaving only after a Confirm press.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MapOptionsMenu : MonoBehaviour {

    public MapSelector mapSelector;
    public Playlist[] playlists;
    public RectTransform panel;
    public RectTransform pivot;
    public TextMeshProUGUI name;
    /// <summary>
    /// Rows currently in use, rebuilt by InitializeMaps; selectionY indexes this list and
    /// selectionX a row's children.
    /// </summary>
    List<HorizontalLayoutGroup> rows;
    int selectionX;
    int selectionY;

    /// <summary>
    /// active gates input and is set only after any door wait; visible follows the current screen
    /// at once and drives the slide and fade.
    /// </summary>
    bool active;
    bool visible;

    public Vector3 activePos;
    public Vector3 hiddenPos;
    Vector3 target;

    RectTransform rt;

    public GameObject selector;
    MenuOption currentSelection;

    public Fade fade;

    /// <summary>
    /// Set by Confirm and cleared on leaving the screen, where it decides whether to save.
    /// </summary>
    bool mapsTweaked;

    public GameObject mapOptionsUI;
    RectTransform mapOptionsUIRT;
    public Vector3 mapOptionsUIHidden;
    public Vector3 mapOptionsUIActive;
    Vector3 mapOptionsUITarget;
    /// <summary>
    /// True while the maps screen can open this menu; chooses where the prompt UI slides.
    /// </summary>
    bool activeMapOptions;

    public float skullOffset = 37;

    public float yOffset = -100;

    public static MapOptionsMenu instance;

    public RectTransform difficulty;
    public Image[] skulls;

    /// <summary>
    /// Playlist index seen on the previous active frame; a change resets the cursor.
    /// </summary>
    int oldSelection;

    /// <summary>
    /// A counter num runs over every slot visited, so map k lands in the k-th slot in row order,
    /// and a row is kept only if num is still below the map count when reached. With 7 maps in a
    /// normal playlist, row 0 gets maps 0 to 4, row 1 gets maps 5 and 6 with its other three slots
    /// hidden, and later rows are deactivated.
    /// </summary>
    void InitializeMaps()
    {
        if (IsMedley())
        {
            rows = new List<HorizontalLayoutGroup>();
            // Passing true also finds rows hidden by an earlier call, so a longer playlist can
            // reactivate them.
            HorizontalLayoutGroup[] componentsInChildren = GetComponentsInChildren<HorizontalLayoutGroup>(true);
            int num = 0;
            for (int i = 0; i < componentsInChildren.Length; i++)
            {
                if (num < playlists[mapSelector.selection].maps.Count)
                {
                    rows.Add(componentsInChildren[i]);
                    componentsInChildren[i].gameObject.SetActive(true);
                    for (int j = 0; j < rows[i].transform.childCount; j++)
                    {
                        Transform child = rows[i].transform.GetChild(j);
                        if (num < playlists[mapSelector.selection].maps.Count)
                        {
                            child.gameObject.SetActive(true);
                            child.GetComponent<MapOption>().Initialize(playlists[mapSelector.selection].maps[num], num, true);
                        }
                        else
                        {
                            child.gameObject.SetActive(false);
                        }
                        num++;
                    }
                }
                else
                {
                    componentsInChildren[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            rows = new List<HorizontalLayoutGroup>();
            HorizontalLayoutGroup[] componentsInChildren = GetComponentsInChildren<HorizontalLayoutGroup>(true);
            int num = 0;
            for (int i = 0; i < componentsInChildren.Length; i++)
            {
                if (num < playlists[mapSelector.selection].maps.Count)
                {
                    rows.Add(componentsInChildren[i]);
                    componentsInChildren[i].gameObject.SetActive(true);
                    // Normal playlists use the first five children of a row; num still advances
                    // past the map count so trailing slots are hidden.
                    for (int j = 0; j < 5; j++)
                    {
                        Transform child = rows[i].transform.GetChild(j);
                        if (num < playlists[mapSelector.selection].maps.Count)
                        {
                            child.gameObject.SetActive(true);
                            child.GetComponent<MapOption>().Initialize(playlists[mapSelector.selection].maps[num], num, false);
                        }
                        else
                        {
                            child.gameObject.SetActive(false);
                        }
                        num++;
                    }

                    // Children 5 to 14 are always hidden in the normal layout, so each row needs
                    // at least 15 children or GetChild throws; GetMapSelection likewise counts 15
                    // per medley row.
                    for (int j = 5; j < 15; j++)
                    {
                        Transform child = rows[i].transform.GetChild(j);
                        child.gameObject.SetActive(false);
                    }
                }
                else
                {
                    componentsInChildren[i].gameObject.SetActive(false);
                }
            }
        }
    }

	/// <summary>
	/// Finds MapSelector and Fade here so that Start's InitializeMaps can read
	/// mapSelector.selection.
	/// </summary>
	void Awake () {
        instance = this;
        mapSelector = GameObject.FindObjectOfType<MapSelector>();
        fade = GameObject.FindObjectOfType<Fade>();
    }

    /// <summary>
    /// Builds the grid, parks the menu at hiddenPos and caches the prompt UI's RectTransform, which
    /// UpdatePosition uses every frame.
    /// </summary>
    private void Start()
    {
        InitializeMaps();
        panel.gameObject.SetActive(true);
        rt = GetComponent<RectTransform>();
        rt.anchoredPosition = hiddenPos;
        mapOptionsUIRT = mapOptionsUI.GetComponent<RectTransform>();
    }

    void Update()
    {

        if (active)
        {
            // A new playlist invalidates the old cursor, so it returns to the first slot.
            if (oldSelection != mapSelector.selection)
            {
                selectionX = 0;
                selectionY = 0;
                oldSelection = mapSelector.selection;
            }
            HandleInput();
            activeMapOptions = false;
            if (IsMedley())
            {
                // Medley panels scroll towards the cursor: selectionX 5 gives a target x of -50 -
                // 200*5 = -1050, and the clamp to 2..12 stops scrolling near either end, where
                // columns 0 and 1 both give -450.
                panel.transform.localPosition = Vector3.Lerp(panel.transform.localPosition, new Vector3(-50 - 200 * Mathf.Clamp(selectionX, 2, 12), 0, 0), Time.unscaledDeltaTime * 5);
                pivot.localPosition = new Vector3(0, -50, 0);
            }
            else
            {
                // Normal grids stay fixed at -450, the same spot a medley panel uses for its first
                // columns.
                panel.transform.localPosition = new Vector3(-450, 0, 0);
                pivot.localPosition = new Vector3(0, yOffset, 0);
            }
            // The name shows the hovered map, drawn at half alpha when that option is disabled.
            Map selection = GetMapSelection();
            if(selection != null)
            {
                name.text = GetMapSelection().GetName();
            }
            else
            {
                name.text = string.Empty;
            }
            if (((MapOption)GetSelection()).isEnabled) {
                name.color = Color.white;
            }
            else
            {
                name.color = new Color(1, 1, 1, 0.5f);
            }
        }
        else
        {
            // Outside this menu, the maps screen opens it on ContextAction1 unless
            // InCrapshootLobby is true, the selector is starting or a door transition is pending.
            if(MainMenuManager.currentScreen == MainMenuManager.Screens.maps && !NetworkManager.InCrapshootLobby())
            {
                activeMapOptions = true;
                if(!mapSelector.starting && !MainMenuManager.instance.waitingForDoor)
                {
                    if (UIControls.instance.controls.GetButtonDown("ContextAction1"))
                    {
                        MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.mapOptions, true);
                        FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Soft_Confirm");
                        // Rebuilds so the grid matches the playlist selected at the moment of
                        // opening.
                        InitializeMaps();
                    }
                }
                else
                {
                    activeMapOptions = false;
                }
            }
            else
            {
                activeMapOptions = false;
            }
        }

        // The prompt also hides while MainMenuManager waits for a door.
        mapOptionsUITarget = (!activeMapOptions || MainMenuManager.instance.waitingForDoor) ? mapOptionsUIHidden : mapOptionsUIActive;

        // Only ever sets fade.active to true; nothing in this class sets it back.
        if (visible)
        {
            fade.active = true;
        }

        // Position and selector move first, then UpdateActive sets active and visible, so a screen
        // change seen here takes effect on the next frame.
        UpdatePosition();
        UpdateSelector();
        UpdateActive();
    }

    /// <summary>
    /// Eases the menu and the prompt UI towards their targets by 10 times unscaledDeltaTime per
    /// frame, so Time.timeScale does not slow them.
    /// </summary>
    void UpdatePosition()
    {
        if (visible)
        {
            target = activePos;
        }
        else
        {
            target = hiddenPos;
        }

        // rt stays null until Start has run.
        if (rt)
        {
            rt.anchoredPosition = Vector3.Lerp(rt.anchoredPosition, target, 10 * Time.unscaledDeltaTime);
        }

        mapOptionsUIRT.anchoredPosition = Vector3.Lerp(mapOptionsUIRT.anchoredPosition, mapOptionsUITarget, 10 * Time.unscaledDeltaTime);
    }

    void UpdateActive()
    {
        if(NetworkManager.InCrapshootLobby())
        {
            active = false;
            return;
        }
        // Entering mapOptions starts Activate, which sets active only after any door wait, so no
        // input is read mid-transition; otherwise active mirrors the screen, which also clears it
        // on leaving.
        if(!active && MainMenuManager.currentScreen == MainMenuManager.Screens.mapOptions)
        {
            StartCoroutine(Activate());
        }
        else
        {
            active = MainMenuManager.currentScreen == MainMenuManager.Screens.mapOptions;
        }
        // visible changes at once, so the panel starts sliding in before input is enabled.
        visible = MainMenuManager.currentScreen == MainMenuManager.Screens.mapOptions;
    }

    IEnumerator Activate()
    {
        while (MainMenuManager.instance.waitingForDoor) {
            yield return null;
        }
        Debug.Log("Activat e");
        active = true;
    }

    /// <summary>
    /// Vertical true moves down and false up, horizontal false left and true right; the checks are
    /// independent, so both axes can move in one frame.
    /// </summary>
    void HandleInput()
    {
        if (UIControls.instance.NavButtonHeld("UIVertical", true))
        {
            Down();
            FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Nav");
        }
        if (UIControls.instance.NavButtonHeld("UIVertical", false))
        {
            Up();
            FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Nav");
        }
        if (UIControls.instance.NavButtonHeld("UIHorizontal", false))
        {
            Left();
            FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Nav");
        }
        if (UIControls.instance.NavButtonHeld("UIHorizontal", true))
        {
            Right();
            FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Nav");
        }
        if (UIControls.instance.controls.GetButtonDown("Confirm"))
        {
            // Marks the session for saving, toggles the hovered MapOption through Activate, then
            // picks the sound from its new isEnabled state.
            mapsTweaked = true;
            GetSelection().Activate();
            selector.GetComponent<Selector>().Click();
            if (((MapOption)GetSelection()).isEnabled)
            {
                FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Toggle ON");
            }
            else
            {
                FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Toggle OFF");
            }
        }
        // ContextAction1 both opens this menu from the maps screen and closes it here.
        if (UIControls.instance.controls.GetButtonDown("Cancel") || UIControls.instance.controls.GetButtonDown("ContextAction1"))
        {
            FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Soft_Confirm");
            MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.maps);
            if (mapsTweaked)
            {
                mapsTweaked = false;
                SaveLoad.Save();
            }
        }
        if (UIControls.instance.controls.GetButtonDown("ContextAction4"))
        {
            ToggleAll((MapOption)GetSelection());
        }
    }

    /// <summary>
    /// Moves down a row with wrap-around. CorrectSelection pulls selectionX back inside a shorter
    /// row, then Left repeats until an active slot is reached: from column 4 onto a last row
    /// holding two maps, the cursor walks back to column 1.
    /// </summary>
    void Down()
    {
        selectionY++;
        if(selectionY >= rows.Count)
        {
            selectionY = 0;
        }
        CorrectSelection();
        UpdateHover();
        if(!GetSelection().gameObject.activeSelf)
        {
            while(!GetSelection().gameObject.activeSelf)
            {
                Left();
            }
        }
    }

    /// <summary>
    /// Moves up a row with wrap-around; if the slot landed on is inactive it keeps moving up rather
    /// than sideways, so from a column beyond the last row's maps it skips that row.
    /// </summary>
    void Up()
    {
        selectionY--;
        if(selectionY < 0)
        {
            selectionY = rows.Count - 1;
        }
        CorrectSelection();
        UpdateHover();
        if (!GetSelection().gameObject.activeSelf)
        {
            Up();
        }
    }

    /// <summary>
    /// Wraps to the row's last child, skips children without a MenuOption, and recurses past
    /// inactive ones: from column 0 of a normal row it walks 14 down to 5 onto the last active
    /// slot.
    /// </summary>
    void Left()
    {
        selectionX--;
        if(selectionX < 0)
        {
            selectionX = rows[selectionY].transform.childCount - 1;
        }
        while (GetSelection() == null)
        {
            Left();
        }
        UpdateHover();
        if (!GetSelection().gameObject.activeSelf)
        {
            Left();
        }
    }

    /// <summary>
    /// Mirror of Left: from the last active slot the recursion walks through inactive children
    /// until the index wraps to 0.
    /// </summary>
    void Right()
    {
        selectionX++;
        if(selectionX >= rows[selectionY].transform.childCount)
        {
            selectionX = 0;
        }
        while (GetSelection() == null)
        {
            Right();
        }
        UpdateHover();
        if (!GetSelection().gameObject.activeSelf)
        {
            Right();
        }
    }

    void Confirm()
    {

    }

    void UpdateHover()
    {

    }

    /// <summary>
    /// Clamps selectionX to the new row's child count, then walks left past children lacking a
    /// MenuOption.
    /// </summary>
    void CorrectSelection()
    {
        while (selectionX >= rows[selectionY].transform.childCount)
        {
            selectionX--;
        }
        while (GetSelection() == null)
        {
            Left();
        }
    }

    /// <summary>
    /// If no visible unlocked option other than the hovered one is enabled, all are enabled,
    /// otherwise all are disabled; the hovered map is then forced on, so it always ends enabled.
    /// </summary>
    void ToggleAll(MapOption exclude)
    {
        if (AllMapsDisabled(exclude))
        {
            FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Toggle ON");
            SetAllEnabled(true, exclude);
        } else
        {
            FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Toggle OFF");
            SetAllEnabled(false, exclude);
        }
        exclude.SetEnabled(true);
    }

    /// <summary>
    /// Only active, unlocked options other than exclude count, so hidden slots and locked maps
    /// never block the enable-all branch.
    /// </summary>
    bool AllMapsDisabled(MapOption exclude)
    {
        MapOption[] options = GetComponentsInChildren<MapOption>();
        foreach(MapOption option in options)
        {
            if(option.gameObject.activeInHierarchy)
            {
                if(!option.locked)
                {
                    if(option.mapEnabled)
                    {
                        if(option != exclude)
                        {
                            return false;
                        }
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Skips locked options and exclude; GetComponentsInChildren with no argument returns only
    /// options on active objects, so hidden slots keep their state.
    /// </summary>
    void SetAllEnabled(bool yes, MapOption exclude)
    {
        MapOption[] options = GetComponentsInChildren<MapOption>();
        foreach (MapOption option in options)
        {
            if(!option.locked)
            {
                if(option != exclude)
                {
                    option.SetEnabled(yes);
                }
            }
        }
    }

    /// <summary>
    /// If either index is out of range, for example after InitializeMaps shrinks the rows, the
    /// exception is swallowed and the cursor resets to slot (0,0). A child with no MenuOption gives
    /// null, which the navigation loops check for.
    /// </summary>
    public MenuOption GetSelection()
    {
        try
        {
            return rows[selectionY].transform.GetChild(selectionX).GetComponent<MenuOption>();
        }
        catch
        {
            selectionY = 0;
            selectionX = 0;
            return rows[selectionY].transform.GetChild(selectionX).GetComponent<MenuOption>();
        }
    }

    /// <summary>
    /// Converts the cursor to a playlist index by row width: cursor (2,1) is map 7 in a normal
    /// playlist and map 17 in a medley.
    /// </summary>
    public Map GetMapSelection()
    {
        if(IsMedley())
        {
            return playlists[mapSelector.selection].maps[selectionX + selectionY * 15];
        }
        return playlists[mapSelector.selection].maps[selectionX + selectionY * 5];
    }

    bool IsMedley()
    {
        return playlists[mapSelector.selection].medley;
    }
    /// <summary>
    /// Eases the highlight towards the hovered option at 12 times unscaledDeltaTime, a little
    /// faster than the panel's 10.
    /// </summary>
    void UpdateSelector()
    {
        if (GetSelection() != null)
        {
            selector.transform.position = Vector3.Lerp(selector.transform.position, GetSelection().gameObject.transform.position, 12 * Time.unscaledDeltaTime);
        }
    }
}
