/*
 * Runs a grid menu of mutator options that exists only in matchmaking. Players move through rows
 * of options with the UI controls, a selector object eases toward the chosen option, and two
 * category labels follow it showing the option's group name. The menu slides between two anchored
 * positions and takes input only after the main menu's mutators screen has been open for a short
 * delay. Confirm and Cancel run an option's main or alternate action, and ContextAction1 applies
 * and syncs the mods and returns to the lobby. While the lobby shows and nobody has touched the
 * options, the game mode is picked from the player count.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using FMODUnity;

public class CrapsBoardMenu : MonoBehaviour
{

    public GameObject panel;

    /// <summary>
    /// Grid of options indexed as rows[selectionY].options[selectionX]; rows may differ in length
    /// and may hold null slots, which navigation skips.
    /// </summary>
    public OptionRow[] rows;

    /// <summary>
    /// Column within the current row; Left, Right and CorrectSelection keep it inside that row's
    /// bounds.
    /// </summary>
    int selectionX;
    /// <summary>
    /// Index into rows, wrapped at both ends by Up and Down.
    /// </summary>
    int selectionY;


    /// <summary>
    /// True while input is accepted; it is set only after the 0.3 s delay in Activate and cleared
    /// as soon as the screen changes.
    /// </summary>
    bool active;
    /// <summary>
    /// True while the mutators screen is current; it drives the slide target and the label updates.
    /// </summary>
    bool visible;

    public Vector3 activePos;
    public Vector3 hiddenPos;

    Vector3 target;

    RectTransform rt;

    public GameObject selector;
    public GameObject categoryLeft;
    public GameObject categoryRight;

    public Text selectorText;
    Text categoryLeftText;
    Text categoryRightText;

    MenuOption currentSelection;

    public Fade fade;

    /// <summary>
    /// Set by the first Confirm or Cancel, after which UpdateAutoMode stops changing the game mode.
    /// </summary>
    bool modsTweaked;

    void Awake()
    {
        panel.SetActive(true);
        // The menu object stays on only in matchmaking mode; in any other mode it is switched off
        // here, so its Start and Update do not run while it stays off.
        gameObject.SetActive(NetworkManager.currentMode == NetworkManager.Mode.Matchmaking);
    }

    // Use this for initialization
    void Start()
    {
        rt = GetComponent<RectTransform>();
        rt.anchoredPosition = hiddenPos;

        categoryLeftText = categoryLeft.GetComponent<Text>();
        categoryRightText = categoryRight.GetComponent<Text>();

        // Replaces any fade assigned in the inspector with the first Fade found in the scene.
        fade = FindObjectOfType<Fade>();
    }

    // Update is called once per frame
    void Update()
    {
        // Input is handled only once active; otherwise, while the lobby screen shows, the
        // automatic mode choice runs instead.
        if (active)
        {

            HandleInput();

        }
        else if (MainMenuManager.currentScreen == MainMenuManager.Screens.lobby)
        {

            UpdateAutoMode();

        }

        if (visible)
        {

            UpdateText();
            // Set again on every visible frame, so the fade stays on for as long as the menu is
            // shown.
            fade.active = true;

        }

        UpdatePosition();
        UpdateSelector();
        UpdateActive();
    }

    /// <summary>
    /// Only rewrites Headhunter or Infection, and only until the options have been tweaked. With 2
    /// or fewer active players it switches to Survivor, and with 3 or more to Headhunter. For
    /// example, 2 players in Infection get Survivor.
    /// </summary>
    void UpdateAutoMode()
    {
        if (ModManager.lastMode == ModManager.GameMode.Headhunter || ModManager.lastMode == ModManager.GameMode.Infection)
        {

            if (!modsTweaked)
            {

                if (GameManager.instance.activePlayers.Count <= 2)
                {

                    ModManager.SetGameMode(ModManager.GameMode.Survivor);

                }
                else
                {

                    ModManager.SetGameMode(ModManager.GameMode.Headhunter);
                    
                }

            }
            
        }
    }

    void UpdatePosition()
    {
        if (!visible)
        {

            target = hiddenPos;

        }
        else
        {

            target = activePos;

        }

        // Each frame closes a fraction of the remaining distance equal to 12 × unscaled frame
        // time, about 0.2 at 60 fps. Unscaled time keeps the slide moving when the time scale is
        // zero, and Lerp clamps the fraction to 1 on long frames.
        rt.anchoredPosition = Vector3.Lerp(rt.anchoredPosition, target, 12 * Time.unscaledDeltaTime);

    }

    void UpdateActive()
    {
        // Entering the mutators screen starts the delayed Activate rather than enabling input at
        // once. Leaving it clears active immediately. Visible follows the screen with no delay, so
        // the menu starts sliding in before input is live.
        if (!active && MainMenuManager.currentScreen == MainMenuManager.Screens.mutators)
        {

            StartCoroutine(Activate());

        }
        else
        {

            active = MainMenuManager.currentScreen == MainMenuManager.Screens.mutators;

        }

        visible = MainMenuManager.currentScreen == MainMenuManager.Screens.mutators;

    }

    IEnumerator Activate()
    {

        yield return new WaitForSeconds(0.3f);

        active = true;

    }

    void UpdateText()
    {
        // Reads the group from the selection's MutatorOption and shows its name on both side
        // labels.
        MutatorOption option = GetSelection().GetComponent<MutatorOption>();

        if (option != null)
        {

            if (option.group != null)
            {

                categoryLeftText.text = option.group.groupName;
                categoryRightText.text = option.group.groupName;

            }

        }

        // Each label keeps its own x but moves to the selector's current y, so the labels track
        // the row the selector is easing toward.
        categoryLeft.transform.position = new Vector2(categoryLeft.transform.position.x, selector.transform.position.y);
        categoryRight.transform.position = new Vector2(categoryRight.transform.position.x, selector.transform.position.y);
    }

    void HandleInput()
    {
        // These direction checks are separate ifs, so several presses in the same frame each move
        // the selection, in the order down, up, left, right.
        if (UIControls.instance.controls.GetButtonDown("UIVertical"))
        {

            Down();
            RuntimeManager.PlayOneShot("event:/UI_Nav");

        }

        if (UIControls.instance.controls.GetNegativeButtonDown("UIVertical"))
        {

            Up();
            RuntimeManager.PlayOneShot("event:/UI_Nav");

        }

        if (UIControls.instance.controls.GetNegativeButtonDown("UIHorizontal"))
        {

            Left();
            RuntimeManager.PlayOneShot("event:/UI_Nav");

        }

        if (UIControls.instance.controls.GetButtonDown("UIHorizontal"))
        {

            Right();
            RuntimeManager.PlayOneShot("event:/UI_Nav");

        }

        // Confirm and Cancel run the option's main and alternate actions; for a chip option that
        // adds or removes a chip. Both count as tweaking, which turns off the automatic mode
        // choice.
        if (UIControls.instance.controls.GetButtonDown("Confirm"))
        {

            modsTweaked = true;
            GetSelection().Activate();
            selector.GetComponent<Selector>().Click();
            RuntimeManager.PlayOneShot("event:/UI_Soft_Confirm");

        }
        else if (UIControls.instance.controls.GetButtonDown("Cancel"))
        {

            modsTweaked = true;
            GetSelection().ActivateAlt();
            selector.GetComponent<Selector>().Click();
            RuntimeManager.PlayOneShot("event:/UI_Soft_Confirm");

        }
        else if (UIControls.instance.controls.GetButtonDown("ContextAction1"))
        {

            // Applies the chosen mods, sends them over the network and returns to the lobby
            // without marking the options as tweaked.
            ModManager.instance.ActivateMods();
            NetworkManager.instance.SyncMods();
            MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.lobby, false);

        }
    }

    void Down()
    {

        // Wraps from the last row to row 0; for example, with 4 rows a selectionY of 3 becomes 0.
        selectionY += 1;

        if (selectionY >= rows.Length)
        {

            selectionY = 0;

        }

        // Must run before UpdateHover, because the old column may not exist or may be empty in the
        // new row.
        CorrectSelection();
        UpdateHover();
    }

    void Up()
    {

        selectionY -= 1;

        if (selectionY < 0)
        {

            selectionY = rows.Length - 1;

        }

        CorrectSelection();
        UpdateHover();
    }

    void Left()
    {

        selectionX -= 1;

        if (selectionX < 0)
        {

            // Wraps to the last column of the current row; the recursion below then keeps stepping
            // left past null slots.
            selectionX = rows[selectionY].options.Length - 1;

        }

        while (GetSelection() == null)
        {

            Left();

        }

        UpdateHover();
    }

    void Right()
    {

        selectionX += 1;

        if (selectionX >= rows[selectionY].options.Length)
        {

            selectionX = 0;

        }

        // Repeats the step, wrapping as needed, until a non-null option is reached.
        while (GetSelection() == null)
        {

            Right();

        }

        UpdateHover();
    }

    void Confirm()
    {

    }

    void UpdateHover()
    {

        // Sets hover on the selected option only and clears it on every other non-null option in
        // the grid.
        foreach (OptionRow row in rows)
        {

            foreach (MenuOption op in row.options)
            {

                if (op != null)
                {

                    if (GetSelection() == op)
                    {

                        op.hover = true;

                    }
                    else
                    {

                        op.hover = false;

                    }

                }

            }

        }

    }

    void CorrectSelection()
    {

        // Clamps the column into the new row. Moving from column 3 of a 4-wide row into a 2-wide
        // row leaves selectionX at 1, and if slot 1 is null, Left then moves to 0.
        while (selectionX >= rows[selectionY].options.Length)
        {

            selectionX--;

        }

        while (GetSelection() == null)
        {

            Left();

        }

    }

    /// <summary>
    /// Returns the raw grid entry, which can be null. Neither index is bounds-checked, so the
    /// navigation methods must keep both in range.
    /// </summary>
    public MenuOption GetSelection()
    {

        return rows[selectionY].options[selectionX];

    }

    void UpdateSelector()
    {

        // Eases the selector toward the selected option's world position at the same rate as the
        // panel slide.
        if (GetSelection() != null)
        {

            selector.transform.position = Vector3.Lerp(selector.transform.position, GetSelection().gameObject.transform.position, 12 * Time.unscaledDeltaTime);

        }

    }

}
