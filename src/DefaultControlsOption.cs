/*
 * Menu option that restores the Rewired default keyboard maps for the player chosen in
 * PickPlayerOption.
 */
using UnityEngine;
using Rewired;

public class DefaultControlsOption : MenuOption
{

	public override void Activate ()
	{
		Rewired.Player player = ReInput.players.GetPlayer(PickPlayerOption.playerID);   // get the player using the id
		player.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
		FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Swipe_Out");
	}
}
