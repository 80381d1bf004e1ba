/*
 * Each activation raises one of four FMOD bus volumes by 10%, wrapping past 100 to 0. The level is
 * applied to the matching MusicManager bus and saved under that bus's settings key. Start loads
 * the saved level for the label only.
 */
using TMPro;
using UnityEngine;

public class VolumeOption : MenuOption {

    public enum VolumeType { Master, Music, Ambience, Sfx}
    public TextMeshProUGUI text;
    public VolumeType type;
    /// <summary>
    /// A percentage from 0 to 100; Activate divides it by 100 for the bus.
    /// </summary>
    int volumeLevel = 100;
    int interval = 10;

    void Start() {
        // Each type reads its own key; the Ambience key is ambientVolSetting, as in Activate.
        switch (type) {
            case VolumeType.Master:
                volumeLevel = SettingsData.GetInt("masterVolSetting");
                break;
            case VolumeType.Music:
                volumeLevel = SettingsData.GetInt("musicVolSetting");
                break;
            case VolumeType.Ambience:
                volumeLevel = SettingsData.GetInt("ambientVolSetting");
                break;
            case VolumeType.Sfx:
                volumeLevel = SettingsData.GetInt("sfxVolSetting");
                break;
        }
        UpdateText();
    }

    public override void Activate() {
        // For example, 90 goes to 100 and stays, while 100 goes to 110 and wraps to 0. A saved 95
        // would step to 105 and then to 0, skipping 100.
        volumeLevel += interval;
        if (volumeLevel > 100) {
            volumeLevel = 0;
        }
        UpdateText();
        if (type == VolumeType.Master) {
            MusicManager.instance.masterBus.setVolume(volumeLevel / 100f);
            SettingsData.Set("masterVolSetting", volumeLevel);
        } else if (type == VolumeType.Music) {
            MusicManager.instance.musicBus.setVolume(volumeLevel / 100f);
            SettingsData.Set("musicVolSetting", volumeLevel);
        } else if (type == VolumeType.Ambience) {
            MusicManager.instance.ambienceBus.setVolume(volumeLevel / 100f);
            SettingsData.Set("ambientVolSetting", volumeLevel);
        } else if (type == VolumeType.Sfx) {
            MusicManager.instance.sfxBus.setVolume(volumeLevel / 100f);
            SettingsData.Set("sfxVolSetting", volumeLevel);
        }
    }

    void UpdateText() {
        text.text = volumeLevel + "%";
    }
}
