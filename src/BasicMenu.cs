/*
 * Provides the shared behaviour of the menu screens. A menu counts as active when
 * MainMenuManager.currentScreen equals its activeScreen, so menus are switched by changing the
 * current screen rather than by being toggled directly. Each frame, while active and not held back
 * by an error panel, a level-up, a scene load or another listed menu, Update reads input, moves
 * the selection and eases a pointer toward the selected option. Subclasses change this by
 * overriding HandleInput, ActivateSelected, BackOut, UpdateActive and UpdateVisuals. The static
 * optionsDirty flag is shared by every instance and is raised when an options menu activates an
 * entry.
 */
using FMODUnity;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;

public class BasicMenu : Photon.PunBehaviour
{
    /// <summary>
    /// Index into options. ChangeSelection wraps it so it stays within 0 to options.Length - 1
    /// whenever options is not empty.
    /// </summary>
    protected int selection;
    public MenuOption[] options;
    [HideInInspector]
    public bool active;
    public GameObject pointer;
    public bool localPointer;

    public bool contextAction;

    public MainMenuManager.Screens activeScreen;
    public MainMenuManager.Screens previousScreen;
    public MainMenuManager.Screens contextScreen;

    public enum dir { Vertical, Horizontal };
    public dir Orientation;

    protected RectTransform rt;
    /// <summary>
    /// Name of the input axis read by HandleInput for forward and back presses. Start sets it from
    /// Orientation, so it is null until Start has run.
    /// </summary>
    protected string axis;
    public bool fadeBkg;
    public bool hideOnDisable;
    public Vector2 disabledPos;
    public Vector2 enabledPos;

    public Fade fade;

    /// <summary>
    /// Worked out at the end of Update, so a menu in blockableMenus that becomes active holds this
    /// menu back from the next frame on.
    /// </summary>
    bool blocked;
    public List<BasicMenu> blockableMenus;

    public bool isOptions;
    /// <summary>
    /// Static, so one flag covers all menus. It is set here and cleared elsewhere.
    /// </summary>
    public static bool optionsDirty;

    /// <summary>
    /// Sets up rt, axis and fade, which Update and UpdateVisuals rely on. Subclasses that override
    /// Start must call base.Start first.
    /// </summary>
    public virtual void Start()
    {
        rt = GetComponent<RectTransform>();

        axis = Orientation == dir.Vertical ? "UIVertical" : "UIHorizontal";

        fade = FindObjectOfType<Fade>();
    }

    public virtual void Update()
    {
        if (active && !GUIManager.errorActive && !blocked && !ExpMenu.LevellingUp && !SceneLoader.loading)
        {
            HandleInput();
            // UpdatePointer indexes options[selection], so it is skipped when there are no
            // options.
            if (options.Length > 0)
                UpdatePointer();
        }

        UpdateActive();
        UpdateVisuals();

        blocked = false;
        foreach(BasicMenu menu in blockableMenus)
        {
            if(menu != null && menu.active)
            {
                blocked = true;
            }
        }
    }

    /// <summary>
    /// Moves the pointer only along the menu's axis and leaves the other coordinate as it is. The
    /// factor is 12 * unscaled delta; at 60 fps that is 0.2, so each frame covers 20% of the
    /// remaining gap, and the movement keeps going while the game is paused.
    /// </summary>
    protected void UpdatePointer()
    {
        if(localPointer)
        {
            if (Orientation == dir.Vertical)
                pointer.transform.localPosition = new Vector2(pointer.transform.localPosition.x, Mathf.Lerp(pointer.transform.localPosition.y, options[selection].transform.localPosition.y, 12 * Time.unscaledDeltaTime));
            else
                pointer.transform.localPosition = new Vector2(Mathf.Lerp(pointer.transform.localPosition.x, options[selection].transform.localPosition.x, 12 * Time.unscaledDeltaTime), pointer.transform.localPosition.y);

        }
        else
        {
            if (Orientation == dir.Vertical)
                pointer.transform.position = new Vector2(pointer.transform.position.x, Mathf.Lerp(pointer.transform.position.y, options[selection].transform.position.y, 12 * Time.unscaledDeltaTime));
            else
                pointer.transform.position = new Vector2(Mathf.Lerp(pointer.transform.position.x, options[selection].transform.position.x, 12 * Time.unscaledDeltaTime), pointer.transform.position.y);

        }
        // Hides the pointer when no option is active in the hierarchy.
        pointer.SetActive(ContainsActiveOptions());
    }

