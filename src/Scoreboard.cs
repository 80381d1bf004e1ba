/*
 * Runs the end-of-round scoreboard: it slides in, shows names, plays queued point changes onto its
 * ScoreRows and slides out. Display drives the sequence: it swoops in, sets name labels and
 * widths, and runs RecordPoints to drain GameManager's pointsToAward and pointsToCancel queues and
 * show drink prompts. It then waits either a fixed delay or until ContinuePressed, swoops out and
 * sets finished. Update runs alongside every frame, toggling name labels, easing the panel toward
 * target, stretching the marquee line along littleBoard's top edge and scrolling its texture.
 * SwoopIn, SwoopOut and ResetPosition only change target and flags; Update does the movement.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using FMODUnity;

public class Scoreboard : MonoBehaviour
{
    /// <summary>
    /// When set, team name labels are shown even offline, and Display uses character names.
    /// </summary>
    public static bool TESTNAMES = false;

    public float movementLerp;
    private Vector2 startPos;
    private Vector2 target;
    private Vector2 targetOut;

    public ScoreRow[] rows;
    public TextMeshProUGUI[] rowNames;
    private RectTransform rt;
    /// <summary>
    /// Name label widths indexed by scoreToWin, so scoreToWin must lie within 0-9.
    /// </summary>
    private int[] nameRects = { 100, 418, 576, 734, 896, 1050, 1208, 1366, 1524, 1682 };
    public RectTransform littleBoard;
    public RectTransform prompts;

    public float swoopInDelay;
    public float swoopOutDelay;

    public float addPointDelay;
    public float midPointDelay;
    public float drinkDelay;

    [HideInInspector]
    public bool finished;

    public Vector2 swoopInTarget;
    public Vector2 promptLocation;

    public GameObject name;

    public ParticleSystem poof;
    public LineRenderer line;
    public LineRenderer dotMatrix;
    public float lineOffsetY = 2;
    public float namesOffsetY = 1;
    public float dotMatrixY = -1;

    public MaterialPropertyBlock mpb;

    const string mainTexST = "_MainTex_ST";

    /// <summary>
    /// Team name labels, each taken as the sibling just after a surviving captain row. They are
    /// found once in Update and then kept.
    /// </summary>
    Transform[] teamRows = new Transform[2];

    bool deathmatchTimer;

    void Start()
    {
        rt = GetComponent<RectTransform>();

        startPos = rt.anchoredPosition;
        target = startPos;

        // The off-screen target is the start position mirrored through the origin.
        targetOut = Vector2.zero - target;

        mpb = new MaterialPropertyBlock();

        line.GetPropertyBlock(mpb);

        deathmatchTimer = ModManager.DeathmatchTimerActive(false);
    }

    bool swoopIn;
    bool swoopOut;

    /// <summary>
    /// Texture scroll speed for the marquee line. It eases to 0 while swooping in and back to -4
    /// while swooping out, when its magnitude also sets the exit speed.
    /// </summary>
    float marqueeSpeed = -4;

    float time;
    void Update()
    {
        if (waitingForContinue)
        {
            if (ContinuePressed())
            {
                finished = true;
            }
        }

        int i;
        if (ModManager.TeamsActive())
        {
            for(i = 0; i < 4; i += 1)
            {
                rowNames[i].gameObject.SetActive(false);
                if (rows[i] != null)
                {
                    // Destroyed non-captain rows compare equal to null, so only captain rows reach
                    // this point. The sibling after each one is its team name label, shown online
                    // or under TESTNAMES.
                    rows[i].transform.parent.GetChild(rows[i].transform.GetSiblingIndex() + 1).gameObject.SetActive((NetworkManager.Online() || TESTNAMES));

                    if (teamRows[0] == null)
                        teamRows[0] = rows[i].transform.parent.GetChild(rows[i].transform.GetSiblingIndex() + 1);
                    else if (teamRows[1] == null)
                        teamRows[1] = rows[i].transform.parent.GetChild(rows[i].transform.GetSiblingIndex() + 1);
                }
            }
        }
        else
        {
            for (i = 0; i < rowNames.Length; i++)
            {
                PlayerData player = GameManager.instance.GetPlayer(i);

                if (player)
                {
                    rowNames[i].gameObject.SetActive(NetworkManager.Online());
                }
                else
                {
                    rowNames[i].gameObject.SetActive(false);
                }
            }
        }
        prompts.gameObject.SetActive(!NetworkManager.Online() && !GameManager.instance.AllBots());

        UpdateLayout();

        if (swoopOut)
        {
            // As marqueeSpeed eases toward -4, the lerp factor grows toward 4 per second, so the
            // exit accelerates instead of using movementLerp.
            rt.anchoredPosition = Vector2.Lerp(rt.anchoredPosition, target, -marqueeSpeed * Time.unscaledDeltaTime);
        }
        else
        {
            rt.anchoredPosition = Vector2.Lerp(rt.anchoredPosition, target, movementLerp * Time.unscaledDeltaTime);
        }

        Vector3[] rect = new Vector3[4];

        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in that order, so
        // the line runs along littleBoard's top edge, raised by lineOffsetY.
        littleBoard.GetWorldCorners(rect);

        Vector3 offset = (Vector3)ShakeManager.instance.GetShakeVector();

        if (NetworkManager.Online())
        {
            // Online, the line is lowered by namesOffsetY for each name label.
            line.SetPosition(1, transform.InverseTransformPoint(rect[1] + Vector3.up * lineOffsetY - (Vector3.up * namesOffsetY) * rowNames.Length));
            line.SetPosition(0, transform.InverseTransformPoint(rect[2] + Vector3.up * lineOffsetY - (Vector3.up * namesOffsetY) * rowNames.Length));
        }
        else
        {
            line.SetPosition(1, transform.InverseTransformPoint(rect[1] + Vector3.up * lineOffsetY));
            line.SetPosition(0, transform.InverseTransformPoint(rect[2] + Vector3.up * lineOffsetY));
        }

        if (swoopOut)
        {
            marqueeSpeed = Mathf.Lerp(marqueeSpeed, -4, Time.unscaledDeltaTime);
        }
        else if (swoopIn)
        {
            marqueeSpeed = Mathf.Lerp(marqueeSpeed, 0, Time.unscaledDeltaTime);
        }

        time += Time.unscaledDeltaTime * marqueeSpeed;

        // _MainTex_ST holds tiling in x,y and offset in z,w. The texture is tiled at 0.02
        // horizontally, and its horizontal offset advances with time.
        mpb.SetVector(mainTexST, new Vector4(.02f, 1, time, 0));

        line.SetPropertyBlock(mpb);
    }

    void UpdateLayout()
    {
        // Keeps the continue prompts 48% of the current board height below promptLocation, so they
        // follow layout changes.
        prompts.anchoredPosition = promptLocation + Vector2.down * (littleBoard.rect.height * .48f);
    }

    public void SwoopIn()
    {
        RuntimeManager.PlayOneShot("event:/UI_Swipe_In");
        target = swoopInTarget;
        swoopIn = true;
        littleBoard.gameObject.SetActive(true);
    }
    public void SwoopOut()
    {
        RuntimeManager.PlayOneShot("event:/UI_Swipe_Out");
        target = targetOut;
        swoopOut = true;
    }

    /// <summary>
    /// The win stamp sound plays only when the new score equals scoreToWin exactly. Bonus points
    /// past it use the normal sound.
    /// </summary>
    public void AddPoint(int player, bool hattrick = false, bool lastPoint = false)
    {
        ScoreRow p = GetRow(player);
        if (!p)
            return;

        Vector3 pos = p.AddPoint(hattrick);
        poof.transform.position = pos;
        poof.Play();

        if (p.GetScore() == GameManager.instance.scoreToWin)
        {
            RuntimeManager.PlayOneShot("event:/Point_StampWin");
        }
        else
        {
            RuntimeManager.PlayOneShot("event:/Point_Stamp");
        }
    }

    public void AddPointCumulative(int player, int value)
    {
        ScoreRow p = GetRow(player);
        if (!p)
            return;

        Vector3 pos = p.AddPointCumulative(value);
        poof.transform.position = pos;
        poof.Play();

        RuntimeManager.PlayOneShot("event:/Point_Stamp");
    }

    public void RemovePoint(int player)
    {
        ScoreRow p = GetRow(player);
        if (!p)
            return;

        p.RemovePoint();
    }

    public int GetScore(int player)
    {
        ScoreRow p = GetRow(player);
        if (!p)
            return 0;

        return p.GetScore();
    }

    /// <summary>
    /// Snaps back to the start position and clears both swoop flags, so Visible returns false.
    /// </summary>
    public void ResetPosition()
    {
        swoopIn = false;
        swoopOut = false;
        rt.anchoredPosition = startPos;
        target = startPos;
    }

    /// <summary>
    /// Returns the first row whose playerNum matches, or null if none does.
    /// </summary>
    ScoreRow GetRow(int num)
    {
        foreach(ScoreRow row in rows)
        {
            if (row.playerNum == num)
                return row;
        }
        return null;
    }

    IEnumerator DequeuePoints()
    {
        print("DEQUEUEING POINTS.");
        // Counts of queued points per player, filled only when three or more points are queued.
        // The indices assume players 0-3.
        int[] hattrick = { 0, 0, 0, 0 };

        bool winningPoint = false;
        bool[] hattrickCounted = new bool[4];

        if (GameManager.instance.pointsToAward.Count >= 3)
        {
            int[] t = GameManager.instance.pointsToAward.ToArray();
            int last = GameManager.instance.pointsToAward.Peek();

            for (int i = 0; i < t.Length; i++)
            {
                hattrick[t[i]]++;
            }
        }

        while (GameManager.instance.pointsToAward.Count > 0)
        {
            int player = GameManager.instance.pointsToAward.Dequeue();
            print("AWARDING POINT: " + player);

            // A player with exactly three queued points has each of those points flagged as a hat
            // trick, but the stat is added only once. For example, queue 2,2,2,0 flags all of
            // player 2's points and adds one hat trick.
            bool gotHattrick = hattrick[player] == 3;

            if (gotHattrick && !hattrickCounted[player])
            {
                hattrickCounted[player] = true;
                GameManager.instance.GetPlayer(player).stats[PlayerData.Stat.hatTricks] += 1;
            }

            ScoreRow r = GetRow(player);
            AddPoint(player, gotHattrick);
            // Pauses only after points that land in a stamp zone; bonus points past scoreToWin
            // follow without delay.
            if (r && r.GetScore() <= GameManager.instance.scoreToWin)
            {
                if (r.GetScore() == GameManager.instance.scoreToWin && !winningPoint)
                {
                    winningPoint = true;
                }
                yield return new WaitForSecondsRealtime(midPointDelay);
            }
        }
    }

    IEnumerator DequeuePointsCumulative()
    {
        print("DEQUEUEING POINTS CUMULATIVELY.");

        // Expects pointsToAward to then hold one value per player slot, in order. Each of the four
        // slots dequeues its value even when no row exists, which keeps later values aligned with
        // their players.
        GameManager.instance.ConsolidatePoints();

        for(int i = 0; i < 4; i += 1)
        {
            int val = GameManager.instance.pointsToAward.Dequeue();
            if (GetRow(i))
            {
                AddPointCumulative(i, val);
                yield return new WaitForSecondsRealtime(midPointDelay);
            }
        }
    }

    IEnumerator RecordPoints()
    {
        if (deathmatchTimer)
        {
            yield return DequeuePointsCumulative();
        }
        else
        {
            yield return DequeuePoints();
        }

        yield return new WaitForSecondsRealtime(midPointDelay);

        while (GameManager.instance.pointsToCancel.Count > 0)
        {
            // Cancellations apply only to rows with points. Entries whose score is already zero
            // are discarded without a pause.
            if (GetScore(GameManager.instance.pointsToCancel.Peek()) > 0)
            {
                RemovePoint(GameManager.instance.pointsToCancel.Dequeue());
                yield return new WaitForSecondsRealtime(midPointDelay);
            }
            else
            {
                GameManager.instance.pointsToCancel.Dequeue();
            }
        }

        if (ModManager.ModActive(ModManager.Mod.Drinking))
        {
            bool drinker = false;

            foreach (Drinker drinking in GameManager.instance.GetDrinkers())
            {
                if (ModManager.TeamsActive())
                {
                    // Numbers players within each team by their order in activePlayers; team must
                    // be 0 or 1.
                    int[] teamIndex = new int[2] { 0, 0 };

                    foreach (PlayerData life in GameManager.instance.activePlayers)
                    {
                        life.teamIndex = teamIndex[life.team];
                        teamIndex[life.team]++;
                    }

                    // Looks up the row whose playerNum equals the team number and places the
                    // prompt at the teammate's portrait slot.
                    ScoreRow row = GetRow(drinking.team);
                    if (row)
                    {
                        row.Sip(drinking, GameManager.instance.GetPlayer(drinking.player).teamIndex);
                    }
                }
                else
                {
                    ScoreRow row = GetRow(drinking.player);
                    if (row)
                    {
                        row.Sip(drinking, 0);
                    }
                }

                // Pauses after each drinker with events, and once more at the end if any drinker
                // had events.
                if (drinking.drinkEvents.Count > 0)
                {
                    drinker = true;
                    yield return new WaitForSecondsRealtime(drinkDelay);
                }

                
            }

            if (drinker)
            {
                yield return new WaitForSecondsRealtime(drinkDelay);
            }
        }
    }

    bool waitingForContinue;

    IEnumerator Display()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(littleBoard);

        List<PlayerData> living = GameManager.instance.GetLivingPlayers();

        SwoopIn();

        if (ModManager.TeamsActive())
        {
            // Any failure while labelling teams is logged, and the scoreboard sequence still
            // continues.
            try
            {
                ScoreRow[] captains = new ScoreRow[2];

                int nametextGrow = 150;

                for (int i = 0; i < 2; i += 1)
                {
                    // Each captain row is the sibling just before its team name label, the reverse
                    // of the lookup in Update.
                    captains[i] = teamRows[i].parent.GetChild(teamRows[i].GetSiblingIndex() - 1).GetComponent<ScoreRow>();
                }

                for (int i = 0; i < 2; i += 1)
                {
                    string name = string.Empty;
                    for (int j = 0; j < captains[i].playerList.Count; j += 1)
                    {
                        if (GameManager.instance.GetPlayer(captains[i].playerList[j]) != null)
                        {
                            if (name.Length == 0)
                            {
                                name = GameManager.instance.GetPlayer(captains[i].playerList[j]).playerName;
                                if (TESTNAMES)
                                {
                                    name = GameManager.instance.GetPlayer(captains[i].playerList[j]).character.characterName;
                                }
                            }
                            else
                            {
                                name += " + " + GameManager.instance.GetPlayer(captains[i].playerList[j]).playerName;
                                if (TESTNAMES)
                                {
                                    name += " + " + GameManager.instance.GetPlayer(captains[i].playerList[j]).character.characterName;
                                }
                            }
                        }
                    }

                    if (teamRows[i] != null)
                    {
                        // Labels grow 150 units per extra member compared with the other team:
                        // team sizes 3 and 1 give +300 and -300. Two teams of two both get +150.
                        float offsetWidth = nametextGrow * (captains[i].playerList.Count - captains[1 - i].playerList.Count);

                        if (captains[i].playerList.Count == captains[1 - i].playerList.Count && captains[i].playerList.Count == 2)
                        {
                            offsetWidth = nametextGrow;
                        }

                        teamRows[i].GetComponent<RectTransform>().sizeDelta = new Vector2(nameRects[GameManager.instance.scoreToWin] + offsetWidth, 0);
                        teamRows[i].GetComponent<TextMeshProUGUI>().text = name;
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("SCOREBOARD TEAM NAMES FAILED! " + e.ToString());
            }
        }
        else
        {
            for(int i = 0; i < rowNames.Length; i+= 1)
            {
                PlayerData data = GameManager.instance.GetPlayer(i);

                if (data)
                {
                    rowNames[i].text = data.playerName;
                    rowNames[i].GetComponent<RectTransform>().sizeDelta = new Vector2(nameRects[GameManager.instance.scoreToWin], 0);
                }
            }
        }

        yield return new WaitForSecondsRealtime(swoopInDelay);

        yield return new WaitForSecondsRealtime(addPointDelay);

        yield return StartCoroutine(RecordPoints());

        // Online or with only bots, the board leaves after swoopOutDelay. Otherwise Update polls
        // ContinuePressed, which sets finished and ends the wait.
        if (NetworkManager.Online() || GameManager.instance.AllBots())
        {
            yield return new WaitForSecondsRealtime(swoopOutDelay);
        }
        else
        {
            waitingForContinue = true;
            while (!finished)
                yield return null;
            waitingForContinue = false;
        }

        SwoopOut();

        // finished is set here as well because the timed path never sets it.
        finished = true;
        yield return null;
    }

    public bool ContinuePressed()
    {
        foreach(PlayerData data in GameManager.instance.activePlayers)
        {
            // Any active player's Confirm button or jump input counts.
            if ((data.controller != null && data.controller.GetButtonDown("Confirm")) || data.controls.JumpPressed())
            {
                return true;
            }
        }
        return false;
    }

    public bool ReplayPressed()
    {
        return false;
    }

    /// <summary>
    /// swoopIn stays true through the swoop out, until ResetPosition clears it.
    /// </summary>
    public bool Visible()
    {
        return swoopIn;
    }
}
