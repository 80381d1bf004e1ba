/// <summary>
/// What a tank reads from whoever drives it: a person through Rewired (PlayerControlsUser) or a
/// bot brain (PlayerControlsBot). Every query answers false or zero while the controls are disabled.
/// </summary>
public interface PlayerControls
{
	bool FireHeld();
	bool FirePressed();
	bool JumpHeld();
	bool JumpPressed();
	bool SlideHeld();
	bool SlidePressed();
	bool HonkHeld();
	bool HonkPressed();
	bool EmoteHeld();
	bool EmotePressed();
	bool AnyActionPressed();

	float GetHorizontalAxis();
	float GetVerticalAxis();

	void EnableControls();
	void DisableControls();
	bool IsEnabled();
}
