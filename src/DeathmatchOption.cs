/*
 * Toggles Deathmatch as the game mode from one button and keeps the replaced mode in the static
 * prevMode, so a second toggle restores it. ActivateButtons switches between a classic look and a
 * deathmatch look: it shows one of two object sets, swaps the two colours on the box, icon and
 * panel, and changes the icon sprite. UpdateColor rebuilds that look whenever ModManager's
 * deathmatch state changes from elsewhere, and the displayed name and description follow the same
 * state.
 */
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;

public class DeathmatchOption : GameModeOption
{

    public Image box;
    public Image icon;
    public Image panel;

    public Sprite blitzIcon;
    public Sprite classicIcon;

    public static ModManager.GameMode prevMode;

    public GameObject[] classicObjects;
    public GameObject[] deathmatchObjects;

    bool deathmatch;

    public int blitzNameIndex;
    public int blitzDescIndex;
    public int classicNameIndex;
    public int classicDescIndex;

    bool activated;

    public override void Start()
    {

        base.Start();

        // If Deathmatch is already current at start, there is no earlier mode to return to, so
        // Headhunter becomes the mode restored on toggling off.
        if (ModManager.GetCurrentMode() == ModManager.GameMode.Deathmatch)
        {

            prevMode = ModManager.GameMode.Headhunter;

            ActivateButtons(false);

        }
        else
        {

            prevMode = ModManager.GetCurrentMode();

            ActivateButtons(true);

        }

    }
    
    public override void Activate()
    {

        ToggleDeathmatch();
        Click();
        
    }

    /// <summary>
    /// Overridden with an empty body, so the base version does not run for this option.
    /// </summary>
    protected override void UpdateSelectedOnline()
    {

    }

    protected override void UpdateColor()
    {

        // Acts only when the cached flag differs from ModManager, so the visuals are rebuilt once
        // per change rather than on every call.
        if (ModManager.DeathmatchActive() != deathmatch)
        {

            deathmatch = ModManager.DeathmatchActive();

            ActivateButtons(!deathmatch);

        }

    }

    void ToggleDeathmatch()
    {

        ModManager.GameMode currentMode = ModManager.GetCurrentMode();

        // For example, from Survivor a toggle stores Survivor and switches to Deathmatch, and the
        // next toggle sets Survivor back.
        if (currentMode == ModManager.GameMode.Deathmatch)
        {

            ModManager.SetGameMode(prevMode);

            ActivateButtons(true);

            RuntimeManager.PlayOneShot("event:/UI_Toggle ON");
            RuntimeManager.PlayOneShot("event:/DeathMatch_Toggle_Off");

            deathmatch = false;

        }
        else
        {

            prevMode = currentMode;

            ModManager.SetGameMode(ModManager.GameMode.Deathmatch);

            ActivateButtons(false);

            RuntimeManager.PlayOneShot("event:/UI_Toggle ON");
            RuntimeManager.PlayOneShot("event:/DeathMatch_Toggle_On");

            deathmatch = true;

        }

        // Both directions reset the round length to its default afterward.
        GameManager.instance.SetRoundLengthDefault();

    }

    public override void Click()
    {

        // Each click negates the y of the stored initScale, so its sign alternates from one click
        // to the next. The object is also set to 180 degrees about z and scaled to 1.3 times that
        // value.
        transform.eulerAngles = new Vector3(0, 0, 180);
        initScale = new Vector3(initScale.x, -initScale.y, initScale.z);
        transform.localScale = initScale * 1.3f;

    }

    public override string GetMutatorName()
    {

        // Chooses between two localized entries by ModManager's deathmatch state, not by the
        // cached flag.
        if (ModManager.DeathmatchActive())
        {

            return LocalizedText.GetTextLower(364);

        }

        return LocalizedText.GetTextLower(366);

    }

    public override string GetMutatorDescription()
    {

        if (ModManager.DeathmatchActive())
        {

            return LocalizedText.GetTextLower(365);

        }

        return LocalizedText.GetTextLower(367);

    }

    /// <summary>
    /// Passing true shows classicObjects and hides deathmatchObjects, and false does the reverse.
    /// The two colour members trade places between the box and panel on one side and the icon on
    /// the other.
    /// </summary>
    void ActivateButtons(bool classic)
    {

        foreach (GameObject obj in classicObjects)
        {

            obj.SetActive(classic);

        }

        foreach (GameObject obj in deathmatchObjects)
        {

            obj.SetActive(!classic);

        }

        if (!classic)
        {

            box.color = SelectedColor;
            icon.color = selectedColor;
            panel.color = SelectedColor;

            icon.sprite = blitzIcon;

        }
        else
        {

            box.color = selectedColor;
            icon.color = SelectedColor;
            panel.color = selectedColor;

            icon.sprite = classicIcon;

        }

    }

}
