/// <summary>
/// A drop-in press, handed by LobbyManager to LobbyPanel.Assign(InputEvent).
/// </summary>
public class InputEvent
{
    /// <summary>
    /// The press came from a keyboard with no Rewired player of its own; the panel's player then
    /// reads the System player. The two keyboard halves are Rewired players 0 and 1, so presses
    /// from them come as a controller.
    /// </summary>
    public bool keyboard;

    /// <summary>
    /// Which keyboard half (0 or 1) pressed, -1 for a pad.
    /// </summary>
    public int keyboardNum = -1;

    /// <summary>
    /// The Rewired player whose press it was.
    /// </summary>
    public Rewired.Player controller;
}
