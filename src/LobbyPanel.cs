/*
 * Runs one lobby slot: it holds whether an input device or PlayerData is bound to it, lets its
 * owner cycle characters, switch to a bot and set its difficulty, spawn a tank, and animates the
 * panel's position, colors, portraits and prompts. Update drives it each frame by refreshing the
 * rank badge, the prompt devices, the slide position, the portrait and palette and the text, then
 * reading input only on the owning client. The Assign overloads create or take PlayerData and
 * finish in the parameterless Assign, while Unassign releases it. Online, character steps go
 * through the manager's RPC, and spawns and drop-outs go through the PlayerData photonView;
 * offline the same methods run locally. charNum and oldCharNum are shared by input handling, the
 * portrait-slide coroutine and Spawn.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rewired;
using UnityEngine.UI;
using TMPro;
using TANKS;

public class LobbyPanel : Photon.PunBehaviour
{
    public PlayerData data;
    /// <summary>
    /// Anchored-position distance the panel slides down from its rest position while assigned.
    /// </summary>
    public float dropDownAmount = 125f;
    /// <summary>
    /// Seconds Cancel must be held after spawning before the panel drops the player out.
    /// </summary>
    public float dropOutTime = 1f;
    public LobbyManager manager;
    /// <summary>
    /// Anchored position the panel eases toward each frame, recomputed in UpdatePosition.
    /// </summary>
    private Vector3 target;
    private Vector3 defaultPos;
    /// <summary>
    /// True from the parameterless Assign until UnassignPrivate; gates portraits, prompts, arrows
    /// and most input.
    /// </summary>
    public bool assigned = false;

    public GameObject tank;
    public GameObject confirmPrompt;
    [HideInInspector]
    public GameObject player = null;
    public GameObject readyText;
    public GameObject usernameBar;

    private TextMeshProUGUI readyTextTMP;
    public TextMeshProUGUI dropInPrompt;

    /// <summary>
    /// Set by Assign and cleared 0.1 s later by UnlockSpawn, so DropIn and Cancel presses in that
    /// window neither spawn nor unassign.
    /// </summary>
    private bool lockSpawn = false;

    public TextMeshProUGUI playerName;
    public TextMeshProUGUI userName;

    public LobbyArrow left;
    public LobbyArrow right;

    public Image portrait;
    public Image portraitShadow;
    public Image portrait2;
    public Image portraitShadow2;

    public Image hull;
    [HideInInspector]
    public Color hullColor;

    public Transform portraitHolder1;
    public Transform portraitHolder2;
    public Transform portraitMask;
    public Transform shadowMask;

    public Image camoBack;
    public RawImage camoMid;
    public RawImage camoTop;
    public RawImage background;

    public Transform spawnPoint;

    /// <summary>
    /// Palette faded toward while charNum is negative.
    /// </summary>
    public Palette emptyPalette;
    public Palette botPalette;

    /// <summary>
    /// Sound event arrays indexed by character number; each has six entries, so an ID outside 0 to
    /// 5 throws.
    /// </summary>
    public static string[] mouseOverPathArray = new string[] { "event:/MouseOver_Nalani", "event:/MouseOver_Rohan", "event:/MouseOver_Momo", "event:/MouseOver_Wagner", "event:/MouseOver_Santi", "event:/MouseOver_Wagner" };
    public static string[] botMouseOverPathArray = new string[] { "event:/Bot_Nalani", "event:/Bot_Rohan", "event:/Bot_Momo", "event:/Bot_Wagner", "event:/Bot_Santi", "event:/Bot_Wagner" };
    public static string[] LockinPathArray = new string[] { "event:/Lockin_Nalani", "event:/Lockin_Rohan", "event:/Lockin_Momo", "event:/Lockin_Wagner", "event:/Lockin_Santi", "event:/Lockin_Wagner" };
    public static string[] botLockinPathArray = new string[] { "event:/Bot_Nalani_Pick", "event:/Bot_Rohan_Pick", "event:/Bot_Momo_Pick", "event:/Bot_Wagner_Pick", "event:/Bot_Santi_Pick", "event:/Bot_Wagner_Pick" };

    [HideInInspector]
    public int num;

    /// <summary>
    /// Recomputed at the end of Update, after input is read, so input uses the previous frame's
    /// value.
    /// </summary>
    public bool active = false;
    /// <summary>
    /// Seconds Cancel has been held while spawned; also lifts and shakes the panel in
    /// UpdatePosition.
    /// </summary>
    private float dropOutAmount = 0f;
    /// <summary>
    /// Compared with a disconnecting Photon player's ID to decide whether to unassign.
    /// </summary>
    public int playerID;

    /// <summary>
    /// -1 means no character. When oldCharNum differs from charNum, UpdatePortrait slides the
    /// portraits and then sets them equal.
    /// </summary>
    public int oldCharNum = -1;
    public int charNum = -1;
    /// <summary>
    /// Shown username; online the owner copies it from data.playerName each frame.
    /// </summary>
    public string MPName = string.Empty;

    /// <summary>
    /// Curves sampled with t rising from 0 to 1: cycleCurve for the portrait slide, readyCurve for
    /// the spawn flash.
    /// </summary>
    public AnimationCurve cycleCurve;
    public AnimationCurve readyCurve;

    public GameObject netFlexGO;
    public Image netFlexColor;
    public TextMeshProUGUI netFlexText;
    [HideInInspector]
    public LobbyPanelSync sync;

    /// <summary>
    /// Tracks whether charDropOutSFX holds a started instance that still has to be stopped and
    /// released.
    /// </summary>
    private bool charDropOutSfxPlaying = false;
    private FMOD.Studio.EventInstance charDropOutSFX;

    [HideInInspector]
    public bool santiUnlocked = false;

    [HideInInspector]
    public bool botMode;
    public GameObject botIcon;
    public GameObject humanIcon;
    public GameObject botSwapPrompt;

    public GameObject difficulty;
    public LobbyArrow difficultyUpArrow;
    public LobbyArrow difficultyDownArrow;
    public TextMeshProUGUI difficultyNum;
    /// <summary>
    /// Bot difficulty range; previousDifficulty is static, so the next panel assigned from an input
    /// event starts at the difficulty last used to spawn.
    /// </summary>
    private const int minDifficulty = 1;
    private const int maxDifficulty = 3;
    public static int previousDifficulty = minDifficulty;
    public int botDifficulty = 2;

    private Animator anim;

    private InputPrompt confirmPromptScript;
    private InputPrompt botPromptScript;

    /// <summary>
    /// True while PortraitSwap runs; SetPortrait clears it, which ends the slide loop at its next
    /// resume.
    /// </summary>
    private bool lerping = false;

    private const string dropIn = "DROP IN";
    private const string confirm = "CONFIRM";
    private const string ready = "READY!";
    private const string assignedString = "assigned";

    // Use this for initialization
    void Awake()
    {
        // Rest position cached before any movement; UpdatePosition measures every offset from it.
        defaultPos = transform.GetComponent<RectTransform>().anchoredPosition;
        target = defaultPos;
        hullColor = hull.color;
        readyTextTMP = readyText.GetComponent<TextMeshProUGUI>();
        sync = GetComponent<LobbyPanelSync>();
        anim = GetComponent<Animator>();
        confirmPromptScript = confirmPrompt.GetComponent<InputPrompt>();
        botPromptScript = botSwapPrompt.GetComponentInChildren<InputPrompt>();

        difficultyNum.text = "" + botDifficulty;
    }

    private void Start()
    {
        // A change of 0 only clamps the starting difficulty and refreshes its text, though it also
        // plays the navigation sound.
        ChangeDifficulty(0);
    }

    // Update is called once per frame
    void Update()
    {
        // Visual refreshes run on every client, but input handling below runs only where mine is
        // true.
        UpdateNetFlex();
        UpdateControllerType();
        UpdatePosition();
        UpdatePortrait();
        UpdateText();

        // Difficulty controls appear only on assigned bot panels.
        difficulty.SetActive(botMode && assigned);

        if (mine)
        {
            if (active && data != null && data.controller != null)
            {
                // Input is skipped while NetworkManager.connecting so presses do not act during a
                // connection.
                if (!NetworkManager.connecting)
                {
                    HandleInput();
                }
            }
        }

        if (mine)
        {
            if (data != null)
            {
                // On the owning client, if the bound device is neither keyboard nor Connected()
                // while the manager is active, the panel unassigns itself.
                if (!(data.IsKeyboard() || data.Connected()) && manager.active)
                {
                    Unassign();
                }
            }
            // Arrows show only while a character is being chosen, that is assigned but not yet
            // spawned.
            SetArrowVisibility(player == null && assigned);
        }

        active = MainMenuManager.currentScreen == MainMenuManager.Screens.lobby && !ExpMenu.LevellingUp;
    }

    private void UpdateNetFlex()
    {
        // Badge visibility is decided by DisplayingNetFlex each frame; the rest of the method only
        // fills it when shown.
        netFlexGO.gameObject.SetActive(DisplayingNetFlex());

        if (netFlexGO.activeSelf)
        {
            // Character 5 gets a fixed rank color and "???" rather than the synced win count.
            if(charNum == 5)
            {
                netFlexColor.color = PlayerData.GetRankColor(PlayerData.GetRank(69));
                netFlexText.text = "???";
            }
            else
            {
                netFlexColor.color = PlayerData.GetRankColor(PlayerData.GetRank(sync.wins));

                // With zero wins the rank color is still applied, but the text is left empty.
                if(sync.wins > 0)
                {
                    netFlexText.text = sync.wins.ToString();
                }
                else
                {
                    netFlexText.text = string.Empty;
                }
            }
        }
    }

    private bool DisplayingNetFlex()
    {
        // Hidden for bots and empty panels; otherwise shown only when online or in the Crapshoot
        // lobby.
        if(botMode)
        {
            return false;
        }

        if(!assigned)
        {
            return false;
        }

        return NetworkManager.Online() || NetworkManager.InCrapshootLobby();
    }

    private void UpdateText()
    {
        // Only the owner reads data.playerName; other clients keep the MPName they already hold.
        if (data && NetworkManager.Online() && photonView.isMine)
        {
            MPName = data.playerName;
        }

        userName.text = MPName;
        usernameBar.SetActive(assigned && MPName.Length > 0);

        // In a gold room, an unassigned panel owned by another player hides both prompts when
        // local data exists.
        if(NetworkManager.inGoldRoom && sync.owner != PhotonNetwork.player.ID && NetworkManager.LocalDataExists() && !assigned)
        {
            dropInPrompt.gameObject.SetActive(false);
            readyText.SetActive(false);
        }
        else if (mine || sync.GetNetworkedChar() == -1)
        {

            if (!assigned)
            {
                dropInPrompt.gameObject.SetActive(true);
                readyText.SetActive(false);

                dropInPrompt.GetComponent<LocalizedText>().SetColumn((int)LocalizedText.Column.DROP_IN);
            }
            else
            {
                if (player == null)
                {
                    dropInPrompt.gameObject.SetActive(!CharacterLocked());
                    readyText.SetActive(false);

                    dropInPrompt.GetComponent<LocalizedText>().SetColumn((int)LocalizedText.Column.CONFIRM);
                }
                else
                {
                    if (data != null && botMode)
                    {
                        readyTextTMP.text = "CPU";
                    }
                    else
                    {
                        readyTextTMP.text = LocalizedText.GetText((int)LocalizedText.Column.READY);
                    }
                    
                    dropInPrompt.gameObject.SetActive(false);
                    readyText.SetActive(true);
                }
            }
        }
        else if (assigned)
        { //human side of LAN client, wait for host to set networked characterIDs
            // Ready text follows sync.droppedIn, the owner's state.
            readyText.SetActive(sync.droppedIn);
            dropInPrompt.gameObject.SetActive(false);
            SetArrowVisibility(false);

            readyTextTMP.text = !botMode ? LocalizedText.GetText((int)LocalizedText.Column.READY) : "CPU";
        }

        anim.SetBool(assignedString, assigned);

        // The bot swap prompt needs an owned, assigned, unspawned panel, a free bot slot and an
        // unlocked character.
        botSwapPrompt.SetActive(mine && player == null && assigned && LobbyManager.CanSpawnBot() && !CharacterLocked());

        if(botIcon && humanIcon)
        {
            // The icon shown is the opposite of the current mode: botIcon for humans, humanIcon
            // for bots.
            botIcon.SetActive(!botMode);
            humanIcon.SetActive(botMode);
        }

        if(botMode)
        {
            difficultyUpArrow.gameObject.SetActive(player == null);
            difficultyDownArrow.gameObject.SetActive(player == null);
        }

        // Runs last so it overrides the branches above: with every device in use, an empty panel
        // offers no prompts.
        if(!assigned && PromptManager.AllDevicesInUse())
        {
            dropInPrompt.gameObject.SetActive(false);
            botSwapPrompt.SetActive(false);
        }

        difficultyNum.text = "" + botDifficulty;
    }

    private bool CharacterLocked()
    {
        // No character chosen counts as unlocked; otherwise the character's own IsLocked decides.
        if(charNum < 0)
        {
            return false;
        }

        if(GameManager.instance.characters[charNum].IsLocked())
        {
            return true;
        }

        return false;
    }

    private void UpdatePosition()
    {
        if (!assigned)
        {
            target = defaultPos;
        }
        else
        {
            // Example: dropDownAmount 125 and dropOutAmount 0.5 give 125 down plus 0.5 × 200 = 100
            // up, so the target sits 25 units below rest.
            target = defaultPos + (Vector3.down * dropDownAmount) + (Vector3.up * dropOutAmount * 200f);
        }

        if (dropOutAmount > 0)
        {
            // Horizontal shake whose amplitude grows with hold time; 0.5 s held gives up to 100
            // units either way.
            target += Mathf.Sin(Time.unscaledTime * 100f) * dropOutAmount * 200f * Vector3.right;
        }

        // Moves 12 × deltaTime of the remaining distance each frame, about a fifth at 60 fps;
        // unscaled time keeps it moving when timeScale is 0.
        transform.GetComponent<RectTransform>().anchoredPosition = Vector3.Lerp(transform.GetComponent<RectTransform>().anchoredPosition, target, 12f * Time.unscaledDeltaTime);
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        Debug.Log("PLAYER " + otherPlayer.ID + " DISCONNECTED.");
        // Only the panel whose playerID matches the leaving player is cleared.
        if (otherPlayer.ID == playerID)
        {
            Debug.Log("UNASSIGNING.");
            Unassign();
        }
    }

    private void UpdatePortrait()
    {
        // In golden-god mode the owner's panel is forced to GOLDEN_PANDA; setting both numbers
        // equal keeps it from triggering a portrait slide.
        if(NetworkManager.isGoldenGod && photonView.isMine && data)
        {
            charNum = (int)Character.ID.GOLDEN_PANDA;
            oldCharNum = (int)Character.ID.GOLDEN_PANDA;
            data.character = GameManager.instance.characters[(int)Character.ID.GOLDEN_PANDA];
            SetPortrait();
        }

        portrait.gameObject.SetActive(assigned);
        portraitShadow.gameObject.SetActive(assigned);
        portrait2.gameObject.SetActive(assigned);
        portraitShadow2.gameObject.SetActive(assigned);

        Palette useThis = emptyPalette;
        if (charNum >= 0)
        {
            useThis = GameManager.instance.characters[charNum].GetPalette();

            // With teams active and a player spawned, the panel takes its team captain's palette,
            // if a captain exists.
            if (ModManager.TeamsActive() && player != null)
            {
                PlayerData d = GameManager.instance.teams.GetCaptain(data.team);
                if(d != null)
                {
                    useThis = GameManager.instance.teams.GetCaptain(data.team).character.GetPalette();
                }
            }
        }

        if(botMode)
        {
            // Bot panels get darkened portraits and horizontally mirrored masks; human panels
            // reset both.
            portrait.color = new Color(0.25f, 0.25f, 0.25f);
            portrait2.color = new Color(0.25f, 0.25f, 0.25f);

            portraitMask.localScale = new Vector3(-1, 1, 1);
            shadowMask.localScale = portraitMask.localScale;
        }
        else
        {
            portrait.color = Color.white;
            portrait2.color = Color.white;

            portraitMask.localScale = Vector3.one;
            shadowMask.localScale = Vector3.one;
        }
        

        Color hullUseThis = hullColor;
        if (charNum >= 0)
        {
            hullUseThis = GameManager.instance.characters[charNum].GetColor(santiUnlocked);

            // With teams active, a spawned assigned panel takes the team color for the hull.
            if(assigned && ModManager.TeamsActive() && player != null)
            {
                hullUseThis = GameManager.instance.teams.GetColor(data.team);
            }
        }

        // Rate 10 per second; these lerps also fade colors back after ToggleBotMode or Spawn sets
        // them to white.
        float t = 10f;
        background.color = Color.Lerp(background.color, useThis.baseColor, Time.unscaledDeltaTime * t);
        camoMid.color = Color.Lerp(camoMid.color, useThis.midColor, Time.unscaledDeltaTime * t);
        camoTop.color = Color.Lerp(camoTop.color, useThis.topColor, Time.unscaledDeltaTime * t);
        hull.color = Color.Lerp(hull.color, hullUseThis, Time.unscaledDeltaTime * t);
        if (!assigned)
        {
            playerName.text = string.Empty;
            portrait.sprite = null;
            portraitShadow.sprite = null;
        }
        else
        {
            // -1 means first display after assignment, so the portrait is set directly with no
            // slide.
            if (oldCharNum != -1)
            {
                // The old character goes into the first holder and the new one into the second,
                // ready for PortraitSwap to slide them across.
                if (oldCharNum != charNum)
                {
                    portrait.sprite = GameManager.instance.characters[oldCharNum].GetPortrait(santiUnlocked);
                    portraitShadow.sprite = GameManager.instance.characters[oldCharNum].GetPortrait(santiUnlocked);

                    portrait2.sprite = GameManager.instance.characters[charNum].GetPortrait(santiUnlocked);
                    portraitShadow2.sprite = GameManager.instance.characters[charNum].GetPortrait(santiUnlocked);

                    StopCoroutine(PortraitSwap(oldCharNum));
                    // If a slide is already running, the panel snaps to the new portrait instead
                    // of starting a second slide.
                    if (!lerping)
                    {
                        StartCoroutine(PortraitSwap(oldCharNum));
                    }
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

            if (charNum != -1)
            {
                string name = !botMode ? GameManager.instance.characters[charNum].characterName : GameManager.instance.characters[charNum].botName;
                // Bots show botName; locked characters show "Locked!" unless santiUnlocked is set.
                playerName.text = (!GameManager.instance.characters[charNum].IsLocked() || santiUnlocked) ? name : "Locked!";
            }

            camoMid.texture = GameManager.instance.characters[charNum].camoTexture;
            camoTop.texture = GameManager.instance.characters[charNum].camoTexture;
        }
    }

    private void ToggleBotMode()
    {
        botMode = !botMode;
        // Colors jump to white so the per-frame lerps in UpdatePortrait fade them back to the new
        // mode's palette.
        background.color = Color.white;
        camoMid.color = Color.white;
        camoTop.color = Color.white;
        hull.color = Color.white;

        if (data && botMode)
        {
            readyTextTMP.text = "CPU";
        }
        else
        {
            readyTextTMP.text = LocalizedText.GetText((int)LocalizedText.Column.READY);
        }

        // Called after the flip, so the chirp matches the new mode.
        MouseOverChirpPrivate((byte)data.character.characterID);
    }

    private IEnumerator ReadySwap()
    {
        SetPortrait();

        // Palette read once at start; later character changes do not affect this flash.
        Palette useThis = GameManager.instance.characters[charNum].GetPalette(santiUnlocked);
        float t = 0f;

        while (t < 1f)
        {
            // t rises 2 per second, so the flash lasts about 0.5 s; the coroutine resumes after
            // Update, so its colors win over UpdatePortrait's lerps while it runs.
            t += Time.unscaledDeltaTime * 2f;

            float curveT = readyCurve.Evaluate(t);

            background.color = Color.Lerp(useThis.baseColor, Color.white, curveT);
            camoMid.color = Color.Lerp(useThis.midColor, Color.white, curveT);
            camoTop.color = Color.Lerp(useThis.topColor, Color.white, curveT);

            if (charNum >= 0)
                hull.color = Color.Lerp(Color.Lerp(hull.color, GameManager.instance.characters[charNum].GetColor(santiUnlocked), t), Color.white, curveT);

            yield return null;
        }

        yield break;
    }

    private IEnumerator PortraitSwap(int oldCharNum)
    {
        lerping = true;
        float t = 0f;

        // Slide direction is the sign of the index change, reversed for gaps above one. Example:
        // old 0 to new 5 gives sign +1 and gap 5, so dir becomes -1.
        float dir = Mathf.Sign(charNum - oldCharNum);
        if (Mathf.Abs(charNum - oldCharNum) > 1)
            dir = -dir;

        portraitHolder1.transform.localPosition = Vector3.zero;
        // The incoming portrait starts 200 units to the side it arrives from.
        portraitHolder2.transform.localPosition = new Vector3(200f * dir, 0, 0);

        // Shadows copy each holder's x but keep their own y.
        portraitShadow.transform.localPosition = new Vector3(portraitHolder1.transform.localPosition.x, portraitShadow.transform.localPosition.y, 0);
        portraitShadow2.transform.localPosition = new Vector3(portraitHolder2.transform.localPosition.x, portraitShadow2.transform.localPosition.y, 0);

        // t rises 3 per second, about a third of a second; the loop also stops when SetPortrait
        // clears lerping.
        while (t < 1f && lerping)
        {
            t += Time.unscaledDeltaTime * 3f;

            float curveT = cycleCurve.Evaluate(t);

            portraitHolder1.transform.localPosition = Vector3.Lerp(Vector3.zero, new Vector3(-200f * dir, 0f, 0f), curveT);
            portraitHolder2.transform.localPosition = Vector3.Lerp(new Vector3(200f * dir, 0f, 0f), Vector3.zero, curveT);

            portraitShadow.transform.localPosition = new Vector3(portraitHolder1.transform.localPosition.x, portraitShadow.transform.localPosition.y, 0);
            portraitShadow2.transform.localPosition = new Vector3(portraitHolder2.transform.localPosition.x, portraitShadow2.transform.localPosition.y, 0);

            yield return null;
        }

        // Ends in the resting layout with both holders showing the new character.
        SetPortrait();

        yield break;
    }

    private void SetPortrait()
    {
        // Cleared before the -1 check, so even a panel with no character stops any running slide.
        lerping = false;
        if (charNum == -1)
            return;

        portrait.sprite = GameManager.instance.characters[charNum].GetPortrait(santiUnlocked);
        portraitShadow.sprite = GameManager.instance.characters[charNum].GetPortrait(santiUnlocked);

        portrait2.sprite = GameManager.instance.characters[charNum].GetPortrait(santiUnlocked);
        portraitShadow2.sprite = GameManager.instance.characters[charNum].GetPortrait(santiUnlocked);

        // At rest the first holder sits off to the side at -200 and the second at center; both
        // show the same sprite.
        portraitHolder1.transform.localPosition = new Vector3(-200, 0f, 0f);
        portraitHolder2.transform.localPosition = Vector3.zero;

        portraitShadow.transform.localPosition = new Vector3(portraitHolder1.transform.localPosition.x, portraitShadow.transform.localPosition.y, 0);
        portraitShadow2.transform.localPosition = new Vector3(portraitHolder2.transform.localPosition.x, portraitShadow2.transform.localPosition.y, 0);
    }

    private void UpdateControllerType()
    {
        if (assigned)
        {
            // Prompts get the assigned PlayerData, presumably to pick their device; they are
            // cleared when the panel is empty.
            confirmPromptScript.data = data;
            botPromptScript.data = data;
        }
        else
        {
            confirmPromptScript.data = null;
            botPromptScript.data = null;
        }
    }

    private void HandleInput()
    {
        if (data && data.controller != null)
        {
            // While spawned, holding Cancel builds dropOutAmount; reaching dropOutTime unassigns
            // and stops the shake sound.
            if (data.controller.GetButton("Cancel") && assigned && player != null && !SceneLoader.loading)
            {
                if (dropOutAmount >= dropOutTime)
                {
                    Unassign();
                    dropOutAmount = 0f;
                    charDropOutSFX.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    charDropOutSFX.release();
                    charDropOutSfxPlaying = false;
                    return;
                }
                else
                {
                    // The shake sound is created once per hold, not every frame.
                    if (!charDropOutSfxPlaying)
                    {
                        charDropOutSFX = FMODUnity.RuntimeManager.CreateInstance("event:/Dropout_Panelshake");
                        charDropOutSFX.start();
                        charDropOutSfxPlaying = true;
                    }
                    dropOutAmount += Time.unscaledDeltaTime;
                }
            }
            else
            {
                // Releasing Cancel resets the hold and stops and releases any playing shake sound.
                dropOutAmount = 0f;

                if (charDropOutSfxPlaying)
                {
                    charDropOutSFX.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    charDropOutSFX.release();
                    charDropOutSfxPlaying = false;
                }
            }

            // Before spawning, a single Cancel press unassigns, except during the lockSpawn
            // window.
            if (!lockSpawn && assigned && player == null && data.controller.GetButtonDown("Cancel"))
            {
                Unassign();
                dropOutAmount = 0f;
            }

            // An else-if chain, so at most one action runs per frame, with horizontal movement
            // taking precedence.
            if (assigned && player == null)
            {
                if (data.controller.GetButtonDown("MoveHorizontal") && !NetworkManager.isGoldenGod)
                {
                    // SetPortrait snaps any running slide before the next step starts a new one.
                    SetPortrait();
                    Right();
                    right.Blep();
                }
                else if (data.controller.GetNegativeButtonDown("MoveHorizontal") && !NetworkManager.isGoldenGod)
                {
                    SetPortrait();
                    Left();
                    left.Blep();
                }
                else if (data.controller.GetButtonDown("MoveVertical") && botMode && botDifficulty < maxDifficulty)
                {
                    ChangeDifficulty(1);
                    difficultyUpArrow.Blep();
                }
                else if (data.controller.GetNegativeButtonDown("MoveVertical") && botMode && botDifficulty > minDifficulty)
                {
                    ChangeDifficulty(-1);
                    difficultyDownArrow.Blep();
                }
                else if (assigned && !lockSpawn)
                {
                    if (data.controller.GetButtonDown("DropIn"))
                    {
                        // Locked characters cannot spawn; otherwise spawning needs
                        // TestDropIn(true) to return false.
                        if (GameManager.instance.characters[charNum].IsLocked())
                        {
                        }
                        else if (!LobbyManager.instance.TestDropIn(true))
                        {
                            // The difficulty is saved statically before spawning so later
                            // input-event assignments reuse it.
                            previousDifficulty = botDifficulty;
                            Spawn(null, true);
                        }
                    }
                    else if (data.controller.GetButtonDown("ContextAction4") && LobbyManager.CanSpawnBot())
                    {
                        // Swapping to a bot needs LobbyManager.CanSpawnBot.
                        ToggleBotMode();
                    }
                }
            }
        }
    }

    [PunRPC]
    void UnassignPrivate(bool effects = true)
    {
        Debug.Log("Unassigning panel.");
        data = null;
        assigned = false;
        dropOutAmount = 0f;
        lerping = false;

        oldCharNum = -1;
        charNum = -1;
        StopAllCoroutines();

        readyText.SetActive(false);
        dropInPrompt.gameObject.SetActive(true);

        if(NetworkManager.Online())
        {
            // Online, the sync component is cleared as well.
            sync.UnassignSync();
        }
    }

    void ChangeDifficulty(int change)
    {
        FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Nav", default(Vector3));
        // Example: at 3, a change of +1 clamps back to 3, but the sound still plays.
        botDifficulty = Mathf.Clamp(botDifficulty + change, minDifficulty, maxDifficulty);
        difficultyNum.text = "" + botDifficulty;
    }

    public void Unassign(bool effects = true)
    {
        Debug.Log("Unassigning.");
        // Offline, data drops out locally; online, DropOut is sent to all clients through data's
        // photonView, and only the owner resets the panel. botMode is cleared on both paths.
        if (!NetworkManager.Online())
        {
            if(data != null)
            {
                data.DropOut(effects, false);
            }
            UnassignPrivate(effects);
        }
        else
        {
            if (data != null)
            {
                data.photonView.RPC("DropOut", PhotonTargets.All, effects, false);
            }

            if(photonView.isMine) { UnassignPrivate(effects); }
        }

        botMode = false;
    }

    public void Assign(Rewired.Player p)
    {
        // These overloads only create and initialize data; the panel is not marked assigned until
        // the parameterless Assign runs.
        data = PlayerData.NewData();
        data.Initialize(p);
    }

    public void Assign(int i)
    {
        data = PlayerData.NewData();
        data.Initialize(i);
    }

    public void Assign(PlayerData d)
    {
        data = d;

        // Takes character, bot flag and difficulty from existing data, then finishes through
        // Assign().
        oldCharNum = charNum;
        charNum = d.character.characterID;
        botMode = d.bot;

        if (d.bot) { botDifficulty = d.botDifficulty; }

        Assign();
    }

    public void Assign(InputEvent input)
    {
        // Restores the difficulty saved at the last spawn before binding a keyboard number or
        // controller.
        botDifficulty = previousDifficulty;

        if (input.keyboard)
        {
            Debug.Log("Assigning keyboard " + input.keyboardNum);
            Assign(input.keyboardNum);
        }
        else
        {
            Debug.Log("Assigning panel to " + input.controller.name);
            Assign(input.controller);
        }
    }

    public void Assign()
    {
        assigned = true;

        // With no character yet, the manager supplies a free one; an existing data.character
        // replaces it below.
        if (charNum == -1)
        {
            charNum = manager.GetFreeCharacter();
        }

        MouseOverChirpPrivate((byte)charNum);

        if (data != null)
        {
            if(data.character != null)
            {
                charNum = data.character.characterID;
            }

            data.AssignCharacter(charNum, num);
            data.panel = this;
        }

        // Opens the short input lock that UnlockSpawn clears via Invoke.
        lockSpawn = true;
        Invoke("UnlockSpawn", 0.1f);
    }

    private void UnlockSpawn()
    {
        lockSpawn = false;
    }

    private void Right()
    {
        Debug.Log("Right pressed.");
        // Online the step goes through the manager's RPC with this panel's index; AllViaServer
        // relays it to every client, the sender included.
        if (!NetworkManager.Online())
        {
            ChangeCharacter(1);
        }
        else
        {
            manager.photonView.RPC("ChangeCharacter", PhotonTargets.AllViaServer, num, 1);
        }
    }

    private void Left()
    {
        Debug.Log("Left pressed.");
        if (!NetworkManager.Online())
        {
            ChangeCharacter(-1);
        }
        else
        {
            manager.photonView.RPC("ChangeCharacter", PhotonTargets.AllViaServer, num, -1);
        }
    }

    public void ChangeCharacter(int dir)
    {
        // Only assigned, unspawned panels change character. Example with maxCharacters 6: 5 + 1
        // wraps to 0, and 0 - 1 wraps to 5.
        if (assigned && !player)
        {
            Debug.Log("Changing character.");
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

            MouseOverChirpPrivate((byte)charNum);

            // If another panel already holds the new character, it steps again in the same
            // direction.
            foreach (LobbyPanel p in manager.panels)
            {
                if (p != this && p.charNum == charNum)
                {
                    ChangeCharacter(dir);
                }
            }

            if (data)
            {
                data.AssignCharacter(charNum, num);
            }
        }
    }

    [PunRPC]
    public void Spawn(Transform point = null, bool chirp = true)
    {
        // Defaults to the panel's own spawnPoint.
        Transform spawnAt = point == null ? spawnPoint : point;

        if (NetworkManager.Online() && NetworkManager.isOtherClientLoading)
        {
            Debug.Log("Spawn failed: Client is connecting.");
        }

        // Returns without spawning when unassigned, without data, already spawned, or online on a
        // client that does not own the data.
        if (!assigned)
        {
            return;
        }
        else
        {
            if (data == null)
            {
                return;
            }
            else
            {
                if (data.player)
                {
                    return;
                }
            }

            if (NetworkManager.Online() && !data.photonView.isMine)
            {
                return;
            }
        }

        if (!NetworkManager.Online())
        {
            data.AssignCharacter(charNum, num);
        }
        else
        {
            // AllBuffered keeps the assignment on the server for clients that join later.
            data.photonView.RPC("AssignCharacter", PhotonTargets.AllBuffered, charNum, num);
        }

        Player p;

        if (botMode)
        {
            p = data.SpawnBot(spawnAt.position, Quaternion.identity, botDifficulty);
        }
        else
        {
            p = data.SpawnPlayer(spawnAt.position, Quaternion.identity);
        }

        // Setting player switches HandleInput into hold-to-drop-out mode and hides the selection
        // arrows.
        player = p.gameObject;

        manager.justSpawned = true;
        manager.LockDropIns();

        // charNum is re-read from data after spawning so the panel matches the spawned character.
        charNum = data.character.characterID;
        // Stops any slide, then starts the white flash from white.
        StopAllCoroutines();
        background.color = Color.white;
        camoMid.color = Color.white;
        camoTop.color = Color.white;
        hull.color = Color.white;

        StartCoroutine(ReadySwap());

        if (chirp)
        {
            SpawnChirp((byte)charNum);
        }
    }

    public void SpawnChirp(byte ID, bool allowBot = true)
    {
        if(!NetworkManager.Online())
        {
            // Online the chirp is broadcast so every client plays it.
            SpawnChirpPrivate(ID, allowBot);
        }
        else
        {
            photonView.RPC("SpawnChirpPrivate", PhotonTargets.All, ID, allowBot);
        }
    }

    [PunRPC]
    void SpawnChirpPrivate(byte fedID, bool allowBot)
    {
        // Bot lock-in sounds are used only when the data is a bot and allowBot is true.
        if (data && data.bot && allowBot != false)
        {
            FMODUnity.RuntimeManager.PlayOneShot(botLockinPathArray[(int)fedID]);
        }
        else
        {
            FMODUnity.RuntimeManager.PlayOneShot(LockinPathArray[(int)fedID]);
        }
    }

    void SetArrowVisibility(bool setting)
    {
        left.gameObject.SetActive(setting);
        right.gameObject.SetActive(setting);
    }

    void MouseOverChirpPrivate(byte fedID)
    {
        // Chooses between bot and human hover sounds by the current botMode.
        if (botMode)
        {
            FMODUnity.RuntimeManager.PlayOneShot(botMouseOverPathArray[(int)fedID]);
        }
        else
        {
            FMODUnity.RuntimeManager.PlayOneShot(mouseOverPathArray[(int)fedID]);
        }
    }

    public override void OnCreatedRoom()
    {
        if (manager.active)
        {
        }
    }

    public void Reset()
    {

    }

    //returns true for everything but the client of online versions
    public bool mine
    {
        //need !photonView check to default to true for splitScreen
        get { return !(NetworkManager.Online() && !photonView.isMine); }
    }

    private void OnDestroy()
    {
        // The owner removes this view's buffered RPCs so they are not replayed once the panel is
        // gone.
        if (NetworkManager.Online() && photonView.isMine)
        {
            PhotonNetwork.RemoveRPCs(photonView);
        }
    }
}
