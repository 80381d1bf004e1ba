/*
 * Toggles surround audio. Start loads the saved flag; Activate writes its inverse to
 * MusicManager.disableSurround and saves it. The label shows column 12 when the flag is on and 13
 * when it is off.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MonoOption : MenuOption {

    public TextMeshProUGUI text;
    public string defaultText;
    bool active;

    void Start()
    {
        active = SettingsData.GetBool("surroundSetting");
    }

    protected override void Update() {
        base.Update();
        text.GetComponent<LocalizedText>().SetColumn(!active ? 13 : 12);
    }

    public override void Activate() {
        active = !active;
        MusicManager.disableSurround = !active;
        SettingsData.Set("surroundSetting", active);
    }
}
