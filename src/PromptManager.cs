/*
 * Tracks which controller families are connected and in use, so input prompts can show matching
 * glyphs and cycle through them when several apply. Start launches UpdateTypes, which every 0.15 s
 * rebuilds currentTypes from every Rewired player's controllers and activeTypes from the local
 * active players. Increment runs every cycleDelay seconds and advances the two indices that
 * GetCurrentType and GetActiveType read. Because the lists are replaced on their own schedule, the
 * getters clamp stale indices instead of trusting them. The static helpers map device names to
 * prompt types, check joystick ownership and look up keyboard bindings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using FMODUnity;

public class PromptManager : MonoBehaviour
{
    /// <summary>
    /// Reassigned every frame in Update, so it stays null until this component's first Update has
    /// run.
    /// </summary>
    public static PromptManager instance;
    public float cycleDelay;
    /// <summary>
    /// Index into currentTypes; activeTypeInt does the same for activeTypes. Increment wraps both
    /// back to 0.
    /// </summary>
    public int typeInt;
    public int activeTypeInt;
    public List<InputPrompt.ControllerType> currentTypes;
    public List<InputPrompt.ControllerType> activeTypes;

    /// <summary>
    /// Matched as lowercase substrings of a device name in ParseController. The PS4 keywords are
    /// tested before the Xbox ones, so a name containing both resolves to Playstation.
    /// </summary>
    public static string[] KEYWORDS_PS4 = { "playstation", "dualshock" };
    public static string KEYWORD_XBOX = "xbox";
    public static string KEYWORD_XINPUT = "xinput";

    public static string KEYWORD_KEYBOARD = "keyboard";
    public static string[] DEFAULT_KEYWORDS = { "controller", "joystick" };

    /// <summary>
    /// Returned for null names and for generic controller or joystick names, and by both getters
    /// when their list is empty.
    /// </summary>
    public static InputPrompt.ControllerType DEFAULTTYPE = InputPrompt.ControllerType.Xbox;

    private void Awake()
    {
        currentTypes = new List<InputPrompt.ControllerType>();
    }

    void Start()
    {
        // Increment first runs after cycleDelay and then every cycleDelay seconds. The coroutine
        // started next fills both lists before its first yield.
        InvokeRepeating("Increment", cycleDelay, cycleDelay);

        StartCoroutine(UpdateTypes());
    }

    private void Update()
    {
        instance = this;
    }

    /// <summary>
    /// Each index wraps against its own list. With 2 current types and 3 active types, the two
    /// cycle with different periods.
    /// </summary>
    private void Increment()
    {
        typeInt++;
        if (typeInt >= currentTypes.Count)
        {
            typeInt = 0;
        }

        activeTypeInt++;
        if (activeTypeInt >= activeTypes.Count)
        {
            activeTypeInt = 0;
        }
    }

    public InputPrompt.ControllerType GetCurrentType()
    {
        if (currentTypes.Count == 0)
        {
            return DEFAULTTYPE;
        }

        // UpdateTypes may have shrunk the list since the last Increment. For example, typeInt 2
        // with a new list of 2 returns the last entry rather than throwing.
        if (typeInt >= currentTypes.Count)
        {
            return currentTypes[currentTypes.Count - 1];
        }

        return currentTypes[typeInt];
    }
    public InputPrompt.ControllerType GetActiveType()
    {
        if (activeTypes.Count == 0)
        {
            return DEFAULTTYPE;
        }

        if (activeTypeInt >= activeTypes.Count)
        {
            return activeTypes[activeTypes.Count - 1];
        }

        return activeTypes[activeTypeInt];
    }

    public static bool AllDevicesInUse()
    {
        return AllJoysticksInUse() && GameManager.instance.ControllerInUse(0) && GameManager.instance.ControllerInUse(1);
    }

    /// <summary>
    /// True only if each joystick Rewired knows of is assigned to some non-bot active player. With
    /// no joysticks at all it returns true.
    /// </summary>
    public static bool AllJoysticksInUse()
    {
        foreach(Joystick j in ReInput.controllers.Joysticks)
        {
            bool foundInPlayer = false;
            foreach(PlayerData data in GameManager.instance.activePlayers)
            {
                if (!data.bot)
                {
                    Rewired.Player p = data.controller;
                    if (p != null)
                    {
                        foreach (Joystick j2 in p.controllers.Joysticks)
                        {
                            if (j == j2)
                            {
                                foundInPlayer = true;
                                break;
                            }
                        }
                    }
                }

                if (foundInPlayer)
                    break;
            }
            if (!foundInPlayer)
                return false;
        }

        return true;
    }

    public static InputPrompt.ControllerType ParseController(string name)
    {
        if (name == null)
            return DEFAULTTYPE;

        // The order of the checks decides ties: PS4 keywords, then xbox/xinput, then keyboard,
        // then the generic words, which map to DEFAULTTYPE. Anything unmatched is treated as
        // Keyboard, so "usb joystick" gives DEFAULTTYPE while "gamepad" gives Keyboard.
        name = name.ToLower();

        foreach(string s in KEYWORDS_PS4)
        {
            if (name.Contains(s))
                return InputPrompt.ControllerType.Playstation;
        }

        if (name.Contains(KEYWORD_XBOX) || name.Contains(KEYWORD_XINPUT))
            return InputPrompt.ControllerType.Xbox;

        if (name.Contains(KEYWORD_KEYBOARD))
            return InputPrompt.ControllerType.Keyboard;

        foreach(string s in DEFAULT_KEYWORDS)
        {
            if (name.Contains(s))
                return DEFAULTTYPE;
        }

        return InputPrompt.ControllerType.Keyboard;
    }

    public static string ParseControllerToString(PlayerData data)
    {
        return "Keyboard";
    }

    /// <summary>
    /// Keyboard is seeded first and every parsed type is added only once. After PurgeKeyboard the
    /// result is either just Keyboard or the distinct non-keyboard types, and it is never empty.
    /// </summary>
    public List<InputPrompt.ControllerType> ParseAllControllers()
    {
        List<InputPrompt.ControllerType> types = new List<InputPrompt.ControllerType>();
        types.Add(InputPrompt.ControllerType.Keyboard);

        foreach (Rewired.Player p in ReInput.players.AllPlayers)
        {
            foreach(Controller c in p.controllers.Controllers)
            {

                InputPrompt.ControllerType t = ParseController(c.name);
                if (!types.Contains(t))
                    types.Add(t);
            }
        }

        types = PurgeKeyboard(types);

        return types;
    }

    public List<InputPrompt.ControllerType> ParseActiveControllers()
    {
        List<InputPrompt.ControllerType> types = new List<InputPrompt.ControllerType>();
        foreach (PlayerData data in GameManager.instance.activePlayers)
        {
            if (data && data.controller != null)
            {
                // Offline, every active player counts; online, only players whose photonView is
                // owned locally.
                if (!NetworkManager.Online() || (data != null && data.photonView && data.photonView.isMine))
                {
                    InputPrompt.ControllerType activeType = InputPrompt.ControllerType.None;

                    // Rewired player ids 0 and 1 map straight to the two keyboard prompt sets
                    // without parsing their devices. Any other id contributes the parsed type of
                    // each of its controllers.
                    if (data.controller.id == 1)
                    {
                        activeType = InputPrompt.ControllerType.Keyboard2;
                    }
                    else if (data.controller.id == 0)
                    {
                        activeType = InputPrompt.ControllerType.Keyboard;
                    }
                    else
                    {
                        foreach (Controller c in data.controller.controllers.Controllers)
                        {

                            InputPrompt.ControllerType t = ParseController(c.name);
                            if (!types.Contains(t))
                                types.Add(t);
                        }
                    }

                    if (!types.Contains(activeType) && activeType != InputPrompt.ControllerType.None)
                    {
                        types.Add(activeType);
                    }
                }
            }
        }
        // Falling back to all connected controllers keeps the list non-empty when no local player
        // qualifies.
        if (types.Count == 0)
        {
            return ParseAllControllers();
        }

        return types;
    }

    IEnumerator UpdateTypes()
    {
        while (true)
        {
            currentTypes = ParseAllControllers();
            activeTypes = ParseActiveControllers();

            yield return new WaitForSeconds(.15f);
        }
    }

    /// <summary>
    /// Removes the seeded Keyboard entry only when another type is present. The list is changed in
    /// place and then returned.
    /// </summary>
    List<InputPrompt.ControllerType> PurgeKeyboard(List<InputPrompt.ControllerType> types)
    {
        if (ContainsNonKeyboard(types))
        {
            types.Remove(InputPrompt.ControllerType.Keyboard);
        }

        return types;
    }

    bool ContainsNonKeyboard(List<InputPrompt.ControllerType> types)
    {
        foreach (InputPrompt.ControllerType t in types)
        {
            if (t != InputPrompt.ControllerType.Keyboard)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Finds the Rewired player owning the last device that gave input. Falls back to the system
    /// player when no entry in Players holds it.
    /// </summary>
    public static Rewired.Player GetActivePlayer()
    {
        Controller activeDevice = ReInput.controllers.GetLastActiveController();

        foreach (Rewired.Player player in ReInput.players.Players)
        {
            if (player.controllers.ContainsController(activeDevice))
            {
                return player;
            }
        }

        return ReInput.players.SystemPlayer;
    }

    public static ActionElementMap GetAction(int actionID, int playerID, int layoutID, bool negative)
    {
        Rewired.Player player = ReInput.players.GetPlayer(playerID);
        // Reads the keyboard map of controller 0 in category 2 for the requested layout, on the
        // player given by playerID.
        ControllerMap map = player.controllers.maps.GetMap(ControllerType.Keyboard, 0, 2, layoutID);

        if (map == null)
        {
            Debug.LogError("null map");
            return null;
        }

        var mapped = map.ElementMapsWithAction(actionID) as IEnumerable<ActionElementMap>;

        // Returns the first element map whose pole matches the request: Negative contribution when
        // negative is set, any other contribution otherwise. Returns null when nothing matches.
        foreach (var info in mapped)
        {
            if (info.axisContribution == Pole.Negative)
            {
                if (negative)
                    return info;
            }
            else
            {
                if (!negative)
                    return info;
            }
        }
        return null;
    }
}
