/*
 * Drives one player's end-of-game stats panel and its confirm prompt from that player's
 * controller. After Activate, Confirm presses only count toward wantsToSkip. After Reveal, the
 * first Confirm opens the panel, the next closes it and marks it finished, and Cancel reopens a
 * finished panel. AssignData fills the kill, death and point text and picks art by rank and team.
 * The prompt pulses on a sine wave while shown and shrinks briefly on each press, and input is
 * ignored for spectators or without a controller.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.PostProcessing;

public class StatsPanel : MonoBehaviour
{
    public TextMeshProUGUI killCount;
    public TextMeshProUGUI deathCount;
    public TextMeshProUGUI pointCount;
    public float expandLerp;

    public PlayerData data;

    public Image panelImage;
    public Image bannerImage;
    public Image pinImage;
    public Image bannerBackImage;

    public Sprite[] pinSprites;
    public Sprite[] bannerBackSprites;
    public Sprite[] panels;
    public Color[] bannerColors;
    public Color[] shadowColors;
    public Image shadow;

	public GameObject panel;
    public GameObject confirmPrompt;
    public TextMeshProUGUI confirmText;
    public TextMeshProUGUI medalText;
    public bool skipActive = false;
    public bool finished = false;
    /// <summary>
    /// Two Confirm presses during the skip phase set wantsToSkip.
    /// </summary>
    private int skipHitsRequired = 2;
    public bool wantsToSkip = false;
    private int skipHits = 0;
    public bool panelVisible = false;
    public bool panelSeen = false;
    private float promptScaleDefault;
    public float promptScaleMax;
    public float promptSinSpeed;
    public float promptScaleTapped;
    Medal medal;
    [HideInInspector]
    public SpeechBubble bubble;
    Animator anim;
    InputPrompt button;
    public Image medalIcon;

    // Use this for initialization
    void Awake()
    {
        // Read in Awake before anything rescales the prompt, so the pulse and tap sizes are
        // relative to its authored size.
        promptScaleDefault = confirmPrompt.transform.localScale.x;
        button = confirmPrompt.GetComponent<InputPrompt>();
    }
    void Start()
    {
        anim = GetComponent<Animator>();
        confirmPrompt.SetActive(false);
        confirmText.enabled = false;
        // Puts the prompt 8 units below the camera's current height, keeping its x position.
        button.transform.position = new Vector3(button.transform.position.x, CameraController.instance.transform.position.y - 8, 0);
    }

    // Update is called once per frame
    void Update()
    {
        if(panelVisible)
        {
        }
        if(data!=null && data.controller!=null && !NetworkManager.isSpectator)
        {
            HandleInput();
            UpdatePrompts();
        }
    }
    void HandleInput()
    {
        // A disconnected player's panel is forced finished and hidden. The Confirm check below
        // still runs in the same frame.
        if(!data.Connected())
        {
            finished = true;
            panelVisible = false;
        }
        if (data.controller.GetButtonDown("Confirm"))
        {
            // Shrinks the prompt by promptScaleTapped on every press. UpdatePrompts then eases it
            // back toward the pulse size, which gives a tap bounce.
            Vector3 newPromptScale = new Vector3(promptScaleDefault - promptScaleTapped, promptScaleDefault - promptScaleTapped, 1);
            confirmPrompt.transform.localScale = newPromptScale;
            // Checked in order (skip phase, then open panel, then closed unfinished panel), so one
            // press does only one of these.
            if (skipActive)
            {
                skipHits++;
                if (skipHits >= skipHitsRequired)
                {
                    wantsToSkip = true;
                }
            }
            else if (panelVisible)
            {
                Finish();
				FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Confirm");
                if (bubble != null) 
                    bubble.gameObject.SetActive(false);
            }
            else if (!finished)
            {
                ShowPanel();
                FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Soft_Confirm");
            }
        }
        else if (data.controller.GetButtonDown("Cancel") && finished)
        {
            // Reopens a finished panel the same way ShowPanel does, but leaves the bubble as it
            // is.
            anim.SetTrigger("play");
            panelVisible = true;
            panelSeen = true;
            finished = false;
        }
    }
    /// <summary>
    /// Must run before input is handled, since HandleInput reads data.controller.
    /// </summary>
    public bool AssignData(PlayerData d)
    {
        data = d;
        button.data = data;
        button.UpdatePrompt();
        UpdateText();
        return true;
    }
    public void AssignBubble(SpeechBubble b)
    {
        if (data != null)
        {
            bubble = b;
            b.AssignData(data);
        }
    }

    /// <summary>
    /// Stock and team modes show floored kills as points, so 3.0 kills shows 3; other modes show
    /// the player's score.
    /// </summary>
    int GetPointsValue()
    {
        if (ModManager.StockModeActive()) return Mathf.FloorToInt(data.stats[PlayerData.Stat.kills]);
        if (ModManager.TeamsActive()) return Mathf.FloorToInt(data.stats[PlayerData.Stat.kills]);
        return data.GetScore();
    }

    void UpdateText()
    {
        killCount.text = string.Empty + data.stats[PlayerData.Stat.kills];
        deathCount.text = string.Empty + data.stats[PlayerData.Stat.deaths];

        int points = GetPointsValue();
        pointCount.text = string.Empty + points;
        // Rank indexes bannerColors, pinSprites and bannerBackSprites, so each needs an entry for
        // every possible rank.
        int rank = GameManager.instance.GetRank(data.playerNum);
        bannerImage.color = bannerColors[rank];
        pinImage.sprite = pinSprites[rank];
        bannerBackImage.sprite = bannerBackSprites[rank];
        // The team ID here ignores friendly fire, and it picks both the panel art and the shadow
        // colour.
        panelImage.sprite = panels[data.GetTeamIDFriendlyFireAgnostic()];
        shadow.color = shadowColors[data.GetTeamIDFriendlyFireAgnostic()];
    }
    void UpdatePrompts()
    {
        if(data != null)
        {
            button.data = data;
        }
        // The prompt shows only when the panel is neither finished nor in the skip phase, and the
        // label follows the prompt's visibility.
        confirmPrompt.SetActive(!finished && !skipActive);
        confirmText.enabled = confirmPrompt.activeInHierarchy;
        // With a default scale of 1 and promptScaleMax 0.1, the target swings between 0.9 and 1.1.
        float scale = promptScaleDefault + Mathf.Sin(Time.time * promptSinSpeed) * promptScaleMax;
        Vector3 newPromptScale = new Vector3(scale, scale, 1);
        // Eased while shown so a tap shrink recovers smoothly. Snapped while hidden so the prompt
        // reappears at the pulse size.
        if(confirmPrompt.activeInHierarchy)
        confirmPrompt.transform.localScale = Vector3.Lerp(confirmPrompt.transform.localScale, newPromptScale,8*Time.unscaledDeltaTime);
        else
            confirmPrompt.transform.localScale = newPromptScale;
    }

    /// <summary>
    /// Enters the skip phase, which hides the prompt and sends Confirm presses to the skip counter
    /// until Reveal is called.
    /// </summary>
    public void Activate()
    {
        gameObject.SetActive(true);
        skipActive = true;
    }
    public void Reveal()
    {
        skipActive = false;
    }
    public void Finish()
    {
        anim.SetTrigger("back");
        finished = true;
        panelVisible = false;
    }
    public void ShowPanel()
    {
        anim.SetTrigger("play");
        panelVisible = true;
        panelSeen = true;
        if (bubble != null)
            bubble.gameObject.SetActive(false);
    }
    void UpdateControllerType()
    {
        InputPrompt prompt = confirmPrompt.GetComponent<InputPrompt>();
        if (data != null)
        {
            prompt.data = data;
        }
    }
    /// <summary>
    /// Also records the medal name on the assigned player data.
    /// </summary>
    public void SetMedal(Medal m)
    {
        medal = m;
        medalText.text = LocalizedText.GetText(m.medalLocalizedIndex);
        medalIcon.sprite = m.sprite;
        if(data)
        {
            data.medal = m.medalName;
        }
    }
    public void SetMedal(string s)
    {
        // A null result leaves the current medal unchanged.
        Medal m = EndgameManager.instance.GetMedalByName(s);
        if(m != null)
        {
            SetMedal(m);
        }
    }
    public Medal GetMedal()
    {
        return medal;
    }
    public string medalName
    {
        get
        {
            if(medal != null)
            {
                return medal.medalName;
            }
            else
            {
                // Returned when no medal has been set.
                return "I_AM_ERROR";
            }
        }
    }
    public bool PanelVisible()
    {
        return panelVisible;
    }
    public bool seen
    {
        get
        {
            return panelSeen;
        }
    }
}
