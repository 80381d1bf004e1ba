using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unpauses at the end of the current frame, not at the moment of activation.
/// </summary>
public class ResumeOption : MenuOption {
    public override void Activate() {
        StartCoroutine(Unpause());
    }

    IEnumerator Unpause() {
        yield return new WaitForEndOfFrame();
        GameManager.instance.TogglePause();
    }
}
