/*
 * A back arrow on the reconnect panel that, when Cancel is held while the panel is shown, unpauses
 * the game and returns to the lobby.
 */
using UnityEngine;
using FMODUnity;

public class BackArrowReconnect : BackArrow
{
	const string backHeld = "backHeld";
	public ReconnectPlayerPanel panel;
	
	public override void BackOut()
	{
		RuntimeManager.PlayOneShot ("event:/UI_Cancel");
		GameManager.instance.paused = false;
		GameManager.instance.ReturnToLobby();
	}
	
	public override bool IsBackingOut()
	{
		return UIControls.instance.ButtonHeld ("Cancel", false) && panel.gameObject.activeInHierarchy;
	}
}
