/*
 * Arrow option that steps the linked BlitzTimerSelectDisplay left or right on activation, then
 * plays a navigation sound and calls Click; its description mirrors the display's current text.
 */
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;
using TMPro;

public class BlitzTimeArrow : MutatorOption
{
    public enum Direction
    {
        Left,
        Right
    }

    public BlitzTimerSelectDisplay display;

    public Direction direction;

    public override void Activate()
    {
        if (direction == Direction.Left)
        {
            display.Left();
        } else
        {
            display.Right();
        }
        FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Nav");
        Click();
        // Game info is pushed only when online and master; otherwise only the local GameManager
        // value changes.
        if(NetworkManager.Online())
        {
            if(NetworkManager.IsMaster())
            {
                NetworkManager.instance.PushGameInfo();
            }
        }
    }

    public override string GetMutatorName()
    {
        if (ModManager.StockModeActive())
        {
            return LocalizedText.GetTextLower(372);
        }
        else
        {
            return LocalizedText.GetTextLower(373);
        }
    }

    public override string GetMutatorDescription() {
        return display.text.text;
    }
}
