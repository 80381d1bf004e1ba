/*
 * Raises a pillar under a player at round end, in proportion to that player's score, carrying the
 * player up with it, then plays a character voice and bounces the player. A player is assigned by
 * standing in the pillar's trigger, which copies their data and either their team score or their
 * own score. BeginRaise then runs the Raise coroutine, and FinishedRaising reports when it is
 * done, which is at once if no player was assigned. Start must run first, since it creates the
 * FMOD raise event and its volume handle, which Raise starts and pillarFade fades out and
 * releases.
 */
using System.Collections;
using UnityEngine.UI;
using UnityEngine;
using FMODUnity;

public class ScorePillar : MonoBehaviour
{
    /// <summary>
    /// Both arrays are indexed by (int)characterID in grumble, so their order must follow that
    /// enum's values.
    /// </summary>
    public static string[] victorySounds = { "event:/Victory_Nalani", "event:/Victory_Rohan", "event:/Victory_Momo", "event:/Victory_Wagner", "event:/Victory_Santi", "event:/Victory_Wagner" };
    public static string[] grumbleSounds = { "event:/Grumble_Nalani", "event:/Grumble_Rohan", "event:/Grumble_Momo", "event:/Grumble_Wagner", "event:/Grumble_Santi", "event:/Grumble_Wagner" };
    /// <summary>
    /// Local-space lift: the lowest score rises minHeight and the top score rises maxHeight above
    /// the starting spot.
    /// </summary>
    float minHeight = 3.5f;
    float maxHeight = 8.5f;

    public PlayerData data;
    public float raiseTime;
    public float rumbleAmount;
    public float boopForce;
    public float chirpDelay;
    Vector3 target;
    public GameObject graphic;
    public GameObject netFlex;

    bool finished;

    int score;


    FMOD.Studio.EventInstance pillarRaise;
    FMOD.Studio.ParameterInstance pillarFader;
    void Start()
    {
        // Taken from the resting position, so it is the full-height end point of the Lerp in
        // Raise.
        target = transform.localPosition + Vector3.up * maxHeight;
        if (GameManager.currentPlaylist != null && GameManager.currentPlaylist.GetCurrentLevel().IsInZone(Map.Zone.Tankyo))
        {
            pillarRaise = FMODUnity.RuntimeManager.CreateInstance("event:/ScreenPodium");

        }
        else
        {
            pillarRaise = FMODUnity.RuntimeManager.CreateInstance("event:/Pillar_Raise");
        }
        pillarRaise.getParameter("masterVol", out pillarFader);
        netFlex.SetActive(false);
    }

    public void BeginRaise()
    {
        StartCoroutine(Raise());
    }

    void CheckNetFlex()
    {
        // The rank badge appears only in networked play and only for an assigned pillar, tinted by
        // the rank derived from the player's win count.
        if (data != null && NetworkManager.instance && NetworkManager.currentMode != NetworkManager.Mode.None)
        {
            netFlex.SetActive(true);
            netFlex.GetComponent<SpriteRenderer>().color = PlayerData.GetRankColor(PlayerData.GetRank(data.wins));
        }
    }

    IEnumerator Raise()
    {
        if (data == null)
        {
            finished = true;
            yield break;
        }

        CheckNetFlex();



        GameManager.instance.GatherData();
        // Clamping keeps the percentage below from going over 1.
        score = Mathf.Min(score, GameManager.instance.GetMaxScore());

        // Example: min 2, max 6, score 4 gives 0.5, so the pillar rises 3.5 + 0.5 × 5 = 6 units.
        // When every score is equal the division is 0/0, which is NaN and is reset to 0.
        float percentage = (float)(score - GameManager.instance.GetMinScore()) / (float)(GameManager.instance.GetMaxScore() - GameManager.instance.GetMinScore());
        if (float.IsNaN(percentage))
        {
            percentage = 0;
        }

        Vector3 finalPos = Vector3.Lerp(transform.localPosition + (Vector3.up * minHeight), target, percentage);
        if (finalPos.x.Equals(float.NaN))
        {
            finalPos = transform.localPosition + (Vector3.up * (minHeight));
        }

        Vector3 startPos = transform.localPosition;
        pillarFader.setValue(1);
        pillarRaise.start();
        // MoveTowards lands exactly on finalPos, so the loop ends; the step is sized so that the
        // whole trip takes raiseTime seconds. The player is moved by the same delta so they ride
        // the pillar.
        while (transform.localPosition != finalPos)
        {
            graphic.transform.localPosition = new Vector2(Random.Range(-rumbleAmount, rumbleAmount), 0);
            Vector3 translation = (Vector3.MoveTowards(transform.localPosition, finalPos, (Vector3.Distance(startPos, finalPos)) / (raiseTime) * Time.deltaTime)) - transform.localPosition;
            transform.Translate(translation);

            data.player.transform.Translate(translation);
            yield return null;
        }
        // The fade runs alongside the chirpDelay wait instead of holding up the voice and the
        // boop.
        StartCoroutine(pillarFade());

        yield return new WaitForSeconds(chirpDelay);
        grumble();
        // A player with zero score is not bounced, and the upward force scales with the same
        // percentage as the height.
        if (score != 0)
        {
            data.player.GetBooped(0.5f);
            data.player.rb.AddForce(Vector2.up * boopForce * percentage);
        }

        finished = true;
    }

    public bool FinishedRaising()
    {
        return finished;
    }

    IEnumerator pillarFade()
    {
        // Lowers the volume linearly from 1 to 0 over half a second, then releases the event,
        // since Raise never does.
        float startTime = Time.time;
        float fadeTime = 0.5f;
        while (Time.time <= startTime + fadeTime)
        {
            pillarFader.setValue(1 - ((Time.time - startTime) / fadeTime));
            yield return null;
        }
        pillarFader.setValue(0);
        pillarRaise.release();
    }

    void grumble()
    {
        // Compared after Raise has clamped the score, so only a top score plays the victory voice.
        if (score != GameManager.instance.GetMaxScore())
        {
            RuntimeManager.PlayOneShot(grumbleSounds[(int)data.character.characterID]);
        }
        else
        {
            RuntimeManager.PlayOneShot(victorySounds[(int)data.character.characterID]);
        }
    }


    private void OnTriggerStay2D(Collider2D coll)
    {
        if (coll.gameObject.tag == "Player")
        {
            Player player = coll.gameObject.GetComponent<Player>();
            // Only the first player found in the trigger is kept; later contacts are ignored once
            // data is set.
            if (data == null && player != null && player.data != null)
            {
                data = player.data;
                score = ModManager.TeamsActive() ? GameManager.instance.teams.GetScore(data.team) : data.score;
                print("Player " + data.playerNum + " with score " + data.score + " assigned to pillar.");
            }
        }
    }

    public bool Assigned()
    {
        return data != null;
    }

}
