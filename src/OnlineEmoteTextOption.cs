/*
 * Menu toggle that flips the stored onlineEmoteTextSetting bool when activated. It labels itself
 * from localized column 18 when the setting is on and 19 when off.
 */
using UnityEngine;
using TMPro;

public class OnlineEmoteTextOption : MenuOption {
    public TextMeshProUGUI text;

    private void Start() {
        SetText();
    }

    /// <summary>
    /// Reads the setting and writes its opposite, so each activation inverts it.
    /// </summary>
    public override void Activate() {
        SettingsData.Set("onlineEmoteTextSetting", !SettingsData.GetBool("onlineEmoteTextSetting"));
        SetText();
    }

    private void SetText() {
		text.GetComponent<LocalizedText>().SetColumn(SettingsData.GetBool("onlineEmoteTextSetting") ? 18 : 19);
	}
}