    /// <summary>
    /// Steps the selection, wraps it at both ends, then keeps stepping the same way past options
    /// whose objects are inactive. For example, with 4 options, selection 3 and amount +1, the
    /// value becomes 4 and wraps to 0. If option 0 is inactive, it moves on to 1.
    /// </summary>
    protected virtual void ChangeSelection(int amount)
    {
        selection += amount;


        if (selection >= options.Length)
            selection = 0;
        else if (selection < 0)
            selection = options.Length - 1;

        // The skip loop only runs when at least one option is active in the hierarchy.
        if(ContainsActiveOptions())
        while(options.Length > 0 && !options[selection].gameObject.activeSelf)
        {
            if (amount > 0)
                selection++;
            else
                selection--;
            if (selection >= options.Length)
                selection = 0;
            else if (selection < 0)
                selection = options.Length - 1;

        }

 
        // The navigation sound plays on every call, even when the selection ends up where it
        // started.
        RuntimeManager.PlayOneShot("event:/UI_Nav");
    }

    /// <summary>
    /// Nothing is handled while the screen calibration object is showing. Cancel is checked on its
    /// own, so it can fire in the same frame as a navigation or confirm press. The rest form one
    /// else-if chain, so at most one of those acts per frame.
    /// </summary>
    protected virtual void HandleInput()
    {
        if (ScreenCalibration.instance && ScreenCalibration.instance.gameObject.activeInHierarchy)
        {
            return;
        }

        if(!InputPoller.Polling() && UIControls.instance.controls.GetButtonDown("Cancel"))
        {
            BackOut();
        }

        // This unbraced if covers the whole else-if chain below, so navigation, Confirm and
        // ContextAction1 are all ignored while InputPoller is polling.
        if(!InputPoller.Polling())
        if(UIControls.instance.controls.GetButtonDown(axis))
        {
            ChangeSelection(1);
        }
        else if(UIControls.instance.controls.GetNegativeButtonDown(axis))
        {
            ChangeSelection(-1);
        }
        else if(UIControls.instance.controls.GetButtonDown("Confirm"))
        {

                // The confirm sound plays only when ActivateSelected reports that an option was
                // activated.
                if (ActivateSelected())
                    RuntimeManager.PlayOneShot("event:/UI_Soft_Confirm");
        }
        else if(UIControls.instance.controls.GetButtonDown("ContextAction1"))
        {

            if(contextAction)
            {
                RuntimeManager.PlayOneShot("event:/UI_Soft_Confirm");
                ContextAction();
            }
        }
        // Runs every frame, so each option's selected flag follows selection even when a subclass
        // or other code changes it.
        Select(selection);
    }

    /// <summary>
    /// Marks the option at the given index as selected and clears every other one. An index outside
    /// the array clears them all.
    /// </summary>
    protected void Select(int selected)
    {
        for(int x = 0; x < options.Length; x++)
        {
            MenuOption o = options[x].GetComponent<MenuOption>();
            if(x == selected)
            {
                o.selected = true;
            }
            else
            {
                o.selected = false;
            }
        }
    }

    /// <summary>
    /// Null entries are skipped. An empty array returns false.
    /// </summary>
    public bool ContainsActiveOptions()
    {
        foreach(MenuOption option in options)
        {
            if (option != null && option.gameObject.activeInHierarchy)
                return true;
        }
        return false;
    }

    protected virtual void ContextAction()
    {
        if(contextAction)
        {
            MainMenuManager.instance.GoToScreen(contextScreen);
        }
    }

    /// <summary>
    /// Does nothing when previousScreen equals activeScreen or when there is no LobbyManager
    /// instance.
    /// </summary>
    public virtual void BackOut()
    {
        if(previousScreen != activeScreen && LobbyManager.instance != null)
            MainMenuManager.instance.GoToScreen(previousScreen);
    }

    /// <summary>
    /// Returns false only when there are no options. Otherwise it returns true, whatever
    /// ActivateRespectLock does with a locked option.
    /// </summary>
    protected virtual bool ActivateSelected()
    {
        if (options.Length > 0)
        {
            MenuOption o = options[selection].GetComponent<MenuOption>();

            o.ActivateRespectLock();

            if(isOptions)
            {
                Debug.Log("Options dirtied.");
                optionsDirty = true;
            }


            return true;
        }

        return false;
    }

    public virtual void UpdateActive()
    {
        active = MainMenuManager.currentScreen == activeScreen;
    }

    /// <summary>
    /// Only ever sets fade.active to true and never clears it here.
    /// </summary>
    protected virtual void UpdateVisuals()
    {
        if (active && fadeBkg)
            fade.active = true;

        if(hideOnDisable)
        {
            Vector2 desiredPos = active == true ? enabledPos : disabledPos;
            // Slides the panel toward enabledPos or disabledPos, covering 8 * unscaled delta of
            // the gap each frame.
            rt.anchoredPosition = Vector3.Lerp(rt.anchoredPosition, desiredPos, 8f * Time.unscaledDeltaTime);
        }
    }

    /// <summary>
    /// Returns null when the menu has no options.
    /// </summary>
    public MenuOption GetSelected()
    {
        if(options.Length > 0)
        {
            return options[selection];
        }
        return null;
    }
}
