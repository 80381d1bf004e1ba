/*
 * Pause overlay that slides between a hidden and a centered position and lets players move a
 * pointer through its options, confirm one, open an options sub-menu or unpause. Update runs
 * everything each frame: it follows GameManager.instance.paused, checks for disconnected
 * controllers, sends input to the pausing player or else to the active players and Rewired players
 * 0 and 1, and lets living players start a pause. The main menu, options menu and reconnect panel
 * are switched by SwitchToOptionsMenu, SwitchToMainMenu and ActivateReconnectScreen, each of which
 * turns one of them on and the others off.
 */
using System.Collections;
using FMODUnity;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class PauseMenu : MonoBehaviour
{
    /// <summary>
    /// Position the panel eases toward: centerPos while paused, startPos otherwise.
    /// </summary>
    private Vector2 targetPos;

    public Vector2 centerPos;

    public Vector2 startPos;

    /// <summary>
    /// Copied from GameManager.instance.paused every frame in Update.
    /// </summary>
    public bool active;

    private RectTransform rt;

    /// <summary>
    /// Index into options of the highlighted entry; it goes back to 0 each time a pause begins.
    /// </summary>
    private int selection;

    public GameObject[] options;

    public GameObject panel;

    public GameObject pointer;

    /// <summary>
    /// Player who pressed Pause. It is null when Rewired player 0 paused, after Unpause, and after
    /// the reconnect screen opens.
    /// </summary>
    public PlayerData data;

    public Text pausedText;

    public GameObject optionsMenu;

    public GameObject mainMenu;

    public GameObject reconnectPanel;

    /// <summary>
    /// Set when options were opened from the title screen, so the panel stays centered while the
    /// main menu shows its options screen.
    /// </summary>
    private bool inMainMenu;

    private void Awake()
    {
        panel.SetActive(value: true);
    }

    private void Start()
    {
        // The panel starts hidden at startPos with all three sub-panels off; Update turns the main
        // menu on once the game is paused.
        rt = (RectTransform)base.transform;
        rt.anchoredPosition = startPos;
        targetPos = startPos;
        mainMenu.SetActive(value: false);
        optionsMenu.SetActive(value: false);
        reconnectPanel.SetActive(value: false);
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    private void Update()
    {
        // Uses unscaled time, so Time.timeScale does not affect the slide. Each frame it covers 12
        // × dt of the remaining distance, which is about 20% at 60 fps.
        rt.anchoredPosition = Vector2.Lerp(rt.anchoredPosition, targetPos, 12f * Time.unscaledDeltaTime);
        // While paused, the main menu is shown. When not paused, it is hidden only after the panel
        // is back within 1 unit of startPos, so it stays visible while sliding out. Neither
        // happens while options or the reconnect panel is open.
        if (!optionsMenu.activeSelf && !reconnectPanel.activeSelf)
        {
            if (active)
            {
                mainMenu.SetActive(value: true);
            }
            else if (Vector2.Distance(rt.anchoredPosition, startPos) < 1f)
            {
                mainMenu.SetActive(value: false);
            }
        }
        if (!GameManager.quitting)
        {
            TestControllerDisconnected();
        }
        if (GameManager.instance.paused)
        {
            // Runs only on the first paused frame: the selection resets and the input-driven
            // sounds of living players stop.
            if (!active)
            {
                selection = 0;
                PlayerData[] livingPlayers = GameManager.instance.GetLivingPlayers().ToArray();
                foreach (PlayerData obj in livingPlayers)
                {
                    if ((bool)obj.player)
                    {
                        obj.player.StopInputBasedSound();
                    }
                }
            }
            active = true;
            targetPos = centerPos;
        }
        else
        {
            active = false;
            targetPos = startPos;
        }
        // Input order: the pausing player if still connected, otherwise each active player with a
        // controller, then Rewired players 0 and 1. The first one that uses a button ends this
        // Update, which also skips pause activation and the pointer move.
        if (active)
        {
            pausedText.text = LocalizedText.GetText(123);
            if (data != null && data.Connected())
            {
                // Shows which player paused; for example, playerNum 0 is shown as P1.
                pausedText.text = LocalizedText.GetText(123) + ": P" + (data.playerNum + 1);
                if (HandleInput(data.controller))
                {
                    return;
                }
            }
            else
            {
                pausedText.text = LocalizedText.GetText(123);
                foreach (PlayerData activePlayer in GameManager.instance.activePlayers)
                {
                    if (activePlayer.controller != null && HandleInput(activePlayer.controller))
                    {
                        return;
                    }
                }
            }
            if (HandleInput(ReInput.players.GetPlayer(0)))
            {
                return;
            }
            if (HandleInput(ReInput.players.GetPlayer(1)))
            {
                return;
            }
        }
        // Pause requests are checked only during gameplay, and HandleActivation can also force an
        // unpause.
        if (GameManager.instance.GamePlaying())
        {
            HandleActivation();
        }
        // Runs after the paused check, so it overrides startPos and keeps the panel centered for
        // options opened from the title screen.
        if (inMainMenu && MainMenuManager.currentScreen == MainMenuManager.Screens.options)
        {
            targetPos = centerPos;
        }
        // Only the pointer's y eases, toward the highlighted option's y; options[selection] is
        // indexed, so options must not be empty.
        pointer.transform.position = new Vector2(pointer.transform.position.x, Mathf.Lerp(pointer.transform.position.y, options[selection].transform.position.y, 12f * Time.unscaledDeltaTime));
    }

    public void GoToOptionsFromTitle()
    {
        inMainMenu = true;
        SwitchToOptionsMenu();
    }

    public void GoToTitleFromOptions()
    {
        inMainMenu = false;
    }

    /// <summary>
    /// Forces an unpause while an error is shown, the targets are finished, a lobby or the win
    /// screen is up, or a scene is loading. Otherwise the first living player who presses Pause
    /// becomes data, and Rewired player 0 is the fallback, which pauses with no owner.
    /// </summary>
    private void HandleActivation()
    {
        if (GUIManager.instance.error.active || TargetManager.isFinished || GameManager.InOfflineLobby() || GameManager.InOnlineLobby() || GameManager.IsOnWinScreen() || SceneLoader.loading)
        {
            GameManager.instance.paused = false;
        }
        else if (!GameManager.instance.paused)
        {
            PlayerData[] livingPlayers = GameManager.instance.GetLivingPlayers().ToArray();
            foreach (PlayerData obj in livingPlayers)
            {
                Rewired.Player player = obj.controller;
                if (player != null && player.GetButtonDown("Pause"))
                {
                    GameManager.instance.paused = true;
                    data = obj;
                    return;
                }
            }
            if (ReInput.players.GetPlayer(0).GetButtonDown("Pause"))
            {
                GameManager.instance.paused = true;
                data = null;
            }
        }
    }

    /// <summary>
    /// Returns true when a button press was used. Input is ignored while ScreenCalibration is
    /// active. When nothing is used, including when controls is null, Select reapplies the
    /// highlight to all options.
    /// </summary>
    private bool HandleInput(Rewired.Player controls)
    {
        if (controls != null && (!ScreenCalibration.instance || !ScreenCalibration.instance.gameObject.activeInHierarchy))
        {
            // The positive direction moves forward and wraps, skipping inactive options. For
            // example, with 4 options, index 0 inactive and selection at 3, it wraps to 0 and then
            // skips to 1.
            if (controls.GetButtonDown("UIVertical") && mainMenu.activeSelf)
            {
                selection++;
                if (selection >= options.Length)
                {
                    selection = 0;
                }
                while (!options[selection].activeSelf)
                {
                    selection++;
                    if (selection >= options.Length)
                    {
                        selection = 0;
                    }
                }
                RuntimeManager.PlayOneShot("event:/UI_Nav");
                return true;
            }
            // The negative direction does the same in reverse, wrapping from 0 to the last index.
            if (controls.GetNegativeButtonDown("UIVertical") && mainMenu.activeSelf)
            {
                selection--;
                if (selection < 0)
                {
                    selection = options.Length - 1;
                }
                while (!options[selection].activeSelf)
                {
                    selection--;
                    if (selection < 0)
                    {
                        selection = options.Length - 1;
                    }
                }
                RuntimeManager.PlayOneShot("event:/UI_Nav");
                return true;
            }
            if (controls.GetButtonDown("Confirm") && mainMenu.activeSelf)
            {
                ActivateSelected();
                RuntimeManager.PlayOneShot("event:/UI_Confirm");
                return true;
            }
            // Cancel leaves options one frame later through the coroutine, or unpauses from the
            // main menu. The press is used and the sound plays even when neither panel is active.
            if (controls.GetButtonDown("Cancel"))
            {
                if (optionsMenu.activeSelf)
                {
                    if (inMainMenu)
                    {
                        GoToTitleFromOptions();
                    }
                    StartCoroutine(ReturnToMainMenu());
                }
                else if (mainMenu.activeSelf)
                {
                    Unpause();
                }
                RuntimeManager.PlayOneShot("event:/UI_Confirm");
                return true;
            }
            if (controls.GetButtonDown("Pause"))
            {
                Unpause();
                return true;
            }
        }
        Select(selection);
        return false;
    }

    /// <summary>
    /// Leaving options or the reconnect panel brings the main menu back one frame later, after the
    /// pause flags are cleared here.
    /// </summary>
    public void Unpause()
    {
        if (optionsMenu.activeSelf || reconnectPanel.activeSelf)
        {
            StartCoroutine(ReturnToMainMenu());
        }
        GameManager.instance.paused = false;
        data = null;
        active = false;
    }

    /// <summary>
    /// Switches to the main menu one frame after the coroutine starts.
    /// </summary>
    private IEnumerator ReturnToMainMenu()
    {
        yield return null;
        SwitchToMainMenu();
    }

    /// <summary>
    /// Sets selected on each option's MenuOption, true only at the given index; every entry in
    /// options needs a MenuOption component.
    /// </summary>
    private void Select(int selected)
    {
        for (int i = 0; i < options.Length; i++)
        {
            MenuOption component = options[i].GetComponent<MenuOption>();
            if (i == selected)
            {
                component.selected = true;
            }
            else
            {
                component.selected = false;
            }
        }
    }

    private void ActivateSelected()
    {
        MenuOption component = options[selection].GetComponent<MenuOption>();
        component.Activate();
    }

    /// <summary>
    /// Shows only the options menu and marks its TabbedMenu active; optionsMenu must have a
    /// TabbedMenu.
    /// </summary>
    public void SwitchToOptionsMenu()
    {
        mainMenu.SetActive(value: false);
        reconnectPanel.SetActive(value: false);
        optionsMenu.SetActive(value: true);
        optionsMenu.GetComponent<TabbedMenu>().active = true;
    }

    /// <summary>
    /// Saves once if options changed, then shows only the main menu and deactivates the options
    /// TabbedMenu.
    /// </summary>
    public void SwitchToMainMenu()
    {
        if (BasicMenu.optionsDirty)
        {
            BasicMenu.optionsDirty = false;
            SaveLoad.Save();
        }
        mainMenu.SetActive(value: true);
        optionsMenu.SetActive(value: false);
        reconnectPanel.SetActive(value: false);
        optionsMenu.GetComponent<TabbedMenu>().active = false;
    }

    /// <summary>
    /// Checks only when offline, with no network mode, not loading, no lobby and no reconnect panel
    /// open. The first disconnected active player opens the reconnect screen. It returns true when
    /// the check is skipped or the screen opens.
    /// </summary>
    private bool TestControllerDisconnected()
    {
        if (!reconnectPanel.activeSelf && !NetworkManager.Online() && NetworkManager.currentMode == NetworkManager.Mode.None && !SceneLoader.loading && !GameManager.LobbyActive())
        {
            PlayerData[] activePlayers = GameManager.instance.activePlayers.ToArray();
            foreach (PlayerData playerData in activePlayers)
            {
                if (!playerData.Connected())
                {
                    ActivateReconnectScreen();
                    return true;
                }
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Pauses with no owning player, hides the other panels and initializes the reconnect panel,
    /// which must have a ReconnectPlayerPanel.
    /// </summary>
    private void ActivateReconnectScreen()
    {
        GameManager.instance.paused = true;
        data = null;
        mainMenu.SetActive(value: false);
        optionsMenu.SetActive(value: false);
        reconnectPanel.SetActive(value: true);
        reconnectPanel.GetComponent<ReconnectPlayerPanel>().Initialize();
    }
}
