// The start: does the engine host's part and no more. It registers the scenes (Scenes.cs), loads "Boot" and runs frames.
//
// Input: each line typed on standard input names the Rewired actions to press for player 0 on the next frame,
// space-separated; an action may be followed by a number, its axis value:
//     Confirm                  press Confirm
//     UIVertical 1             move down a menu (UIVertical -1: up); UIHorizontal 1 / -1 right / left
//     MoveVertical -1 Confirm  several at once
//     1:DropIn                 an action of another player (here player 1, the keyboard's second half)
//     +Cancel  (or 1:+Cancel)  hold the action for the whole step (the half second below) instead of tapping it
//     key:B  (or +key:B)       tap (or hold) a keyboard key, by its KeyCode name: what the keyboard maps bind to it,
//                              or the key a rebind listens for
// An empty line presses nothing. After the frame that holds the presses, the game runs on with nothing pressed
// for half a second of game time (30 frames of 1/60 s) before the next line is read, so one line is one step
// through a menu. End of input, or the game quitting (Application.Quit), ends the run.
// Output: the game's own Debug.Log lines, plus "[scene] Name" when the active scene changes, "[screen] name"
// when the main menu's current screen changes and "[cursor] Option value" when the chosen entry of the menu in
// use (in the mods menu: "mods Entry on" or "off", then "| " and the description panel's text), or the value it
// shows, changes. Saves and settings go to $GAME_DATA (else the user's local application data folder).
using System;
using System.Globalization;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public const float FrameTime = 1f / 60f;
    public const int FramesAfterInput = 30;

    static string lastScene;
    static MainMenuManager.Screens? lastScreen;
    static string lastCursor;

    public static int Main(string[] args)
    {
        Scenes.RegisterAll();
        SceneManager.LoadScene(Scenes.Boot);
        Report();
        // the boot screen runs on by itself until it loads the menu
        for (int i = 0; i < 600 && !EngineHost.quitRequested && SceneManager.GetActiveScene().name == Scenes.Boot; i++)
            Frame();
        Idle();

        string line;
        while (!EngineHost.quitRequested && (line = Console.ReadLine()) != null)
        {
            string error = Press(line);
            if (error != null)
            {
                Console.WriteLine("[input] " + error);
                continue;
            }
            Frame();
            Release(line, false);
            Idle();
            Release(line, true);
        }
        if (!EngineHost.quitRequested) Application.Quit();
        Console.WriteLine("[quit]");
        return 0;
    }

    static void Idle()
    {
        for (int i = 0; i < FramesAfterInput && !EngineHost.quitRequested; i++) Frame();
    }

    static void Frame()
    {
        EngineHost.RunFrame(FrameTime);
        Report();
    }

    /// <summary>Buttons are tapped (down for one frame); an action with a number is an axis held at that value for one frame.
    /// A line with an unknown word presses nothing.</summary>
    static string Press(string line)
    {
        var presses = new System.Collections.Generic.List<(int player, string action, float? value, bool hold)>();
        var keys = new System.Collections.Generic.List<(KeyCode key, bool hold)>();
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < words.Length; i++)
        {
            bool hold = words[i].Contains("+");
            if (IsKey(words[i], out KeyCode key))
            {
                keys.Add((key, hold));
                continue;
            }
            if (words[i].Replace("+", "").StartsWith("key:")) return "no key named \"" + words[i] + "\"";
            if (!Split(words[i].Replace("+", ""), out int player, out string action)) return "no action named \"" + words[i] + "\"";
            float? value = null;
            if (i + 1 < words.Length && float.TryParse(words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) { value = v; i++; }
            presses.Add((player, action, value, hold));
        }
        foreach (var p in presses)
        {
            if (p.hold) InputHost.Press(p.player, p.action, p.value ?? 1f);
            else if (p.value.HasValue) InputHost.SetAxis(p.player, p.action, p.value.Value);
            else InputHost.Tap(p.player, p.action);
        }
        foreach (var k in keys)
        {
            if (k.hold) InputHost.PressKey(k.key);
            else InputHost.TapKey(k.key);
        }
        return null;
    }

    /// <summary>"key:Name" (or "+key:Name"): a keyboard key by its KeyCode name.</summary>
    static bool IsKey(string word, out KeyCode key)
    {
        key = KeyCode.None;
        word = word.Replace("+", "");
        return word.StartsWith("key:") && Enum.TryParse(word.Substring(4), out key) && Enum.IsDefined(typeof(KeyCode), key);
    }

    /// <summary>Lets go of the axes of a line after its first frame, or of its held actions after its step.</summary>
    static void Release(string line, bool held)
    {
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < words.Length; i++)
        {
            bool hold = words[i].Contains("+");
            if (IsKey(words[i], out KeyCode key))
            {
                if (hold && held) InputHost.ReleaseKey(key);
                continue;
            }
            bool axis = i + 1 < words.Length && float.TryParse(words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out _);
            if (hold == held && (hold || axis) && Split(words[i].Replace("+", ""), out int player, out string action))
                InputHost.Release(player, action);
            if (axis) i++;
        }
    }

    /// <summary>"Action" is player 0's; "N:Action" is player N's (0 to 7).</summary>
    static bool Split(string word, out int player, out string action)
    {
        player = 0;
        action = word;
        int colon = word.IndexOf(':');
        if (colon > 0)
        {
            if (!int.TryParse(word.Substring(0, colon), out player) || player < 0 || player > 7) return false;
            action = word.Substring(colon + 1);
        }
        return InputHost.ActionId(action) >= 0;
    }

    static void Report()
    {
        string scene = SceneManager.GetActiveScene().name;
        if (scene != lastScene)
        {
            lastScene = scene;
            lastScreen = null;
            Console.WriteLine("[scene] " + scene);
            return; // the new scene's menu sets its screen in its first frame
        }
        if (MainMenuManager.instance != null && MainMenuManager.currentScreen != lastScreen)
        {
            lastScreen = MainMenuManager.currentScreen;
            Console.WriteLine("[screen] " + MainMenuManager.currentScreen);
        }
        string cursor = Cursor();
        if (cursor != null && cursor != lastCursor) Console.WriteLine("[cursor] " + cursor);
        lastCursor = cursor;
    }

    /// <summary>The entry chosen in the menu that takes input now, with the value its label shows.</summary>
    static string Cursor()
    {
        PauseMenu pause = GUIManager.instance != null ? GUIManager.instance.pauseMenu : null;
        if (pause != null && pause.active && pause.mainMenu.activeSelf)
            foreach (GameObject entry in pause.options)
                if (entry.activeSelf && entry.GetComponent<MenuOption>().selected) return "pause " + entry.name;
        MutatorMenu mods = MutatorMenu.instance;
        if (mods != null && mods.isActive && mods.GetSelection() != null)
        {
            MenuOption option = mods.GetSelection();
            return "mods " + option.gameObject.name + (option is MutatorOption && !(option is BlitzTimeArrow) ? (option.selected ? " on" : " off") : "")
                + " | " + mods.description.GetComponent<TMPro.TMP_Text>().text;
        }
        foreach (BasicMenu menu in UnityEngine.Object.FindObjectsOfType<BasicMenu>())
        {
            if (!menu.active || menu.options == null || menu.options.Length == 0) continue;
            MenuOption option = menu.GetSelected();
            if (option == null) continue;
            Transform value = option.transform.Find("Value");
            TMPro.TMP_Text text = value != null ? value.GetComponent<TMPro.TMP_Text>() : null;
            return option.name + (text != null && text.text != "" ? " " + text.text : "");
        }
        return null;
    }
}
