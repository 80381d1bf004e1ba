/*
 * Runs the in-match overlay through one shared instance: it keeps the standard canvas on the
 * camera, runs the pre-round countdown, shows the scoreboard, fades a backdrop while paused or on
 * errors, shows a short rolling emote chat, and runs the deathmatch clock. Online, StartLevel
 * broadcasts Photon event code 0, and each client's OnEvent starts the countdown locally; offline
 * the countdown starts directly. The countdown calls EventManager.StartRound, which starts the
 * clock when Start subscribed StartTimer for timed deathmatch. Update repositions the canvas,
 * rechecks the singleton and ticks the clock every frame.
 */
using System;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using Photon;
using TMPro;

public class GUIManager : Photon.MonoBehaviour
{
    public GameObject countdownNum;
    public GameObject stdCanvasObj;
    public GameObject fade;
    public GameObject scoreboardPrefab;
    public GameObject replayPrompts;
    public PauseMenu pauseMenu;
    public ErrorPanel error;
    UnityEngine.Canvas scoreCanvas;
    UnityEngine.Canvas stdCanvas;
    Vector3 center;

    public float tokenSize;

    public float marginX;
    public float marginY;

    public float fadeAmount;

    float currentFade;

    Scoreboard scoreboard;
    /// <summary>
    /// Never set in this class; online, DisplayScoreboard keeps waiting until it is true.
    /// </summary>
    [HideInInspector] public bool scoreRecieved;

    public float swoopInDelay;
    public float addPointDelay;
    public float midPointDelay;
    public float swoopOutDelay;
    public float nextLevelDelay;
    public float countdownMidDelay;
    public float drinkDelay;
    /// <summary>
    /// Claimed by the first GUIManager through DestroyIfCopy; errorActive and Update compare
    /// against it.
    /// </summary>
    public static GUIManager instance;
    [HideInInspector] public bool countdownActive;
    [HideInInspector] public bool scoreLocked;
    [HideInInspector] public bool displayingScoreboard;


    Vector3 pos;
    Vector3 initPos;

    public Animator saveAnim;

    public GameObject youreWatchingGoldRoom;

    public GameObject chatBox;
    public TextMeshProUGUI chatText;
    string[] startingTexts = new string[] { "READY", "AIM", "FIRE" };
    string[] tutorialTexts = new string[] { "LEARN", "2", "PLAY" };
    string[] targetTexts = new string[] { "READY", "GO", "GO" };
    string[] chat = new string[] { "Hello!", "Nice shot!", "Hmmm...", "Tank you!", "GG", "#$%&!?", "Oops...", "<3" };
    string[] chatColors = new string[] { "<color=#38ffa5>", "<color=#817aff>", "<color=#ff3881>", "<color=#f5df1b>", "<color=#ff784f>", "<color=#f5df1b>" };
    List<string> chatList = new List<string>();

    readonly Color lightBlack = new Color(35.0f / 255.0f, 31.0f / 255.0f, 32.0f / 255.0f);



    public TextMeshProUGUI timeUI;
    public GameObject timerPlusMinus;
    public List<StockPortrait> stockPortraits;
    public GameObject stocksObj;

    Vector3 timeUIScale;
    Color timeUIColor;
    public float timerBlinkSize;
    public Color timerBlinkColor;

    /// <summary>
    /// Seconds left in timed deathmatch, loaded in Start and clamped at zero by GetTimeSpan.
    /// </summary>
    float timeRemaining;
    bool timerRunning;

    /// <summary>
    /// Passed to Invoke and CancelInvoke by name, so it must match the DisableChatBox method
    /// exactly.
    /// </summary>
    const string disableChatBox = "DisableChatBox";

    /// <summary>
    /// TextMeshPro tag that gives every glyph the same width, so clock digits do not shift as they
    /// change.
    /// </summary>
    const string mspaceem = "<mspace=2.2em>";

