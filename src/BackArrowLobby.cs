/*
 * A back arrow for the lobby that plays the cancel sound and passes backing out to the lobby
 * manager, only while it is active.
 */
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;

public class BackArrowLobby : BackArrow
{
	public LobbyManager manager;
	const string backHeld = "backHeld";
	
	public override void BackOut()
	{
		RuntimeManager.PlayOneShot ("event:/UI_Cancel");
		manager.BackOut ();
	}
	
	public override bool IsBackingOut()
	{
		return UIControls.instance.ButtonHeld ("Cancel", true) && manager.active;
	}
}
