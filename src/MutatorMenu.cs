/*
 * Drives the mutator settings screen, a grid of option rows navigated with the UI controls. It
 * slides in and out with the main menu's mutators screen, shows the selected option's name and
 * description, and moves a selector that follows the selection. Only the network master can change
 * options; other players see a dark palette and the master's name, and their Confirm press only
 * flashes an X on the selector. On leaving, the master applies and syncs the mods, sends analytics
 * and saves if a save slot was written. The static instance and modsTweaked let UpdateAutoMode
 * pick Survivor or Headhunter by player count until someone edits the mods.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using FMODUnity;

public class MutatorMenu : MonoBehaviour {

	public GameObject panel;

	public OptionRow[] rows;

	int selectionX;
	int selectionY;

	bool active;
	bool visible;
    /// <summary>
    /// Set when a save slot's alternate action runs; it decides whether SaveLoad.Save runs on
    /// leaving and is then reset.
    /// </summary>
    bool savesTweaked;

    public Vector3 activePos;
    public Vector3 hiddenPos;

    Vector3 target;

    RectTransform rt;

    public Selector selector;
    public Image selectorX;
    
	public GameObject description;
    TextMeshProUGUI descriptionText;

    MenuOption currentSelection;

    public Fade fade;

    /// <summary>
    /// Static so that the static UpdateAutoMode can read it; any Confirm from the master sets it
    /// and stops automatic mode changes.
    /// </summary>
    [HideInInspector]
    public static bool modsTweaked;

    /// <summary>
    /// Every MutatorOption under this menu, inactive ones included, collected once in Start and
    /// used by RefreshAll and save loading.
    /// </summary>
    MutatorOption[] allOptions;

    public Image descriptionPanelColor;

    public TextMeshProUGUI titleText;
    public TextMeshProUGUI nameText;

    public GameObject mutatorPrompt;
    public GameObject savePrompt;
    public GameObject loadPrompt;

    public static MutatorMenu instance;

    public GameObject prefab;

    /// <summary>
    /// Sibling index, as text, of the last confirmed developer save, sent with the SetToDevSave
    /// analytics event.
    /// </summary>
    string devSave;
    /// <summary>
    /// True only when the most recent master Confirm was on a developer save option.
    /// </summary>
    bool devSaveAnalyticsClean;

    public OptionRow devSaves;

    public Sprite lockIcon;

    public Image top;
    public Image mid;
    public Image bottom;

    public Palette darkSkin;
    public Palette lightSkin;
    
	void Awake ()
	{

		panel.SetActive (true);

        // Set in Awake so that UpdateAutoMode can find the menu before Start runs.
        instance = this;

    }
	
	void Start ()
	{
        rt = GetComponent<RectTransform>();
        rt.anchoredPosition = hiddenPos;

        descriptionText = description.GetComponent<TextMeshProUGUI>();

        // Gathered before RefreshAll, which iterates this array.
        allOptions = GetComponentsInChildren<MutatorOption>(true);

        fade = FindObjectOfType<Fade>();

        RefreshAll();

    }
	
	void Update ()
	{

        SetPalette();


        // For the master on a save slot, the load prompt shows, and so does the save prompt unless
        // the slot is a developer save, which the save action excludes. Otherwise only the mutator
        // prompt shows, and only to the master.
        if (GetSelection() is SaveModifiersOption && NetworkManager.IsMaster())
        {
            mutatorPrompt.SetActive(false);
            loadPrompt.SetActive(true);
            savePrompt.SetActive(!(GetSelection() is DevSaveModifiersOption));
        }
        else
        {
            mutatorPrompt.SetActive(NetworkManager.IsMaster());
            loadPrompt.SetActive(false);
            savePrompt.SetActive(false);
        }

        // Online, the master sees the title while other players see the master's name written into
        // the localized text at its '#' placeholder.
        if (NetworkManager.Online())
        {
            nameText.gameObject.SetActive(!NetworkManager.IsMaster());
            titleText.gameObject.SetActive(NetworkManager.IsMaster());

            NetworkedClient nc = NetworkManager.getMasterClient;

            if (nc)
            {
                nameText.text = LocalizedText.GetText(376, false).Replace("#", nc.steamName.ToUpper());
            }
            else
            {
                // With no master client found, the selector X is reset upright and the name text
                // falls back to the title.
                selectorX.transform.rotation = Quaternion.identity;
                nameText.text = titleText.text;
            }
        }

        // Input is handled only once active; otherwise the automatic mode choice runs in the
        // lobby, and only on the master.
        if (active)
        {

            HandleInput();

        }
        else if(MainMenuManager.currentScreen == MainMenuManager.Screens.lobby && NetworkManager.IsMaster())
        {

            UpdateAutoMode();

        }

        if(visible)
        {

            UpdateText();
            fade.active = true;

        }

        UpdatePosition();
        UpdateSelector();
        UpdateActive();
    }

    void SetPalette ()
    {
        // A player who is online but not the master gets the dark colours; offline play or the
        // master gets the light ones.
        if (NetworkManager.Online() && !NetworkManager.IsMaster())
        {
            top.color = darkSkin.topColor;
            mid.color = darkSkin.midColor;
            bottom.color = darkSkin.baseColor;
        }
        else
        {
            top.color = lightSkin.topColor;
            mid.color = lightSkin.midColor;
            bottom.color = lightSkin.baseColor;
        }
    }

    public void CorrectNoSelectionGroups()
    {

        // Includes inactive groups, unlike Randomize.
        MutatorGroup[] groups = GetComponentsInChildren<MutatorGroup>(true);

        foreach (MutatorGroup group in groups)
        {

            group.CorrectNoSelection();

        }

    }

    public void Randomize()
    {

        // Without the true argument only active groups and options are found, so inactive parts of
        // the menu are not randomized.
        MutatorGroup[] groups = GetComponentsInChildren<MutatorGroup>();

        foreach (MutatorGroup group in groups)
        {

            group.Randomize();

        }

        MutatorOption[] options = GetComponentsInChildren<MutatorOption>();

        foreach(MutatorOption op in options)
        {

            // Grouped options were already handled by their group; ungrouped ones randomize unless
            // they are locked or marked doNotRandomize.
            if (op.group == null)
            {

                if (!op.locked)
                {
                    if (!op.doNotRandomize)
                    {
                        op.Randomize();
                    }
                }

            }

        }

    }

    public static void UpdateAutoMode()
    {
        // Requires a live menu, no edits yet and a lobby other than the crapshoot one. Then
        // Headhunter or Infection becomes Survivor with 2 or fewer active players and Headhunter
        // with more; for example, Infection with 5 players becomes Headhunter.
        if (instance && !modsTweaked && !NetworkManager.InCrapshootLobby())
        {

            if (ModManager.lastMode == ModManager.GameMode.Headhunter || ModManager.lastMode == ModManager.GameMode.Infection)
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

	void UpdatePosition ()
	{

		if (!visible) {
            
            target = hiddenPos;

        } else {
            
            target = activePos;

        }

        // Same easing as the selector: each frame closes 12 × unscaled frame time of the remaining
        // gap.
        rt.anchoredPosition = Vector3.Lerp(rt.anchoredPosition, target, 12 * Time.unscaledDeltaTime);

        // The panel is switched off once it is within 1 unit of the hidden position, for example
        // 0.5 away, and back on as soon as it moves further out.
        panel.SetActive(Vector3.Distance(rt.anchoredPosition, hiddenPos) > 1);

    }

	void UpdateActive ()
	{

        // The menu can open anywhere except an online lobby whose network mode is not Private;
        // where it cannot open, it is forced inactive and hidden.
        bool canOpen = !GameManager.InOnlineLobby() || NetworkManager.currentMode == NetworkManager.Mode.Private;

        if(canOpen)
        {
            // Opening starts the delayed Activate. Leaving the screen clears active at once, while
            // visible follows the screen immediately.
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
        else
        {
            active = false;
            visible = false;
        }
        

    }

    void UpdateNonMaster()
    {

        if (!NetworkManager.IsMaster())
        {

        }

    }

    IEnumerator Activate ()
	{

        // Options are refreshed before the 0.3 s wait, so they already show the current mods while
        // the panel slides in and input is still off.
        RefreshAll();

        yield return new WaitForSeconds(0.3f);

		active = true;

	}

    public void RefreshAll()
    {

        // Save slots are skipped, and every other option refreshes without click feedback.
        // Exclusive groups with nothing active then get their first member enabled.
        for(int i = 0; i < allOptions.Length; i++)
        {

            if (!(allOptions[i] is SaveModifiersOption))
            {

                allOptions[i].Refresh(false);

            }

        }

        CorrectNoSelectionGroups();

    }

	void UpdateText ()
	{

		MutatorOption option = GetSelection() != null ? GetSelection().GetComponent<MutatorOption>() : null;

		if (option != null) {

            // A locked option shows a lock message, with its unlock level in place of '#', instead
            // of its name and description.
            if (option.locked)
            {

                descriptionText.text = LocalizedText.GetText(205, false) + ": " + LocalizedText.GetText(246, false).Replace("#", string.Empty + option.unlockedAtLevel);

            }
            else
            {


                descriptionText.text = option.GetMutatorName() + ": " + option.GetMutatorDescription();

            }

            // The description panel takes the colour of the option's parent Image, or a save
            // slot's own colour.
            if (!(option is SaveModifiersOption))
            {

                descriptionPanelColor.color = option.transform.parent.GetComponent<Image>().color;

            }
            else
            {

                descriptionPanelColor.color = (option as SaveModifiersOption).color;

            }

		}
    }

    /// <summary>
    /// Called by name through Invoke 0.25 s after a non-master presses Confirm, which ends the X
    /// flash.
    /// </summary>
    public void SelectorXDisable()
    {

        selectorX.enabled = false;
    }

    void HandleInput ()
	{
        
        // An else-if chain, so at most one action runs per frame, with vertical movement checked
        // first.
        if (UIControls.instance.controls.GetButtonDown("UIVertical")) {

			Down ();
            RuntimeManager.PlayOneShot("event:/UI_Nav");

        } else if (UIControls.instance.controls.GetNegativeButtonDown("UIVertical")) {

			Up ();
            RuntimeManager.PlayOneShot("event:/UI_Nav");

        } else if (UIControls.instance.controls.GetNegativeButtonDown("UIHorizontal")) {

			Left ();
            RuntimeManager.PlayOneShot("event:/UI_Nav");

        } else if (UIControls.instance.controls.GetButtonDown("UIHorizontal")) {
            
            Right ();
            RuntimeManager.PlayOneShot("event:/UI_Nav");

        } else if (UIControls.instance.controls.GetButtonDown("Confirm")) {

            // Only the master changes options; any other player gets the X flash instead.
            if (NetworkManager.IsMaster())
            {

                modsTweaked = true;
                GetSelection().Activate();

                // Records whether this confirm was on a developer save, and which one, for the
                // analytics sent on leaving.
                if (GetSelection() is DevSaveModifiersOption)
                {

                    devSave = "" + (GetSelection() as DevSaveModifiersOption).transform.GetSiblingIndex();
                    devSaveAnalyticsClean = true;
                    

                }
                else
                {

                    devSaveAnalyticsClean = false;

                }

                selector.Click();

                // A slot with a save, or any developer save, plays the confirm sound and refreshes
                // every non-save option with click feedback so it shows the loaded settings. An
                // empty slot plays the toggle-off sound.
                if (GetSelection() is SaveModifiersOption)
                {
                    if((GetSelection() as SaveModifiersOption).hasSave || GetSelection() is DevSaveModifiersOption)
                    {
                        RuntimeManager.PlayOneShot("event:/UI_Confirm");

                        for (int i = 0; i < allOptions.Length; i++)
                        {

                            if (!(allOptions[i] is SaveModifiersOption))
                            {

                                allOptions[i].Refresh(true);

                            }

                        }
                    }
                    else
                    {
                        RuntimeManager.PlayOneShot("event:/UI_Toggle Off");
                    }

                    
                }

            }
            else
            {

                selectorX.enabled = true;

                Invoke("SelectorXDisable", 0.25f);

            }

        }
        else if (GetSelection() is BlitzTimeArrow && UIControls.instance.NavButtonHeld("Confirm", true))
        {

            // Reached only when Confirm was not pressed this frame. While NavButtonHeld reports
            // Confirm held on a BlitzTimeArrow, the master keeps activating it.
            if (NetworkManager.IsMaster())
            {

                GetSelection().Activate();

            }

        }
        else if (UIControls.instance.controls.GetButtonDown("ContextAction4"))
        {

            // Only the master on an ordinary save slot can run the slot's alternate action; doing
            // so sets savesTweaked so the saves are written on leaving.
            if (NetworkManager.IsMaster() && GetSelection() is SaveModifiersOption && !(GetSelection() is DevSaveModifiersOption))
            {

                savesTweaked = true;
                GetSelection().ActivateAlt();
                selector.Click();

                RuntimeManager.PlayOneShot("event:/UI_Soft_Confirm");

            }

        }
        else if (UIControls.instance.controls.GetButtonDown("Cancel") || UIControls.instance.controls.GetButtonDown("ContextAction1"))
        {

            // Cancel and ContextAction1 both return to the lobby. The master then applies and
            // syncs the mods, reports whether saves changed and whether a developer save was used,
            // and saves only when a slot was written.
            MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.lobby, false);
            RuntimeManager.PlayOneShot("event:/UI_Swipe_Out");

            if (NetworkManager.IsMaster())
            {

                ModManager.instance.ActivateMods();

                NetworkManager.instance.SyncMods();
                
                GameManager.AnalyticsEvent("ModsSaved", new Dictionary<string, object>() { { "didTheySave", savesTweaked }, { "areTheyUsingDevSave", devSaveAnalyticsClean } });

                if (savesTweaked)
                {

                    SaveLoad.Save();

                }

                // Cleared so that the next visit saves only if a slot is written again.
                savesTweaked = false;

                if (devSaveAnalyticsClean)
                {

                    GameManager.AnalyticsEvent("SetToDevSave", new Dictionary<string, object>() { { "devSave", devSave } });

                }

            }

        }

    }

    void Down()
    {

        // Wraps from the last row to row 0; CorrectSelection then fixes the column for the new
        // row.
        selectionY += 1;

        if(selectionY >= rows.Length)
        {

            selectionY = 0;

        }

        CorrectSelection();
        UpdateHover();

    }

    void Up ()
	{

		selectionY -= 1;

        if(selectionY < 0)
        {

            selectionY = rows.Length - 1;

        }

        CorrectSelection();
        UpdateHover();

	}

	void Left () 
	{

		selectionX -= 1;

        if(selectionX < 0)
        {

            // Wraps to the row's last column; the recursion below keeps stepping past slots that
            // are null, hidden or inactive in the hierarchy.
            selectionX = rows[selectionY].options.Length - 1;

        }

        while (GetSelection() == null || !GetSelection().gameObject.activeInHierarchy)
        {

            Left();

        }

        UpdateHover();

    }

    void Right ()
	{

        selectionX += 1;

        if(selectionX >= rows[selectionY].options.Length)
        {

            selectionX = 0;

        }

        // Same skipping rule as Left, stepping right with wrap.
        while (GetSelection() == null || !GetSelection().gameObject.activeInHierarchy)
        {

            Right();

        }

        UpdateHover();

    }

    void Confirm ()
	{

	}

    void UpdateHover ()
    {

        // Sets hover on the selected option only and clears it on every other non-null option,
        // hidden ones included.
        foreach(OptionRow row in rows)
        {

            foreach(MenuOption op in row.options)
            {

                if(op != null)
                {

                    if(GetSelection() == op)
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

    void CorrectSelection ()
    {

        // For example, moving from column 4 into a 3-wide row drops selectionX to 2. Left then
        // steps further while that slot is empty, hidden or inactive.
        while (selectionX >= rows[selectionY].options.Length)
        {

            selectionX--;

        }

        while (GetSelection() == null || !GetSelection().gameObject.activeInHierarchy)
        {

            Left();

        }

    }

    public MenuOption GetSelection ()
    {

        // Hidden options count as empty slots, so navigation skips them and the selector never
        // moves to them. Neither index is range-checked here.
        if (rows[selectionY].options[selectionX] == null || rows[selectionY].options[selectionX].hidden)
        {

            return null;

        }

        return rows[selectionY].options[selectionX];

    }

    void UpdateSelector ()
    {

        if(GetSelection() != null)
        {

            selector.transform.position = Vector3.Lerp(selector.transform.position, GetSelection().gameObject.transform.position, 12 * Time.unscaledDeltaTime);

            // The selector also takes the size that the selected option asks for.
            selector.selectionSize = GetSelection().selectedSize;

        }

    }

    /// <summary>
    /// Lets other code read whether the menu currently accepts input.
    /// </summary>
    public bool isActive
    {

        get
        {

            return active;

        }

    }

}
