/*
 * Fills its options with the other networked clients so the player can pick one to kick. A
 * coroutine refreshes the list every 0.3 s, except while kicking is true, so the entries don't
 * shift after Confirm is pressed. Kicking is cleared by moving the selection or by the menu
 * becoming inactive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using FMODUnity;
public class KickMenu : BasicMenu
{

    [HideInInspector]
    public bool kicking;

    void Awake()
    {

    }

    public override void Start()
    {
        base.Start();
        // Starts the refresh loop. It runs for as long as this object runs coroutines.
        StartCoroutine(UpdatePlayers());
    }

    protected override void ChangeSelection(int amount)
    {
        base.ChangeSelection(amount);
        // Moving to another entry cancels a pending kick, so the player list starts refreshing
        // again.
        kicking = false;
    }

    void TestKick()
    {
        if (UIControls.instance.ButtonPressed("Confirm"))
        {
            kicking = true;
        }
    }

    public override void Update()
    {
        base.Update();

        if (active)
        {
            TestKick();
        }
        else
        {
            kicking = false;
        }
    }

    /// <summary>
    /// Assigns the clients not owned locally to the options in order and hides the options left
    /// over. For example, with 3 remote clients and 8 options, options 0 to 2 show and 3 to 7 hide.
    /// The layout is only rebuilt when an option's visibility actually changes. Options without a
    /// KickOption are left alone.
    /// </summary>
    protected void UpdatePlayerList()
    {
        NetworkManager.GatherClients();

        List<NetworkedClient> clients = new List<NetworkedClient>();


        for (int y = 0; y < NetworkManager.clientList.Count; y++)
        {
            if (!NetworkManager.clientList[y].photonView.isMine)
            {
                clients.Add(NetworkManager.clientList[y]);
            }
        }


        for (int x = 0; x < options.Length; x++)
        {
            KickOption k = options[x].GetComponent<KickOption>();
            if (k)
            {
                if (x < clients.Count)
                {
                    k.client = clients[x];
                    if (!k.gameObject.activeSelf)
                    {
                        k.gameObject.SetActive(true);
                        LayoutRebuilder.MarkLayoutForRebuild(rt);
                    }
                }
                else
                {
                    if (k.gameObject.activeSelf)
                    {
                        k.gameObject.SetActive(false);
                        LayoutRebuilder.MarkLayoutForRebuild(rt);
                    }
                }
            }
        }

    }

    /// <summary>
    /// Waits in scaled time, so the refresh stops while Time.timeScale is 0.
    /// </summary>
    IEnumerator UpdatePlayers()
    {
        while(true)
        {
            if (!kicking)
                UpdatePlayerList();
            yield return new WaitForSeconds(0.3f);
        }
    }
}
