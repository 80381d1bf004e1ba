/*
 * Menu entry bound to one networked client: each frame it shows that client's name, and Kick asks
 * every Photon peer to run that client's Kick RPC.
 */
using TMPro;
using UnityEngine;

public class KickOption : MenuOption
{
    [HideInInspector]
    public NetworkedClient client;

    public TextMeshProUGUI text;

    [HideInInspector]
    public bool kicking;

    /// <summary>
    /// Does nothing while no client is assigned or the client object has been destroyed, which is
    /// what Unity's bool conversion checks.
    /// </summary>
    public void Kick()
    {
        if ((bool)client)
        {
            client.photonView.RPC("Kick", PhotonTargets.All);
        }
    }

    protected override void Update()
    {
        base.Update();
        if ((bool)client && (bool)text)
        {
            text.text = client.steamName;
        }
    }
}
