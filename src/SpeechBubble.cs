/*
 * Shows a bubble above a player at the end of a game. AssignData activates it, binds the player,
 * colours it by team and records whether that player won. Each frame it eases its scale toward
 * full size for a winner or 70% for others, using unscaled time so the easing ignores the time
 * scale, and it follows the player. Animate plays a win animation by character ID, or a lose shake
 * plus a per-character sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpeechBubble : MonoBehaviour
{
    public PlayerData data;
    public Image bubble;
    public GameObject winnerText;
    public float height;
    public Color[] color;
    public GameObject[] sprite;
    bool winner;

    void Awake()
    {
        // Starts at zero scale so the Update easing grows it from nothing once shown.
        transform.localScale = new Vector3(0, 0, 1);
        gameObject.SetActive(false);
    }

    void Start()
    {

    }
    public void EnableWinnerText()
    {
        winnerText.SetActive(true);
        winnerText.GetComponentInChildren<ParticleSystem>().Play();
        winnerText.transform.SetParent(transform.parent);
    }

// Update is called once per frame
void Update()
    {
        if (data!=null)
        {
            if(data.isGoldWagner)
            {
                // When isGoldWagner is set, the bubble is held at zero scale and its position is
                // not updated.
                transform.localScale = Vector3.zero;
                return;
            }
            else if (winner)
            {
                transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, 8 * Time.unscaledDeltaTime);
            }
            else
            {
                transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one*0.7f, 10 * Time.unscaledDeltaTime);
            }
            UpdatePosition();
        }
    }
    public void Animate(bool win)
    {
        if(win && data && data.character)
        {
            GetComponent<Animator>().SetInteger("characterWin", data.character.characterID);
        }
        else
        {
            LoseShake();
            if (data && data.character)
            {
                // The character ID indexes the sprite array, so sprite needs one entry per ID.
                sprite[data.character.characterID].SetActive(true);
            }
        }
    }
    public void LoseShake()
    {
        GetComponent<Animator>().SetTrigger("lose");
    }
    public void AssignData(PlayerData d)
    {
        gameObject.SetActive(true);
        data = d;
        winner = d.IsWinner();
        bubble.color = color[data.GetTeamID()];
        UpdatePosition();
    }

    void UpdatePosition()
    {
        if (data != null && data.player != null)
        {
            // Sits 6 units plus height above the player; a height of 1.5 puts it 7.5 units up.
            transform.position = data.player.transform.position + Vector3.up*6 + Vector3.up * height;
        }
    }
}
