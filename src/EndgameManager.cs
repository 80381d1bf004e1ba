using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using System.Linq;
using System;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine.SceneManagement;

public class EndgameManager : MonoBehaviour
{
    // Online errors; each value is its row in ErrorPanel.localizedErrorCodes.
    public enum ErrorMode { IdleTimeout = 1, FailedToConnect = 2, LostOpponent = 3, MasterClientLeft = 4 }

    public float startDelay;                                                                            // Delay after endgame screen starts before first pillar goes up
    public float endDelay;                                                                              // Delay after all pillars are finished
    public float pillarMidDelay;                                                                        // Delay between each pillar animation finishing and the next starting
    public float maxPillarHeight;

    public float winnerPromptHeight;

    public float assignTimeout;
    public int timeOutTime;
    public int timeOutTimeGoldroom;

    public Vector3 spawnOffset;
    public Color[] defaultColors;
    public StatsPanel[] panels;
    public ScorePillar[] pillars;
    public SpeechBubble[] bubbles;
    public GameObject canvas;
    public GameObject drinkerPrompt;

    public static EndgameManager instance;

    public Medal defaultMedal;
    [HideInInspector]
    public bool panelsAssigned;
    public TextMeshProUGUI countdown;
    private bool xpGiven;

    private bool returning;

    public List<Medal> medals;

    private GameObject[] players = new GameObject[4];
    private float[] positions = new float[4];

    private void Awake()
    {
        instance = this;
        if (countdown)
            countdown.gameObject.SetActive(false);
    }

    void Start()
    {
        if (MusicManager.instance != null)
        {
            MusicManager.instance.startFadeOut(MusicManager.instance.masteri, MusicManager.FadeOutType.song);
        }

        StartCoroutine(EndGame());
        if (NetworkManager.Online() && NetworkManager.currentMode == NetworkManager.Mode.Private)
            StartCoroutine(Countdown());
    }

    private void Update()
    {
        if (NetworkManager.currentMode != NetworkManager.Mode.None && !NetworkManager.isSpectator)
            TestRevealAll();
    }

