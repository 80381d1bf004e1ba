using UnityEngine;
using TMPro;

/// <summary>
/// Menu toggle that switches the camera shake on or off.
/// </summary>
public class ScreenshakeOption : MenuOption
{
	public TextMeshProUGUI text;

	private void Start()
	{
		SetText();
	}

	public override void Activate()
	{
		bool e = !SettingsData.GetBool("shakeSetting");
		SettingsData.Set("shakeSetting", e);
		ShakeManager.shakeEnabled = e;

		SetText();
	}

	private void SetText()
	{
		// Localized text column 18 shows the on state, 19 the off state.
		text.GetComponent<LocalizedText>().SetColumn(SettingsData.GetBool("shakeSetting") ? 18 : 19);
	}
}
