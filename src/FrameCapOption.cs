/*
 * Cycles Application.targetFrameRate through a fixed list of caps, saving each choice to settings.
 * The uncapped entry shows localized text instead of a number.
 */
using UnityEngine;
using TMPro;

public class FrameCapOption : MenuOption {

    /// <summary>
    /// Array order is the cycle order; -1 is the uncapped value Unity accepts for targetFrameRate.
    /// </summary>
    int[] caps = new int[] { -1, 30, 60, 90, 120};
    int index = 0;
    public int localizedNoneIndex;
    public TextMeshProUGUI text;

    public override void Activate() {
        index++;
        if (index >= caps.Length) {
            index = 0;
        }
        UpdateText();
        SettingsData.Set("frameCapSetting", caps[index]);
        Application.targetFrameRate = caps[index];
    }

    /// <summary>
    /// Restores the index from the saved cap; a saved value not in the list leaves index 0. Only
    /// the label is updated here, not the frame rate.
    /// </summary>
    void Start() {
        int startingCap = SettingsData.GetInt("frameCapSetting");
        for (int i = 0; i < caps.Length; i++) {
            if (caps[i] == startingCap) {
                index = i;
            }
        }
        UpdateText();
    }

    void UpdateText() {
        if(caps[index]==-1)
            text.text = LocalizedText.GetText(localizedNoneIndex);
        else
            text.text = caps[index].ToString();
    }
}