    /// <summary>
    /// Sets a limit to how long clients can take to finish off the endgame panels before returning to lobby
    /// </summary>
    IEnumerator Countdown()
    {
        if (countdown)
        {
            int timeout = NetworkManager.inGoldRoom ? timeOutTimeGoldroom : timeOutTime;
            for (int timer = timeout; timer > 0 && !returning; timer--)
            {
                countdown.gameObject.SetActive(!(timer >= timeOutTime - 5));
                if (NetworkManager.isSpectator && timer < timeOutTime - 8) // Spectators trigger reveal
                    RevealAll();
                countdown.text = LocalizedText.GetText("MatchEndingIn").Replace("#", string.Empty + timer);
                yield return new WaitForSecondsRealtime(1);
            }
            countdown.text = LocalizedText.GetText("MatchEndingNow");

            if (!NetworkManager.Online() || !returning)
                Finish();

            while (!SceneLoader.loading)
                yield return null;
            countdown.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Wait for everyone to get their data before starting endgame scene
    /// </summary>
    IEnumerator WaitForAssigns()
    {
        float timer = assignTimeout;
        while (timer > 0)
        {
            int assignedPillars = 0;
            foreach (ScorePillar p in pillars)
            {
                if (p.data)
                    assignedPillars++;
            }
            if (assignedPillars >= GameManager.instance.activePlayers.Count)
                break;
            timer -= Time.unscaledDeltaTime;
            yield return null;
        }
    }

    IEnumerator EndGame()
    {
        while (!GameManager.instance.levelInitialized)
            yield return null;

        if (NetworkManager.currentMode != NetworkManager.Mode.None)
            yield return WaitForAssigns();

        UpdateWins();
        TryAnalytics();
        FreezePlayers();

        yield return new WaitForSeconds(startDelay);

        while (!NetworkManager.IsMaster() && !panelsAssigned)
            yield return new WaitForSecondsRealtime(.1f);

        AssignPanels();
        if (NetworkManager.IsMaster())
        {
            AssignMedals();
            panelsAssigned = true;
        }

        List<PlayerData> players = new List<PlayerData>(GameManager.instance.activePlayers);
        players = players.OrderBy(o => o.score).ToList();

        for (int i = 0; i < players.Count; i++)
        {
            PlayerData p = players[i];
            ScorePillar pillar = pillars[players[i].spawnNum];
            pillar.BeginRaise();
            while (!pillar.FinishedRaising())
                yield return null;

            if (p.player != null)
            {
                panels[players[i].spawnNum].AssignBubble(bubbles[i]);
            }
            yield return new WaitForSeconds(.2f);
            bubbles[i].Animate(p.IsWinner());
            if (i < players.Count - 1)
                yield return new WaitForSeconds(pillarMidDelay);
        }

        yield return new WaitForSeconds(endDelay);

        RevealPanels();

        for (int i = 0; i < GameManager.instance.activePlayers.Count; i++)
        {
            PlayerData p = GameManager.instance.activePlayers[i];
            if (p.player != null)
            {
                if (p.IsWinner())
                {
                    p.player.ammo = 1;
                    if (p.player.viewUtil != null && p.player.viewUtil.champagne == null)
                    {
                        p.player.champagneActive = true;
                        p.player.viewUtil.StartCork();
                    }
                    if (panels[p.spawnNum].bubble)
                    {
                        panels[p.spawnNum].bubble.EnableWinnerText();
                    }
                }
                else
                {
                    if (ModManager.ModActive(ModManager.Mod.Drinking))
                    {
                        GameObject drinkPrompt = Instantiate(drinkerPrompt);
                        drinkPrompt.GetComponentInChildren<Text>().text = p.score <= 0 ? LocalizedText.GetText("LooserMode") : LocalizedText.GetText("DrinkerMode");
                        Vector3 scale = drinkPrompt.transform.localScale;
                        drinkPrompt.transform.SetParent(canvas.transform, true);
                        drinkPrompt.transform.position = p.player.transform.position + new Vector3(0, 10, 0);
                        Vector2 pos = drinkPrompt.GetComponent<RectTransform>().anchoredPosition;
                        drinkPrompt.GetComponent<RectTransform>().anchoredPosition = new Vector3(pos.x, pos.y, 0);
                        pos = drinkPrompt.GetComponent<RectTransform>().anchoredPosition;
                        drinkPrompt.GetComponent<RectTransform>().anchoredPosition = new Vector2(pos.x, winnerPromptHeight);
                        drinkPrompt.transform.localScale = scale;
                    }
                    p.player.ammo = 0;
                }
            }
        }

        List<PlayerData> winners = GetWinners();
        for (int i = 0; i < winners.Count; i++)
        {
            if (winners[i].player != null)
                winners[i].player.gameObject.AddComponent<PlayerEndgame>();
        }
        while (!Finished() || NetworkManager.hostGoldRoom)
            yield return null;

        Finish();
    }

    private void TryAnalytics()
    {
        try
        {
            int kills = 0;
            int squanches = 0;
            int clashes = 0;
            for (int i = 0; i < GameManager.instance.activePlayers.Count; i++)
            {
                kills += Mathf.RoundToInt(GameManager.instance.activePlayers[i].stats[PlayerData.Stat.kills]);
                squanches += Mathf.RoundToInt(GameManager.instance.activePlayers[i].stats[PlayerData.Stat.squanches]);
                clashes += Mathf.RoundToInt(GameManager.instance.activePlayers[i].stats[PlayerData.Stat.clashes]);
                if (GameManager.instance.activePlayers[i].mine)
                    SaveData.ChangeValue("physicsKills", Mathf.RoundToInt(GameManager.instance.activePlayers[i].stats[PlayerData.Stat.physicsKills]));

                if (NetworkManager.Online())
                {
                    if (GameManager.instance.activePlayers[i].mine)
                        GameManager.AnalyticsEvent("OnlineGameCompletedIndividual", new Dictionary<string, object>() {
                            {"controller",PromptManager.ParseControllerToString(GameManager.instance.activePlayers[i])},
                            {"character", GameManager.instance.activePlayers[i].character.characterName }
                        });
                }
                else
                    GameManager.AnalyticsEvent("GameCompletedIndividual", new Dictionary<string, object>() {
                            {"airTime", GameManager.instance.activePlayers[i].stats[PlayerData.Stat.airTime] / GameManager.playingTime },
                            {"slideTime", GameManager.instance.activePlayers[i].stats[PlayerData.Stat.slideTime] / GameManager.playingTime },
                            {"groundTime", GameManager.instance.activePlayers[i].stats[PlayerData.Stat.groundTime] / GameManager.playingTime },
                            {"controller",PromptManager.ParseControllerToString(GameManager.instance.activePlayers[i]) },
                            {"character", GameManager.instance.activePlayers[i].character.characterName },
                            {"medal", GameManager.instance.activePlayers[i].medal }
                        });
            }

            bool moddedGame = ModManager.instance.ModdedGame();
            if (NetworkManager.Online())
            {
                if (NetworkManager.IsMaster())
                {
                    GameManager.AnalyticsEvent("OnlineGameCompleted", new Dictionary<string, object>() {
                    {"gameLength", GameManager.playingTime },
                    {"numberOfPlayers", GameManager.instance.activePlayers.Count},
                    {"numberOfKills", kills},
                    {"moddedGame", moddedGame},
                    {"wins", 0}
                });
                }
            }
            else
            {
                GameManager.AnalyticsEvent("GameCompleted", new Dictionary<string, object>() {
                {"gameLength", GameManager.playingTime },
                {"numberOfPlayers", GameManager.instance.activePlayers.Count},
                {"numberOfKills", kills},
                {"numberOfSquanchKills", squanches},
                {"numberOfClashes", clashes},
                {"winningChar", GetWinners()[0].character.characterName },
                {"moddedGame", moddedGame}
            });
            }
            GameManager.rounds++;
            if (moddedGame)
            {
                GameManager.modifierRounds++;
                Debug.Log("Mod string: " + ModManager.instance.GetModsString());
                GameManager.AnalyticsEvent("Modified", new Dictionary<string, object>() { { "modifiersUsed", ModManager.instance.GetModsString() } });
                if (SaveData.GetInt("moddedGamesPlayed") == 1)
                {
                    if (moddedGame)
                        GameManager.AnalyticsEvent("ModifiedFirstTime", new Dictionary<string, object>() { { "modifiersUsed", ModManager.instance.GetModsString() }, { "gameNumber", SaveData.GetInt("gamesPlayed") } });
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    private void Finish()
    {
        if (!returning)
        {
            returning = true;
            MusicManager.instance.StopAll();
            if (NetworkManager.inGoldRoom && !NetworkManager.WinnerIsLocal() && !NetworkManager.isSpectator)
            {
                GUIManager.instance.error.GoldRoomError(1);
            }
            else
            {
                if (NetworkManager.instance && (NetworkManager.Online() || NetworkManager.currentMode == NetworkManager.Mode.Matchmaking))
                    NetworkManager.instance.ReturnToLobby();
                else
                    GameManager.instance.ReturnToLobby();
            }
        }
    }

    private void UpdateWins()
    {
        try
        {
            AchievementManager.instance.GameEndAchievementChecks();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
        int exp = Mathf.RoundToInt(125f * (GameManager.instance.scoreToWin / 5f));

        // GameSparks
        bool win = false;
        if (NetworkManager.Online())
        {
            foreach (PlayerData p in GameManager.instance.activePlayers)
            {
                if (p.photonView.isMine && p.IsWinner() && !p.bot && NetworkManager.NonLocalPlayerExists() && GameManager.instance.EnemyHumanExists(p))
                {
                    win = true;
                    if (NetworkManager.currentMode == NetworkManager.Mode.Matchmaking)
                        exp += 100;
                    else if (NetworkManager.inGoldRoom)
                        exp += 200;

                    Debug.Log("YOU WIN! CURRENT WINS: " + (GameSparksManager.instance.playerWins + 1));
                    AchievementManager.instance.IncrementAchievement("Internaut", 1, true, null);
                    AchievementManager.instance.IncrementAchievement("Netplay Warrior", 1, false, null);
                    GameSparksManager.instance.SubmitOnlineGameComplete(true, NetworkManager.inGoldRoom);

                    NetworkedClient client = NetworkManager.GetMyClient();
                    if (NetworkManager.instance.localPartySize > 1 || (client && client.inMasterParty && NetworkManager.instance.masterPartySize > 1))
                    {
                        AchievementManager.instance.TriggerAchievement("Double Bubbies");
                    }
                    break;
                }
            }
            if (!win)
                GameSparksManager.instance.SubmitOnlineGameComplete(false, NetworkManager.inGoldRoom);
        }
        if (!GameManager.instance.HumanPlayerExists())
            exp = 0;
        SaveData.ChangeValue("gamesPlayed", 1);
        if (ModManager.instance.ModdedGame())
            SaveData.ChangeValue("moddedGamesPlayed", 1);

        GameManager.queuedExp += exp;
    }

    private void TestRevealAll()
    {
        bool localSeen = true;
        bool allFinished = true;
        foreach (StatsPanel s in panels)
        {
            if (s.data && s.data.local)
            {
                if (!s.seen)
                    localSeen = false;
                if (!s.finished)
                    allFinished = false;
            }
        }

        foreach (StatsPanel s in panels)
        {
            if (s.data && !s.data.local && !s.PanelVisible() && localSeen != false && !allFinished)
            {
                s.ShowPanel();
            }
            else if (s.data && !s.data.local)
            {
                if (allFinished)
                {
                    s.Finish();
                }
            }
        }
    }

    private void RevealAll()
    {
        foreach (StatsPanel panel in panels)
            if (panel.data)
                panel.ShowPanel();
    }

    private void FreezePlayers()
    {
        foreach (PlayerData p in GameManager.instance.activePlayers)
        {
            if (p.player != null)
            {
                p.player.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation;
                if (p.player.sync)
                    p.player.sync.Desync();
            }
        }
    }

    private bool Finished()
    {
        bool finished = true;
        foreach (StatsPanel s in panels)
        {
            if (!s.finished && s.data != null)
                finished = false;
        }
        return finished;
    }

    private void AssignPanels()
    {
        foreach (PlayerData p in GameManager.instance.activePlayers)
        {
            if (p.player != null)
            {
                StatsPanel panel = panels[p.spawnNum];
                if (panel.AssignData(p))
                {
                    Debug.Log("Data assigned to panel " + p.spawnNum);
                    panel.Activate();
                }
            }
        }
    }

    private void RevealPanels()
    {
        foreach (PlayerData p in GameManager.instance.activePlayers)
        {
            if (p.player != null)
            {
                StatsPanel panel = panels[p.spawnNum];
                panel.Reveal();
            }
        }
    }

    private bool EveryoneSkipped()
    {
        foreach (StatsPanel panel in panels)
        {
            // If anyone's data isn't finalized, not everyone's skipped
            if (panel.data != null && !panel.wantsToSkip)
                return false;
        }
        return true;
    }

    private List<PlayerData> GetWinners()
    {
        List<PlayerData> players = new List<PlayerData>();

        foreach (PlayerData p in GameManager.instance.activePlayers)
            if (p.IsWinner())
                players.Add(p);

        return players;
    }

    private void AssignMedals()
    {
        medals = medals.OrderByDescending(o => o.coolness).ToList();
        List<StatsPanel> nonEmptyPanels = new List<StatsPanel>();
        foreach (StatsPanel s in panels)
        {
            if (s.data != null)
                nonEmptyPanels.Add(s);
        }

        nonEmptyPanels = nonEmptyPanels.OrderByDescending(o => o.data.score).ToList();
        for (int i = 0; i < nonEmptyPanels.Count; i++)
        {
            float maxCoolness = 0;
            List<Medal> possibleMedals = new List<Medal>();
            possibleMedals.Add(defaultMedal);
            for (int m = 0; m < medals.Count; m++)
            {
                if (nonEmptyPanels[i].GetMedal() == null && medals[m].Qualified(nonEmptyPanels[i].data) && medals[m].coolness >= maxCoolness)
                {
                    bool found = false;
                    if (!medals[m].infiniteCopies)
                        foreach (StatsPanel p in nonEmptyPanels)
                        {
                            if (p != nonEmptyPanels[i] && p.GetMedal() == medals[m])
                                found = true;
                        }
                    if (!found)
                    {
                        if (medals[m].coolness > maxCoolness)
                        {
                            possibleMedals.Clear();
                            maxCoolness = medals[m].coolness;
                        }
                        possibleMedals.Add(medals[m]);
                    }
                }
            }
            int index = GameManager.instance.random.Next(0, possibleMedals.Count);
            Debug.Log("possible medals: " + possibleMedals.Count);
            Debug.Log("chosen medal: " + index);
            nonEmptyPanels[i].SetMedal(possibleMedals[index]);
        }
        if (NetworkManager.Online() && PhotonNetwork.isMasterClient)
        {
            NetworkManager.instance.SyncMedals();
        }
    }

    public void SetMedal(int i, Medal m)
    {
        panels[i].SetMedal(m);
    }

    public Medal GetMedalByName(string s)
    {
        foreach (Medal m in medals)
        {
            if (m.medalName == s)
                return m;
        }
        return null;
    }
}
