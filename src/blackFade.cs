/*
 * Loads the scene named Lobby, unloading every scene that is currently open.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class blackFade : MonoBehaviour
{
    public void LoadLobby()
    {
        SceneManager.LoadScene("Lobby");
    }
}
