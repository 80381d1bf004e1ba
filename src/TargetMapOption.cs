/*
 * Menu entry for one target map. Initialize shows the map's screenshot, or the lock sprite when
 * the map is locked or the screenshot is missing, and lights the medal icons under the first child
 * that the saved best time has earned. Activate switches to the target mode and loads the map.
 */
using UnityEngine;
using UnityEngine.UI;

public class TargetMapOption : MenuOption {
	/// <summary>
	/// The sibling index is used to index targetPlaylist.maps for medal times, so sibling order
	/// must match the playlist order.
	/// </summary>
	public int selection;
	[HideInInspector]
	public Map map;
	int mapIndex;
	public Sprite lockSprite;


	private void Awake() {
		this.selection = this.transform.GetSiblingIndex();
		rt = this.GetComponent<RectTransform>();
	}

	public void Initialize(Map map, int mapIndex, Playlist targetPlaylist) {
		this.map = map;
		this.mapIndex = mapIndex;
		Image image = GetComponent<Image>();
		image.enabled = true;

		//Generate the screenshot path. Lock if the file isn't there.
		if (this.IsLocked()) {
			image.sprite = lockSprite;
		} else {
			string screenshotPath = CameraController.SceneNameToScreenshotPath(map.scenePath, true);
			image.sprite = (Sprite)Resources.Load(screenshotPath, typeof(Sprite));
			// Resources.Load returns null for a missing asset, and the lock sprite is used in that
			// case.
			if (image.sprite == null) {
				image.sprite = lockSprite;
			}
		}

		bool empty = true;
		int bestTime = 0;
		// The first saved entry whose map name is contained in this scenePath supplies the best
		// time.
		foreach (TargetBest targetBest in SaveData.targetBest) {
			if (map.scenePath.Contains(targetBest.map)) {
				empty = false;
				bestTime = targetBest.clearTime;
				break;
			}
		}
		if(empty) {
			for(int i = 0; i < transform.GetChild(0).childCount; ++i) {
				transform.GetChild(0).GetChild(i).gameObject.SetActive(false);
			}
		} else {
			for (int i = 0; i < transform.GetChild(0).childCount; ++i) {
				// Icon i shows when the best time is at or under that medal's time.
				transform.GetChild(0).GetChild(i).gameObject.SetActive(bestTime <= targetPlaylist.maps[selection].medalTimes[i]);
			}
		}
	}

   public bool IsLocked() {
      return map == null || map.IsLocked();
   }

   public override void Activate() {
		// Does nothing if the map or the chosen character is locked, or if a level-up is in
		// progress.
		if (!IsLocked() && !GameManager.instance.characters[SinglePlayerPanel.singlePlayerChar].IsLocked() && !ExpMenu.LevellingUp) {
			GameManager.instance.ClearPlayers();
			GameManager.instance.singlePlayerController = PromptManager.GetActivePlayer();
			ModManager.SetGameMode(ModManager.GameMode.BreakTheTargets);
			GameManager.currentPlaylist = BreakTheTargetsMenu.instance.targetPlaylist;
			GameManager.currentPlaylist.SetCurrentLevel(map);
			MusicManager.instance.startFadeOut(MusicManager.instance.masteri, MusicManager.FadeOutType.song, false);
			MusicManager.instance.loadAmbience(GameManager.GetPlaylist(map.zone).ambiencePath);
			SceneLoader.LoadSceneByName(map.scenePath);
		}
	}
}
