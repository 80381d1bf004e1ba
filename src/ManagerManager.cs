/*
 * Makes sure the global manager objects exist: Awake instantiates the assigned prefab for each
 * manager whose static instance is still null and leaves existing managers untouched, so the scene
 * holding this object can be loaded on its own.
 */
using UnityEngine;

public class ManagerManager : MonoBehaviour
{
	/// <summary>
	/// gameManager is instantiated, like the others, when no GameManager exists yet.
	/// </summary>
	public GameObject gameManager;
	public GameObject guiManager;
	public GameObject particleManager;
	public GameObject musicManager;
	public GameObject sceneLoader;
	public GameObject gameSparksManager;
	public GameObject steamManager;
	public GameObject achievementManager;

	private void Awake()
	{
		if (GameManager.instance == null) Instantiate(gameManager);
		if (ParticleManager.instance == null) Instantiate(particleManager);
		if (MusicManager.instance == null) Instantiate(musicManager);
		if (SceneLoader.instance == null ) Instantiate(sceneLoader);
		if (GUIManager.instance == null) Instantiate(guiManager);
		if (GameSparksManager.instance == null) Instantiate(gameSparksManager);
		if (SteamManager.instance == null) Instantiate(steamManager);
		if (AchievementManager.instance == null) Instantiate(achievementManager);

	}
}
