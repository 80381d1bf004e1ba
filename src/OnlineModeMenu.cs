/*
 * Drives the online-lobby options panel, a grid of MenuOption rows moved through with the UI axes.
 * A selector glides to the highlighted option, and the panel slides between hidden and active
 * positions. The panel appears only to the matchmaking master in the online lobby on the mutators
 * screen, and starts taking input 0.3 seconds after it opens. Confirm activates the highlighted
 * option and pulses the selector; Cancel returns to the lobby screen. The description text shows
 * the highlighted option's mode or map name.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OnlineModeMenu : MonoBehaviour {

    public GameObject panel;
    /// <summary>
    /// Rows can differ in length and may hold null entries, which navigation steps over.
    /// </summary>
    public OptionRow[] rows;
    /// <summary>
    /// selectionX indexes rows[selectionY].options.
    /// </summary>
    int selectionX;
    int selectionY;
    /// <summary>
    /// active controls input, and visible controls position, text and fade; UpdateActive sets both
    /// each frame.
    /// </summary>
    bool active;
    bool visible;

    public Vector3 activePos;
    public Vector3 hiddenPos;
    Vector3 target;
    RectTransform rt;

    public GameObject selector;
    public GameObject description;
    public Text selectorText;
    TextMeshProUGUI descriptionText;
    MenuOption currentSelection;
    public Fade fade;

    [HideInInspector]
    public Image descriptionPanelColor;

    public GameObject mutatorPrompt;

    public static OnlineModeMenu instance;

    public GameObject prefab;

    /// <summary>
    /// Sets the singleton and turns the panel on before any Start runs.
    /// </summary>
    void Awake() {
        panel.SetActive(true);
        instance = this;
    }

    void Start() {
        rt = GetComponent<RectTransform>();
        rt.anchoredPosition = hiddenPos;
        descriptionText = description.GetComponentInChildren<TextMeshProUGUI>();
        // Replaces the Inspector value with the first Fade found in the scene.
        fade = GameObject.FindObjectOfType<Fade>();
    }

    void Update() {
        if (active) {
            HandleInput();
        }
        if (visible) {
            UpdateText();
            // Keeps the fade on every frame while visible; it is not turned off here.
            fade.active = true;
        }

        UpdatePosition();
        UpdateSelector();

        // UpdateActive runs last, so a change takes effect on the next frame's input and text.
        UpdateActive();        
    }

    /// <summary>
    /// Whole groups randomize first. Then each ungrouped, unlocked option not marked doNotRandomize
    /// flips on its own, and MutatorOption.Randomize repeats the group and lock checks.
    /// </summary>
    public void Randomize() {
        //mutators
        MutatorGroup[] groups = GetComponentsInChildren<MutatorGroup>();
        foreach (MutatorGroup group in groups) {
            group.Randomize();
        }

        //mutators
        MutatorOption[] options = GetComponentsInChildren<MutatorOption>();
        foreach (MutatorOption option in options) {
            if (!option.group && !option.locked && !option.doNotRandomize)
                option.Randomize();
        }
    }

    void UpdatePosition() {
        target = !visible ? hiddenPos : activePos;
        // Eases toward the target at rate 12 per second on unscaled time, so it also moves while
        // paused.
        rt.anchoredPosition = Vector3.Lerp(rt.anchoredPosition, target, 12f * Time.unscaledDeltaTime);
    }

    void UpdateActive() {
        // The panel shows only when all three hold: in the online lobby, in matchmaking mode, and
        // master.
        bool shows = GameManager.InOnlineLobby() && NetworkManager.currentMode == NetworkManager.Mode.Matchmaking && NetworkManager.IsMaster();

        if (shows)
        {
            // On the mutators screen, an inactive menu is switched on by a delayed coroutine; on
            // any other screen, active is cleared at once.
            if (!active && MainMenuManager.currentScreen == MainMenuManager.Screens.mutators) {
                StartCoroutine(Activate());
            } else {
                active = MainMenuManager.currentScreen == MainMenuManager.Screens.mutators;
            }
            visible = MainMenuManager.currentScreen == MainMenuManager.Screens.mutators;
        }
        else {
            active = false;
            visible = false;
        }
    }

    IEnumerator Activate() {
        yield return new WaitForSeconds(0.3f);
        active = true;
    }

    void UpdateText() {
        //mode name
        MenuOption op = GetSelection().GetComponent<MenuOption>();

        if (op != null) {
            bool isMap = ((OnlineModeOption)op).mapOption;
            
            if (isMap) {
                Map.Zone map = ((OnlineModeOption)op).map;

                // Four zones have fixed display names; any other zone shows localized text 179.
                if (map == Map.Zone.RustValley) {
                    descriptionText.text = "RUST VALLEY";
                } else if (map == Map.Zone.Dreamland) {
                    descriptionText.text = "DREAMLAND";
                } else if (map == Map.Zone.Tankorage) {
                    descriptionText.text = "SALT HARBOR";
                } else if (map == Map.Zone.Tankyo) {
                    descriptionText.text = "WAVE DISTRICT";
                } else {
                    descriptionText.text = LocalizedText.GetText(179);
                }
            } else {
                // modeName is a localized text index.
                descriptionText.text = LocalizedText.GetText(((OnlineModeOption) op).modeName);
            }
        }
    }

    void HandleInput() {
        // A positive vertical press moves down a row and a negative one moves up; each move plays
        // the navigation sound.
        if (UIControls.instance.controls.GetButtonDown("UIVertical")) {
            Down();
            FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Nav");
        }

        if (UIControls.instance.controls.GetNegativeButtonDown("UIVertical")) {
            Up();
            FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Nav");
        }

        if (UIControls.instance.controls.GetNegativeButtonDown("UIHorizontal")) {
            Left();
            FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Nav");
        }

        if (UIControls.instance.controls.GetButtonDown("UIHorizontal")) {
            Right();
            FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Nav");
        }

        if (UIControls.instance.controls.GetButtonDown("Confirm")) {
            // Activates the highlighted option and pulses the selector through Selector.Click.
            GetSelection().Activate();
            selector.GetComponent<Selector>().Click();
            FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Soft_Confirm");
        }

        if (UIControls.instance.controls.GetButtonDown("Cancel")) {
            // After the screen changes, UpdateActive hides the panel because the mutators screen
            // is no longer current.
            MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.lobby);
        }
    }

    /// <summary>
    /// Wraps around; with 3 rows, Down from row 2 goes to row 0. CorrectSelection then fits the
    /// column to the new row.
    /// </summary>
    void Down() {
        selectionY++;
        if (selectionY >= rows.Length) {
            selectionY = 0;
        }
        CorrectSelection();
        UpdateHover();
    }

    void Up() {
        selectionY--;
        if (selectionY < 0) {
            selectionY = rows.Length - 1;
        }
        CorrectSelection();
        UpdateHover();
    }

    /// <summary>
    /// Wraps to the row's last column, then keeps stepping left past null entries. Each row
    /// therefore needs at least one non-null option.
    /// </summary>
    void Left() {
        selectionX--;
        if (selectionX < 0) {
            selectionX = rows[selectionY].options.Length - 1;
        }
        while (GetSelection() == null)
            Left();
        UpdateHover();
    }

    void Right() {
        selectionX++;
        if (selectionX >= rows[selectionY].options.Length) {
            selectionX = 0;
        }
        while (GetSelection() == null)
            Right();
        UpdateHover();
    }

    void Confirm() {
        
    }

    /// <summary>
    /// Marks only the highlighted option as hovered and clears the flag on every other non-null
    /// option.
    /// </summary>
    void UpdateHover() {
        foreach (OptionRow row in rows) {
            foreach (MenuOption op in row.options) {
                if (op != null) {
                    if (GetSelection() == op) {
                        op.hover = true;
                    } else {
                        op.hover = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clamps the column to the new row's length, so column 4 in a 3-option row becomes 2. It then
    /// steps left until it reaches a non-null option.
    /// </summary>
    void CorrectSelection() {
        while (selectionX >= rows[selectionY].options.Length) {
            selectionX--;
        }
        while (GetSelection() == null)
            Left();
    }

    /// <summary>
    /// No bounds check is done here; the navigation methods keep both indices in range.
    /// </summary>
    public MenuOption GetSelection() {
        return rows[selectionY].options[selectionX];
    }

    void UpdateSelector() {
        if (GetSelection() != null) {
            // Glides the selector to the highlighted option at rate 12 per second.
            selector.transform.position = Vector3.Lerp(selector.transform.position, GetSelection().gameObject.transform.position, 12f * Time.unscaledDeltaTime);
        }
    }
}
