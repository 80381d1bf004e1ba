/*
 * On first load, reads the save. If there is none, consoles get a new file and other platforms
 * start the corrupt countdown. Then the language is set.
 */
using UnityEngine;

public class ControllerAdvisedScreen : MonoBehaviour {
	public ControllerGoToNextScreen nextScreen;
	public Animator anim;

	void Awake()
	{
		if (SaveData.current == null) {
			var fileFound = SaveLoad.Load ();
			if (!fileFound) {
				if (Application.isConsolePlatform) {
					SaveLoad.NewFile();
				} else {
					nextScreen.CORRUPT ();
				}
			}
			GameManager.InitializeLanguage ();
		}
	}

	// Use this for initialization
	void Start () {
		Cursor.visible = false;
		anim.SetBool("isConsole", Application.isConsolePlatform);
	}
}
