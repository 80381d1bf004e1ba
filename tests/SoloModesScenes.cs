// The host's part for the single-player jobs: what the menu and the target maps hold beyond the start's
// builders (example/Scenes.cs), which give the managers, the levels, the tanks and the tutorial course.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests
{
    static class SoloScenes
    {
        public const int TargetMaps = 7, TargetsPerMap = 6;
        /// <summary>The last target map unlocks at level 1 (the reward of that level).</summary>
        public const int LockedTargetLevel = 1;
        public static Playlist targetPlaylist;
        public static TutorialSign[] signs;
        public static FinishLine finish;

        /// <summary>The start's scenes, with the target menu and the experience panel in the menu, and the target maps.</summary>
        public static void RegisterAll()
        {
            Scenes.RegisterAll();
            // the pause menu's leave entry: its label follows the column LobbyOption sets (the start builds it fixed)
            Scenes.guiManagerPrefab.GetComponentInChildren<LobbyOption>(true).localizedText.doNotAutoSet = false;
            targetPlaylist = Scenes.Asset<Playlist>("Targets");
            targetPlaylist.listName = "Targets";
            for (int i = 1; i <= TargetMaps; i++)
            {
                Map m = Scenes.Asset<Map>("Target_" + i);
                m.scenePath = "Assets/Scenes/Targets/Target_" + i + ".unity";
                m.mapName = m.displayName = "Target " + i;
                m.zone = Map.Zone.RustValley;
                m.targetMap = true;
                m.medalTimes = new[] { 2000, 1500, 1000, 800 };
                if (i == TargetMaps) m.unlockedAtLevel = LockedTargetLevel;
                targetPlaylist.maps.Add(m);
                EngineHost.RegisterScene(m.scenePath, BuildTargetMap);
            }
            EngineHost.RegisterScene(Scenes.Lobby, () => { Scenes.BuildLobby(); BuildTargetMenu(); BuildExpMenu(); });
            EngineHost.RegisterScene(Scenes.Tutorial, () =>
            {
                Scenes.BuildTutorial();
                signs = Object.FindObjectsOfType<TutorialSign>().OrderBy(s => s.id).ToArray();
                finish = Object.FindObjectOfType<FinishLine>();
            });
            // the portal's board: the best (lowest) "Time" of each player, one board per "Map"
            GameSparksHost.DefineLeaderboard("leBoTest", "LeaderEvent", "Time", true, GameSparksHost.Aggregate.Best, "Map");
        }

        /// <summary>Eight rows of a leaderboard (rank, name, time) under <paramref name="parent"/>.</summary>
        static GameObject Board(Transform parent)
        {
            for (int i = 0; i < 8; i++)
            {
                var row = Scenes.Make<LeaderboardPanel>("Row" + i, parent);
                row.rankText = Scenes.Label("Rank", row.transform);
                row.nameText = Scenes.Label("Name", row.transform);
                row.timeText = Scenes.Label("Time", row.transform);
            }
            return parent.gameObject;
        }

        /// <summary>The target menu: a wheel of map options (each with its four medal tiers), the chosen map's name,
        /// best time and medals, and its leaderboard.</summary>
        static void BuildTargetMenu()
        {
            var root = Scenes.Obj("BreakTheTargets");
            var menu = Scenes.Add<BreakTheTargetsMenu>(Scenes.Obj("TargetWheel", root.transform));
            menu.targetPlaylist = targetPlaylist;
            menu.title = Scenes.Label("Title", root.transform);
            menu.bestLocalTime = Scenes.Label("BestTime", root.transform);
            menu.medals = new Image[4];
            for (int i = 0; i < 4; i++) menu.medals[i] = Scenes.Img("Medal" + i, root.transform);
            menu.regularMenu = Scenes.Obj("Regular", root.transform);
            menu.leaderboard = Board(Scenes.Obj("Leaderboard", root.transform).transform);
            menu.leaderboardTitle = Scenes.Label("BoardTitle", menu.leaderboard.transform);
            menu.leaderboardType = Scenes.Label("BoardType", menu.leaderboard.transform);
            // the wheel's children are its options only: it turns by moving its first and last child
            for (int i = 0; i < TargetMaps; i++)
            {
                var o = Scenes.Make<TargetMapOption>("Map" + i, menu.transform);
                Scenes.Add<Image>(o.gameObject);
                o.lockSprite = new Sprite { name = "Lock" };
                var tiers = Scenes.Obj("Medals", o.transform);
                for (int k = 0; k < 4; k++) Scenes.Obj("Tier" + k, tiers.transform);
            }
            var shown = Scenes.Make<ShownOnScreen>("TargetMenuAnimation");
            shown.screen = MainMenuManager.Screens.breakTheTargets;
            shown.target = root;
            root.SetActive(false);
        }

        /// <summary>The experience panel: level numbers, the bar, the level-up texts and a reward for each level
        /// (level 1 unlocks a target map, the others a modifier).</summary>
        static void BuildExpMenu()
        {
            var go = Scenes.Obj("ExpMenu", null, false);
            Scenes.Anim(go);
            var e = Scenes.Add<ExpMenu>(go);
            e.hiddenPos = new Vector3(0f, -1000f, 0f);
            e.expPos = new Vector3(0f, -300f, 0f);
            e.levelupPos = Vector3.zero;
            e.fillSpeed = 2f;
            e.greyColor = Color.gray;
            e.blackColor = Color.black;
            e.fade = Object.FindObjectOfType<Fade>();
            e.levelDisplay = Scenes.Make<DisplayLevelNum>("LevelNum", go.transform);
            Scenes.Add<TextMeshProUGUI>(e.levelDisplay.gameObject);
            e.rewards = new Reward[10];
            for (int i = 0; i < e.rewards.Length; i++)
                e.rewards[i] = new Reward { type = i == LockedTargetLevel ? Reward.RewardType.Target : Reward.RewardType.Mod, rewardImage = new Sprite { name = "Reward" + i } };
            Scenes.Parts(e);
            go.SetActive(true);
        }

        /// <summary>A target map: the start's level, a pit (a hazard), the run's clock and end panel, and the targets
        /// in a row above the ground.</summary>
        static void BuildTargetMap()
        {
            Scenes.BuildArena();
            var pit = new GameObject("Pit") { tag = "Hazard" };
            pit.transform.position = new Vector3(40f, -10f, 0f);
            pit.AddComponent<BoxCollider2D>().isTrigger = true;
            var go = Scenes.Obj("TargetManager", null, false);
            var tm = Scenes.Add<TargetManager>(go);
            tm.activePos = Vector3.zero;
            tm.hiddenPos = new Vector3(0f, -1200f, 0f);
            tm.timeScale = 1f;
            tm.medalColors = new[] { new Color(0.8f, 0.5f, 0.2f), Color.gray, Color.yellow, new Color(0f, 1f, 1f) };
            tm.medals = new Image[4];
            tm.targetUI = Scenes.Obj("TargetIcons", go.transform).transform;
            for (int i = 0; i < TargetsPerMap; i++) Scenes.Obj("Icon" + i, tm.targetUI);
            tm.endPanel = Scenes.Obj("EndPanel", go.transform);
            for (int i = 0; i < 4; i++) tm.medals[i] = Scenes.Img("Medal" + i, tm.endPanel.transform);
            tm.leaderboardCanvas = Board(Scenes.Obj("LeaderboardCanvas", tm.endPanel.transform, false).transform);
            tm.playerIcons = new GameObject[Scenes.characters.Length];
            for (int i = 0; i < tm.playerIcons.Length; i++)
            {
                tm.playerIcons[i] = EngineHost.CreatePrefab("PlayerIcon" + i);
                tm.playerIcons[i].AddComponent<RectTransform>();
            }
            Scenes.Parts(tm);
            go.SetActive(true);
            for (int i = 0; i < TargetsPerMap; i++)
            {
                var t = Scenes.Make<TargetModeTarget>("Target" + i);
                t.transform.position = new Vector3(-15f + 6f * i, 12f, 0f);
                t.gameObject.AddComponent<CircleCollider2D>().radius = 1f;
            }
        }
    }

    /// <summary>Host side (not a game class): the menu animation's part, which shows an object on one screen only.</summary>
    public class ShownOnScreen : MonoBehaviour
    {
        public MainMenuManager.Screens screen;
        public GameObject target;

        void LateUpdate()
        {
            target.SetActive(MainMenuManager.currentScreen == screen);
        }
    }
}
