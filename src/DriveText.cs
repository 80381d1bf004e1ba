using UnityEngine;
using TMPro;

public class DriveText : MonoBehaviour {
    TextMeshProUGUI text;
    // Use this for initialization
    void Start () {
        if (!text) {
            text = GetComponent<TextMeshProUGUI>();
        }
    }
	
	// Update is called once per frame
	void Update () {
        // Rebuilt every frame as localized entry 22 followed by the entry for this object's
        // LocalizedText column, so a language change shows up at once.
        text.text = LocalizedText.GetText(22) + LocalizedText.GetText(GetComponent<LocalizedText>().column);
	}
}
