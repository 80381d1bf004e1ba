using UnityEngine;
using TMPro;

/// <summary>
/// Menu toggle that switches the pads' rumble on or off.
/// </summary>
public class RumbleOption : MenuOption
{
	public TextMeshProUGUI text;

	private void Start()
	{
		SetText();
	}

	public override void Activate()
	{
		bool e = !SettingsData.GetBool("rumbleSetting");
		SettingsData.Set("rumbleSetting", e);
		Player.rumblerEnabled = e;

		SetText();
	}

	private void SetText()
	{
		// Localized text column 18 shows the on state, 19 the off state.
		text.GetComponent<LocalizedText>().SetColumn(SettingsData.GetBool("rumbleSetting") ? 18 : 19);
	}
}
