/*
 * Animates an experience bar when the menu loads with experience waiting in GameManager.queuedExp,
 * slides the panel between hidden, experience and level-up positions, and shows the reward for a
 * new level. DetermineExp splits the queued amount at the next level boundary, writes the part
 * that fits to SaveData and leaves the rest queued. SequenceCoroutine then fills the bar and, on a
 * level-up, plays the reward animation and waits. Confirm in HandleInput ends that wait and runs
 * DetermineExp again for any remainder. The integer state, set by the coroutine and read by
 * Update, picks the panel's target position.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ExpMenu : MonoBehaviour
{
    public TextMeshProUGUI currentLevel;
    public TextMeshProUGUI nextLevel;
    public TextMeshProUGUI levelUpText;
    public TextMeshProUGUI newLevelText;
    public Image barFill;

    public Vector3 hiddenPos, expPos, levelupPos;

    /// <summary>
    /// 0 is hidden, 1 is showing the bar and 2 is showing a level-up reward; Update and HandleInput
    /// branch on it.
    /// </summary>
    private int state;
    private Animator anim;
    /// <summary>
    /// The labels show the saved level and the one after it, for example 4 and 5 at level 4.
    /// </summary>
    private void SetText()
    {
        var x = SaveData.current.GetCurrentLevel();
        currentLevel.text = string.Empty + x;
        nextLevel.text = string.Empty + (x + 1);
    }
    /// <summary>
    /// Runs in Awake, so the bar values and the coroutine are set up before Start; Start then
    /// zeroes the fill, and the coroutine re-applies initPercent when the panel comes on screen.
    /// </summary>
    private void Awake()
    {
        levelDisplay.SetText();

        DetermineExp();
    }
    private void DetermineExp()
    {
        if (GameManager.queuedExp > 0)
        {
            // Runs only while a next level exists in rewards, so rewards.Length acts as the level
            // cap.
            if (SaveData.current.GetCurrentLevel() + 1 < rewards.Length)
            {
                SetText();
                queuedExp = GameManager.queuedExp;
                earnedExp = 0;
                var currentExp = SaveData.current.GetCurrentExp();
                var requirement = SaveData.current.GetExpFromCurrentLevelToNextLevel(SaveData.current.GetCurrentLevel());
                // Both are fractions of the current level's requirement; the final one is capped
                // at 1, so experience beyond the boundary never overfills the bar.
                initPercent = 1f * currentExp / requirement;
                finalPercent = 1f * Mathf.Min(currentExp + queuedExp, requirement) / requirement;
                LevellingUp = false;
                // Example: 80 of 100 with 50 queued gives init 0.8, final 1, earned 20, and 30
                // left queued for the next pass.
                if (currentExp + queuedExp >= requirement)
                {
                    LevellingUp = true;
                    earnedExp = queuedExp;
                    queuedExp = currentExp + queuedExp - requirement;
                    earnedExp -= queuedExp;
                }
                else
                {
                    earnedExp = queuedExp;
                    queuedExp = 0;
                }
                // The remainder stays in GameManager, so the next DetermineExp call from the
                // Confirm handler picks it up.
                GameManager.queuedExp = queuedExp;
                // set wheel to current progress
                barFill.fillAmount = initPercent;
                SaveData.ChangeValue("exp", earnedExp);
                if (LevellingUp)
                {
                    var eventName = "LevelUp";
                    var parameters = new Dictionary<string, object> {
                        { "level", SaveData.current.GetCurrentLevel() }
                    };
                    GameManager.AnalyticsEvent(eventName, parameters);
                }
                StartExpSequence();
            }
            // Achievements are checked at the level cap, where no bar is shown, or after a
            // level-up.
            if (SaveData.current.GetCurrentLevel() + 1 >= rewards.Length || LevellingUp)
            {
                Debug.Log("CHECKING LEVEL UP ACHIEVEMENTS");
                AchievementManager.instance.levelupAchievementChecks(SaveData.current.GetCurrentLevel());
            }
        }
    }

    void Start()
    {
        skipButton.SetActive(false);
        anim = GetComponent<Animator>();
        transform.localPosition = hiddenPos;
        barFill.fillAmount = 0f;
    }

    public float fillSpeed = 1f;

    // main update loop, mostly for moving this whole thing on and off screen
    private void Update()
    {
        // Each branch moves a fraction of the remaining distance every frame using unscaled time,
        // so the panel eases in and still moves while timeScale is zero.
        if (state == 0) transform.localPosition = Vector3.Lerp(transform.localPosition, hiddenPos, Time.unscaledDeltaTime * 10f);
        else if (state == 1) transform.localPosition = Vector3.Lerp(transform.localPosition, expPos, Time.unscaledDeltaTime * 10f);
        else if (state == 2)
        {
            transform.localPosition = Vector3.Lerp(transform.localPosition, levelupPos, Time.unscaledDeltaTime * 10f);
            // Keeps the confetti at the camera's height while the panel slides.
            confettiParent.transform.position = new Vector3(transform.position.x, CameraController.GetCamera().transform.position.y, transform.position.z);
        }
        HandleInput();
    }
    private void HandleInput()
    {
        if (state == 2)
        {
            // Fade clears active in its LateUpdate, so setting it every frame keeps the overlay up
            // only during state 2.
            fade.active = true;
            // Confirm is ignored until the reward has been shown; then it ends the waiting
            // coroutine, hides the panel and processes any queued remainder.
            if (rewarded)
            {
                if (UIControls.instance.controls.GetButtonDown("Confirm"))
                {
                    StopAllCoroutines();
                    rewarded = false;
                    state = 0;
                    anim.SetTrigger("idle");
                    secondLoop = true;
                    LevellingUp = false;
                    confetti1.Stop();
                    confetti2.Stop();
                    DetermineExp();
                }
            }
        }
    }

    // activates sequence, can be called twice if we level up
    public void StartExpSequence() { StartCoroutine(SequenceCoroutine()); }
    IEnumerator SequenceCoroutine()
    {
        int levelLimit = rewards.Length;
        yield return new WaitForSecondsRealtime(1.5f);
        state = 1;
        secondLoop = true;
        barFill.fillAmount = initPercent;
        yield return new WaitForSecondsRealtime(0.5f);
        FMODUnity.RuntimeManager.PlayOneShot("event:/EXP_Gain");
        float t = 0f;
        // t advances by fillSpeed per real second, so a fillSpeed of 1 takes one second; the
        // assignment after the loop snaps to the exact end value.
        while (t < 1)
        {
            barFill.fillAmount = Mathf.Lerp(initPercent, finalPercent, t);
            t += Time.unscaledDeltaTime * fillSpeed;
            yield return null;
        }
        barFill.fillAmount = finalPercent;
        if (LevellingUp)
        {
            FMODUnity.RuntimeManager.PlayOneShot("event:/Level_Up");
            levelUpText.text = LocalizedText.GetText(206);
            levelDisplay.SetText();
            nextLevel.color = blackColor;
        }
        yield return new WaitForSecondsRealtime(1f);
        int newLevel = SaveData.current.GetCurrentLevel();
        // On a level-up the reward is shown and the panel stays in state 2; otherwise it hides
        // after a further second.
        if (LevellingUp && newLevel < levelLimit)
        {
            newLevelText.text = string.Empty + newLevel;
            state = 2;
            yield return new WaitForSecondsRealtime(0.5f);
            anim.SetTrigger(levelUp);
            confetti1.Play();
            confetti2.Play();
            // At the last level there is no next level to show, for example after reaching level 9
            // with 10 rewards.
            if (newLevel + 1 == levelLimit)
            {
                nextLevel.enabled = false;
            }
            nextLevel.color = greyColor;
            SetText();
            yield return new WaitForSecondsRealtime(1.5f);
            barFill.fillAmount = 0f;
            anim.SetTrigger(flip);
            // Rewards are indexed by level, and the newLevel < levelLimit check above keeps the
            // index in range.
            SetReward(rewards[newLevel].rewardImage, rewards[newLevel].type);
            yield return new WaitForSecondsRealtime(1f);
            rewarded = true;
            skipButton.SetActive(true);
            // Holds the coroutine open until Confirm calls StopAllCoroutines.
            while (true)
            {
                yield return null;
            }
        }
        yield return new WaitForSecondsRealtime(1f);

        state = 0;
    }
    void SetReward(Sprite sprite, Reward.RewardType type)
    {
        switch (type)
        {
            case Reward.RewardType.Map: levelUpText.text = LocalizedText.GetText(240); break;
            case Reward.RewardType.Target: levelUpText.text = LocalizedText.GetText(239); break;
            case Reward.RewardType.Zone:
                {
                    levelUpText.text = LocalizedText.GetText(237);
                    int currentLevel = SaveData.current.GetCurrentLevel();
                    // automatically switch zones
                    for (int i = 1; i < 4; i++)
                    {
                        // Playlists 1 to 3 are checked, and the one unlocked at exactly the
                        // current level becomes the selection.
                        int levelUnlocked = GameManager.instance.playlists[i].unlockedAtLevel;
                        if (currentLevel == levelUnlocked)
                        {
                            MapSelector.savedSelection = i;
                            MapSelector.instance.SetSelection();
                        }
                    }
                    MainMenuManager.DoTheSlowDoor = true; // admittedly this is pretty ugly
                    break;
                }
            case Reward.RewardType.Mod: levelUpText.text = LocalizedText.GetText(238); break;
            case Reward.RewardType.Santi: levelUpText.text = LocalizedText.GetText(236); break;
            case Reward.RewardType.Chips: levelUpText.text = "CHIPS UNLOCKED"; break;
        }
        // Map, Target and Zone share the map panel; each other listed type has its own panel.
        santiReward.SetActive(type == Reward.RewardType.Santi);
        modReward.SetActive(type == Reward.RewardType.Mod);
        mapReward.SetActive(type == Reward.RewardType.Map || type == Reward.RewardType.Target || type == Reward.RewardType.Zone);
        chipsReward.SetActive(type == Reward.RewardType.Chips);
        // A null sprite leaves the previous image in place; the Santi and Chips panels take no
        // sprite here.
        if (sprite != null)
        {
            if (type == Reward.RewardType.Map || type == Reward.RewardType.Target || type == Reward.RewardType.Zone)
            {
                mapImage.sprite = sprite;
            }
            else if (type == Reward.RewardType.Mod)
            {
                modImage.sprite = sprite;
            }

        }
    }

    private const string levelUp = "levelUp";
    private const string flip = "flip";
    public Image mapImage, modImage;
    public GameObject mapReward, santiReward, modReward, chipsReward;
    public Reward[] rewards;

    public GameObject skipButton;

    public Color greyColor, blackColor;
    private bool canInput, secondLoop;
    private int queuedExp, earnedExp;
    /// <summary>
    /// Static, so the value is shared by all instances; it is reset before each pass and on
    /// Confirm.
    /// </summary>
    public static bool LevellingUp;
    public Fade fade;
    private float initPercent, finalPercent;

    private bool rewarded;

    public Transform confettiParent;
    public ParticleSystem confetti1, confetti2;
    public DisplayLevelNum levelDisplay;
}
