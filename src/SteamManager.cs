/*
 * Keeps one persistent Steam client, through Facepunch.Steamworks, for the whole session. The
 * first instance becomes the static singleton and survives scene loads, while later copies destroy
 * themselves before touching Steam. Awake creates the client, logs the user's details and stores
 * the auth session ticket as lowercase hex. steamActive records whether all of that succeeded, and
 * it gates both the per-frame Client.Update pump and disposal at quit.
 */
using System;
using System.Linq;
using Facepunch.Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static SteamManager instance;
    public string sessionTicket;
    public static bool steamActive;


    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            // Returning here keeps a duplicate from creating a second client.
            return;
        }

        RuntimePlatform platform = Application.platform;
        
        try
        {
            Config.ForUnity(platform.ToString());

            Debug.Log("STEAM CLIENT CREATED");
            new Facepunch.Steamworks.Client(695970);
            // A null instance returns early, leaving steamActive false without throwing.
            if (Facepunch.Steamworks.Client.Instance == null)
            {
                Debug.Log("Error starting Steam!");
                return;
            }
            Debug.Log("My Steam ID: " + Client.Instance.SteamId);
            Debug.Log("My Steam Username: " + Client.Instance.Username);
            Debug.Log("My Friend Count: " + Client.Instance.Friends.AllFriends.Count());
            byte[] ticket = Client.Instance.Auth.GetAuthSessionTicket().Data;
            // Each byte becomes two lowercase hex digits, so byte 0x0A is appended as "0a". The
            // capacity is preset to twice the ticket length.
            var hex = new System.Text.StringBuilder(ticket.Length * 2);
            foreach (byte b in ticket)
            {
                hex.AppendFormat("{0:x2}", b);
            }

            sessionTicket = hex.ToString();

            steamActive = true;
        } catch(Exception)
        {
            // Any failure during setup leaves steamActive false, so Update and DisposeClient skip
            // Steam calls.
            steamActive = false;
        }
        
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    //Client Connection/////////////////////////////////////////////

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    /// <summary>
    /// Static so that other code can shut the client down. It does nothing unless setup succeeded
    /// and a client exists.
    /// </summary>
    public static void DisposeClient()
    {
        if (steamActive && Client.Instance != null)
        {
            Client.Instance.Dispose();
        }
    }

    void OnDestroy()
    {
        


    }


    void OnApplicationQuit()
    {
        if (steamActive)
        {
            DisposeClient();
        }

    }


   ////////////////////////////////////////////////////////////////


    // Update is called once per frame
    void Update()
    {
        // Pumps the client once per frame while it is active.
        if (steamActive && Client.Instance != null)
        {
            Client.Instance.Update();
        }
        
    }
}
