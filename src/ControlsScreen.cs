/*
 * Slides the controls panel toward activePos or hiddenPos every frame. The panel is shown while
 * the main menu's current screen is controls, where cancel returns to the lobby. Once it is back
 * within 5 units of hiddenPos, the visuals are deactivated. Refresh updates every rebinding
 * prompt, including inactive ones.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControlsScreen : MonoBehaviour {
	[HideInInspector]
	public bool active;
	public Vector3 activePos, hiddenPos;
	private Vector3 target;

	public GameObject visuals;

	public Fade fade;

	RectTransform rt;
	
	void Start () {
		rt = visuals.GetComponent<RectTransform>();
	}

	void Update () {
		// Runs before active is recomputed, so the slide follows the previous frame's state.
		UpdatePosition();

		active = MainMenuManager.currentScreen == MainMenuManager.Screens.controls;

		if (active) {
			visuals.SetActive(true);
			fade.active = true;
			HandleInput();
		}else{
			if(visuals.activeSelf && Vector3.Distance(rt.anchoredPosition, hiddenPos) < 5){
				visuals.SetActive(false);
			}
		}
	}

	public void Refresh()
	{
		RebindableInputPrompt[] prompts = GetComponentsInChildren<RebindableInputPrompt>(true);
		foreach(RebindableInputPrompt p in prompts)
		{
			p.Refresh();
		}
	}

	void UpdatePosition(){
		target = active ? activePos : hiddenPos;
		
		// Uses unscaled time so the panel moves even when time is paused. A factor of 12*dt covers
		// that share of the remaining gap each frame.
		rt.anchoredPosition = Vector3.Lerp(rt.anchoredPosition, target, 12f * Time.unscaledDeltaTime);
		
	}

	void HandleInput(){
		if(UIControls.instance.controls.GetButtonDown("Cancel") || UIControls.instance.controls.GetButtonDown("ContextAction2")){
			FMODUnity.RuntimeManager.PlayOneShot("event:/UI_Swipe_Out");
			MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.lobby, false);
		}
	}
}
