using UnityEngine;

/// <summary>
/// The ice child of a tank, shown while the tank is frozen. Shells treat it like terrain, and an
/// explosion from a teammate thaws the tank instead of killing it.
/// </summary>
public class IceBlock : MonoBehaviour
{
    public Player player;

    void Awake()
    {
        // The tank never hands itself over, so the block finds the tank it belongs to.
        if (player == null)
        {
            player = GetComponentInParent<Player>();
        }
    }
}
