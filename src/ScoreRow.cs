/*
 * Builds and updates one player's, or one team captain's, row on the scoreboard: a portrait, a
 * stamp zone for each point up to scoreToWin with the last one as a crown, and a bonus counter for
 * points past it. Start reads the starting score and builds the zones and the portrait. Scoreboard
 * then calls AddPoint, AddPointCumulative, RemovePoint and Sip, and uses the returned stamp
 * positions for its effects. In team mode only the captain's row survives, and it also shows the
 * teammates' icons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TANKS;

public class ScoreRow : MonoBehaviour
{
    [HideInInspector]
    public int overload;

    [SerializeField]
    PlayerData data;

    public int playerNum;
    public BonusPoint bonus;

    [HideInInspector]
    public List<int> playerList = new List<int>();
    private List<ScoreZone> scoreZones;

    public GameObject zonePrefab;
    public GameObject iconBkg;
    public GameObject bkgPrefab;

    public GameObject drinkPrompt;

    public int score;

    void Start()
    {
        data = GameManager.instance.GetPlayer(playerNum);

        if (data)
        {
            // Rows of non-captains, and rows for players that do not exist, destroy themselves
            // along with their bonus counter, so later Unity null checks on rows skip them.
            if (ModManager.TeamsActive() && data != GameManager.instance.teams.GetCaptain(data.team))
            {
                Destroy(bonus.gameObject);

                Destroy(this.gameObject);
                return;
            }

            if (ModManager.DeathmatchTimerActive(true))
            {
                score = GameManager.instance.roundsPlayed;
            }
            else
            {
                score = data.score;
            }
            scoreZones = new List<ScoreZone>();

            InitializeZones();
            InitializePortrait();

            UnityEngine.Canvas.ForceUpdateCanvases();
        }
        else
        {
            Destroy(bonus.gameObject);
            Destroy(this.gameObject);
            return;
        }
    }

    void InitializeZones()
    {
        // i is 1-based, and zone i sits at sibling index i-1. With scoreToWin 5 and score 3, zones
        // 0-2 are pre-stamped and zone 4 becomes the crown.
        for(int i = 1; i <= GameManager.instance.scoreToWin; i += 1)
        {
            ScoreZone z = Instantiate(zonePrefab).GetComponent<ScoreZone>();
            z.transform.SetParent(this.transform, false);
            z.transform.SetSiblingIndex(i - 1);

            if (data != null && data.character)
            {
                if (ModManager.TeamsActive())
                {
                    z.SetColor(GameManager.instance.teams.GetStampColor(data.team));
                }
                else
                {
                    z.SetColor(data.character.stampColor);
                }
            }
            else
            {
                z.SetColor(Color.gray);
            }

            scoreZones.Add(z);

            if (score >= i)
            {
                z.ActivatePoint(playerNum, i - 1, false, false, null);
            }

            if (i == GameManager.instance.scoreToWin)
            {
                z.SetAsCrown();
            }
        }
    }

    void InitializePortrait()
    {
        if (!data || !data.character)
            return;

        Character c = data.character;

        GameObject g = Instantiate(c.scoreIcon);
        g.GetComponent<Image>().color = c.color;
        g.transform.SetParent(iconBkg.transform, false);
        // Moves the portrait background to the first child, ahead of the zones.
        g.transform.parent.SetAsFirstSibling();

        bonus.bkgColor = c.stampColor;

        playerList.Add(data.playerNum);

        if (ModManager.TeamsActive())
        {
            foreach(PlayerData otherP in GameManager.instance.activePlayers)
            {
                // Each teammate gets an extra background slot at child index 1, with its icon
                // tinted in this row's player colour. The teammate is inserted at playerList index
                // 1, so the captain stays first.
                if (GameManager.instance.teams.GetCaptain(otherP.team).playerNum == playerNum && otherP != data)
                {
                    GameObject otherG = Instantiate(bkgPrefab);
                    otherG.transform.SetParent(this.transform, false);

                    GameObject otherI = Instantiate(otherP.character.scoreIcon);
                    otherI.GetComponent<Image>().color = data.GetColor();
                    otherI.transform.SetParent(otherG.transform, false);
                    otherI.transform.parent.SetSiblingIndex(1);

                    playerList.Insert(1, otherP.playerNum);
                }
            }

            int cur = TeamManager.TeamSize(data.team);
            int max = TeamManager.MaxTeamSize();

            // Pads with empty backgrounds up to the largest team size so both team rows line up.
            for(int i = cur; i < max; i += 1)
            {
                GameObject otherG = Instantiate(bkgPrefab);
                otherG.transform.SetParent(this.transform, false);
                otherG.transform.SetSiblingIndex(playerList.Count);
            }
        }
    }

    /// <summary>
    /// Within scoreToWin, the returned position is the newly stamped zone. Past it, the bonus shows
    /// the excess: with scoreToWin 5 and a new score of 7, the bonus is set to 2 and its position
    /// is returned.
    /// </summary>
    public Vector3 AddPoint(bool hattrick = false)
    {
        score += 1;
        if (score <= GameManager.instance.scoreToWin)
        {
            Vector3 pos = scoreZones[score - 1].ActivatePoint(playerNum, score - 1, true, false, new ScoreInfo(Player.ReasonForDeath.Shot, hattrick));
            return pos;
        }
        else
        {
            bonus.ChangeVal(score - GameManager.instance.scoreToWin);
            return bonus.transform.position;
        }
    }

    public Vector3 AddPointCumulative(int value)
    {
        score += 1;
        // Stamps zone score-1 and carries value in the ScoreInfo.
        Vector3 pos = scoreZones[score - 1].ActivatePoint(playerNum, score - 1, true, false, new ScoreInfo(Player.ReasonForDeath.Shot, false, false, value));
        return pos;
    }

    public void RemovePoint()
    {
        if (score <= 0)
            return;

        if (score > 0)
        {
            // After the decrement, score is the index of the last filled zone. With scoreToWin 5,
            // going from 5 to 4 cancels zone 4 (the crown), while going from 6 to 5 sets the bonus
            // to 0.
            score -= 1;

            if (score < GameManager.instance.scoreToWin)
            {
                scoreZones[score].CancelPoint();
            }
            else
            {
                bonus.ChangeVal(score - GameManager.instance.scoreToWin);
            }
        }
        else
            return;
    }

    public int GetScore()
    {
        return score;
    }

    public void Sip(Drinker drinker, int teammate=0)
    {
        GameObject g = Instantiate(drinkPrompt);

        // teammate is used as a child index, which relies on the portrait slots being the first
        // children. The prompt sits 100 units to the right of that slot.
        g.transform.SetParent(this.transform.GetChild(teammate), false);
        g.GetComponent<RectTransform>().localPosition = new Vector3(100, 0, 0);

        g.GetComponent<DrinkPrompt>().SetDrinks(drinker.player, drinker.alive, drinker.drinkEvents);
    }
}
