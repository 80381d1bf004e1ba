/*
 * Runs a timed "break the targets" round and its results screen. Targets register through Add and
 * leave through Break. The clock starts on the first action pressed after ReadyUp, and the round
 * ends when the target count reaches zero or the time cap is hit. Finish compares the run with the
 * per-map best in SaveData, stores any improvement, submits the best time to the leaderboard and
 * starts StartEndPanel, which reveals medals. Leaderboard reads work by calling a fetch trigger,
 * raising a shared flag and polling it each frame until the manager clears it, then reading the
 * manager's loaded list.
 */
using FMOD;
using FMODUnity;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TargetManager : MonoBehaviour {
   /// <summary>
   /// Assigned in Awake, so it refers to the most recently awakened instance; isFinished reads
   /// through it.
   /// </summary>
   public static TargetManager instance;
   [HideInInspector]
   public int targets;
   public Transform targetUI;
   public TextMeshProUGUI timeUI;
   public TextMeshProUGUI bestTimeUI;
   public TextMeshProUGUI netTimeUI;
   [HideInInspector]
   public float startTime;
   [HideInInspector]
   public bool startClock;
   [HideInInspector]
   public bool readyToStart;
   public bool resetBestTime;
   /// <summary>
   /// Set to 0.25 when the run finishes and back to 1 when the end panel appears, on restart or on
   /// leaving.
   /// </summary>
   public float timeScale;
   /// <summary>
   /// Fastest leaderboard time in hundredths. It is 0 when the board is empty, has not been
   /// fetched, or its time fails to parse, and Finish treats 0 as beaten by any run.
   /// </summary>
   private int loadedBestNetTime;
   public int tonePointer;
   public int maxMapTargets;

   //End time section
   public TextMeshProUGUI leaderboardTitle;
   public TextMeshProUGUI leaderboardType;
   public TextMeshProUGUI endTitle;
   public TextMeshProUGUI endTime;
   public TextMeshProUGUI endNewPB;
   public TextMeshProUGUI endNextTime;
   public Image fade;
   public GameObject endPanel;
   /// <summary>
   /// The end panel is placed at hiddenPos in Awake, and Update eases it toward activePos while it
   /// is active.
   /// </summary>
   public Vector3 activePos;
   public Vector3 hiddenPos;
   public Transform playerSpot;
   /// <summary>
   /// medalColors and medals run parallel to the level's medalTimes by index. A time earns medal i
   /// when it is at or under medalTimes[i], and each loop keeps the last index met as the best
   /// medal.
   /// </summary>
   public Color[] medalColors;
   public Image[] medals;
   public GameObject[] playerIcons;

   /// <summary>
   /// Stays false until one second after the end panel opens, which gates the results-screen
   /// controls in HandleInput.
   /// </summary>
   bool canInput = false;
   bool onLeaderboardPage = false;
   public GameObject medalsCanvas;
   public GameObject leaderboardCanvas;
   public GameObject quickRestartPrompt;

   /// <summary>
   /// dead makes the death restart fire once, finished makes Finish run once, and displayedEndPanel
   /// re-enables quick restart once the results animation is done.
   /// </summary>
   private bool dead;
   private bool finished;
   private bool displayedEndPanel;
   private bool globalLeaderboard;

   /// <summary>
   /// Easing rate for medal scale and colour, multiplied by unscaled delta time in UpdateMedal.
   /// </summary>
   float Lerp = 12;

   /// <summary>
   /// Experience added per medal index when a medal is newly earned in StartEndPanel. It has four
   /// entries, so medals must not have more than four.
   /// </summary>
   public static int[] exp = new int[] { 50, 125, 250, 400 };

   public const bool isConsole = false;

   /// <summary>
   /// Resets the counters so targets that call Add start counting from zero, and hides the end
   /// panel.
   /// </summary>
   private void Awake() {
      instance = this;
      this.targets = 0;
      this.tonePointer = 0;
      this.endPanel.SetActive(false);
      this.endPanel.transform.localPosition = this.hiddenPos;
      this.transform.position = Vector3.zero;
   }

   /// <summary>
   /// Quick restart is allowed while the run is going or after the end panel is fully shown, but
   /// not during the finish animation. Each branch that restarts or exits returns, so no other
   /// action runs in the same frame.
   /// </summary>
   void HandleInput() {
      if (!dead) {
         if (!startClock && readyToStart) {
            WaitForKeyPress();
         }

         if (UIControls.instance.controls.GetButtonDown("ContextAction1") && GameManager.IsTargetMode() && (!finished || displayedEndPanel) && !GameManager.instance.paused) {
            FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Confirm");
            Restart();
            return;
         }
         if (canInput) {
            if (UIControls.instance.controls.GetButtonDown("Cancel")) {
                this.timeScale = 1f;
                GameManager.instance.ReturnToBreakTheTargets();
                return;
            }
            else if (UIControls.instance.controls.GetButtonDown("ContextAction4")) {
               FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Soft_Confirm");
               SwitchPages();
            } else if (onLeaderboardPage && UIControls.instance.controls.GetButtonDown("ContextAction2") && !GameSparksManager.instance.fetchingBoardFlag) {
               FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Nav");
               SwitchLeaderboards();
            }
         }
      }
   }

   /// <summary>
   /// Also called by name through Invoke after the player dies.
   /// </summary>
   void Restart() {
      this.timeScale = 1f;
      GameManager.instance.ReloadScene();
   }

   /// <summary>
   /// Toggles between the medal view and the leaderboard view, and fetches a fresh board each time
   /// the leaderboard is shown.
   /// </summary>
   void SwitchPages() {
      onLeaderboardPage = !onLeaderboardPage;
      medalsCanvas.SetActive(!onLeaderboardPage);
      leaderboardCanvas.SetActive(onLeaderboardPage);
      leaderboardType.text = globalLeaderboard ? LocalizedText.GetText(211) : GameSparksManager.GetName();
      if (onLeaderboardPage) {
         StartCoroutine(PopulateLeaderboard());
      }
   }

   /// <summary>
   /// Clears every panel with null before refetching, so rows from the other board are not left
   /// showing.
   /// </summary>
   void SwitchLeaderboards() {
      globalLeaderboard = !globalLeaderboard;
      leaderboardType.text = globalLeaderboard ? LocalizedText.GetText(211) : GameSparksManager.GetName();
      LeaderboardPanel[] leaderboardPanel = GetComponentsInChildren<LeaderboardPanel>();
      foreach (LeaderboardPanel panel in leaderboardPanel) {
         panel.Populate(null);
      }
      StartCoroutine(PopulateLeaderboard());
   }

   /// <summary>
   /// Each branch sets its wait flag after triggering the fetch, and only continues once the
   /// manager clears that flag. The global branch fills the panels in order with entries sorted by
   /// their Time field and clears any surplus panels.
   /// </summary>
   IEnumerator PopulateLeaderboard() {
      if (globalLeaderboard) {

         List<LeaderboardDataResponse._LeaderboardData> fetchedBoard = null;
         GameSparksManager.instance.FetchBoardTrigger(("leBoTest.Map." + SceneManagerHelper.ActiveSceneName));
         GameSparksManager.instance.fetchingBoardFlag = true;
         while (GameSparksManager.instance.fetchingBoardFlag) {
            yield return null;
         }
         fetchedBoard = GameSparksManager.instance.loadedBoard;
         fetchedBoard = fetchedBoard.OrderBy(o => o.JSONData["Time"]).ToList();

         LeaderboardPanel[] leaderboardPanel = GetComponentsInChildren<LeaderboardPanel>();
         for (int i = 0; i < leaderboardPanel.Length; i++) {
            if (i < fetchedBoard.Count) {
               leaderboardPanel[i].Populate(fetchedBoard[i]);
            } else {
               leaderboardPanel[i].Populate(null);
            }
         }
      } else {

         List<AroundMeLeaderboardResponse._LeaderboardData> fetchedBoard = null;
         // Requests eight entries around the current user for this scene's board.
         GameSparksManager.instance.FetchAroundMeBoardTrigger(("leBoTest.Map." + SceneManagerHelper.ActiveSceneName), 8, false);
         GameSparksManager.instance.fetchingEntryBoardFlag = true;
         while (GameSparksManager.instance.fetchingEntryBoardFlag) {
            yield return null;
         }
         fetchedBoard = GameSparksManager.instance.loadedAroundMeBoard;
         fetchedBoard = fetchedBoard.OrderBy(o => o.JSONData["Time"]).ToList();

         LeaderboardPanel[] leaderboardPanel = GetComponentsInChildren<LeaderboardPanel>();
         // Shifts the window so the player sits in the fifth panel. For example, if the player is
         // at sorted index 6, the offset is 2, so panel 0 shows entry 2 and the player lands in
         // panel 4. Indices below 4 keep the offset at 0.
         int aroundMeOffset = 0;
         for (int i = 0; i < fetchedBoard.Count; i++) {
            if (fetchedBoard[i].UserId == GameSparksManager.GetID() && i >= 4) {
               aroundMeOffset = i - 4;
            }
         }
         for (int i = 0; i < leaderboardPanel.Length; i++) {
            if (i + aroundMeOffset < fetchedBoard.Count) {
               leaderboardPanel[i].PopulateAroundMe(fetchedBoard[i + aroundMeOffset]);
            } else {
               leaderboardPanel[i].PopulateAroundMe(null);
            }
         }
      }
   }

   /// <summary>
   /// When resetBestTime is set, the saved best for this scene is removed and saved before anything
   /// reads it.
   /// </summary>
   void Start() {

      if (resetBestTime) {
         if (SaveData.targetBest.Exists(o => o.map == SceneManagerHelper.ActiveSceneName)) {
            SaveData.targetBest.Remove(SaveData.targetBest.Find(o => o.map == SceneManagerHelper.ActiveSceneName));
            SaveLoad.Save();
         }
      }
      this.timeUI.text = "<mspace=2.2em>" + TimeHelper.GetMonospacedTimeString(0, 0, true);
      // This is int.MaxValue when no best is saved, so no medal threshold is met and bestMedal
      // stays -1.
      int timeInHundredths = UpdateBestTime();

      int bestMedal = -1;
      for (int i = 0; i < medals.Length; i++) {
         medals[i].enabled = false;
         medals[i].transform.localScale = Vector3.one * 2f;
         // Starts each medal at double scale with its alpha reduced by 1, that is transparent, so
         // UpdateMedal can later ease it to full size and colour.
         medals[i].color = medalColors[i] - new Color(0, 0, 0, 1);
         if (timeInHundredths <= GameManager.currentPlaylist.GetCurrentLevel().medalTimes[i]) {
            bestMedal = i;
         }
      }

      //Fetch gold time from leaderboards
      StartCoroutine(UpdateNetBest(bestMedal));
      // Below gold (index 2), the next medal target is shown. Otherwise UpdateNetBest writes the
      // board's best time once its fetch returns.
      if(bestMedal < 2) {
         netTimeUI.text = GetNextTime(bestMedal);
      }
   }

   /// <summary>
   /// Refreshes the best-time label and returns the saved best in hundredths, or int.MaxValue when
   /// this scene has none.
   /// </summary>
   private int UpdateBestTime() {
      int timeInHundredths = int.MaxValue;
      if (SaveData.targetBest.Exists(o => o.map == SceneManagerHelper.ActiveSceneName)) {
         timeInHundredths = SaveData.targetBest.Find(o => o.map == SceneManagerHelper.ActiveSceneName).clearTime;
         bestTimeUI.text = LocalizedText.GetText(196) + ": " + TimeHelper.GetTimeString(timeInHundredths);
      } else {
         bestTimeUI.text = LocalizedText.GetText(196) + ": N/A";
      }
      return timeInHundredths;
   }

   /// <summary>
   /// Takes the first entry after an ascending sort by Time as the board best. If the board is
   /// empty or TryParse fails, the best is 0.
   /// </summary>
   public IEnumerator UpdateNetBest(int bestMedal) {
      GameSparksManager.instance.FetchBoardTrigger(("leBoTest.Map." + SceneManagerHelper.ActiveSceneName));
      GameSparksManager.instance.fetchingBoardFlag = true;
      while (GameSparksManager.instance.fetchingBoardFlag) {
         yield return null;
      }
      List<LeaderboardDataResponse._LeaderboardData> fetchedBoard = GameSparksManager.instance.loadedBoard;

      fetchedBoard = fetchedBoard.OrderBy(o => o.JSONData["Time"]).ToList();

      int bestTime;
      if (fetchedBoard.Count > 0) {
         int.TryParse(fetchedBoard[0].JSONData["Time"].ToString(), out bestTime);
      } else {
         bestTime = 0;
      }
      loadedBestNetTime = bestTime;
      if (bestMedal >= 2)
         netTimeUI.text = LocalizedText.GetText(211) + " " + LocalizedText.GetText(196) + ": " + TimeHelper.GetTimeString(loadedBestNetTime);
   }

   /// <summary>
   /// Lets WaitForKeyPress start the clock on the next action press.
   /// </summary>
   public void ReadyUp() {
      readyToStart = true;
   }

   /// <summary>
   /// Starts the clock only when there is at least one active player, that player presses any
   /// action, and the game is not paused. It then records the unscaled start time and activates the
   /// players.
   /// </summary>
   public void WaitForKeyPress() {
      if (readyToStart) {
         if (!startClock) {
            if (GameManager.instance.activePlayers.Count > 0) {
               if (GameManager.instance.activePlayers[0].controls.AnyActionPressed()) {
                  if (!GameManager.instance.paused) {
                     this.startTime = Time.unscaledTime;
                     this.startClock = true;
                     GameManager.instance.ActivatePlayers();
                  }
               }
            }
         }
      }
   }

   // Update is called once per frame
   void Update() {
      if (!finished) {
         if (startClock) {
            if (targets > 0) {
               UpdateTime();
            }
         }
         if (GameManager.instance.levelInitialized && GameManager.instance.activePlayers.Count > 0) {
            if (GameManager.instance.activePlayers[0].player == null || GameManager.instance.activePlayers[0].player.dead) {
               if (!this.dead) {
                  this.dead = true;
                  this.Invoke("Restart", 0.5f);
               }
            }
         }

         UpdateBestTime();
      } else {
         for (int i = 0; i < medals.Length; i++) {
            if (medals[i].enabled) {
               UpdateMedal(i);
            }
         }
      }

      if (endPanel.activeSelf) {
         endPanel.transform.localPosition = Vector3.Lerp(endPanel.transform.localPosition, activePos, Time.unscaledDeltaTime * 5);
      }
      // Input is ignored while a scene load is in progress.
      if (!SceneLoader.loading)
         HandleInput();
   }

   /// <summary>
   /// Shows whole seconds plus hundredths, for example 75.43 s gives 75 and 430/10 = 43. Because
   /// &amp;&amp; binds tighter than ||, the cap fires after an hour or past 59:59.90.
   /// </summary>
   private void UpdateTime() {
      TimeSpan t = this.GetTimeSpan();
      this.timeUI.text = "<mspace=2.2em>" + TimeHelper.GetMonospacedTimeString(GetSeconds(t), t.Milliseconds/10, true);
      if (t.Days > 0 || t.Hours > 0 || t.Minutes == 59 && t.Seconds == 59 && t.Milliseconds > 900) {
         Finish(true);
      }
   }

   private int GetSeconds(TimeSpan t) {
      return (int)t.TotalSeconds;
   }

   /// <summary>
   /// Returns false when no instance exists.
   /// </summary>
   public static bool isFinished { get { return (instance != null && instance.finished); } }

   private TimeSpan GetTimeSpan() {
      return TimeSpan.FromSeconds(Time.unscaledTime - this.startTime);
   }

   public void Add() {
      this.targets += 1;
      this.UpdateTargetUI();
   }

   /// <summary>
   /// UpdateGameOver is called on every break, including the one that finished the run.
   /// </summary>
   public void Break() {
      this.targets -= 1;
      this.UpdateTargetUI();
      if (this.targets <= 0) {
         Finish();
      }
      GameManager.instance.UpdateGameOver();
   }

   /// <summary>
   /// Exponential ease: each frame closes a fraction Lerp*dt of the remaining gap to full scale and
   /// full colour.
   /// </summary>
   private void UpdateMedal(int i) {
      medals[i].transform.localScale = Vector3.Lerp(medals[i].transform.localScale, Vector3.one, Lerp * Time.unscaledDeltaTime);
      medals[i].color = Color.Lerp(medals[i].color, medalColors[i], Lerp * Time.unscaledDeltaTime);
   }

   /// <summary>
   /// Stops the first player and slows the time scale, then takes one of three paths: first clear,
   /// faster than the saved best, or not faster. Each path sets the net-time label and starts the
   /// end panel.
   /// </summary>
   private void Finish(bool timeCapped = false) {
      if (!finished) {
         bool saving = false;
         quickRestartPrompt.SetActive(false);
         this.finished = true;
         GameManager.instance.activePlayers[0].player.StopInputBasedSound();
         GameManager.instance.activePlayers[0].player._active = false;
         this.timeScale = 0.25f;
         TimeSpan t = this.GetTimeSpan();
         // Uses the same arithmetic as UpdateTime, so 83.27 s becomes 83*100 + 27 = 8327.
         int hundredths = GetSeconds(t) * 100 + t.Milliseconds/10;
         this.UpdateTime();
         if (!(SaveData.targetBest.Exists(o => o.map == SceneManagerHelper.ActiveSceneName))) {
            //Is a new target for us to clear!
            saving = true;
            // The coroutine waits 0.5 s before saving, so the entry added just below is already in
            // SaveData when it saves. With oldTime at its default of int.MaxValue, no medal shows
            // before the reveal loop.
            StartCoroutine(StartEndPanel(hundredths, saving));
            SaveData.targetBest.Add(new TargetBest(hundredths, SceneManagerHelper.ActiveSceneName));
            UpdateBestTime();

            // A time under the board best, or any time when the board best is 0, is labelled as a
            // new record. Otherwise the label follows the medal reached.
            if (hundredths < loadedBestNetTime || loadedBestNetTime == 0) {
               netTimeUI.text = LocalizedText.GetText(354) + " " + TimeHelper.GetTimeString(hundredths);
            } else {
               int bestMedal = -1;
               for (int i = 0; i < medals.Length; i++) {
                  if (hundredths <= GameManager.currentPlaylist.GetCurrentLevel().medalTimes[i]) {
                     bestMedal = i;
                  }
               }
               if (bestMedal >= 2) {
                  netTimeUI.text = LocalizedText.GetText(211) + " " + LocalizedText.GetText(196) + ": " + TimeHelper.GetTimeString(loadedBestNetTime);
               } else {
                  netTimeUI.text = GetNextTime(bestMedal);
               }
            }
         } else {
            if (hundredths < SaveData.targetBest.Find(o => o.map == SceneManagerHelper.ActiveSceneName).clearTime) {
               int old = SaveData.targetBest.Find(o => o.map == SceneManagerHelper.ActiveSceneName).clearTime;
               saving = true;
               // Passes the previous best as oldTime, so medals it already earned appear at once
               // and only newly earned ones animate.
               StartCoroutine(StartEndPanel(hundredths, saving, old));
               SaveData.targetBest.Find(o => o.map == SceneManagerHelper.ActiveSceneName).clearTime = hundredths;
               UpdateBestTime();
               if (hundredths < loadedBestNetTime || loadedBestNetTime == 0) {
                  netTimeUI.text = LocalizedText.GetText(354) + " " + TimeHelper.GetTimeString(hundredths);
               } else {
                  int bestMedal = -1;
                  for (int i = 0; i < medals.Length; i++) {
                     if (hundredths <= GameManager.currentPlaylist.GetCurrentLevel().medalTimes[i]) {
                        bestMedal = i;
                     }
                  }
                  if (bestMedal >= 2) {
                     netTimeUI.text = LocalizedText.GetText(211) + " " + LocalizedText.GetText(196) + ": " + TimeHelper.GetTimeString(loadedBestNetTime);
                  } else {
                     netTimeUI.text = GetNextTime(bestMedal);
                  }
               }
            } else {
               // The run was not faster, so any medal it meets is also met by the saved best.
               // Passing the saved best as oldTime means no medal animates and no new-best label
               // appears.
               int timeMedal = SaveData.targetBest.Find(o => o.map == SceneManagerHelper.ActiveSceneName).clearTime;
               int bestMedal = -1;
               for (int i = 0; i < medals.Length; i++) {
                  if (timeMedal <= GameManager.currentPlaylist.GetCurrentLevel().medalTimes[i]) {
                     bestMedal = i;
                  }
               }
               if (bestMedal >= 2) {
                  netTimeUI.text = LocalizedText.GetText(211) + " " + LocalizedText.GetText(196) + ": " + TimeHelper.GetTimeString(loadedBestNetTime);
               } else {
                  netTimeUI.text = GetNextTime(bestMedal); 
               }
               StartCoroutine(StartEndPanel(hundredths, saving, timeMedal));
            }
         }
         // Submits the stored best, which after the branches above is the faster of the old best
         // and this run.
         GameSparksManager.instance.SubmitScore(SaveData.targetBest.Find(o => o.map == SceneManagerHelper.ActiveSceneName).clearTime);

         if (timeCapped) {
            this.timeUI.text = "lol";
         }
         UpdateTargetAchievementData();
      }
    }

   /// <summary>
   /// For each medal index, counts the playlist maps whose saved best meets that medal's time,
   /// matching a map when its scenePath contains the saved map name. Only the first three counts
   /// are sent. Finish has already stored an entry, so targetBest[0] exists here.
   /// </summary>
   private void UpdateTargetAchievementData() {
         int[] achievementTarget = new int[4] { 0, 0, 0, 0 };
         foreach (Map m in GameManager.currentPlaylist.maps) {
            Debug.Log("target best path: " + SaveData.targetBest[0].map);
            Debug.Log("scene path: " + m.scenePath);
            if (SaveData.targetBest.Exists(o => m.scenePath.Contains(o.map))) {
               Debug.Log("part2 target check");
               int timeInHundredths = SaveData.targetBest.Find(o => m.scenePath.Contains(o.map)).clearTime;
               for (int i = 0; i < medals.Length; i++) {
                  if (timeInHundredths <= m.medalTimes[i]) {
                     achievementTarget[i]++;
                  }
               }
            }
         }
         Debug.Log("array achievement targets: " + achievementTarget[0] + " " + achievementTarget[1] + " " + achievementTarget[2]);
         AchievementManager.instance.CheckAchievement("Participant", achievementTarget[0], true);
         AchievementManager.instance.CheckAchievement("Contender", achievementTarget[1], true);
         AchievementManager.instance.CheckAchievement("Olympian", achievementTarget[2], true);
   }

   /// <summary>
   /// First shows the medals already earned by oldTime. After one second it enables input and
   /// reveals each newly earned medal with its sound, adds its experience and pauses 0.5 s before
   /// the next.
   /// </summary>
   private IEnumerator StartEndPanel(int totalHundredthSeconds, bool saving, int oldTime = int.MaxValue) {
      yield return new WaitForSeconds(0.5f);
      if (saving) {
         SaveLoad.Save();
      }
      this.timeScale = 1;
      endNextTime.enabled = false;
      endNewPB.enabled = false;
      // Spawns the icon for the chosen single-player character under playerSpot, with a reset
      // local position and scale.
      GameObject playerIcon = Instantiate(playerIcons[SinglePlayerPanel.singlePlayerChar]);
      playerIcon.transform.parent = playerSpot;
      playerIcon.transform.localPosition = Vector3.zero;
      playerIcon.transform.localScale = Vector3.one;
      endPanel.SetActive(true);
      endTime.text = "" + TimeHelper.GetTimeString(totalHundredthSeconds);
      int highestMedal = -1;
      for (int i = 0; i < medals.Length; i++) {
         // Example: with oldTime 4000 and medalTimes {6000, 5000, 4500, 3500}, medals 0–2 show at
         // once. A run of 3400 then earns medal 3 in the second loop and adds exp[3] = 400.
         if (oldTime <= GameManager.currentPlaylist.GetCurrentLevel().medalTimes[i]) {
            medals[i].enabled = true;
            highestMedal = i;
         }
      }

      leaderboardTitle.text = GameManager.currentPlaylist.GetCurrentLevel().mapName.ToUpper();
      endTitle.text = GameManager.currentPlaylist.GetCurrentLevel().mapName.ToUpper();
      yield return new WaitForSeconds(1);
      canInput = true;
      for (int i = 0; i < medals.Length; i++) {
         if (!medals[i].enabled && totalHundredthSeconds <= GameManager.currentPlaylist.GetCurrentLevel().medalTimes[i]) {
            medals[i].enabled = true;
            if (i == 0)
               FMODUnity.RuntimeManager.PlayOneShot("event:/Break_the_Targets_Bronze");
            else
            if (i == 1)
               FMODUnity.RuntimeManager.PlayOneShot("event:/Break_the_Targets_Silver");
            else
            if (i == 2)
               FMODUnity.RuntimeManager.PlayOneShot("event:/Break_the_Targets_Gold");
            else
            if (i == 3)
               FMODUnity.RuntimeManager.PlayOneShot("event:/Break_the_Targets_Topstitch");
            GameManager.queuedExp += exp[i];
            highestMedal = i;
            FMODUnity.RuntimeManager.PlayOneShot("event:/Point_Stamp");
            yield return new WaitForSeconds(0.5f);
         }
      }

      //Event: Target map times
      {
         // Sends one general event and one event named per map. The medal value is the highest
         // index as a string, or "-1" when no medal was reached.
         string analyticEvent = "TargetMapCompleted";
         Dictionary<string, object> dict = new Dictionary<string, object> {
            {
               "medal", string.Empty + highestMedal
            },
            {
               "mapName", GameManager.currentPlaylist.GetCurrentLevel().mapName
            }
         };

         GameManager.AnalyticsEvent(analyticEvent, dict);


         string mapEvent = "TargetMapCompleted" + GameManager.currentPlaylist.GetCurrentLevel().mapName;
         dict = new Dictionary<string, object> {
            {
               "medal", string.Empty + highestMedal
            },
            {
               "time", totalHundredthSeconds
            },
            {
               "level", SaveData.current.GetCurrentLevel()
            }
         };
         GameManager.AnalyticsEvent(mapEvent, dict);
      }

      // The new-best label shows only when the run is strictly faster. A first clear passes
      // int.MaxValue, so it always shows.
      if (totalHundredthSeconds < oldTime) {
         endNewPB.enabled = true;
      }
      if(highestMedal < 2) {
         endNextTime.enabled = true;
         endNextTime.text = GetNextTime(highestMedal);
      }
      displayedEndPanel = true;
   }

   /// <summary>
   /// Returns the threshold of the next medal up. Callers pass only values below 2, so for example
   /// -1 reads medalTimes[0].
   /// </summary>
   private string GetNextTime(int highestMedal) {
      return LocalizedText.GetText(212) + ": " + TimeHelper.GetTimeString(GameManager.currentPlaylist.GetCurrentLevel().medalTimes[highestMedal + 1]);
   }

   /// <summary>
   /// Child i is active while targets &gt; i, so with 3 targets children 0–2 show and the rest are
   /// hidden.
   /// </summary>
   private void UpdateTargetUI() {
      for (int i = 0; i < this.targetUI.childCount; ++i) {
         this.targetUI.GetChild(i).gameObject.SetActive(this.targets > i);
      }
   }

   const string mspaceem = "<mspace=2.2em>";
}
