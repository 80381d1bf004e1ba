using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads scenes for the whole game and quits it. One copy lives across scenes (made by
/// ManagerManager); loading stays true from the request until the new scene is in.
/// </summary>
public class SceneLoader : MonoBehaviour
{
    public static SceneLoader instance;
    public static bool loading;

    public bool quitting;

    const string onlineLobby = "LobbyOnline";
    const string goldRoom = "GOLDROOM";

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        // A loader that goes away mid-load must not leave every menu thinking a load still runs.
        if (instance == this)
        {
            instance = null;
            loading = false;
        }
    }

    /// <summary>
    /// Takes a scene name ("Lobby") or an asset path ("Assets/Scenes/RustValley_1.unity").
    /// </summary>
    public static void LoadSceneByName(string name)
    {
        Load(ToSceneName(name));
    }

    /// <summary>
    /// Without reload, asking for the scene that is already open does nothing.
    /// </summary>
    public static void LoadSceneByPath(string path, bool reload)
    {
        string name = ToSceneName(path);
        if (!reload && SceneManager.GetActiveScene().name == name)
            return;
        Load(name);
    }

    public static void LoadOnlineLobby()
    {
        MainMenuManager.startingScreen = MainMenuManager.Screens.lobby;
        Load(onlineLobby);
    }

    public static void LoadGoldRoom()
    {
        Load(goldRoom);
    }

    public static void CloseGame()
    {
        if (instance != null)
            instance.quitting = true;
        Application.Quit();
    }

    static string ToSceneName(string nameOrPath)
    {
        if (nameOrPath.EndsWith(".unity") || nameOrPath.Contains("/"))
            return Path.GetFileNameWithoutExtension(nameOrPath);
        return nameOrPath;
    }

    static void Load(string name)
    {
        Debug.Log("Loading scene " + name);
        if (instance == null || !instance.gameObject.activeInHierarchy)
        {
            SceneManager.LoadScene(name);
            return;
        }
        loading = true;
        instance.StartCoroutine(instance.LoadRoutine(name));
    }

    IEnumerator LoadRoutine(string name)
    {
        AsyncOperation op = SceneManager.LoadSceneAsync(name);
        while (op != null && !op.isDone)
            yield return null;
        loading = false;
    }
}
