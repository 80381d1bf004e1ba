/*
 * Shows a modal error panel with a localized or custom message and an optional countdown. When it
 * is dismissed, by Cancel or when the countdown ends, it ends the network session and sends the
 * player back to a menu or lobby. The GTFO overloads and GoldRoomError fill in the panel and set
 * active; if the panel is already active they only switch layouts and leave the text alone. The
 * overridden Update skips BasicMenu's screen-based activation, so active changes only through
 * these methods and BackOut. BackOut picks its route from the network mode, whether the player is
 * in the offline lobby, and the mainMenu flag stored by GTFO.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ErrorPanel : BasicMenu
{
    public TextMeshProUGUI headerText;
    public TextMeshProUGUI descriptionText;
    public TextMeshProUGUI timerText;

    public GameObject standardObj;
    public GameObject goldObj;
    public GameObject goldClosedObj;
    public GameObject goldKickObj;

    /// <summary>
    /// The countdown starts from this value and includes zero, so it shows backOutTime + 1 numbers.
    /// </summary>
    public int backOutTime;

    /// <summary>
    /// Set when BackOut runs. Nothing in this class resets it.
    /// </summary>
    public bool dismissed;

    /// <summary>
    /// Stored by the GTFO overloads. When true, the matchmaking branch of BackOut disconnects
    /// instead of resetting the game.
    /// </summary>
    bool mainMenu;

    public Vector3 hiddenPos;
    public Vector3 activePos;

    /// <summary>
    /// Each row holds the header and description text IDs for one error code. The code is the row
    /// index, from 0 to 7, and is also what EndgameManager.ErrorMode casts to. An index outside
    /// that range throws, and GTFO catches it.
    /// </summary>
    int[,] localizedErrorCodes = new int[,] { { 203, 225 }, { 204, 226 }, { 227, 228 }, { 203, 229 },{ 230, 231 },{ 48,48 },{ 203, 266 }, { 203, 274 } };

    /// <summary>
    /// Does not call base.Update, so UpdateActive never runs and input is read whenever active is
    /// set. The inherited HandleInput turns Cancel into BackOut.
    /// </summary>
    public override void Update()
    {
        if (active)
            HandleInput();

        Vector3 desiredPos = !active ? hiddenPos : activePos;

        rt.anchoredPosition = Vector3.Lerp(rt.anchoredPosition, desiredPos, 8 * Time.unscaledDeltaTime);
    }

    public override void BackOut()
    {
        dismissed = true;


        if (NetworkManager.currentMode == NetworkManager.Mode.Matchmaking)
        {
            // An online session not started from the main menu: reset the game, drop the other
            // players, then reload a lobby scene.
            if (!GameManager.InOfflineLobby() && !mainMenu)
            {
                GameManager.instance.ResetGame();
                NetworkManager.DropOutRandos();


                // Coming from the online lobby, the player goes back to the title screen in the
                // Lobby scene. From anywhere else, they reload the online lobby.
                if (GameManager.InOnlineLobby())
                {
                    MainMenuManager.startingScreen = MainMenuManager.Screens.title;
                    MainMenuManager.currentScreen = MainMenuManager.Screens.title;
                    SceneLoader.LoadSceneByName("Lobby");
                }
                else
                {
                    MainMenuManager.startingScreen = MainMenuManager.Screens.lobby;
                    MainMenuManager.currentScreen = MainMenuManager.Screens.lobby;
                    SceneLoader.LoadOnlineLobby();
                }

                
            }
            else
            {
                // Otherwise, disconnect and return to previousScreen, reloading the Lobby level
                // unless the player is already in the offline lobby.
                PhotonNetwork.Disconnect();
                MainMenuManager.startingScreen = previousScreen;
                MainMenuManager.currentScreen = previousScreen;
                GameManager.instance.ClearPlayers();
                if (!GameManager.InOfflineLobby())
                {
                    GameManager.instance.ResetGame();
                    PhotonNetwork.LoadLevel("Lobby");
                }
                else
                {
                    // In the offline lobby no scene loads. The panel just hides, and the screen
                    // change above takes effect.
                    active = false;
                }
            }
        }
        else
        {
            PhotonNetwork.Disconnect();
            MainMenuManager.startingScreen = previousScreen;
            MainMenuManager.currentScreen = previousScreen;
            GameManager.instance.ClearPlayers();
            if (!GameManager.InOfflineLobby())
            {
                GameManager.instance.ResetGame();
                PhotonNetwork.LoadLevel("Lobby");
            }
            else
            {
                active = false;
            }
        }

    }
    /// <summary>
    /// Shows a localized error chosen by row index code. With timer set, it counts down and then
    /// backs out on its own. Without it, a fixed message replaces the countdown and the panel waits
    /// for Cancel.
    /// </summary>
    public void GTFO(int code = 0, bool timer = true, bool mainMenu = false)
    {
        standardObj.SetActive(true);
        goldObj.SetActive(false);
        Debug.Log("Throwing error.");

        if (!active)
        {
            // If the lookup fails, for example on a bad code index, the failure is logged and the
            // panel still opens with whatever text the fields held before.
            try
            {
                this.mainMenu = mainMenu;

                // The connection stays open only in a non-private mode where the party has at
                // least two members and this client belongs to it.
                if (NetworkManager.currentMode == NetworkManager.Mode.Private || NetworkManager.instance.masterPartySize < 2 || !NetworkManager.GetMyClient().inMasterParty)
                    PhotonNetwork.Disconnect();

                headerText.text = LocalizedText.GetText(localizedErrorCodes[code, 0]);

                GameManager.AnalyticsEvent("OnlineError", new Dictionary<string, object>() { { "errorMessage", LocalizedText.GetText(localizedErrorCodes[code, 0]) } });

                descriptionText.text = LocalizedText.GetText(localizedErrorCodes[code, 1]);

               
            }
            catch (System.Exception e)
            {
                Debug.LogError("Failed to display error (csv issue?)\n" + e);
            }

            active = true;

            StopCoroutine(TimeOut());
            if (timer)
            {
                StartCoroutine(TimeOut());
            }
            else
            {
                timerText.text = "(Check the site you bought the game at)";
            }
      
        }
    }
    /// <summary>
    /// Converts the enum to its integer row index in localizedErrorCodes.
    /// </summary>
    public void GTFO(EndgameManager.ErrorMode mode, bool timer = true, bool mainMenu = false)
    {
        GTFO((int)mode, timer, mainMenu);
    }
    /// <summary>
    /// Shows the gold-room layout, disconnects every time and always starts the countdown. Code 0
    /// shows the closed message, 1 shows the kick message, and any other value shows neither.
    /// </summary>
    public void GoldRoomError(int code = 0)
    {
        standardObj.SetActive(false);
        goldObj.SetActive(true);
        if (!active)
        {
            active = true;

            PhotonNetwork.Disconnect();

            StopCoroutine(TimeOut());
            StartCoroutine(TimeOut());

            goldClosedObj.SetActive(code == 0);
            goldKickObj.SetActive(code == 1);
        }
    }
    /// <summary>
    /// Same as the code-based overload but with caller-supplied text. Here the only reason to
    /// disconnect is a party smaller than two.
    /// </summary>
    public void GTFO(string header, string desc, bool timer = true, bool mainMenu = false)
    {
        standardObj.SetActive(true);
        goldObj.SetActive(false);
        Debug.Log("Throwing error.");

        if (!active)
        {
            this.mainMenu = mainMenu;

            if (NetworkManager.instance.masterPartySize < 2)
                PhotonNetwork.Disconnect();

            headerText.text = header;

            GameManager.AnalyticsEvent("OnlineError", new Dictionary<string, object>() { { "errorMessage", header } });
            descriptionText.text = desc;

            active = true;

            StopCoroutine(TimeOut());
            if (timer)
            {
                StartCoroutine(TimeOut());
            }
            else
            {
                timerText.text = "(Check the site you bought the game at)";
            }
        }
    }

    /// <summary>
    /// Waits half a second, then once per second shows text 243 with "#" replaced by the remaining
    /// count. With backOutTime 5 it shows 5, 4, 3, 2, 1, 0, which takes about 6.5 s, and then backs
    /// out unless a scene is loading. Because it waits in real time, it still runs when timeScale
    /// is 0.
    /// </summary>
    IEnumerator TimeOut()
    {
        int i = backOutTime;

        yield return new WaitForSecondsRealtime(0.5f);

        while(i >= 0)
        {
            timerText.text = LocalizedText.GetText(243).Replace("#", string.Empty + i);
            yield return new WaitForSecondsRealtime(1);
            i--;
        }

        if (!SceneLoader.loading) BackOut();
    }
}
