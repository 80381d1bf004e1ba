using UnityEngine;

/// <summary>
/// Unpauses and returns to the title screen when activated.
/// </summary>
public class TitleOption : MenuOption {

    public override void Activate() {
        GameManager.instance.TogglePause();
        GameManager.instance.ReturnToTitle();
    }
}
