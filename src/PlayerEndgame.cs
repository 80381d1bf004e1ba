using UnityEngine;

/// <summary>
/// Match-end behaviour that only lets the player flip and shoot, with no movement step in its
/// update.
/// </summary>
public class PlayerEndgame : Photon.MonoBehaviour
{
    Player player;

    private void Awake()
    {
        player = GetComponent<Player>();

        // The string overload only stops a coroutine that was started with the string name
        // "reload".
        player.StopCoroutine("reload");
        player.cannonAngleChangeReset = player.settings.cannonAngleChange;
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        player.TestFlipping();

        player.TestShoot();
    }
}
