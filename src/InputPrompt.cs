/*
 * Picks the glyph a UI prompt shows for one action. Each frame, Update applies any animator
 * override to currentPrompt and then calls UpdatePrompt. For adaptive prompts, that resolves the
 * controller type from the player's data or from PromptManager and redraws the prompt. It shows
 * either a sprite from the set for that type or, for keyboard actions with no sprite, the key name
 * in a short or long text box. Initialize must build promptSets before UpdateImg indexes it, and
 * Awake does this.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class InputPrompt : MonoBehaviour {
    public enum Prompt { TopButton, RightButton, BottomButton, LeftButton, LeftStick, RightStick, Start, LeftTrigger, RightTrigger, LeftStickLeft, LeftStickRight, Options, LeftBumper, RightBumper};
    public enum ControllerType { Xbox, Playstation, Keyboard, Steam, Keyboard2, None, Switch };
    [HideInInspector]
    public bool keyboard = false;
    public bool keyboard2Allowed = true;

    public bool adaptive;
    public bool keyboardAllowed;
    public Image controllerImg;
    public GameObject keyboardShort;
    public GameObject keyboardLong;
    public TextMeshProUGUI keyboardTextShort;
    public TextMeshProUGUI keyboardTextLong;
    public Text controlStickText;

    public Sprite[] XboxPrompts;
    public Sprite[] PlaystationPrompts;
    public Sprite[] KeyboardPrompts;
    public Sprite[] SteamPrompts;

    /// <summary>
    /// Indexed by (int)ControllerType, so the order of adds in Initialize must match the enum: Xbox
    /// 0, Playstation 1, Keyboard 2, Steam 3.
    /// </summary>
    private List<Sprite[]> promptSets;

    /// <summary>
    /// A negative value means off. An animator can write 0 or more, which is rounded to a Prompt,
    /// so for example 2.4 gives BottomButton.
    /// </summary>
    public float currentPromptAnimatorOverride = -1f;
    public Prompt currentPrompt;
    public ControllerType currentController;

    public PlayerData data;

    public string[] KeyboardKey;
    public string[] KeyboardKey2;

    public bool dropInPrompt = false;

    void Awake()
    {
        Initialize();
    }

    void Start()
    {
        keyboardTextShort.fontStyle = FontStyles.UpperCase;
        keyboardTextLong.fontStyle = FontStyles.UpperCase;
        keyboardTextLong.enableAutoSizing = true;

        currentPromptAnimatorOverride = -1f;
    }

    void Update()
    {
        if (currentPromptAnimatorOverride >= 0f)
        {
            currentPrompt = (Prompt)Mathf.RoundToInt(currentPromptAnimatorOverride);
        }
        UpdatePrompt();
    }

    /// <summary>
    /// Non-adaptive prompts keep whatever controller and image were set from outside, and only the
    /// stick text is refreshed.
    /// </summary>
    public void UpdatePrompt()
    {
        if (adaptive)
        {
            UpdateControllerType();
            UpdateImg();
        }
        UpdateControlStick();
    }

    public void UpdateControllerType()
    {
        if (PromptManager.instance == null)
        {
            currentController = ControllerType.Keyboard;
            return;
        }

        // Without an owning player, drop-in prompts follow the current type and other prompts
        // follow the active one. With a player, either the keyboard flag or the parsed controller
        // name decides, and a player whose GetController returns null keeps the last type.
        if (!data || data.controller == null)
        {
            if (!dropInPrompt)
            {
                currentController = PromptManager.instance.GetActiveType();
            } else
            {
                currentController = PromptManager.instance.GetCurrentType();
            }
        }
        else
        {
            if (data.IsKeyboard())
            {
                currentController = ControllerType.Keyboard;
           
            } else if (data.GetController() != null)
            {
                currentController = PromptManager.ParseController(data.GetController().name);
            }
        }

        // Order matters here: a disallowed keyboard becomes Xbox first, so Keyboard2 is folded
        // into Keyboard only when keyboards are allowed.
        if (currentController == ControllerType.Keyboard || currentController == ControllerType.Keyboard2)
        {
            if (!keyboardAllowed)
            {
                currentController = ControllerType.Xbox;
            }
        }

        if (currentController == ControllerType.Keyboard2 && !keyboard2Allowed)
        {
            currentController = ControllerType.Keyboard;
        }

        // An unowned drop-in prompt shows what a new player could join with. It avoids the
        // keyboard once the keyboard is full, and it shows the keyboard once every joystick is
        // taken, even if keyboardAllowed is false.
        if (dropInPrompt && !data)
        {
            if (GameManager.instance.KeyboardFull())
            {
                if (currentController == ControllerType.Keyboard)
                {
                    currentController = PromptManager.DEFAULTTYPE;
                }
            }
            else if (PromptManager.AllJoysticksInUse())
            {
                currentController = ControllerType.Keyboard;
            }
        }
    }

    public void UpdateImg()
    {
        // Stays empty when KeyboardKey has no entry for this prompt, which makes a keyboard prompt
        // with no sprite show a blank short box.
        string keyString = string.Empty;

        if (KeyboardKey.Length > (int)currentPrompt)
        {
            if (currentController == ControllerType.Keyboard2 && KeyboardKey2.Length > (int)currentPrompt)
            {
                keyString = KeyboardKey2[(int)currentPrompt];
            }
            else
            {
                keyString = KeyboardKey[(int)currentPrompt];
            }

            if (!data || (data && data.IsKeyboard()))
            {
                // When controller 0 is in use, both the unowned drop-in prompt and the player on
                // controller id 1 prefer the second key set. They fall back to the first set when
                // the second set's entry is empty.
                if (GameManager.instance && GameManager.instance.ControllerInUse(0) && ((!data && dropInPrompt) || (data && data.controller.id == 1)))
                {
                    if (KeyboardKey2.Length > (int)currentPrompt && KeyboardKey2[(int)currentPrompt] != null && KeyboardKey2[(int)currentPrompt] != string.Empty)
                    {
                        keyString = KeyboardKey2[(int)currentPrompt];
                    }
                    else
                    {
                        keyString = KeyboardKey[(int)currentPrompt];
                    }
                }
                else
                {


                    if (currentController == ControllerType.Keyboard2 && KeyboardKey2.Length > (int)currentPrompt)
                    {
                        keyString = KeyboardKey2[(int)currentPrompt];
                    }
                    else
                    {
                        keyString = KeyboardKey[(int)currentPrompt];
                    }
                }
            }
        }

        if (currentController == ControllerType.Keyboard || currentController == ControllerType.Keyboard2)
        {
            if (KeyboardPrompts.Length > (int)currentPrompt && KeyboardPrompts[(int)currentPrompt] != null)
            {
                controllerImg.enabled = true;
                keyboardShort.SetActive(false);
                keyboardLong.SetActive(false);

                // Keyboard2 is outside the four sprite sets, so both keyboard types use the
                // keyboard set.
                controllerImg.sprite = KeyboardPrompts[(int)currentPrompt];
            }
            else
            {
                controllerImg.enabled = false;
                // Up to three characters fit the short box, such as "E" or "Tab", while "Space"
                // goes to the long one, which AdaptivePanel watches through LongButtonVisible.
                keyboardShort.SetActive(keyString.Length <= 3);
                keyboardLong.SetActive(!keyboardShort.activeInHierarchy);
                keyboardTextShort.text = keyString;
                keyboardTextLong.text = keyString;
            }
        } else
        {

            controllerImg.enabled = true;
            keyboardShort.SetActive(false);
            keyboardLong.SetActive(false);

            // Non-keyboard types use their own set, looked up first by controller index and then
            // by prompt index.
            controllerImg.sprite = promptSets[(int)currentController][(int)currentPrompt];
        }
    }

    public void UpdateControlStick()
    {
        // Sticks and triggers show the overlay text cleared to empty, and every other prompt hides
        // it.
        if (currentPrompt == Prompt.LeftStick)
        {
            controlStickText.gameObject.SetActive(true);
            controlStickText.text = string.Empty;
        }
        else if (currentPrompt == Prompt.RightStick)
        {
            controlStickText.gameObject.SetActive(true);
            controlStickText.text = string.Empty;
        }
        else if (currentPrompt == Prompt.LeftTrigger)
        {
            controlStickText.gameObject.SetActive(true);
            controlStickText.text = string.Empty;
        }
        else if (currentPrompt == Prompt.RightTrigger)
        {
            controlStickText.gameObject.SetActive(true);
            controlStickText.text = string.Empty;
        }
        else
        {
            controlStickText.gameObject.SetActive(false);
        }
    }


    public void SetPrompt(Prompt p)
    {
        currentPrompt = p;
    }

    public void SetControllerType(ControllerType c)
    {
        currentController = c;
    }

    public void Initialize()
    {
        promptSets = new List<Sprite[]>();
        promptSets.Add(XboxPrompts);
        promptSets.Add(PlaystationPrompts);
        promptSets.Add(KeyboardPrompts);
        promptSets.Add(SteamPrompts);
    }

    public bool LongButtonVisible()
    {
        return keyboardLong.activeInHierarchy;
    }

    public void Particle()
    {
        ParticleManager.instance.SpawnBlorp(transform.position);
    }
}
