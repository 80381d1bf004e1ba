/*
 * Entry holding a row of sub-options that, while itself selected, cycles among them with
 * horizontal input and activates the chosen one on Confirm. The first sub-option is activated at
 * Start. Its Update replaces the base one entirely, so MenuOption's colour, lock and scale
 * animation never run for it.
 */
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;

public class MultiOption : MenuOption
{
    public MenuOption[] options;
    int selection;

    void Start()
    {
        options[0].Activate();
    }

    protected override void Update()
    {
        if (selected)
        {
            HandleInput();
        }
    }

    protected virtual void HandleInput()
    {
        // Input is ignored while InputPoller is polling, but Select still refreshes the highlight
        // every selected frame.
        if (!InputPoller.Polling())
        {
            if (UIControls.instance.controls.GetButtonDown("UIHorizontal"))
            {
                selection++;
                if (selection >= options.Length)
                {
                    selection = 0;
                }
                if (options.Length > 0)
                {
                    // A single inactive neighbour is stepped over: moving right from index 0 with
                    // index 1 inactive gives 2.
                    if (!options[selection].gameObject.activeSelf)
                    {
                        selection++;
                        if (selection >= options.Length)
                        {
                            selection = 0;
                        }
                    }
                }
                RuntimeManager.PlayOneShot("event:/UI_Nav");
            }
            else if (UIControls.instance.controls.GetNegativeButtonDown("UIHorizontal"))
            {
                selection--;
                if (selection < 0)
                {
                    selection = options.Length - 1;
                }
                if (options.Length > 0)
                {
                    if (!options[selection].gameObject.activeSelf)
                    {
                        selection--;
                        if (selection < 0)
                        {
                            selection = options.Length - 1;
                        }
                    }
                }
                RuntimeManager.PlayOneShot("event:/UI_Nav");
            }
            else if (UIControls.instance.controls.GetButtonDown("Confirm"))
            {
                if (ActivateSelected())
                {
                    FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Soft_Confirm");
                }
            }
        }
        Select(selection);
    }

    /// <summary>
    /// Marks the given index as selected and clears all others.
    /// </summary>
    protected void Select(int selected)
    {
        for (int i = 0; i < options.Length; i++)
        {
            MenuOption option = options[i].GetComponent<MenuOption>();
            if (i == selected)
            {
                option.selected = true;
            }
            else
            {
                option.selected = false;
            }
        }
    }

    /// <summary>
    /// Returns false only when there are no options, so the confirm sound plays even when
    /// ActivateRespectLock does nothing because the option is locked.
    /// </summary>
    protected bool ActivateSelected()
    {
        if (options.Length > 0)
        {
            MenuOption option = options[selection].GetComponent<MenuOption>();
            option.ActivateRespectLock();
            return true;
        }
        return false;
    }
}
