/*
 * Shows the key bound to one input action as a key cap, turning Unity key-code names into short
 * display strings through a lookup table that every instance shares. Start fills that table on
 * first use, finds the short and long key children, and calls Refresh. Refresh can be called again
 * later to show a changed binding.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class RebindableInputPrompt : MonoBehaviour
{
	private GameObject shortKey;

	private GameObject longKey;

	private TextMeshProUGUI shortKeyText;

	private TextMeshProUGUI longKeyText;

	public int rebindIndex;

	public int playerIndex;

	public int layoutIndex;

	public bool negative;

	public static Hashtable dict;

	private string label = string.Empty;

	private void Start()
	{
		// The table is static, so only the first instance to start fills it; calling Add again
		// with an existing key would throw.
		if (dict == null)
		{
			dict = new Hashtable();
			dict.Add("BackQuote", "`");
			dict.Add("LeftArrow", "<");
			dict.Add("RightArrow", ">");
			dict.Add("UpArrow", "Up");
			dict.Add("DownArrow", "Down");
			dict.Add("Minus", "-");
			dict.Add("Equals", "=");
			dict.Add("LeftShift", "LShift");
			dict.Add("RightShift", "RShift");
			dict.Add("Comma", ",");
			dict.Add("Period", ".");
			dict.Add("LeftBracket", "[");
			dict.Add("RightBracket", "]");
			dict.Add("Backslash", "\\");
			dict.Add("Slash", "/");
			dict.Add("Backspace", "Bksp");
			dict.Add("KeypadPeriod", "Num.");
			dict.Add("Keypad1", "Num1");
			dict.Add("Keypad2", "Num2");
			dict.Add("Keypad3", "Num3");
			dict.Add("Keypad4", "Num4");
			dict.Add("Keypad5", "Num5");
			dict.Add("Keypad6", "Num6");
			dict.Add("Keypad7", "Num7");
			dict.Add("Keypad8", "Num8");
			dict.Add("Keypad9", "Num9");
			dict.Add("Keypad0", "Num0");
			dict.Add("KeypadPlus", "Num+");
			dict.Add("KeypadMinus", "Num-");
			dict.Add("KeypadDivide", "Num/");
			dict.Add("KeypadMultiply", "Num*");
			dict.Add("KeypadEnter", "NumEnter");
			dict.Add("Semicolon", ";");
			dict.Add("Quote", "'");
			dict.Add("Delete", "Del");
		}
		// Child 0 must be the short key cap and child 1 the long one, each with a TextMeshPro
		// label somewhere beneath it.
		shortKey = base.transform.GetChild(0).gameObject;
		shortKeyText = shortKey.GetComponentInChildren<TextMeshProUGUI>();
		longKey = base.transform.GetChild(1).gameObject;
		longKeyText = longKey.GetComponentInChildren<TextMeshProUGUI>();
		Refresh();
	}

	public void Refresh()
	{
		try
		{
			label = PromptManager.GetAction(rebindIndex, playerIndex, layoutIndex, negative).keyCode.ToString();
		}
		catch (System.Exception ex)
		{
			Debug.LogError(ex.ToString());
		}
		// A Hashtable returns null for keys it lacks, so names with no short form, such as Space,
		// are shown as the raw key-code name.
		string text = (string)dict[label];
		if (text == string.Empty || text == null)
		{
			text = label;
		}
		// Text longer than three characters goes on the wide cap, so "Bksp" uses the long cap and
		// "Up" the short one.
		if (text.Length > 3)
		{
			longKey.SetActive(true);
			shortKey.SetActive(false);
			longKeyText.text = text;
		}
		else
		{
			longKey.SetActive(false);
			shortKey.SetActive(true);
			shortKeyText.text = text;
		}
	}
}
