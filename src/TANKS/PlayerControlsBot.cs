/*
 * Presents a BotBrain's input fields through the PlayerControls methods, so a bot drives a tank
 * like a human controller. Every query returns false or zero while controls are disabled or no
 * brain is attached; otherwise it reads the brain's matching field. EnableControls and
 * DisableControls toggle the shared enabled flag.
 */
using UnityEngine;

namespace TANKS
{
	public class PlayerControlsBot : PlayerControls
	{
		private BotBrain brain;
		private bool enabled = true;

		public PlayerControlsBot()
		{

		}

		public PlayerControlsBot(BotBrain b)
		{
			brain = b;
		}

		public bool FireHeld()
		{
			if (!enabled)
			{
				return false;
			}
			return brain != null && brain.fireHeld;
		}

		public bool FirePressed()
		{
			if (!enabled)
			{
				return false;
			}
			return brain != null && brain.firePressed;
		}

		public float GetHorizontalAxis()
		{
			if (!enabled)
			{
				return 0f;
			}
			if (brain != null)
			{
				// Clamped to -1..1, so a brain value of 1.4 reads as 1.
				return Mathf.Clamp(brain.horizontalAxis, -1f, 1f);
			}
			return 0f;
		}

		public float GetVerticalAxis()
		{
			if (!enabled)
			{
				return 0f;
			}
			if (brain != null)
			{
				return Mathf.Clamp(brain.verticalAxis, -1f, 1f);
			}
			return 0f;
		}

		public bool HonkPressed()
		{
			if (!enabled)
			{
				return false;
			}
			return brain != null && brain.honkPressed;
		}

		public bool HonkHeld()
		{
			return false;
		}

		public bool JumpHeld()
		{
			if (!enabled)
			{
				return false;
			}
			return brain != null && brain.jumpHeld;
		}

		public bool JumpPressed()
		{
			if (!enabled)
			{
				return false;
			}
			return brain != null && brain.jumpPressed;
		}

		public bool SlideHeld()
		{
			if (!enabled)
			{
				return false;
			}
			return brain != null && brain.slideHeld;
		}

		public bool SlidePressed()
		{
			if (!enabled)
			{
				return false;
			}
			return brain != null && brain.slidePressed;
		}

		/// <summary>
		/// Always false, so EmoteWheel's press check never starts a menu for these controls.
		/// </summary>
		public bool EmoteHeld()
		{
			return enabled && false;
		}

		public bool EmotePressed()
		{
			return enabled && false;
		}

		public bool AnyActionPressed()
		{
			if (!enabled)
			{
				return false;
			}
			// Any nonzero horizontal axis counts as an action, while vertical input does not.
			return FireHeld() || FirePressed() || JumpHeld() || JumpPressed() || SlideHeld() || SlidePressed() || HonkHeld() || HonkPressed() || GetHorizontalAxis() != 0;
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
}
