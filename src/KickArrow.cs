/*
 * Back arrow for the kick menu: while the menu is kicking, holding Confirm plays the cancel sound
 * and kicks the selected KickOption.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

public class KickArrow : BackArrow {

    KickMenu menu;

    // Use this for initialization
    void Start () {
        menu = GetComponentInParent<KickMenu>();
	}
	
    public override bool IsBackingOut() {
        return menu.kicking && UIControls.instance.ButtonHeld("Confirm");
    }

    public override void BackOut() {
        RuntimeManager.PlayOneShot("event:/UI_Cancel");
        var option = menu.GetSelected().GetComponent<KickOption>();

        // If the selection has no KickOption, kicking stays true.
        if (option) {
            option.Kick();
            menu.kicking = false;
        }
    }
}
