/*
 * Pause option that unpauses and reloads the scene. In scenes without a TargetManager it hides
 * itself at Start.
 */
using UnityEngine;

public class RestartOption : MenuOption {

    void Start() {
        if (TargetManager.instance == null) {
            gameObject.SetActive(false);
        }
    }

    public override void Activate() {
        GameManager.instance.TogglePause();
        GameManager.instance.ReloadScene();
    }
}
