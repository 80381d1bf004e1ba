/*
 * Writes the saved current level number into this object's text when SetText is called.
 */
using UnityEngine;
using TMPro;

public class DisplayLevelNum : MonoBehaviour {
    public void SetText() {
        GetComponent<TextMeshProUGUI>().text = string.Empty + SaveData.current.GetCurrentLevel();
    }
}
