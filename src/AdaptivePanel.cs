using UnityEngine;

/// <summary>
/// Switches between short and long backgrounds to match the prompt's long keyboard label.
/// </summary>
public class AdaptivePanel : MonoBehaviour {

    public GameObject shortPanel;

    public GameObject longPanel;

    public InputPrompt prompt;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
        // Checked every frame because the prompt can change device at any time.
        if (prompt.LongButtonVisible())
        {
            shortPanel.SetActive(false);
            longPanel.SetActive(true);
        } else
        {
            shortPanel.SetActive(true);
            longPanel.SetActive(false);
        }
	}
}
