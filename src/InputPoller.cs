using UnityEngine;
using Rewired;

/// <summary>
/// The input mapper the controls screen rebinds keys with. While it listens for a key, menus
/// ignore input.
/// </summary>
public static class InputPoller
{
    public static InputMapper mapper = NewMapper();

    private static int lastMappedFrame = -1;

    /// <summary>
    /// True while a rebind waits for a key, and through the frame the key was taken, so that key
    /// does not also drive the menu.
    /// </summary>
    public static bool Polling()
    {
        return mapper.status == InputMapper.Status.Listening || lastMappedFrame == Time.frameCount;
    }

    private static InputMapper NewMapper()
    {
        InputMapper m = new InputMapper();
        m.InputMappedEvent += (data) => { lastMappedFrame = Time.frameCount; };
        return m;
    }
}