    void Awake()
    {
        // A duplicate returns before subscribing; the surviving instance's handler is removed
        // again in OnDestroy.
        if (DestroyIfCopy())
            return;

        PhotonNetwork.OnEventCall += OnEvent;
    }
    void Start()
    {
        scoreLocked = false;

        stdCanvas = stdCanvasObj.GetComponent<UnityEngine.Canvas>();

        StartCoroutine("UpdatePauseMenu");
        initPos = stdCanvasObj.transform.position;



        if (NetworkManager.inGoldRoom && NetworkManager.isSpectator)
            youreWatchingGoldRoom.SetActive(true);

        // Stock mode shows the portraits, while timed deathmatch hides them and arms the clock for
        // the round start; both need a match being played in the arena.
        if (ModManager.DeathmatchActive())
        {
            if (ModManager.StockModeActive() && GameManager.instance.PlayingInArena())
            {
                stocksObj.SetActive(true);
            }
            else if (ModManager.DeathmatchTimerActive(false) && GameManager.instance.PlayingInArena())
            {
                stocksObj.SetActive(false);
                // The clock is only started when the round starts, so time spent on the countdown
                // is not deducted; OnDisable removes this subscription.
                EventManager.OnRoundStarted += StartTimer;
                timeRemaining = GameManager.instance.deathmatchTime;
            }
        }
        else
        {
            stocksObj.SetActive(false);
        }

        // Shows the clock in timed arena matches from the start, before it begins running.
        timeUI.gameObject.SetActive(GameManager.instance.PlayingInArena() && ModManager.DeathmatchTimerActive(false));

        // Resting colour and scale that UpdateTime eases back to after each FlashTime.
        timeUIColor = timeUI.color;
        timeUIScale = timeUI.transform.localScale;
    }
    public Scoreboard GetScoreboard()
    {
        return scoreboard;
    }
    public void InitializeStocks()
    {
        // Portrait slot i shows player i, so the list order must follow player indices; slots
        // without a player are hidden.
        for (int i = 0; i < stockPortraits.Count; i++)
        {
            PlayerData gameData = GameManager.instance.GetPlayer(i);
            if (gameData)
            {
                stockPortraits[i].gameObject.SetActive(true);
                stockPortraits[i].SetData(gameData);
            }
            else
            {
                stockPortraits[i].gameObject.SetActive(false);
            }
        }
    }
    public void SpawnTimerPlusMinus(PlayerData d, int i)
    {
        // A null player spawns nothing; otherwise the popup is parented under the clock text.
        if (d != null)
        {
            GameObject timerPM = Instantiate(timerPlusMinus);
            timerPM.transform.SetParent(timeUI.transform);
            timerPM.GetComponent<TimerPlusMinus>().Initialize(d, i);
        }
    }
    void OnDisable()
    {
        EventManager.OnRoundStarted -= StartTimer;
    }
    public void StartLevel()
    {
        if (NetworkManager.Online())
        {
            // ReceiverGroup.All makes the sender handle its own event too, so every client, host
            // included, starts the countdown from the same message; code 0 is the one OnEvent
            // reacts to.
            RaiseEventOptions options = RaiseEventOptions.Default;
            options.Receivers = ReceiverGroup.All;
            PhotonNetwork.RaiseEvent(0, null, true, options);
        }
        else
        {
            StartLevelPrivate();
        }
    }
    public void Save()
    {
        saveAnim.SetTrigger("save");
        saveAnim.GetComponentInChildren<UnityEngine.Canvas>().sortingLayerName = "GUI";
        // The icon is white on every screen except the title screen, which uses the near-black
        // lightBlack.
        saveAnim.GetComponentInChildren<Image>().color = (MainMenuManager.currentScreen != MainMenuManager.Screens.title) ? Color.white : lightBlack;
    }
    void OnDestroy()
    {
        PhotonNetwork.OnEventCall -= OnEvent;
    }
    void StartLevelPrivate()
    {
        // The Credits scene gets no countdown; elsewhere scoreLocked is cleared as soon as the
        // countdown begins.
        if (Application.loadedLevelName.Equals("Credits")) return;

        StartCoroutine(DisplayCountdown());

        scoreLocked = false;
    }
    void Update()
    {
        // Follows the camera on x and y but keeps the canvas's starting z, falling back to the
        // starting position when there is no camera.
        if (CameraController.GetCamera() != null)
            pos = new Vector3(CameraController.GetCamera().transform.position.x, CameraController.GetCamera().transform.position.y, initPos.z);
        else
            pos = new Vector3(initPos.x, initPos.y, initPos.z);

        stdCanvasObj.transform.position = pos;

        // Any instance that is not the registered one is removed here as well as in Awake.
        if (this != instance)
            Destroy(gameObject);

        replayPrompts.SetActive(false);

        UpdateScoreboardVisibility();

        UpdateTime();
    }
    void UpdateScoreboardVisibility()
    {
        if (!scoreboard) return;

        // Hides the scoreboard while paused and restores it on unpause, checking its current state
        // so SetActive is only called on a change.
        if (GameManager.instance.paused && scoreboard.gameObject.activeInHierarchy)
            scoreboard.gameObject.SetActive(false);
        else if (!GameManager.instance.paused && !scoreboard.gameObject.activeInHierarchy)
            scoreboard.gameObject.SetActive(true);
    }
    bool DestroyIfCopy()
    {
        // The first caller claims the static slot; a later instance destroys its own GameObject
        // and returns true so Awake stops early.
        if (instance == null)
            instance = this;
        else
            if (instance != this)
        {
            Destroy(gameObject);
            return true;
        }
        return false;
    }
    /// <summary>
    /// False when no instance exists; otherwise mirrors the error panel's active flag.
    /// </summary>
    public static bool errorActive { get { return instance && instance.error.active; } }
    void OnEvent(byte eventCode, object content, int senderID)
    {
        if (eventCode == 0)
            StartLevelPrivate();
    }
    public CountdownTextScript CreateCountdownNum(string text)
    {
        GameObject num = Instantiate(countdownNum, stdCanvasObj.transform.position, Quaternion.identity);
        num.GetComponent<CountdownTextScript>().textString = text;

        // Parenting with false keeps local values, and the anchored position is then zeroed so the
        // text sits on the canvas anchor.
        num.transform.SetParent(stdCanvasObj.transform, false);

        ((RectTransform)num.transform).anchoredPosition = Vector3.zero;

        return num.GetComponent<CountdownTextScript>();
    }
    public void InitializeScoreboard()
    {
        // Creates the scoreboard once and reuses it afterwards; DisplayScoreboard relies on it
        // having been created.
        if (!scoreboard)
        {
            scoreboard = Instantiate(scoreboardPrefab).GetComponent<Scoreboard>();
            scoreboard.transform.SetParent(stdCanvasObj.transform, false);
            scoreboard.transform.localScale = Vector3.one;
        }
    }
    /// <summary>
    /// Waits until the scoreboard's Display finishes and, online, until scoreRecieved is true. Any
    /// active player pressing Skip moves to the next level and ends the coroutine at once;
    /// otherwise it waits nextLevelDelay real seconds before clearing displayingScoreboard.
    /// </summary>
    IEnumerator DisplayScoreboard()
    {
        displayingScoreboard = true;
        scoreLocked = true;
        scoreboard.StartCoroutine("Display");
        while (!scoreboard.finished || (NetworkManager.Online() && !scoreRecieved))
        {
            foreach (PlayerData player in GameManager.instance.activePlayers)
            {
                if (player.controller != null && player.controller.GetButtonDown("Skip"))
                {
                    GameManager.instance.NextLevel();
                    yield break;
                }
            }
            yield return null;
        }
        yield return new WaitForSecondsRealtime(nextLevelDelay);
        displayingScoreboard = false;
    }
    IEnumerator DisplayCountdown()
    {
        string[] texts;

        bool targetMode = GameManager.IsTargetMode();

        if (GameManager.IsInTutorial())
            texts = tutorialTexts;
        else if (targetMode)
            texts = targetTexts;
        else
            texts = startingTexts;

        // Stays true until the final Go step of either countdown.
        countdownActive = true;

        // Target mode waits the full countdownMidDelay while a scene is loading and 65% of it
        // otherwise; a delay of 1 s gives 0.65 s.
        if (targetMode)
            if (SceneLoader.loading)
                yield return new WaitForSecondsRealtime(countdownMidDelay);
            else
                yield return new WaitForSecondsRealtime(countdownMidDelay * 0.65f);
        else
            yield return new WaitForSecondsRealtime(countdownMidDelay);

        //sudden death
        if (GameManager.instance.SuddenDeath())
        {
            // Sudden death first shows the overtime stamp for one countdownMidDelay, then holds
            // while the game is frozen at timeScale 0.
            RuntimeManager.PlayOneShot("event:/Overtime_Stamp");
            CountdownTextScript num = CreateCountdownNum(LocalizedText.GetText(348));
            yield return new WaitForSecondsRealtime(countdownMidDelay);
            while (Time.timeScale == 0)
                yield return null;
        }

        if (targetMode)
        {
            // Two steps spaced by 70% of countdownMidDelay; the second clears countdownActive,
            // readies the target manager if one exists and starts the round.
            for (int i = 0; i < 2; i++)
            {
                if (i == 0)
                {
                    CountdownTextScript num = CreateCountdownNum(LocalizedText.GetText(44));
                    RuntimeManager.PlayOneShot("event:/BTT_Ready");
                }
                else if (i == 1)
                {
                    CountdownTextScript num = CreateCountdownNum(LocalizedText.GetText(46));
                    RuntimeManager.PlayOneShot("event:/BTT_Go");
                    countdownActive = false;
                    if (TargetManager.instance)
                        TargetManager.instance.ReadyUp();

                    EventManager.StartRound();
                }

                yield return new WaitForSecondsRealtime(countdownMidDelay * 0.7f);
                while (Time.timeScale == 0)
                    yield return null;
            }
        }
        else
        {
            // Shows LocalizedText entries 44, 45 and 46 in turn, each with its own sound; the
            // third step ends countdownActive, starts the round and activates the players.
            for (int i = 0; i < 3; i++)
            {
                CountdownTextScript num = CreateCountdownNum(LocalizedText.GetText(44 + i));
                if (i == 0)
                {
                    RuntimeManager.PlayOneShot("event:/Countdown_Gearshift");
                }
                else if (i == 1)
                {
                    RuntimeManager.PlayOneShot("event:/Countdown_Key");
                }
                else if (i == 2)
                {
                    RuntimeManager.PlayOneShot("event:/Countdown_Go");
                    countdownActive = false;
                    EventManager.StartRound();
                    GameManager.instance.ActivatePlayers();
                }

                // Real-time waits keep slow motion from stretching each step, and the timeScale
                // loop holds the next step until play resumes.
                yield return new WaitForSecondsRealtime(countdownMidDelay);
                while (Time.timeScale == 0)
                    yield return null;
            }
        }
    }
    void UpdateFade()
    {
        // The alpha eases toward fadeAmount while paused, while a visible scoreboard is up or
        // while the error panel is active, and toward zero otherwise.
        if (GameManager.instance.paused || (scoreboard && scoreboard.Visible()) || error.active)
            currentFade = fadeAmount;
        else
            currentFade = 0f;

        Color c = fade.GetComponent<Image>().color;
        // A lerp factor of 12 times unscaled delta closes about a fifth of the gap per frame at 60
        // fps (12/60 = 0.2), regardless of timeScale.
        fade.GetComponent<Image>().color = new Color(c.r, c.g, c.b, Mathf.Lerp(c.a, currentFade, 12f * Time.unscaledDeltaTime));
    }
    /// <summary>
    /// Started from Start and runs for the object's lifetime, refreshing the fade once per frame
    /// after rendering.
    /// </summary>
    IEnumerator UpdatePauseMenu()
    {
        while (true)
        {
            UpdateFade();
            yield return new WaitForEndOfFrame();
        }
    }
    public void DisplayHurryUp()
    {
        CountdownTextScript num = CreateCountdownNum(LocalizedText.GetText(347));
    }
    public void AddToChat(string name, int x, int character)
    {
        // Nothing is added when the emote-text setting is off; the character index selects one of
        // the six entries in chatColors.
        if (!SettingsData.GetBool("onlineEmoteTextSetting")) return;

        chatList.Add(chatColors[character] + name + ": " + GetChat(x) + "</color>");

        // Only the five most recent lines are kept, oldest dropped first.
        if (chatList.Count > 5)
            chatList.RemoveAt(0);

        string s = string.Empty;
        for (int i = 0; i < chatList.Count; i++)
            s = s + "\n" + chatList[i];

        chatBox.SetActive(true);
        // The box grows 38 units per line over a base of 32, so five lines give 32 + 190 = 222.
        chatBox.GetComponent<RectTransform>().sizeDelta = new Vector2(520f, (float)(32 + chatList.Count * 38)); ;

        // Cancelling first restarts the three-second hide timer, so the box stays up until three
        // seconds after the latest message.
        CancelInvoke(disableChatBox);

        Invoke(disableChatBox, 3f);

        chatText.text = s;
    }
    string GetChat(int x)
    {
        // Emote indexes 0 to 7 map to localized phrases; 5 builds four random symbols with the
        // game's shared random, 7 is a literal heart, and any other index gives an empty string.
        if (x == 0) return LocalizedText.GetText(271);
        if (x == 1) return LocalizedText.GetText(268);
        if (x == 2) return LocalizedText.GetText(273);
        if (x == 3) return LocalizedText.GetText(270);
        if (x == 4) return LocalizedText.GetText(269);
        if (x == 5) { char[] chars = "!@#$%?".ToCharArray(); return chars[GameManager.instance.random.Next(0, chars.Length)].ToString() + chars[GameManager.instance.random.Next(0, chars.Length)].ToString() + chars[GameManager.instance.random.Next(0, chars.Length)].ToString() + chars[GameManager.instance.random.Next(0, chars.Length)].ToString(); }
        if (x == 6) return LocalizedText.GetText(272);
        if (x == 7) return "<3";
        return string.Empty;
    }
    void DisableChatBox()
    {
        chatBox.SetActive(false);
    }
    void FlashTime()
    {
        // UpdateTime eases both the enlarged scale and the tint back toward the values captured in
        // Start.
        timeUI.transform.localScale *= timerBlinkSize;
        timeUI.color = timerBlinkColor;
    }
    void UpdateTime()
    {
        // Runs every frame even while the clock is hidden; 125.7 s floors to 125, shown as 2
        // minutes and 5 seconds.
        TimeSpan t = GetTimeSpan();
        int seconds = GetSeconds(t);

        string time = mspaceem + TimeHelper.GetMonospacedTimeString(seconds / 60, seconds % 60);

        timeUI.text = time;

        if (timerRunning && !GameManager.instance.paused)
        {
            // Counts down in unscaled time and skips frames while paused.
            timeRemaining -= Time.unscaledDeltaTime;

            // True once less than one second remains, since 0.4 s floors to 0; the clock then
            // stops, slow motion ends and the game-over state is rechecked.
            if (TimerEnded())
            {
                RuntimeManager.PlayOneShot("event:/DeathMatch_Timer");
                timerRunning = false;
                GameManager.instance.SlowMo(false);
                GameManager.instance.UpdateGameOver();
            }
        }

        // Eases with scaled deltaTime, so at timeScale 0 a flash stays as it is.
        timeUI.color = Color.Lerp(timeUI.color, timeUIColor, Time.deltaTime * 8);
        timeUI.transform.localScale = Vector3.Lerp(timeUI.transform.localScale, timeUIScale, Time.deltaTime * 8);
    }
    int GetSeconds(TimeSpan t)
    {
        return Mathf.FloorToInt((float)t.TotalSeconds);
    }
    public bool TimerEnded()
    {
        return GetSeconds(GetTimeSpan()) == 0;
    }
    public void StartTimer()
    {
        // Reached through the OnRoundStarted subscription, and also shows the clock in case it was
        // hidden.
        timeUI.gameObject.SetActive(true);
        timerRunning = true;
    }
    TimeSpan GetTimeSpan()
    {
        // Clamps the field itself, so the stored time never goes below zero and the display never
        // shows a negative value.
        timeRemaining = Mathf.Max(timeRemaining, 0);

        return TimeSpan.FromSeconds(timeRemaining);
    }
}
