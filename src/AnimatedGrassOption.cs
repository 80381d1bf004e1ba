/*
 * Menu toggle that flips the saved "grassSetting" bool, caps the global shader LOD at 500 when it
 * is on or 100 when it is off, and then updates its localized label.
 */
using UnityEngine;
using TMPro;

public class AnimatedGrassOption : MenuOption
{
	public TextMeshProUGUI text;

	public const int highLOD = 500;
	public const int lowLOD = 100;

	private void Start()
	{
		SetText();
	}

	public override void Activate()
	{
		bool e = !SettingsData.GetBool("grassSetting");
		SettingsData.Set("grassSetting", e);

		if(e)
		{
			Shader.globalMaximumLOD = highLOD;
		}
		else
		{
			Shader.globalMaximumLOD = lowLOD;
		}

		SetText();
	}

	private void SetText()
	{
		text.GetComponent<LocalizedText>().SetColumn(SettingsData.GetBool("grassSetting") ? 18 : 19);
	}
}
