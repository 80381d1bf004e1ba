/*
 * Title menu built on BasicMenu. It sets the camouflage palette to match the highlighted entry,
 * slides toward target and sizes the pointer to the highlighted option's width. On activation it
 * waits a quarter second and moves the chosen entry sideways first. When the target-breaking
 * screen is current, it starts on the third entry with palette 8.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

public class StartMenu : BasicMenu
{
    public Vector3 target;

    public Camouflage camo;

    public Image pointerSprite;

    private RectTransform pointerRect;

    private Color c;

    /// <summary>
    /// Starts at -1, so the first Update sees a change in selection.
    /// </summary>
    private int oldSelection = -1;

    public float pointerSizeScale = 2f;

    public float pointerSizeOffset = 200f;

    public float pointerVerticalSize = 100f;

    public override void Start()
    {
        base.Start();
        pointerRect = pointer.GetComponent<RectTransform>();
        if (MainMenuManager.currentScreen != MainMenuManager.Screens.breakTheTargets)
        {
            selection = 0;
            c = camo.SetPalette(0);
        }
        else
        {
            selection = 2;
            camo.SetPalette(8);
            c = camo.palette[2].midColor;
        }
    }

    public new void Update()
    {
        base.Update();
        // The palette index follows the selection, except while the target-breaking screen is
        // current, where palette 8 from Start is kept.
        if (oldSelection != selection && MainMenuManager.currentScreen != MainMenuManager.Screens.breakTheTargets)
        {
            c = camo.SetPalette(selection);
        }
        oldSelection = selection;
        // Turns the menu's active flag off while a pop-up menu is open.
        if (PopUpMenu.instance != null && PopUpMenu.instance.active)
        {
            active = false;
        }
        rt.anchoredPosition = Vector3.Lerp(rt.anchoredPosition, target, 12f * Time.unscaledDeltaTime);
        // Pointer width is the option's width × pointerSizeScale + pointerSizeOffset; with the
        // defaults, a 150-wide option gives 150 × 2 + 200 = 500. The height stays at
        // pointerVerticalSize.
        pointerRect.sizeDelta = Vector2.Lerp(pointerRect.sizeDelta, new Vector2(options[selection].GetComponent<RectTransform>().sizeDelta.x * pointerSizeScale + pointerSizeOffset, pointerVerticalSize), 15f * Time.unscaledDeltaTime);
    }

    /// <summary>
    /// Returns false at once; the base activation runs later from DelayedActivation.
    /// </summary>
    protected override bool ActivateSelected()
    {
        StartCoroutine(DelayedActivation());
        return false;
    }

    private IEnumerator DelayedActivation()
    {
        // Moves the chosen option to local x = 50, keeping its y, plays the confirm sound, and
        // runs the base activation after 0.25 seconds.
        Transform obj = options[selection].transform;
        Vector3 localPosition = options[selection].transform.localPosition;
        float x = 50f;
        Vector3 localPosition2 = new Vector3(x, localPosition.y, 0f);
        obj.localPosition = localPosition2;
        RuntimeManager.PlayOneShot("event:/UI_Confirm");
        yield return new WaitForSeconds(0.25f);
        base.ActivateSelected();
    }
}
