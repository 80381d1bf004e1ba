/*
 * Vertical carousel menu for target-breaking maps, with a leaderboard panel that can be toggled on
 * and off. The child TargetMapOption list is rotated so the centred option always sits at index
 * middleSelection, while selection tracks which playlist map is shown there. Up and Down rotate
 * both the list and the child transforms, refill the slot that wrapped round, and shift the
 * container offset, which LerpTowardsProperOrder eases back each frame to animate the scroll.
 * SetText shows the centred map's local best time and medals, and PopulateLeaderboard fetches
 * either a player-centred board or a global board through GameSparksManager.
 */
using FMODUnity;
using GameSparks.Api.Responses;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BreakTheTargetsMenu : MonoBehaviour
{
    public static BreakTheTargetsMenu instance;
    /// <summary>
    /// Index of the centre slot in mapOptions; every rotation keeps the focused option at this
    /// index.
    /// </summary>
    private static int middleSelection = 3;
    /// <summary>
    /// Static, so the last centred map index outlives this instance and Initialize can scroll back
    /// to it when the menu is built again.
    /// </summary>
    private static int lastSelection = 0;
    /// <summary>
    /// Playlist index of the map in the centre slot, kept in range by wrapSelection.
    /// </summary>
    private int selection = middleSelection;
    public Playlist targetPlaylist;

    /// <summary>
    /// Target sizes: the centred option grows toward big and every other option shrinks toward
    /// small.
    /// </summary>
    private Vector2 small = new Vector2(500f, 100f);
    private Vector2 big = new Vector2(500f, 200f);

    private List<TargetMapOption> mapOptions;

    private TargetMapOption selectedMap;

    public TextMeshProUGUI title, bestLocalTime;

    public float rectOffset;
    /// <summary>
    /// Seconds of unscaled time left during which input is ignored; Initialize sets it to 1.
    /// </summary>
    private float inputBuffer;

    public Vector3 initPos;

    public Image[] medals;

    private int clearTime = 0;

    public GameObject leaderboard;
    public GameObject regularMenu;
    public TextMeshProUGUI leaderboardTitle;
    public TextMeshProUGUI leaderboardType;

    /// <summary>
    /// False shows the board around the player; true shows the global top entries.
    /// </summary>
    private bool globalLeaderboard;

    public const bool isConsole = false;

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // Reset before Initialize, which counts its rotations from the centre slot.
        selection = middleSelection;
        mapOptions = new List<TargetMapOption>();
        // Child order at this point decides which option receives which playlist map.
        mapOptions.AddRange(GetComponentsInChildren<TargetMapOption>());

        Initialize();

        selectedMap = mapOptions[middleSelection];

        initPos = transform.localPosition;

        leaderboard.SetActive(false);
        regularMenu.SetActive(true);
    }

    private void Update()
    {
        // Input waits for both the buffer and any scene load, but easing runs every frame
        // regardless.
        if(inputBuffer > 0f)
        {
            inputBuffer -= Time.unscaledDeltaTime;
        }
        else if(!SceneLoader.loading)
        {
            HandleInput();
        }
        LerpTowardsProperOrder();
    }

    void SetLeaderboard()
    {
        // Refreshes only while the leaderboard is shown, so Up and Down calls made while it is
        // hidden do nothing here.
        if(leaderboard.activeSelf)
        {
            if(!globalLeaderboard)
            {
                leaderboardType.text = GameSparksManager.GetName();
            }
            else
            {
                leaderboardType.text = LocalizedText.GetText(211);
            }

            leaderboardTitle.text = mapOptions[middleSelection].map.mapName;
            StartCoroutine(PopulateLeaderboard());
        }
    }

    private void Initialize()
    {
        Debug.Log("Initialze Target Menu!!!");
        for(int i = 0; i < mapOptions.Count; i++)
        {
            // Option i starts with playlist map i, so the centre slot shows map 3, which matches
            // selection.
            mapOptions[i].Initialize(targetPlaylist.maps[i], targetPlaylist.maps[i].GetMapNumber(), targetPlaylist);
        }

        // Rotates from the centre to the remembered map. For example, lastSelection 1 means two Up
        // calls, taking selection from 3 to 2 to 1.
        if(lastSelection < middleSelection)
        {
            int rots = middleSelection - lastSelection;
            for(int i = 0; i < rots; i++)
            {
                Up();
            }
        }
        else if(lastSelection > middleSelection)
        {
            int rots = lastSelection - middleSelection;
            for(int i = 0; i < rots; i++)
            {
                Down();
            }
        }

        SetText();
        // Blocks input for one second after the menu is built.
        inputBuffer = 1f;
    }

    private void LerpTowardsProperOrder()
    {
        // An easing factor of ten times the frame time moves sizes and offset about a sixth of the
        // remaining way per frame at 60 fps.
        for(int i = 0; i < mapOptions.Count; i++)
        {
            if(i == middleSelection)
            {
                mapOptions[i].rt.sizeDelta = Vector2.Lerp(mapOptions[i].rt.sizeDelta, big, Time.unscaledDeltaTime * 10f);
            }
            else
            {
                mapOptions[i].rt.sizeDelta = Vector2.Lerp(mapOptions[i].rt.sizeDelta, small, Time.unscaledDeltaTime * 10f);
            }
        }

        rectOffset = Mathf.Lerp(rectOffset, 0f, Time.unscaledDeltaTime * 10f);

        // The container sits at its start position plus the decaying offset.
        transform.localPosition = initPos + Vector3.up * rectOffset;
    }

    private void SetText()
    {
        // Locked maps show text 205 instead of the map name.
        title.text = mapOptions[middleSelection].IsLocked() ? LocalizedText.GetText(205) : targetPlaylist.maps[selection].mapName.ToUpper();
        bool hasntBeaten = true;

        int ind = 0;
        // The first saved record whose map string appears in the centred map's scene path is used.
        foreach(TargetBest b in SaveData.targetBest)
        {
            if(mapOptions[middleSelection].map.scenePath.Contains(b.map))
            {
                hasntBeaten = false;
                bestLocalTime.text = LocalizedText.GetText(196) + ": " + TimeHelper.GetTimeString(b.clearTime);
                ind = b.clearTime;
                break;
            }
        }

        if(hasntBeaten)
        {
            bestLocalTime.text = "N/A";
            for(int i = 0; i < medals.Length; i++)
            {
                medals[i].enabled = false;
            }
        }
        else
        {
            // Lower times are better. With a best of 40 and medal times 30, 45 and 60, medal 0
            // stays hidden while medals 1 and 2 show.
            for(int i = 0; i < medals.Length; i++)
            {
                medals[i].enabled = (ind <= targetPlaylist.maps[selection].medalTimes[i]);
            }
        }
    }

    private void HandleInput()
    {
        // The else-if chain handles at most one action per frame; the positive vertical button
        // moves to the next map.
        if(UIControls.instance.controls.GetButtonDown("UIVertical"))
        {
            Down();
            RuntimeManager.PlayOneShot("event:/UI_Nav");
            SetText();
        }
        else if(UIControls.instance.controls.GetNegativeButtonDown("UIVertical"))
        {
            Up();
            RuntimeManager.PlayOneShot("event:/UI_Nav");
            SetText();
        }
        else if(UIControls.instance.controls.GetButtonDown("Confirm"))
        {
            mapOptions[middleSelection].Activate();
            RuntimeManager.PlayOneShot("event:/UI_Soft_Confirm");
        }
        else if(UIControls.instance.controls.GetButtonDown("ContextAction1"))
        {
            RuntimeManager.PlayOneShot("event:/UI_Nav");
            ToggleLeaderboard();
        }
        else if(UIControls.instance.controls.GetButtonDown("ContextAction2"))
        {
            RuntimeManager.PlayOneShot("event:/UI_Soft_Confirm");
            if(leaderboard.activeSelf)
            {
                SwitchLeaderboards();
            }
        }
        else if(UIControls.instance.controls.GetButtonDown("Cancel"))
        {
            // If the leaderboard is open it is toggled shut, restoring the regular menu, before
            // the screen changes to the title.
            if(leaderboard.activeSelf)
            {
                leaderboard.gameObject.SetActive(!leaderboard.activeSelf);
                regularMenu.gameObject.SetActive(!leaderboard.activeSelf);
                SetLeaderboard();
            }

            MainMenuManager.instance.GoToScreen(MainMenuManager.Screens.title);
        }
    }

    private void ToggleLeaderboard()
    {
        // regularMenu always takes the opposite state of the leaderboard, so exactly one of them
        // is shown.
        leaderboard.gameObject.SetActive(!leaderboard.activeSelf);
        regularMenu.gameObject.SetActive(!leaderboard.activeSelf);

        SetLeaderboard();
    }

    private void Down()
    {
        selection++;
        selection = wrapSelection(selection);
        lastSelection = selection;

        // Moves the top child to the bottom and rotates the list the same way, so list order keeps
        // matching sibling order.
        transform.GetChild(0).SetAsLastSibling();
        mapOptions.Add(mapOptions[0]);
        mapOptions.RemoveAt(0);

        // The slot that wrapped to the end is refilled with the map three places after the new
        // selection.
        mapOptions[mapOptions.Count - 1].Initialize(targetPlaylist.maps[wrapSelection(selection + 3)], targetPlaylist.maps[wrapSelection(selection + 3)].GetMapNumber(), targetPlaylist);

        // Offsets the container by one 110-unit row so the rotation does not jump; easing the
        // offset back to zero shows as a scroll.
        rectOffset -= 110f;
        SetLeaderboard();
    }

    private void Up()
    {
        selection--;
        selection = wrapSelection(selection);
        lastSelection = selection;

        transform.GetChild(transform.childCount - 1).SetAsFirstSibling();
        mapOptions.Insert(0, mapOptions[mapOptions.Count - 1]);
        mapOptions.RemoveAt(mapOptions.Count - 1);

        mapOptions[0].Initialize(targetPlaylist.maps[wrapSelection(selection - 3)], targetPlaylist.maps[wrapSelection(selection - 3)].GetMapNumber(), targetPlaylist);

        rectOffset += 110f;
        SetLeaderboard();
    }

    /// <summary>
    /// Corrects by one playlist length only, so x must lie no more than one length outside the
    /// range. With 10 maps, 12 becomes 2 and -1 becomes 9.
    /// </summary>
    private int wrapSelection(int x)
    {
        if(x < 0)
        {
            x += targetPlaylist.maps.Count;
        }
        else if(x >= targetPlaylist.maps.Count)
        {
            x -= targetPlaylist.maps.Count;
        }

        return x;
    }

    private void SwitchLeaderboards()
    {
        globalLeaderboard = !globalLeaderboard;

        if(!globalLeaderboard)
        {
            leaderboardType.text = GameSparksManager.GetName();
        }
        else
        {
            leaderboardType.text = LocalizedText.GetText(211);
        }

        foreach(LeaderboardPanel panel in GetComponentsInChildren<LeaderboardPanel>())
        {
            // Blanks the panels while the new board loads.
            panel.Populate(null);
        }

        StartCoroutine(PopulateLeaderboard());
    }

    IEnumerator PopulateLeaderboard()
    {

        if(!globalLeaderboard)
        {
            List<AroundMeLeaderboardResponse._LeaderboardData> fetchedBoard = null;
            // The board id is the prefix plus the scene file name without its extension; for
            // example, Maps/Lake.unity gives "leBoTest.Map.Lake".
            GameSparksManager.instance.FetchAroundMeBoardTrigger("leBoTest.Map." + System.IO.Path.GetFileNameWithoutExtension(mapOptions[middleSelection].map.scenePath), 8);

            // The coroutine polls once per frame until the manager clears this flag, then reads
            // the loaded board.
            GameSparksManager.instance.fetchingEntryBoardFlag = true;
            while(GameSparksManager.instance.fetchingEntryBoardFlag)
            {
                yield return null;
            }
            fetchedBoard = GameSparksManager.instance.loadedAroundMeBoard;

            // Sorted in ascending order of the stored Time value, so the fastest entry comes
            // first.
            fetchedBoard = fetchedBoard.OrderBy(o => o.JSONData["Time"]).ToList();

            LeaderboardPanel[] panels = leaderboard.GetComponentsInChildren<LeaderboardPanel>();

            leaderboardType.text = GameSparksManager.GetName();

            int aroundMeOffset = 0;

            // If the player is at index 4 or later, the window shifts so they land in the fifth
            // panel. For example, at index 6 the offset is 2 and the panels show entries from 2
            // onward.
            for(int i = 0; i < fetchedBoard.Count; i++)
            {
                if(fetchedBoard[i].UserId == GameSparksManager.GetID() && i >= 4)
                {
                    aroundMeOffset = i - 4;
                }
            }

            for(int i = 0; i < panels.Length; i++)
            {
                // Panels past the end of the fetched entries are cleared with null.
                if(i + aroundMeOffset < fetchedBoard.Count)
                {
                    panels[i].PopulateAroundMe(fetchedBoard[i + aroundMeOffset]);
                }
                else
                {
                    panels[i].PopulateAroundMe(null);
                }
            }
        }
        else
        {
            List<LeaderboardDataResponse._LeaderboardData> fetchedBoard = null;
            GameSparksManager.instance.FetchBoardTrigger("leBoTest.Map." + System.IO.Path.GetFileNameWithoutExtension(mapOptions[middleSelection].map.scenePath));

            GameSparksManager.instance.fetchingBoardFlag = true;
            while(GameSparksManager.instance.fetchingBoardFlag)
            {
                yield return null;
            }
            fetchedBoard = GameSparksManager.instance.loadedBoard;

            fetchedBoard = fetchedBoard.OrderBy(o => o.JSONData["Time"]).ToList();

            LeaderboardPanel[] panels = leaderboard.GetComponentsInChildren<LeaderboardPanel>();

            leaderboardType.text = LocalizedText.GetText(211);

            // The global board fills panels in rank order, starting from the top entry.
            for(int i = 0; i < panels.Length; i++)
            {
                if(i < fetchedBoard.Count)
                {
                    panels[i].Populate(fetchedBoard[i]);
                }
                else
                {
                    panels[i].Populate(null);
                }
            }
        }

    }
}
