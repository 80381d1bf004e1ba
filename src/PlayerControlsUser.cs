/*
 * Answers game action queries by reading named buttons and axes from a Rewired player. Every query
 * gives false or 0 while controls are disabled or no controller is set. Calling DisableControls or
 * EnableControls switches all queries off or on together.
 */
using UnityEngine;
using Rewired;

public class PlayerControlsUser : PlayerControls
{
	Rewired.Player controller;
	/// <summary>
	/// Controls start enabled.
	/// </summary>
	bool enabled = true;

	/// <summary>
	/// With no player given, the Rewired system player is used.
	/// </summary>
	public PlayerControlsUser()
	{
		controller = ReInput.players.SystemPlayer;
	}
	public PlayerControlsUser(Rewired.Player p)
	{
		this.controller = p;
	}
	
	/// <summary>
	/// Held methods use GetButton, which is true on every frame the button is down; Pressed methods
	/// use GetButtonDown, which is true only on the frame it goes down.
	/// </summary>
	public bool FireHeld()
	{
		if (!enabled)
			return false;
		if (controller != null)
		{
			return controller.GetButton("Fire");
		}
		return false;
	}
	
	public bool FirePressed()
	{
		if (!enabled)
			return false;
		if (controller != null)
		{
			return controller.GetButtonDown("Fire");
		}
		return false;
	}
	
	public float GetHorizontalAxis()
	{
		if (!enabled)
			return 0;
		if (controller != null)
		{
			// The raw axis is returned, so no smoothing is applied by this class.
			return controller.GetAxisRaw("MoveHorizontal");
		}
		return 0;
	}
	
	public float GetVerticalAxis()
	{
		if (!enabled)
			return 0;
		if (controller != null)
		{
			return controller.GetAxisRaw("MoveVertical");
		}
		return 0;
	}
	
	public bool HonkPressed()
	{
		if (!enabled)
			return false;
		if (controller != null)
		{
			return controller.GetButtonDown("Honk");
		}
		return false;
	}
	
	public bool HonkHeld()
	{
		if (!enabled)
			return false;
		if (controller != null)
            return controller.GetButton("Honk");
		return false;
	}
	
	public bool JumpHeld()
	{
		if (!enabled)
			return false;
		if (controller != null)
		{
			return controller.GetButton("Jump");
		}
		return false;
	}
	
	public bool JumpPressed()
	{
		if (!enabled)
			return false;
		if (controller != null)
		{
			return controller.GetButtonDown("Jump");
		}
		return false;
	}
	
	public bool SlideHeld()
	{
		if (!enabled)
			return false;
		if (controller != null)
		{
			return controller.GetButton("Slide");
		}
		return false;
	}
	
	public bool SlidePressed()
	{
		if (!enabled)
			return false;
		if (controller != null)
		{
			return controller.GetButtonDown("Slide");
		}
		return false;
	}

	public bool EmoteHeld()
	{
		if (!enabled)
			return false;
		if (controller != null)
		{
			return controller.GetButton("Emote");
		}
		return false;
	}
	public bool EmotePressed()
	{
		if (!enabled)
			return false;
		if (controller != null)
		{
			return controller.GetButtonDown("Emote");
		}
		return false;
	}

	/// <summary>
	/// Emote and the vertical axis are not checked here; any nonzero horizontal input counts as an
	/// action.
	/// </summary>
	public bool AnyActionPressed()
	{
		if (!enabled)
			return false;
		return FireHeld() || FirePressed() || JumpHeld() || JumpPressed() || SlideHeld()
		|| SlidePressed() || HonkHeld() || HonkPressed() || GetHorizontalAxis() != 0;
	}

	public void EnableControls()
	{
		enabled = true;
	}
	public void DisableControls()
	{
		enabled = false;
	}
	public bool IsEnabled()
	{
		return enabled;
	}
}
