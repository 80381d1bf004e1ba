/*
 * Menu tab that skips UpdateActive and hands BackOut to the options menu for options tabs.
 */
using UnityEngine;

public class MenuTab : BasicMenu
{
    public override void UpdateActive()
    {

    }

    public override void BackOut()
    {
        if (isOptions)
            OptionsMenu.instance.BackOut();
        else
            base.BackOut();
    }
}
