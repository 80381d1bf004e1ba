/*
 * A menu option that rebinds one keyboard action through Rewired for the player and layout chosen
 * in PickPlayerOption. Every Update it reloads the player, the keyboard map in category 2 for that
 * layout, and the element map bound to the action on the chosen pole. It then shows either a
 * prompt or the bound key. Activate starts the shared InputPoller mapper. While the mapper is
 * polling, the selected option writes a pressed Shift key straight into the map.
 */
using UnityEngine;
using Rewired;
using TMPro;
public class RebindControlOption : MenuOption
{
    public ControllerType type;
    public TextMeshProUGUI bindingText;
    public int actionID;
    int playerID, layoutID;
    
    public bool negative;
    private Rewired.ControllerMap map;
  
    Rewired.Player player;
    ActionElementMap action;
    /// <summary>
    /// Left and right Shift are caught by hand while polling.
    /// </summary>
    KeyCode[] weirdCodes = new KeyCode[] { KeyCode.LeftShift, KeyCode.RightShift };
    void Start()
    {
        UpdatePlayer();
    }
    /// <summary>
    /// base.Update, and with it normal menu handling, runs only when the mapper is not polling.
    /// </summary>
    protected override void Update()
    {
        UpdatePlayer();
        if (!InputPoller.Polling())
            base.Update();
        else if (selected)
        {
            foreach(KeyCode k in weirdCodes)
            {
                if(ReInput.controllers.Keyboard.GetKeyDown(k))
                {
                    Debug.LogError("Replacing...");
                    // The listening session ends before the Shift key is written into the existing
                    // element map.
                    InputPoller.mapper.Stop();
                    ElementAssignment replace = new ElementAssignment();
                    replace.elementMapId = action.id;
                    replace.actionId = actionID;
                    replace.keyboardKey = k;
                    replace.axisContribution = negative ? Pole.Negative : Pole.Positive;
                    if (!map.ReplaceElementMap(replace))
                        Debug.LogError("fok");
                    else
                        Debug.LogError("replace successfully.");
                }
            }
        }
     
        UpdateText();
    }

    /// <summary>
    /// Takes the first element map whose axis contribution matches negative. If none matches,
    /// action keeps its earlier value.
    /// </summary>
    private void UpdatePlayer()
    {
        playerID = PickPlayerOption.playerID;
        layoutID = PickPlayerOption.layoutID;
        player = ReInput.players.GetPlayer(playerID);
        map = player.controllers.maps.GetMap(ControllerType.Keyboard, 0, 2, layoutID);
        if (map == null)
            Debug.LogError("null map");
        var mappings = map.ElementMapsWithAction(actionID);
        foreach(ActionElementMap m in mappings)
        {
            if(m.axisContribution == Pole.Negative)
            {
                if (negative)
                {
                    action = m;
                    break;
                }
            }
            else
            {
                if (!negative)
                {
                    action = m;
                    break;
                }
            }
               
        }
    }
    public override void Activate()
    {
      
        if (!InputPoller.Polling())
        {
            // Asks the mapper to replace the found element map. The axis range follows the
            // negative flag.
            InputMapper.Context context = new InputMapper.Context
            {
                actionId = actionID,
                controllerMap = map,
                actionRange = !negative ? AxisRange.Positive : AxisRange.Negative,
                actionElementMapToReplace = action
            };
            if (!InputPoller.mapper.Start(context))
                Debug.Log("HELP?");

        }
    }

    private void UpdateText()
    {
        if (bindingText)
        {
            if (InputPoller.Polling() && selected)
            {
                bindingText.text = "<PRESS ANY KEY>";
            }
            else
            {
              
                bindingText.text = action.keyboardKeyCode.ToString();
            }
        }
    }
}
