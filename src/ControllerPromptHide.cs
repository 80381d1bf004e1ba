/*
 * Each frame shows controllerPrompt unless PromptManager reports Keyboard as the current type, so
 * Keyboard2, None and every pad type show it.
 */
using UnityEngine;

public class ControllerPromptHide : MonoBehaviour {

    public GameObject controllerPrompt;

	// Update is called once per frame
	void Update () {
		if (PromptManager.instance.GetCurrentType() != InputPrompt.ControllerType.Keyboard)
        {
            controllerPrompt.SetActive(true);
        } else
        {
            controllerPrompt.SetActive(false);
        }
	}
}
