/*
 * Each activation steps through parallel player and layout arrays and stores the chosen pair in
 * static fields. Each frame the label shows a localized prefix plus a name built from the index.
 */
using UnityEngine;
using TMPro;

public class PickPlayerOption : MenuOption {

    /// <summary>
    /// players and layouts are read at the same index, so layouts must be at least as long as
    /// players.
    /// </summary>
    public int[] players;
    public int[] layouts;
    public string[] names;
    public TextMeshProUGUI text;
    int index = 0;
    /// <summary>
    /// The static IDs are set only by Activate, so they stay 0 until the first press.
    /// </summary>
    public static int playerID;
    public static int layoutID;
    const string str = " ";
    const string str2 = " 2";
    const string str1 = " 1";

    void Start() {
        SetText();
    }

    public override void Activate() {
        index++;

        if (index >= players.Length) {
            index = 0;
        }

        playerID = players[index];
        layoutID = layouts[index];

        SetText();
    }

    protected override void Update () {
        base.Update();
        SetText();
	}

    void SetText() {
        if (text) {
            text.text = LocalizedText.GetText(288) + GetName(index);
        }
    }

    /// <summary>
    /// Index 2 or 1 joins localized texts 38 and 37 with the suffix " 2" or " 1"; any other index
    /// gives text 37 alone, after a leading space.
    /// </summary>
    public string GetName(int index) {
        string pl = str;
        if (index == 2) {
            pl +=LocalizedText.GetText(38) + " " + LocalizedText.GetText(37) + str2;
        } else if (index == 1) {
            pl += LocalizedText.GetText(38) + " " + LocalizedText.GetText(37) + str1;
        } else
            pl += LocalizedText.GetText(37);
        return pl;
    }
}
