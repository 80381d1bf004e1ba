/*
 * Runs online play on Photon through one component that hands control along Photon callbacks.
 * Disconnect leads to OnDisconnectedFromPhoton (reconnect to a region), then OnConnectedToMaster
 * (join the lobby), then OnJoinedLobby, which reads the static status set beforehand and either
 * creates a room or searches for one. A failed search retries, then hosts in the home region or
 * moves to the next backup region sorted by ping. Inside a room, Update runs every frame: the
 * master client keeps the room's mode, scoring, size and openness in step with local state, and
 * other clients read those values back. A hosting coroutine waits for enough ready players, picks
 * a mode and map, and launches through an RPC, while other RPCs copy mods, scores, teams, medals
 * and maps from the master. Most of the shared state is static, so it outlives any one
 * NetworkManager instance.
 */
using System;
using System.Collections;
using ExitGames.Client.Photon;
using FMODUnity;
using GameSparks.Api;
using Photon;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;

public class NetworkManager : PunBehaviour
{
	/// <summary>
	/// One NetworkedClient per connected machine, rebuilt by GatherClients in view-ID order. It is
	/// static, so a new NetworkManager keeps the old list, and the party, readiness and error
	/// checks below all read it.
	/// </summary>
	public static List<NetworkedClient> clientList;

	/// <summary>
	/// Set in Awake and in Spawn. Update destroys any NetworkManager whose object is not this one.
	/// </summary>
	public static NetworkManager instance;

	/// <summary>
	/// Read only through banOutdatedClients, which also returns true when no instance exists.
	/// </summary>
	[SerializeField]
	private bool BAN_OUTDATED = true;

	/// <summary>
	/// Published each frame as the byte player property "preferredMap". ChooseRandomMap picks among
	/// these values from all players.
	/// </summary>
	public static Map.Zone preferredMap = Map.Zone.Random;

	/// <summary>
	/// Bounds for the numeric room names GetEmptyRoom hands out. Together with MaxRoomCode this
	/// gives 9000 possible codes.
	/// </summary>
	private static int MinRoomCode = 1000;

	private static int MaxRoomCode = 9999;

	/// <summary>
	/// Mode the current room runs. The master publishes it as room property "mode", and
	/// HostMatchmakingRoutine and SetGameMode change it.
	/// </summary>
	public static NetworkManager.PlayerMode currentPlayerMode;

	/// <summary>
	/// The local player's choice. It is published as player property "mode" and used to filter
	/// rooms in JoinRandomRoom.
	/// </summary>
	public static NetworkManager.PlayerMode selectedPlayerMode;

	public static NetworkManager.Mode currentMode;

	/// <summary>
	/// Chosen before each disconnect. OnJoinedLobby branches on it to host or search once the
	/// reconnect finishes.
	/// </summary>
	public static NetworkManager.Status status;

	public NetworkManager.PlayerMode playerModeExpose;

	/// <summary>
	/// Written into the room's "password" property in OnCreatedRoom.
	/// </summary>
	public static string password;

	private string message = string.Empty;

	/// <summary>
	/// Counts down in UpdateGUITimer and is clamped at zero.
	/// </summary>
	private float timer;

	/// <summary>
	/// Unscaled seconds spent while connecting is true, reset to zero otherwise. LaunchMap reports
	/// it as the queue time.
	/// </summary>
	private float connectionTime;

	/// <summary>
	/// Join attempts left in the current search. JoinRandomRoom sets it and OnPhotonJoinRoomFailed
	/// decides from it whether to retry.
	/// </summary>
	private int connectionTries;

	public static string RoomToJoin;

	public static bool connecting;

	/// <summary>
	/// Set by UpdatePlayerMode. ReadyToLaunch uses it as the required player count when none is
	/// given.
	/// </summary>
	public int minPlayers;

	public int maxPlayers;

	/// <summary>
	/// True while hosting or joining in matchmaking. Join failures are only handled while it is
	/// set, and TimeOut and UpdateMode skip work while it is.
	/// </summary>
	public static bool searching;

	/// <summary>
	/// OnCreatedRoom turns this into openToRandoms, with openToFriends set to its opposite.
	/// </summary>
	public static bool acceptingRandoms;

	public float messageTime;

	/// <summary>
	/// Seconds of a ready but short room before the host drops to 1v1 or FFA. Both fallback timers
	/// in HostMatchmakingRoutine start from this value.
	/// </summary>
	public float duelFallbackTime;

	/// <summary>
	/// Upper bound of the random wait after which a lone host leaves for a backup region. The lower
	/// bound is regionFallbackTime_min.
	/// </summary>
	public float regionFallbackTime_max;

	public float regionFallbackTime_min;

	public bool ready;

	public bool levelInit;

	public bool online;

	public bool roomVisible;

	public bool inPhotonLobby;

	/// <summary>
	/// Read once by OnDisconnectedFromPhoton and cleared there. When set, the disconnect is
	/// followed by a new connection.
	/// </summary>
	private bool reconnect;

	/// <summary>
	/// Rolled per hosting session in Random mode. When true, UpdatePlayerMode needs only two
	/// players instead of four.
	/// </summary>
	private bool secreto1v1;

	public bool connectingExpose;

	public bool openToRandoms;

	public bool openToFriends;

	public bool searchActive;

	public NetworkManager.Status exposedStatus;

	public NetworkManager.Mode modeExpose;

	public string passwordExpose;

	/// <summary>
	/// Built once in InitializeSettings and passed to every CreateRoom call.
	/// </summary>
	public static RoomOptions roomOptions;

	/// <summary>
	/// Reset in Awake to match only rooms open to randoms. UpdateExpectedRoom adds or removes the
	/// "mode" entry.
	/// </summary>
	public static ExitGames.Client.Photon.Hashtable expectedRoomProperties;

	/// <summary>
	/// Filled by PushScore from the master's digit string. recievedPenalties below is filled the
	/// same way.
	/// </summary>
	public Queue<int> recievedScores;

	public Queue<int> recievedPenalties;

	/// <summary>
	/// Static, so the region override is cleared once per process and not each time a manager is
	/// created.
	/// </summary>
	public static bool regionReset;

	public GameObject prefab;

	public bool ENABLE_GUI;

	public CloudRegionCode region;

	public CloudRegionCode homeRegionExpose;

	private bool quitting;

	/// <summary>
	/// Regions with a measured ping, sorted lowest first. Built once in InitBackupRegions.
	/// </summary>
	protected static List<Region> backupRegions;

	/// <summary>
	/// Working copy consumed from the front by TryBackupRegion and refilled from backupRegions when
	/// a cycle ends.
	/// </summary>
	protected static List<Region> currentBackupRegions;

	/// <summary>
	/// Region of the first master connection. inHomeRegion compares the current region against it
	/// to decide whether a failed search may host.
	/// </summary>
	protected static CloudRegionCode homeRegion;

	public static bool homeRegionAssigned;

	public static int numClients;

	public float KickRetryDelay;

	/// <summary>
	/// Kick appends the current room name here.
	/// </summary>
	public List<string> kickedCodes;

	/// <summary>
	/// When set, reconnects go to regionToOverride instead of the best cloud server.
	/// </summary>
	public bool overrideRegion;

	public CloudRegionCode regionToOverride;

	/// <summary>
	/// How many backup regions TryBackupRegion moves through before going back to the first region
	/// in the list.
	/// </summary>
	[SerializeField]
	private int numberOfBackupRegions;

	/// <summary>
	/// -1 means no backup cycle has started. TryBackupRegion counts it down and resets it.
	/// </summary>
	private int backupTriesRemaining = -1;

	/// <summary>
	/// Two-digit string codes for Photon cloud regions. GetRegionCode and GetRegionFromCode look up
	/// in both directions.
	/// </summary>
	public static Dictionary<string, CloudRegionCode> regionCodes = new Dictionary<string, CloudRegionCode>
	{
		{
			"11",
			CloudRegionCode.usw
		},
		{
			"12",
			CloudRegionCode.us
		},
		{
			"13",
			CloudRegionCode.cae
		},
		{
			"14",
			CloudRegionCode.eu
		},
		{
			"15",
			CloudRegionCode.kr
		},
		{
			"16",
			CloudRegionCode.jp
		},
		{
			"17",
			CloudRegionCode.ru
		},
		{
			"18",
			CloudRegionCode.rue
		},
		{
			"19",
			CloudRegionCode.au
		},
		{
			"20",
			CloudRegionCode.asia
		},
		{
			"21",
			CloudRegionCode.@in
		},
		{
			"22",
			CloudRegionCode.sa
		}
	};

	/// <summary>
	/// Enables the number-key toggles in HandleInput.
	/// </summary>
	[SerializeField]
	private bool ALLOW_DEV_COMMANDS;

	/// <summary>
	/// DEV_HOST_GOLDROOM and DEV_SPECTATOR are toggled by keys 1 and 2. Turning one on turns the
	/// other off.
	/// </summary>
	private static bool DEV_HOST_GOLDROOM = false;

	private static bool DEV_SPECTATOR = false;

	/// <summary>
	/// Room name compared without regard to case in CheckGoldRoomCode and used when hosting the
	/// gold room. GOLDROOM_REGION is where that host connects.
	/// </summary>
	private static string GOLDROOM_NAME = "GOLD";
    private static CloudRegionCode GOLDROOM_REGION = CloudRegionCode.us;

	[HideInInspector]
	public GoldRoomManager gold;

	public static int numClientsLoaded;

	/// <summary>
	/// Set when the host routine leaves for a backup region, so the next failed search goes to
	/// another region instead of hosting again. Cleared when used and in BackOutOfSearch.
	/// </summary>
	private bool skipHost;

	/// <summary>
	/// Cast to int and stored as the room property "onlineMode". Clients that are not master cast
	/// it back in UpdateMode.
	/// </summary>
	public enum Mode
	{
		None,
		Private,
		Matchmaking
	}

	/// <summary>
	/// Sent as an int in the "mode" properties. Random (0) accepts a room of any mode in
	/// JoinRandomRoom.
	/// </summary>
	public enum PlayerMode
	{
		Random,
		OneVOne,
		FFA,
		TwoVTwo
	}

	public enum Status
	{
		Disconnected,
		Reconnect,
		ConnectToPrivate,
		InitPrivateHost,
		InitDuoQueue,
		MatchmakingSearch,
		InitMatchmakingHost,
		MatchmakeHostParty,
		InLobbyRoom,
		PlayingGame = 12
	}

	/// <summary>
	/// Makes this instance the singleton and sets up the static state that later instances reuse.
	/// </summary>
	private void Awake()
	{
		Debug.Log("Creating Network Manager.");
		instance = this;
		// Clears any forced region only on the first Awake. Later instances keep the override
		// TryBackupRegion may have set for the next reconnect.
		if (!regionReset)
		{
			PhotonNetwork.OverrideBestCloudServer(CloudRegionCode.none);
			regionReset = true;
		}
		// Paired with the unsubscribe in OnDestroy, so a destroyed manager stops receiving events.
		PhotonNetwork.OnEventCall += this.OnEvent;
		expectedRoomProperties = new ExitGames.Client.Photon.Hashtable
		{
			{ "openToRandoms", true }
		};
		acceptingRandoms = false;
		if (clientList == null)
		{
			clientList = new List<NetworkedClient>();
		}
		// roomOptions is static, so the Photon send rates and room defaults are applied only once.
		if (roomOptions == null)
		{
			InitializeSettings();
		}
		gold = GetComponent<GoldRoomManager>();
	}

	/// <summary>
	/// When online, also removes this view's buffered RPCs so they are not replayed to later
	/// joiners.
	/// </summary>
	private void OnDestroy()
	{
		Debug.Log("Destroying Network Manager. " + Environment.StackTrace);
		StopAllCoroutines();
		PhotonNetwork.OnEventCall -= this.OnEvent;
		if (Online() && photonView.isMine)
		{
			PhotonNetwork.RemoveRPCs(photonView);
		}
	}

	/// <summary>
	/// Entering the matchmaking lobby while not yet in a room starts a search at once.
	/// </summary>
	private void Start()
	{
		if (NetworkManager.InCrapshootLobby() && !NetworkManager.Online())
		{
			this.SearchForPlayers();
		}
	}

	/// <summary>
	/// Linear reverse search of regionCodes. For example, CloudRegionCode.eu gives "14", and a
	/// region with no entry gives an empty string.
	/// </summary>
	public static string GetRegionCode(CloudRegionCode code)
	{
		foreach (string text in NetworkManager.regionCodes.Keys)
		{
			if (NetworkManager.regionCodes[text] == code)
			{
				return text;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// An unknown code such as "99" gives CloudRegionCode.none.
	/// </summary>
	public static CloudRegionCode GetRegionFromCode(string code)
	{
		if (NetworkManager.regionCodes.ContainsKey(code))
		{
			return NetworkManager.regionCodes[code];
		}
		return CloudRegionCode.none;
	}

	private void Update()
	{
		// On consoles Online() is always false, and all of the per-frame network work is skipped.
		if (Application.isConsolePlatform)
		{
			return;
		}
		if (NetworkManager.Online() && GameManager.InOnlineLobby() && PhotonNetwork.inRoom)
		{
			this.TestForDeadClient();
		}
		this.exposedStatus = NetworkManager.status;
		// Destroys a second manager; the one stored in instance survives.
		if (NetworkManager.instance != this)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		this.UpdateGUITimer();
		this.online = NetworkManager.Online();
		this.roomVisible = (PhotonNetwork.inRoom && PhotonNetwork.room.IsVisible);
		this.inPhotonLobby = PhotonNetwork.insideLobby;
		// Only the master corrects player numbers, so every client ends up with the same
		// numbering.
		if (GameManager.InOnlineLobby() && NetworkManager.Online() && PhotonNetwork.isMasterClient)
		{
			GameManager.instance.CorrectPlayerNums();
		}
		this.searchActive = NetworkManager.searching;
		this.modeExpose = NetworkManager.currentMode;
		this.playerModeExpose = NetworkManager.currentPlayerMode;
		// Copies room properties into the inspector fields and keeps private rooms closed or open
		// as the lobby state requires.
		if (PhotonNetwork.inRoom)
		{
			if (PhotonNetwork.room.CustomProperties.ContainsKey("password"))
			{
				this.passwordExpose = NetworkManager.password;
			}
			if (PhotonNetwork.room.CustomProperties.ContainsKey("openToRandoms"))
			{
				this.openToRandoms = (bool)PhotonNetwork.room.CustomProperties["openToRandoms"];
			}
			if (PhotonNetwork.room.CustomProperties.ContainsKey("openToFriends"))
			{
				this.openToFriends = (bool)PhotonNetwork.room.CustomProperties["openToFriends"];
			}
			this.maxPlayers = PhotonNetwork.room.MaxPlayers;
			this.UpdatePrivacy();
		}
		else
		{
			this.passwordExpose = "N/A";
		}
		// A dropped connection ends the connecting state, which also resets connectionTime below.
		if (PhotonNetwork.connectionState == ConnectionState.Disconnected)
		{
			NetworkManager.connecting = false;
		}
		if (NetworkManager.connecting)
		{
			this.connectionTime += Time.unscaledDeltaTime;
		}
		else
		{
			this.connectionTime = 0f;
		}
		this.connectingExpose = NetworkManager.connecting;
		this.region = PhotonNetwork.CloudRegion;
		// TestErrors runs before status is forced to PlayingGame, so an opponent lost during the
		// match is reported that same frame.
		this.TestErrors();
		if (GameManager.instance.PlayingInArena())
		{
			NetworkManager.connecting = false;
			NetworkManager.status = NetworkManager.Status.PlayingGame;
		}
		// Runs every frame, but UpdateMode only sends properties whose values have changed.
		this.UpdateMode();
		this.homeRegionExpose = NetworkManager.homeRegion;
		this.TestGoldRoomError();
		this.HandleInput();
	}

	/// <summary>
	/// Dev toggles, ignored inside the gold room and while the join menu is open.
	/// </summary>
	private void HandleInput()
	{
		if (this.ALLOW_DEV_COMMANDS && !NetworkManager.inGoldRoom)
		{
			if (!JoinLobbyMenu.instance || !JoinLobbyMenu.instance.active)
			{
				if (Input.GetKeyDown(KeyCode.Alpha1))
				{
					Debug.Log("Gold Room Host toggled.");
					NetworkManager.DEV_SPECTATOR = false;
					GUIManager.instance.youreWatchingGoldRoom.SetActive(false);
					NetworkManager.DEV_HOST_GOLDROOM = !NetworkManager.DEV_HOST_GOLDROOM;
				}
				if (Input.GetKeyDown(KeyCode.Alpha2))
				{
					Debug.Log("Developer Spectator Mode toggled.");
					NetworkManager.DEV_HOST_GOLDROOM = false;
					NetworkManager.DEV_SPECTATOR = !NetworkManager.DEV_SPECTATOR;
					GUIManager.instance.youreWatchingGoldRoom.SetActive(NetworkManager.DEV_SPECTATOR);
				}
			}
		}
	}

	/// <summary>
	/// Subscribed in Awake. It handles no event codes, so every raised event is ignored.
	/// </summary>
	private void OnEvent(byte eventCode, object content, int senderID)
	{
	}

	/// <summary>
	/// Master-only. A private room is closed while the map selector is open or the game has left
	/// the online lobby, and reopened otherwise, so friends can join only in the lobby.
	/// </summary>
	private void UpdatePrivacy()
	{
		if (NetworkManager.currentMode == NetworkManager.Mode.Private)
		{
			if (PhotonNetwork.inRoom && PhotonNetwork.isMasterClient)
			{
				if (MapSelector.instance.active || !GameManager.InOnlineLobby())
				{
					if (PhotonNetwork.room.IsOpen)
					{
						PhotonNetwork.room.IsOpen = false;
					}
				}
				else if (!PhotonNetwork.room.IsOpen)
				{
					PhotonNetwork.room.IsOpen = true;
				}
			}
		}
	}

	private void UpdateMode()
	{
		// The stored value is compared first, so SetCustomProperties is sent only when the choice
		// changes and not every frame.
		if (!PhotonNetwork.player.CustomProperties.ContainsKey("mode") || (int)PhotonNetwork.player.CustomProperties["mode"] != (int)NetworkManager.selectedPlayerMode)
		{
			PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
			{
				{
					"mode",
					(int)NetworkManager.selectedPlayerMode
				}
			}, null, false);
		}
		// The map is stored as a byte, which ChooseRandomMap casts back.
		if (!PhotonNetwork.player.CustomProperties.ContainsKey("preferredMap") || (byte)PhotonNetwork.player.CustomProperties["preferredMap"] != (byte)NetworkManager.preferredMap)
		{
			PhotonNetwork.player.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
			{
				{
					"preferredMap",
					(byte)NetworkManager.preferredMap
				}
			}, null, false);
		}
		if (PhotonNetwork.inRoom)
		{
			if (PhotonNetwork.isMasterClient)
			{
				// The master publishes the mode, the online mode and the score mode. Clients that
				// are not master copy the last two back in the else branch.
				if (!PhotonNetwork.room.CustomProperties.ContainsKey("mode") || (int)PhotonNetwork.room.CustomProperties["mode"] != (int)NetworkManager.currentPlayerMode)
				{
					PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
					{
						{
							"mode",
							(int)NetworkManager.currentPlayerMode
						}
					}, null, false);
				}
				if (!PhotonNetwork.room.CustomProperties.ContainsKey("onlineMode") || (int)PhotonNetwork.room.CustomProperties["onlineMode"] != (int)NetworkManager.currentMode)
				{
					PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
					{
						{
							"onlineMode",
							(int)NetworkManager.currentMode
						}
					}, null, false);
				}
				if (!PhotonNetwork.room.CustomProperties.ContainsKey("scoreMode") || (int)PhotonNetwork.room.CustomProperties["scoreMode"] != (int)ModManager.GetCurrentMode())
				{
					PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
					{
						{
							"scoreMode",
							(int)ModManager.GetCurrentMode()
						}
					}, null, false);
				}
				// In the matchmaking lobby when not searching, reserved duo slots are dropped and
				// the room is shrunk for a single player.
				if (NetworkManager.InCrapshootLobby() && !NetworkManager.searching)
				{
					if (PhotonNetwork.room.ExpectedUsers != null && PhotonNetwork.room.ExpectedUsers.Length > 0)
					{
						PhotonNetwork.room.ClearExpectedUsers();
					}
					// Together these mean fewer than two players. With one player MaxPlayers
					// becomes 2; with two or more it is left as it is.
					if (PhotonNetwork.room.PlayerCount <= 2 && PhotonNetwork.room.PlayerCount != 2)
					{
						Debug.Log("Setting max players to 2");
						PhotonNetwork.room.MaxPlayers = 2;
					}
				}
				else if (NetworkManager.InPrivateLobby())
				{
					if (NetworkManager.inGoldRoom)
					{
						int goldWagnerCount = this.goldWagnerCount;
						int spectatorCount = this.spectatorCount;
						// Capacity is 4, minus one per gold wagner, plus one per spectator. For
						// example, 1 wagner and 2 spectators give 5. The cap is applied only when
						// the current count fits, so the room is never shrunk below the players
						// already in it.
						if (PhotonNetwork.room.PlayerCount <= (4 - goldWagnerCount + spectatorCount))
						{
							PhotonNetwork.room.MaxPlayers = (4 - goldWagnerCount + spectatorCount);
						}
					}
					else
					{
						PhotonNetwork.room.MaxPlayers = 4;
					}
				}
			}
			else
			{
				// Clients that are not master take the online mode and score mode from the room.
				if (PhotonNetwork.room.CustomProperties.ContainsKey("onlineMode"))
				{
					NetworkManager.currentMode = (NetworkManager.Mode)PhotonNetwork.room.CustomProperties["onlineMode"];
				}
				if (PhotonNetwork.room.CustomProperties.ContainsKey("scoreMode"))
				{
					ModManager.SetGameMode((ModManager.GameMode)PhotonNetwork.room.CustomProperties["scoreMode"]);
				}
			}
		}
	}

	/// <summary>
	/// Counts active players flagged isGoldWagner. It feeds the gold room capacity above.
	/// </summary>
	public int goldWagnerCount
	{
		get
		{
			int num = 0;
			foreach (PlayerData playerData in GameManager.instance.activePlayers)
			{
				if (playerData.isGoldWagner)
				{
					num++;
				}
			}
			return num;
		}
	}

	/// <summary>
	/// Counts spectator clients in clientList.
	/// </summary>
	public int spectatorCount
	{
		get
		{
			int num = 0;
			foreach (NetworkedClient networkedClient in NetworkManager.clientList)
			{
				if (networkedClient.spectator)
				{
					num++;
				}
			}
			return num;
		}
	}

	/// <summary>
	/// Idle kick: thirty one-minute waits in real time, then an IdleTimeout error if the lobby
	/// state still holds. The conditions are checked both before and after the wait.
	/// </summary>
	private IEnumerator TimeOut()
	{
		int minutes = 30;
		if (GameManager.InOnlineLobby() && NetworkManager.Online() && !NetworkManager.searching)
		{
			while (minutes > 0)
			{
				yield return new WaitForSecondsRealtime(60f);
				minutes--;
			}
			if (GameManager.InOnlineLobby() && NetworkManager.Online() && !NetworkManager.searching)
			{
				GUIManager.instance.error.GTFO(EndgameManager.ErrorMode.IdleTimeout, true, false);
			}
		}
		yield break;
	}

	private void OnGUI()
	{
		if (NetworkManager.currentMode == NetworkManager.Mode.Matchmaking && this.ENABLE_GUI)
		{
			this.DebugMatchmaking();
		}
	}

	/// <summary>
	/// The gameFound cast relies on the key being present. OnCreatedRoom sets it on every room
	/// created here.
	/// </summary>
	private void DebugMatchmaking()
	{
		GUILayout.Label("Photon Status: " + PhotonNetwork.connectionState, new GUILayoutOption[0]);
		GUILayout.Label("Network Manager Status: " + NetworkManager.status, new GUILayoutOption[0]);
		GUILayout.Label(string.Concat(new object[]
		{
			"In Lobby: ",
			PhotonNetwork.insideLobby,
			" In Room: ",
			PhotonNetwork.inRoom
		}), new GUILayoutOption[0]);
		GUILayout.Label("Current Player Mode: " + NetworkManager.currentPlayerMode, new GUILayoutOption[0]);
		if (PhotonNetwork.connected)
		{
			GUILayout.Label("Current Region: " + PhotonNetwork.CloudRegion, new GUILayoutOption[0]);
		}
		if (PhotonNetwork.inRoom)
		{
			GUILayout.Label("Players in room: " + PhotonNetwork.room.PlayerCount, new GUILayoutOption[0]);
			GUILayout.Label("Game Found: " + (bool)PhotonNetwork.room.CustomProperties["gameFound"], new GUILayoutOption[0]);
		}
	}

	/// <summary>
	/// Labels the screen only while hosting the gold room offline.
	/// </summary>
	private void DisplayLogs()
	{
		string text = string.Empty;
		if (NetworkManager.DEV_HOST_GOLDROOM && !NetworkManager.Online())
		{
			text = "HOSTING GOLD ROOM";
		}
		GUILayout.Label(text, new GUILayoutOption[0]);
	}

	private void UpdateGUITimer()
	{
		if (this.timer > 0f)
		{
			this.timer = Mathf.Max(this.timer - Time.unscaledDeltaTime, 0f);
		}
	}

	/// <summary>
	/// Destroys the current manager over the network, then instantiates a networked replacement
	/// from the "NetworkManager" resource.
	/// </summary>
	public static void Spawn()
	{
		if (NetworkManager.instance)
		{
			PhotonNetwork.Destroy(NetworkManager.instance.gameObject);
		}
		NetworkManager.instance = PhotonNetwork.Instantiate("NetworkManager", Vector3.zero, Quaternion.identity, 0).GetComponent<NetworkManager>();
	}

	/// <summary>
	/// True only once a room is joined. Being connected to the master or sitting in the lobby
	/// counts as offline.
	/// </summary>
	public static bool Online()
	{
		if (Application.isConsolePlatform)
		{
			return false;
		}
		return PhotonNetwork.connectionStateDetailed == ClientState.Joined;
	}

	/// <summary>
	/// One-way delay: half of the local ping in milliseconds turned into seconds, plus half of the
	/// client's stored ping. For example, a local ping of 100 ms gives 0.05.
	/// </summary>
	public static float GetRoundTrip(int clientID)
	{
		if (!NetworkManager.Online())
		{
			return 0f;
		}
		NetworkedClient clientByID = NetworkedClient.GetClientByID(clientID);
		return PhotonNetwork.GetPing() * 0.0005f + clientByID.ping * 0.5f;
	}

	public static void InitializeSettings()
	{
		// Lobby joins are manual (OnConnectedToMaster calls JoinLobby), player objects stay when
		// their owner leaves, and the master's scene loads are followed.
		PhotonNetwork.autoJoinLobby = false;
		PhotonNetwork.autoCleanUpPlayerObjects = false;
		PhotonNetwork.automaticallySyncScene = true;
		PhotonNetwork.sendRate = 60;
		PhotonNetwork.sendRateOnSerialize = 60;
		NetworkManager.roomOptions = new RoomOptions();
		NetworkManager.roomOptions.MaxPlayers = 4;
		NetworkManager.roomOptions.IsOpen = true;
		NetworkManager.roomOptions.IsVisible = true;
		// These keys are visible in the room list. JoinRandomRoom depends on "openToRandoms" and
		// "mode" being present there.
		NetworkManager.roomOptions.CustomRoomPropertiesForLobby = new string[]
		{
			"openToRandoms",
			"openToFriends",
			"name",
			"password",
			"mode"
		};
		NetworkManager.roomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable
		{
			{ "openToRandoms", false },
			{ "openToFriends", true }
		};
		// Publishes user IDs to others in the room.
		NetworkManager.roomOptions.PublishUserId = true;
	}

	/// <summary>
	/// Sent to everyone, so whichever client is master answers by pushing its mod set.
	/// </summary>
	public void ForceMasterSyncMods()
	{
		if (NetworkManager.Online())
		{
			this.photonView.RPC("ForceMasterSyncModsPrivate", PhotonTargets.All, new object[0]);
		}
	}

	[PunRPC]
	private void ForceMasterSyncModsPrivate()
	{
		if (NetworkManager.Online() && PhotonNetwork.isMasterClient)
		{
			this.SyncMods();
		}
	}

	/// <summary>
	/// Mod keys are turned into int keys for the RPC, and the receiver casts them back. Buffered
	/// for others, so players who join later receive the last settings.
	/// </summary>
	public void SyncMods()
	{
		if (NetworkManager.Online())
		{
			Dictionary<int, bool> dictionary = new Dictionary<int, bool>();
			Dictionary<ModManager.Mod, bool> modDict = ModManager.GetModDict(false);
			foreach (ModManager.Mod key in modDict.Keys)
			{
				dictionary.Add((int)key, modDict[key]);
			}
			NetworkManager.instance.photonView.RPC("SyncMods", PhotonTargets.OthersBuffered, new object[]
			{
				dictionary,
				GameManager.instance.scoreToWin,
				GameManager.instance.deathmatchTime,
				GameManager.instance.deathmatchStocks,
				GameManager.instance.deathmatchRounds
				, GameManager.instance.roundsPlayed
			});
		}
	}

	/// <summary>
	/// Applies one mutator toggle from the network and refreshes the menu if it is open.
	/// </summary>
	[PunRPC]
	private void SetMod(int mod, bool selected)
	{
		ModManager.SetMutator((ModManager.Mod)mod, selected);
		if (MutatorMenu.instance)
		{
			MutatorMenu.instance.RefreshAll();
		}
	}

	/// <summary>
	/// Receiver of the six-argument SyncMods RPC. It replaces the whole mod set, activates it, then
	/// copies the score and deathmatch settings.
	/// </summary>
	[PunRPC]
	private void SyncMods(Dictionary<int, bool> modDict, int scoreToWin, int deathmatchTime, int deathmatchStocks, int deathmatchRounds, int roundsPlayed)
	{
		Dictionary<ModManager.Mod, bool> dictionary = new Dictionary<ModManager.Mod, bool>();
		foreach (int key in modDict.Keys)
		{
			dictionary.Add((ModManager.Mod)key, modDict[key]);
		}
		ModManager.SetModDict(dictionary, true);
		ModManager.instance.ActivateMods();
		GameManager.instance.SetScoreToWin(scoreToWin);
		GameManager.instance.deathmatchTime = deathmatchTime;
		GameManager.instance.deathmatchStocks = deathmatchStocks;
		GameManager.instance.deathmatchRounds = deathmatchRounds;
        GameManager.instance.roundsPlayed = roundsPlayed;
		Debug.Log("Mods synced.");
	}

	/// <summary>
	/// Receiver for PushGameInfo, which only the master sends.
	/// </summary>
	[PunRPC]
	private void SyncGameInfo(int gameLength, int deathmatchTime, int deathmatchStocks, int deathmatchRounds)
	{
		GameManager.roundLengthOverride = gameLength;
		GameManager.instance.deathmatchTime = deathmatchTime;
		GameManager.instance.deathmatchStocks = deathmatchStocks;
		GameManager.instance.deathmatchRounds = deathmatchRounds;
	}

	public void PushGameInfo()
	{
		if (!NetworkManager.IsMaster())
		{
			return;
		}
		this.photonView.RPC("SyncGameInfo", PhotonTargets.Others, new object[]
		{
			GameManager.roundLengthOverride,
			GameManager.instance.deathmatchTime,
			GameManager.instance.deathmatchStocks,
			GameManager.instance.deathmatchRounds
		});
	}

	[PunRPC]
	public void ResetScores()
	{
		GameManager.instance.ResetScoresPrivate();
	}

	/// <summary>
	/// Number of clients in clientList flagged as being in the master's party.
	/// </summary>
	public int masterPartySize
	{
		get
		{
			int num = 0;
			foreach (NetworkedClient networkedClient in NetworkManager.clientList)
			{
				if (networkedClient.inMasterParty)
				{
					num++;
				}
			}
			return num;
		}
	}

	public bool hasParty
	{
		get
		{
			// A party exists if either the networked party or the couch party has more than one
			// member. UpdatePlayerMode then requires four players.
			return this.masterPartySize > 1 || this.localPartySize > 1;
		}
	}

	public int localPartySize
	{
		get
		{
			// Outside a room, all active players are local.
			if (!PhotonNetwork.inRoom)
			{
				return GameManager.instance.activePlayers.Count;
			}
			int num = 0;
			foreach (PlayerData playerData in GameManager.instance.activePlayers)
			{
				if (playerData.photonView.isMine)
				{
					num++;
				}
			}
			return num;
		}
	}

	/// <summary>
	/// True when every non-spectator client owns at least one PlayerData and each of those has its
	/// player set. An empty client list gives true.
	/// </summary>
	public static bool clientsDroppedIn
	{
		get
		{
			using (List<NetworkedClient>.Enumerator enumerator = NetworkManager.clientList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					NetworkedClient networkedClient = enumerator.Current;
					if (!networkedClient.spectator)
					{
						int num = 0;
						foreach (PlayerData playerData in GameManager.instance.activePlayers)
						{
							if (playerData && playerData.photonView.owner == networkedClient.photonView.owner)
							{
								num++;
								if (!playerData.player)
								{
									return false;
								}
							}
						}
						if (num == 0)
						{
							return false;
						}
					}
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Rebuilds the list from objects tagged "Client" and sorts it by view ID, so machines that see
	/// the same views get the same order.
	/// </summary>
	public static void GatherClients()
	{
		NetworkManager.clientList.Clear();
		foreach (GameObject gameObject in GameObject.FindGameObjectsWithTag("Client"))
		{
			NetworkManager.clientList.Add(gameObject.GetComponent<NetworkedClient>());
		}
		NetworkManager.clientList = (from o in NetworkManager.clientList
		orderby o.photonView.viewID
		select o).ToList<NetworkedClient>();
	}

	public static bool Ready()
	{
		return NetworkManager.instance.ready;
	}

	/// <summary>
	/// Scans the room list cached from the lobby, so it is only meaningful inside the lobby.
	/// </summary>
	public static bool RoomExists(string name)
	{
		foreach (RoomInfo roomInfo in PhotonNetwork.GetRoomList())
		{
			Debug.Log(string.Concat(new string[]
			{
				"searching for room ",
				name,
				", currently looking at ",
				roomInfo.Name
			}));
			if (roomInfo.Name == name)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Runs on the creator. The defaults from roomOptions are applied first, then overwritten by
	/// this call's values, so later keys win.
	/// </summary>
	public override void OnCreatedRoom()
	{
		Debug.Log("created room.");
		PhotonNetwork.room.SetExpectedUsers(new string[0]);
		PhotonNetwork.room.SetCustomProperties(NetworkManager.roomOptions.CustomRoomProperties, null, false);
		PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
		{
			{
				"name",
				PhotonNetwork.room.Name
			},
			{
				"openToFriends",
				!NetworkManager.acceptingRandoms
			},
			{
				"openToRandoms",
				NetworkManager.acceptingRandoms
			},
			{ "gameFound", false },
			{ "password", NetworkManager.password },
			{
				"mode",
				(int)NetworkManager.selectedPlayerMode
			}
		}, null, false);
	}

	/// <summary>
	/// Returns -1 outside the lobby, -2 when every code is taken, and otherwise a free code.
	/// </summary>
	public static int GetEmptyRoom()
	{
		if (!PhotonNetwork.insideLobby)
		{
			Debug.LogError("Client is not inside lobby! Could not get empty room!");
			return -1;
		}
		UnityEngine.Random.InitState(Environment.TickCount);
		// The upper bound is exclusive here, so the first guess falls in 1000 to 9998.
		int roomCode = UnityEngine.Random.Range(NetworkManager.MinRoomCode, NetworkManager.MaxRoomCode);
		int codesLeft = NetworkManager.MaxRoomCode - NetworkManager.MinRoomCode;
		Debug.Log("Checking for empty room.");
		Debug.Log("Checking Room #" + roomCode);
		while (NetworkManager.RoomExists(roomCode.ToString()))
		{
			Debug.Log("Room #" + roomCode + " exists.");
			roomCode++;
			Debug.Log("Checking Room #" + roomCode);
			// Codes are probed upward with wraparound. If 9998 and 9999 exist, 9999 is checked
			// next and then the code wraps to 1000.
			if (roomCode > NetworkManager.MaxRoomCode)
			{
				roomCode = NetworkManager.MinRoomCode;
			}
			// The search gives up after 8999 taken codes in a row.
			if (codesLeft == 0)
			{
				return -2;
			}
			codesLeft--;
		}
		Debug.Log("Room #" + roomCode + " is empty!");
		return roomCode;
	}

	public static bool PlayingCrapshoot()
	{
		return NetworkManager.Online() && NetworkManager.currentMode == NetworkManager.Mode.Matchmaking;
	}

	/// <summary>
	/// Opens the room and joins interest group 1. It then replaces this machine's client objects
	/// with one fresh client, and restarts the hosting routine when this join came from hosting
	/// matchmaking.
	/// </summary>
	public override void OnJoinedRoom()
	{
		Debug.Log("OnJoinedRoom()");
		PhotonNetwork.room.IsOpen = true;
		PhotonNetwork.room.IsVisible = true;
		PhotonNetwork.SetInterestGroups(1, true);
		NetworkManager.connecting = false;
		NetworkManager.DestroyClients();
		NetworkedClient.SpawnClient();
		Debug.Log("Room " + PhotonNetwork.room.Name + " joined.");
		if (NetworkManager.status == NetworkManager.Status.InitMatchmakingHost)
		{
			base.StopCoroutine(this.HostMatchmakingRoutine());
			base.StartCoroutine(this.HostMatchmakingRoutine());
		}
	}

	/// <summary>
	/// Runs while online in the lobby. It respawns this machine's client if none is found in
	/// clientList.
	/// </summary>
	public void TestForDeadClient()
	{
		NetworkedClient myClient = NetworkManager.GetMyClient();
		if (!myClient)
		{
			NetworkedClient.SpawnClient();
		}
	}

	/// <summary>
	/// Turns the error codes from GetEmptyRoom into messages. Only a valid code creates a room.
	/// </summary>
	public static void CreateRandomRoom()
	{
		Debug.Log("CreateRandomRoom()");
		int emptyRoom = NetworkManager.GetEmptyRoom();
		if (emptyRoom == -2)
		{
			GUIManager.instance.error.GTFO("SERVERS ARE FULL", "There are no empty rooms available.", true, false);
		}
		else if (emptyRoom < 0)
		{
			GUIManager.instance.error.GTFO(EndgameManager.ErrorMode.FailedToConnect, true, false);
		}
		else
		{
			PhotonNetwork.CreateRoom(emptyRoom.ToString(), NetworkManager.roomOptions, null);
		}
	}

	/// <summary>
	/// Counts active players this machine owns, with no in-room check.
	/// </summary>
	public static int GetNumLocalPlayers()
	{
		int num = 0;
		foreach (PlayerData playerData in GameManager.instance.activePlayers)
		{
			if (playerData.photonView.isMine)
			{
				num++;
			}
		}
		return num;
	}

	/// <summary>
	/// Offline, this returns the activePlayers list itself, not a copy.
	/// </summary>
	public static List<PlayerData> GetLocalPlayers()
	{
		if (!NetworkManager.Online())
		{
			return GameManager.instance.activePlayers;
		}
		List<PlayerData> list = new List<PlayerData>();
		foreach (PlayerData playerData in GameManager.instance.activePlayers)
		{
			if (playerData.photonView.isMine)
			{
				list.Add(playerData);
			}
		}
		return list;
	}

	/// <summary>
	/// A master party already in a room hosts from that room. Otherwise the client disconnects and
	/// reconnects, and OnJoinedLobby then starts JoinRandomRoom(5).
	/// </summary>
	public void SearchForPlayers()
	{
		if (this.masterPartySize > 1 && PhotonNetwork.inRoom)
		{
			Debug.Log("Searching for players with a master party.");
			NetworkManager.status = NetworkManager.Status.MatchmakeHostParty;
			NetworkManager.acceptingRandoms = true;
			base.StopCoroutine(this.HostMatchmakingRoutine());
			base.StartCoroutine(this.HostMatchmakingRoutine());
		}
		else
		{
			Debug.Log("Searching for players.");
			NetworkManager.status = NetworkManager.Status.MatchmakingSearch;
			this.Disconnect(true);
		}
	}

	public static bool matchmakingInProgress
	{
		get
		{
			return !(MapSelector.instance == null) && NetworkManager.currentMode == NetworkManager.Mode.Matchmaking && GameManager.InOnlineLobby() && MapSelector.instance.active;
		}
	}

	/// <summary>
	/// Only the three Init statuses are accepted; any other status returns without effect. The
	/// reconnect leads to OnJoinedLobby creating the room.
	/// </summary>
	public void StartHosting(NetworkManager.Status s)
	{
		Debug.Log("Start hosting with type " + s);
		if (s != NetworkManager.Status.InitDuoQueue && s != NetworkManager.Status.InitPrivateHost && s != NetworkManager.Status.InitMatchmakingHost)
		{
			return;
		}
		NetworkManager.connecting = true;
		if (s == NetworkManager.Status.InitMatchmakingHost)
		{
			NetworkManager.searching = true;
		}
		NetworkManager.status = s;
		this.Disconnect(true);
	}

	public override void OnConnectedToMaster()
	{
		Debug.Log("OnConnectedToMaster()");
		if (PhotonNetwork.offlineMode)
		{
			return;
		}
		// Backup regions are built on the first master connection. The home region is recorded
		// once and kept for the rest of the process.
		if (NetworkManager.backupRegions == null)
		{
			NetworkManager.InitBackupRegions();
		}
		if (!NetworkManager.homeRegionAssigned)
		{
			NetworkManager.homeRegion = PhotonHandler.BestRegionCodeInPreferences;
			NetworkManager.homeRegionAssigned = true;
			Debug.Log("Home region set to " + PhotonHandler.BestRegionCodeInPreferences);
		}
		PhotonNetwork.JoinLobby();
	}

	public override void OnJoinedLobby()
	{
		Debug.Log("OnJoinedLobby()");
		this.UpdateExpectedRoom();
		// Hosting statuses create a room, either the gold room or a free numbered one. A search
		// joins, and a networked party in a room opens it to randoms.
		if (NetworkManager.status == NetworkManager.Status.InitDuoQueue || NetworkManager.status == NetworkManager.Status.InitPrivateHost || NetworkManager.status == NetworkManager.Status.InitMatchmakingHost)
		{
			NetworkManager.connecting = false;
			if (NetworkManager.hostGoldRoom)
			{
				PhotonNetwork.CreateRoom(NetworkManager.GOLDROOM_NAME, NetworkManager.roomOptions, null);
			}
			else
			{
				NetworkManager.CreateRandomRoom();
			}
		}
		else if (NetworkManager.status == NetworkManager.Status.MatchmakingSearch)
		{
			NetworkManager.searching = true;
			this.JoinRandomRoom(5);
		}
		else if (this.masterPartySize > 1)
		{
			Debug.Log("Networked party exists. Opening room for randoms...");
			NetworkManager.status = NetworkManager.Status.MatchmakeHostParty;
			NetworkManager.acceptingRandoms = true;
			PhotonNetwork.room.IsOpen = true;
			PhotonNetwork.room.IsVisible = true;
			PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
			{
				{ "openToRandoms", true },
				{ "openToFriends", false }
			}, null, false);
		}
	}

	/// <summary>
	/// Tries the cached room list once. If no room qualifies, it goes straight to the failure
	/// handler, which counts down the attempts.
	/// </summary>
	private void JoinRandomRoom(int tries)
	{
		Debug.Log(string.Concat(new object[]
		{
			"JoinRandomRoom Region: ",
			PhotonNetwork.CloudRegion,
			" Tries remaining: ",
			tries
		}));
		this.connectionTries = tries;
		// A couch party of two or more needs two free slots.
		int num = (this.localPartySize > 1) ? 2 : 1;
		foreach (RoomInfo roomInfo in PhotonNetwork.GetRoomList())
		{
			// A room qualifies when it is open to randoms, its mode matches (either side Random
			// counts), it has room for this party, and it has fewer than two players if 1v1 was
			// chosen. For example, a duo is turned away from a room with 3 of 4 players.
			if ((bool)roomInfo.CustomProperties["openToRandoms"] && (NetworkManager.selectedPlayerMode == NetworkManager.PlayerMode.Random || (int)roomInfo.CustomProperties["mode"] == 0 || NetworkManager.selectedPlayerMode == (NetworkManager.PlayerMode)((int)roomInfo.CustomProperties["mode"])) && roomInfo.PlayerCount + num <= roomInfo.MaxPlayers && (roomInfo.PlayerCount < 2 || NetworkManager.selectedPlayerMode != NetworkManager.PlayerMode.OneVOne))
			{
				Debug.Log("Suitable room found. #" + roomInfo.Name + " Max players: " + roomInfo.MaxPlayers);
				if (num == 2)
				{
					// Reserves a slot for the partner as an expected user.
					PhotonNetwork.JoinRoom(roomInfo.Name, new string[]
					{
						"Duo_Partner_Slot"
					});
					return;
				}
				PhotonNetwork.JoinRoom(roomInfo.Name);
				return;
			}
		}
		this.OnPhotonJoinRoomFailed(null);
	}

	/// <summary>
	/// Starting from JoinRandomRoom(5), attempts are made with 5, 4, 3, 2 and 1 tries left, 0.5 s
	/// apart. After the last one the client hosts if it is in the home region and not skipping, and
	/// otherwise reconnects to the next backup region and searches again.
	/// </summary>
	public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		Debug.Log("OnPhotonJoinRoomFailed()");
		if (NetworkManager.searching)
		{
			if (NetworkManager.InCrapshootLobby() && !PhotonNetwork.inRoom)
			{
				Debug.Log("Random connection failed. Tries remaining: " + (this.connectionTries - 1));
				if (this.connectionTries > 1)
				{
					base.StartCoroutine(this.TryAgain());
				}
				else
				{
					Debug.Log("Random connection failed.");
					if (NetworkManager.inHomeRegion && !skipHost)
					{
						this.OpenRoomToRandoms();
					}
					else
					{
						skipHost = false;
						this.TryBackupRegion();
						this.reconnect = true;
						NetworkManager.status = NetworkManager.Status.MatchmakingSearch;
						PhotonNetwork.Disconnect();
					}
				}
			}
		}
	}

	public override void OnFailedToConnectToPhoton(DisconnectCause cause)
	{
		if (GameManager.InOnlineLobby())
		{
			GUIManager.instance.error.GTFO(EndgameManager.ErrorMode.FailedToConnect, true, false);
		}
	}

	/// <summary>
	/// Waits in scaled time and retries only if a join has not succeeded in the meantime.
	/// </summary>
	private IEnumerator TryAgain()
	{
		yield return new WaitForSeconds(0.5f);
		if (!PhotonNetwork.inRoom)
		{
			this.JoinRandomRoom(this.connectionTries - 1);
		}
		yield break;
	}

	private void OpenRoomToRandoms()
	{
		NetworkManager.searching = true;
		Debug.Log("Opening room for randoms...");
		NetworkManager.acceptingRandoms = true;
		this.StartHosting(NetworkManager.Status.InitMatchmakingHost);
	}

	/// <summary>
	/// When already disconnected, the callback is invoked directly so the reconnect path still
	/// runs.
	/// </summary>
	private void Disconnect(bool reconnect)
	{
		this.reconnect = reconnect;
		if (!reconnect)
		{
			NetworkManager.connecting = false;
		}
		if (PhotonNetwork.connected)
		{
			PhotonNetwork.Disconnect();
		}
		else
		{
			this.OnDisconnectedFromPhoton();
		}
	}

	private void OnApplicationQuit()
	{
		StopAllCoroutines();
		quitting = true;
	}

	/// <summary>
	/// The reconnect target is chosen in this order: the gold room region, then the override
	/// region, then the best cloud server. Application.version is passed as the game version.
	/// </summary>
	public override void OnDisconnectedFromPhoton()
	{
		if (this.reconnect && !this.quitting)
		{
			Debug.Log("Reconnecting.");
			this.reconnect = false;
			if (NetworkManager.hostGoldRoom)
			{
				PhotonNetwork.ConnectToRegion(NetworkManager.goldRoomRegion, Application.version);
			}
			else if (this.overrideRegion)
			{
				PhotonNetwork.ConnectToRegion(this.regionToOverride, Application.version);
			}
			else
			{
				PhotonNetwork.ConnectToBestCloudServer(Application.version);
			}
		}
	}

	/// <summary>
	/// Keeps "mode" in the expected properties only for a specific mode. For Random it is removed
	/// so any mode matches.
	/// </summary>
	private void UpdateExpectedRoom()
	{
		if (NetworkManager.expectedRoomProperties.ContainsKey("mode"))
		{
			if (NetworkManager.selectedPlayerMode == NetworkManager.PlayerMode.Random)
			{
				NetworkManager.expectedRoomProperties.Remove("mode");
			}
			else
			{
				NetworkManager.expectedRoomProperties["mode"] = (int)NetworkManager.selectedPlayerMode;
			}
		}
		else if (NetworkManager.selectedPlayerMode != NetworkManager.PlayerMode.Random)
		{
			NetworkManager.expectedRoomProperties["mode"] = (int)NetworkManager.selectedPlayerMode;
		}
	}

	/// <summary>
	/// Master loop, one pass every 0.5 s. It waits for a full, ready room, falls back to 1v1 or FFA
	/// when a short room has waited long enough, or moves a lonely host to another region; then it
	/// launches.
	/// </summary>
	private IEnumerator HostMatchmakingRoutine()
	{
		Debug.Log("STARTING SEARCH");
		NetworkManager.searching = true;
		NetworkManager.acceptingRandoms = false;
		// Both fallback timers start from duelFallbackTime. With 5 seconds, ten passes with two
		// ready players switch the room to 1v1.
		float duelTime = this.duelFallbackTime;
		float threeWeeTime = this.duelFallbackTime;
		float timer = 0f;
		bool fallback1v1 = false;
		bool fallbackFFA = false;
		PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
		{
			{ "gameFound", false }
		}, null, false);
		UnityEngine.Random.InitState(Environment.TickCount);
		// The region fallback wait is random between the min and max times, so several lone hosts
		// do not all move at the same moment.
		float regionFallbackTime = UnityEngine.Random.Range(this.regionFallbackTime_min, this.regionFallbackTime_max);
		NetworkManager.currentPlayerMode = NetworkManager.selectedPlayerMode;
		if (NetworkManager.currentPlayerMode == NetworkManager.PlayerMode.Random)
		{
			this.secreto1v1 = (GameManager.instance.RandomFloat() > 0.66f);
		}
		this.UpdatePlayerMode();
		// Leaves if the room was lost during setup.
		if (!PhotonNetwork.inRoom)
		{
			yield break;
		}
		PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
		{
			{ "openToRandoms", true },
			{ "openToFriends", false }
		}, null, false);
		while (!this.ReadyToLaunch(true, -1) || !PhotonNetwork.isMasterClient)
		{
			if (!PhotonNetwork.inRoom)
			{
				yield break;
			}
			// After the region wait with nobody else in the room, this host moves to a backup
			// region as a searcher. skipHost makes the next failed search go elsewhere instead of
			// hosting again.
			if (timer > regionFallbackTime && PhotonNetwork.room.PlayerCount <= 1)
			{
				if (this.TryBackupRegion())
				{
					this.reconnect = true;
					this.skipHost = true;
					NetworkManager.status = NetworkManager.Status.MatchmakingSearch;
					PhotonNetwork.Disconnect();
					yield break;
				}
			}
			else if (PhotonNetwork.isMasterClient)
			{
				// Two players in Random mode, short of minPlayers but otherwise ready: the
				// countdown runs, and at zero the mode switches to 1v1 and the loop exits if the
				// room is then ready.
				if (GameManager.instance.activePlayers.Count < this.minPlayers && GameManager.instance.activePlayers.Count == 2 && NetworkManager.currentPlayerMode == NetworkManager.PlayerMode.Random && this.ReadyToLaunch(false, -1))
				{
					duelTime -= 0.5f;
					fallback1v1 = true;
					if (duelTime <= 0f)
					{
						NetworkManager.currentPlayerMode = NetworkManager.PlayerMode.OneVOne;
						this.UpdatePlayerMode();
						if (this.ReadyToLaunch(true, -1) && PhotonNetwork.isMasterClient)
						{
							Debug.Log("Falling back to 1v1...");
							break;
						}
					}
				}
				else
				{
					// Any pass without the two-player condition resets the 1v1 countdown.
					fallback1v1 = false;
					duelTime = this.duelFallbackTime;
				}
				// Three players in Random or FFA mode count down toward an FFA launch that needs
				// only three players.
				if (GameManager.instance.activePlayers.Count < this.minPlayers && GameManager.instance.activePlayers.Count == 3 && (NetworkManager.currentPlayerMode == NetworkManager.PlayerMode.Random || NetworkManager.currentPlayerMode == NetworkManager.PlayerMode.FFA) && this.ReadyToLaunch(false, -1))
				{
					threeWeeTime -= 0.5f;
					fallbackFFA = true;
					if (threeWeeTime <= 0f)
					{
						NetworkManager.currentPlayerMode = NetworkManager.PlayerMode.FFA;
						this.UpdatePlayerMode();
						if (this.ReadyToLaunch(true, 3) && PhotonNetwork.isMasterClient)
						{
							break;
						}
					}
				}
				else
				{
					fallbackFFA = false;
					threeWeeTime = this.duelFallbackTime;
				}
				this.UpdatePlayerMode();
			}
			// Sets gameFound while a fallback is counting down.
			PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
			{
				{ "gameFound", fallback1v1 || fallbackFFA }
			}, null, false);
			timer += 0.5f;
			yield return new WaitForSecondsRealtime(0.5f);
		}
		Debug.Log("READY TO LAUNCH. Proceeding...");
		PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
		{
			{ "gameFound", true }
		}, null, false);
		// Only the master closes the room, settles the game mode, pushes mods, builds teams for
		// 2v2 and sends the map. The one-second wait comes first.
		if (PhotonNetwork.isMasterClient)
		{
			yield return new WaitForSeconds(1f);
			PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
			{
				{ "openToRandoms", false },
				{ "openToFriends", false }
			}, null, false);
			this.SetGameMode();
			this.SyncMods();
			if (NetworkManager.currentPlayerMode == NetworkManager.PlayerMode.TwoVTwo)
			{
				this.AssignTeams();
			}
			// ChooseRandomMap returns values from 1, and the RPC receives that value minus one.
			int map = this.ChooseRandomMap() - 1;
			Debug.Log("Map selected: " + map);
			NetworkManager.instance.photonView.RPC("LaunchMap", PhotonTargets.All, new object[]
			{
				map
			});
		}
		NetworkManager.searching = false;
		NetworkManager.acceptingRandoms = false;
		yield break;
	}

	public static void MatchFoundSound()
	{
		RuntimeManager.PlayOneShot("event:/UI_Toggle ON", default(Vector3));
		RuntimeManager.PlayOneShot("event:/Birds", default(Vector3));
	}

	[PunRPC]
	public void SwapSongMedley(int select)
	{
		GameManager.instance.SwapSongMedley(select, false);
	}

	/// <summary>
	/// Walks currentBackupRegions from the front. With numberOfBackupRegions = 2, calls 1 to 3 use
	/// regions 0, 1 and 2 and log backup 0/2, 1/2 and 2/2. Call 4 refills the list, uses region 0
	/// and logs the original region. Returns false when no region is left.
	/// </summary>
	private bool TryBackupRegion()
	{
		if (this.backupTriesRemaining == 0)
		{
			NetworkManager.currentBackupRegions = new List<Region>(NetworkManager.backupRegions);
		}
		else if (this.backupTriesRemaining == -1)
		{
			this.backupTriesRemaining = this.numberOfBackupRegions + 1;
		}
		if (NetworkManager.currentBackupRegions.Count > 0)
		{
			PhotonNetwork.OverrideBestCloudServer(NetworkManager.currentBackupRegions[0].Code);
			NetworkManager.currentBackupRegions.RemoveAt(0);
			this.backupTriesRemaining--;
			if (this.backupTriesRemaining == -1)
			{
				Debug.Log("CONNECTED TO ORIGINAL REGION " + PhotonHandler.BestRegionCodeInPreferences);
			}
			else
			{
				Debug.Log(string.Concat(new object[]
				{
					"CONNECTED TO BACKUP REGION ",
					PhotonHandler.BestRegionCodeInPreferences,
					". (Backup ",
					this.numberOfBackupRegions - this.backupTriesRemaining,
					"/",
					this.numberOfBackupRegions,
					")"
				}));
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// minPlayers is 4 with any party or in FFA and 2v2, 2 in 1v1, and in Random 2 or 4 depending
	/// on secreto1v1. A couch party of two or more sets the room cap to 3.
	/// </summary>
	private void UpdatePlayerMode()
	{
		if (this.hasParty)
		{
			this.minPlayers = 4;
		}
		else if (NetworkManager.currentPlayerMode == NetworkManager.PlayerMode.FFA || NetworkManager.currentPlayerMode == NetworkManager.PlayerMode.TwoVTwo)
		{
			this.minPlayers = 4;
		}
		else if (NetworkManager.currentPlayerMode == NetworkManager.PlayerMode.OneVOne)
		{
			this.minPlayers = 2;
		}
		else
		{
			this.minPlayers = ((!this.secreto1v1) ? 4 : 2);
		}
		if (PhotonNetwork.inRoom && PhotonNetwork.isMasterClient)
		{
			if (this.localPartySize > 1)
			{
				PhotonNetwork.room.MaxPlayers = 3;
			}
			else
			{
				PhotonNetwork.room.MaxPlayers = this.minPlayers;
			}
		}
	}

	/// <summary>
	/// Random and 1v1 are settled by head count: more than two players picks FFA or 2v2 at random,
	/// otherwise 1v1. Each final mode then fixes the score mode.
	/// </summary>
	private void SetGameMode()
	{
		if (NetworkManager.currentPlayerMode == NetworkManager.PlayerMode.Random || NetworkManager.currentPlayerMode == NetworkManager.PlayerMode.OneVOne)
		{
			if (GameManager.instance.activePlayers.Count > 2)
			{
				NetworkManager.currentPlayerMode = ((GameManager.instance.RandomFloat() > 0.5f) ? NetworkManager.PlayerMode.FFA : NetworkManager.PlayerMode.TwoVTwo);
			}
			else
			{
				NetworkManager.currentPlayerMode = NetworkManager.PlayerMode.OneVOne;
			}
		}
		if (NetworkManager.currentPlayerMode == NetworkManager.PlayerMode.OneVOne)
		{
			ModManager.SetGameMode(ModManager.GameMode.Survivor);
		}
		else if (NetworkManager.currentPlayerMode == NetworkManager.PlayerMode.FFA)
		{
			ModManager.SetGameMode(ModManager.GameMode.Headhunter);
		}
		else if (NetworkManager.currentPlayerMode == NetworkManager.PlayerMode.TwoVTwo)
		{
			ModManager.SetGameMode(ModManager.GameMode.TeamAttack);
		}
	}

	/// <summary>
	/// A Random-mode room that is searching takes the mode of the first joiner who chose a specific
	/// one. The master resends mods for the newcomer.
	/// </summary>
	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
	{
		if (NetworkManager.searching && NetworkManager.InCrapshootLobby() && NetworkManager.currentPlayerMode == NetworkManager.PlayerMode.Random && (int)newPlayer.CustomProperties["mode"] != 0)
		{
			NetworkManager.currentPlayerMode = (NetworkManager.PlayerMode)newPlayer.CustomProperties["mode"];
		}
		if (PhotonNetwork.isMasterClient)
		{
			Debug.Log("Player connected. Syncing mods...");
			this.SyncMods();
		}
	}

	/// <summary>
	/// The count check can be skipped. The room must also hold a remote player and a client outside
	/// the master party. Not being master is only logged, so callers check it themselves.
	/// </summary>
	public bool ReadyToLaunch(bool checkCount = true, int requiredPlayers = -1)
	{
		if (requiredPlayers == -1)
		{
			requiredPlayers = this.minPlayers;
		}
		if (GameManager.instance.activePlayers.Count < requiredPlayers && checkCount)
		{
			Debug.Log("Not enough players! Current players: " + GameManager.instance.activePlayers.Count + "/" + requiredPlayers);
			return false;
		}
		if (!PhotonNetwork.inRoom)
		{
			Debug.Log("Not in a room!");
			return false;
		}
		if (!NetworkManager.NonLocalPlayerExists())
		{
			Debug.Log("no non-local players exist!");
			return false;
		}
		if (!this.NonMasterPartyExists())
		{
			Debug.Log("no non-master players exist!");
			return false;
		}
		if (!PhotonNetwork.isMasterClient)
		{
			Debug.Log("client is not master.");
		}
		return true;
	}

	public static bool IsMaster()
	{
		return !NetworkManager.Online() || PhotonNetwork.isMasterClient;
	}

	public static bool InCrapshootLobby()
	{
		return GameManager.InOnlineLobby() && NetworkManager.currentMode == NetworkManager.Mode.Matchmaking;
	}

	public static bool InPrivateLobby()
	{
		return GameManager.InOnlineLobby() && NetworkManager.currentMode == NetworkManager.Mode.Private;
	}

	/// <summary>
	/// Stops all coroutines and closes the room to randoms. Outside a room it only disconnects. A
	/// client outside a master party clears every client and remote player and disconnects. A
	/// master-party member keeps the party and tells the others to search alone.
	/// </summary>
	public void BackOutOfSearch()
	{
		Debug.Log("BACKING OUT OF SEARCH");
		base.StopAllCoroutines();
		NetworkManager.status = NetworkManager.Status.Disconnected;
		if (PhotonNetwork.inRoom && PhotonNetwork.isMasterClient)
		{
			PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
			{
				{ "openToRandoms", false },
				{ "openToFriends", true }
			}, null, false);
		}
		NetworkManager.searching = false;
		NetworkManager.acceptingRandoms = false;
		skipHost = false;
		if (!PhotonNetwork.inRoom)
		{
			PhotonNetwork.Disconnect();
		}
		else if (this.GetParty().Count < 2 || !NetworkManager.GetMyClient().inMasterParty)
		{
			Debug.Log("Not part of master party.");
			// Each pass removes the current entry and steps i back, so the list empties without
			// skipping.
			for (int i = 0; i < NetworkManager.clientList.Count; i++)
			{
				NetworkedClient networkedClient = NetworkManager.clientList[i];
				NetworkManager.clientList.Remove(networkedClient);
				UnityEngine.Object.Destroy(networkedClient.gameObject);
				i--;
			}
			GameManager.instance.GatherData();
			for (int j = 0; j < GameManager.instance.activePlayers.Count; j++)
			{
				PlayerData playerData = GameManager.instance.activePlayers[j];
				if (!playerData.photonView.isMine)
				{
					Debug.Log("Removing data.");
					GameManager.instance.activePlayers.Remove(playerData);
					playerData.DropOut(false, true);
					j--;
				}
			}
			this.Disconnect(false);
		}
		else
		{
			Debug.Log("Part of master party.");
			for (int k = 0; k < NetworkManager.clientList.Count; k++)
			{
				NetworkedClient networkedClient2 = NetworkManager.clientList[k];
				if (!networkedClient2.inMasterParty)
				{
					NetworkManager.clientList.Remove(networkedClient2);
					UnityEngine.Object.Destroy(networkedClient2.gameObject);
					k--;
				}
			}
			if (PhotonNetwork.isMasterClient)
			{
				this.photonView.RPC("ResetSearchIfNonMasterParty", PhotonTargets.Others, new object[0]);
			}
		}
	}

	public void RestartSearchSolo()
	{
		Debug.Log("RESTARTING SEARCH.");
		NetworkManager.status = NetworkManager.Status.MatchmakingSearch;
		this.Disconnect(true);
	}

	/// <summary>
	/// Only clients outside the master party restart a search.
	/// </summary>
	[PunRPC]
	private void ResetSearchIfNonMasterParty()
	{
		if (NetworkManager.GetMyClient().inMasterParty)
		{
			return;
		}
		this.RestartSearchSolo();
	}

	public static bool inMasterParty
	{
		get
		{
			NetworkedClient myClient = NetworkManager.GetMyClient();
			return myClient && myClient.inMasterParty;
		}
	}

	/// <summary>
	/// Checks living players only, unlike LocalDataExists, which refreshes and checks all active
	/// players.
	/// </summary>
	public static bool LocalPlayerExists()
	{
		foreach (PlayerData playerData in GameManager.instance.GetLivingPlayers())
		{
			if (playerData.photonView.isMine)
			{
				return true;
			}
		}
		return false;
	}

	public static bool LocalDataExists()
	{
		GameManager.instance.GatherData();
		foreach (PlayerData playerData in GameManager.instance.activePlayers)
		{
			if (playerData.photonView.isMine)
			{
				return true;
			}
		}
		return false;
	}

	public static bool NonLocalPlayerExists()
	{
		foreach (PlayerData playerData in GameManager.instance.activePlayers)
		{
			if (playerData != null && !playerData.local)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A client outside the master party always counts as a non-party presence.
	/// </summary>
	public bool NonMasterPartyExists()
	{
		if (NetworkManager.GetMyClient().inMasterParty)
		{
			foreach (NetworkedClient networkedClient in NetworkManager.clientList)
			{
				if (!networkedClient.inMasterParty)
				{
					return true;
				}
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Destroys only this machine's client objects; other machines' clients are left alone.
	/// </summary>
	public static void DestroyClients()
	{
		foreach (GameObject gameObject in GameObject.FindGameObjectsWithTag("Client"))
		{
			if (gameObject.GetComponent<PhotonView>().isMine)
			{
				UnityEngine.Object.Destroy(gameObject);
			}
		}
	}

	/// <summary>
	/// Matchmaking hands the party back through TransferClientsCrapshoot. Private play waits until
	/// everyone wants to return.
	/// </summary>
	public void ReturnToLobby()
	{
		if (NetworkManager.currentMode == NetworkManager.Mode.Matchmaking)
		{
			base.StopCoroutine(this.TransferClientsCrapshoot());
			base.StartCoroutine(this.TransferClientsCrapshoot());
			return;
		}
		if (NetworkManager.currentMode == NetworkManager.Mode.Private)
		{
			base.StartCoroutine(this.ReturnToPrivateLobby());
		}
	}

	private void ReturnToCrapshootLobby()
	{
		base.StartCoroutine(this.TransferClientsCrapshoot());
	}

	/// <summary>
	/// Marks this client and, on the master, waits until every client has marked itself before
	/// loading the lobby or the gold room.
	/// </summary>
	private IEnumerator ReturnToPrivateLobby()
	{
		NetworkManager.GetMyClient().wantsToReturn = true;
		while (!NetworkManager.IsMaster() || !this.PrivatePartyIsReady())
		{
			yield return new WaitForSeconds(0.1f);
		}
		if (NetworkManager.inGoldRoom)
		{
			SceneLoader.LoadGoldRoom();
		}
		else
		{
			SceneLoader.LoadOnlineLobby();
		}
		yield break;
	}

	/// <summary>
	/// Party members mark themselves. The leader waits for all of them and sends
	/// MasterClientToLobby, and other members keep polling. Clients outside the party, or a leader
	/// who leaves the loop, disconnect and load the lobby.
	/// </summary>
	private IEnumerator TransferClientsCrapshoot()
	{
		ModManager.SetGameMode(ModManager.GameMode.Headhunter);
		NetworkManager.GatherClients();
		NetworkedClient cli = NetworkManager.GetMyClient();
		if (cli == null)
		{
			PhotonNetwork.Disconnect();
			SceneLoader.LoadOnlineLobby();
			yield break;
		}
		while (cli.inMasterParty && this.partyLeaderExists && this.masterPartySize > 1)
		{
			Debug.Log("Client is in master party.");
			cli.wantsToReturn = true;
			if (cli.partyLeader)
			{
				while (!this.PartyIsReady())
				{
					yield return new WaitForSeconds(0.1f);
				}
				this.photonView.RPC("MasterClientToLobby", PhotonTargets.All, new object[0]);
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		if (!cli.inMasterParty || cli.partyLeader)
		{
			Debug.Log("leaving lobby...");
			PhotonNetwork.Disconnect();
			GameManager.instance.ClearPlayers();
			SceneLoader.LoadOnlineLobby();
		}
		yield break;
	}

	/// <summary>
	/// Refreshes clientList first.
	/// </summary>
	public bool partyLeaderExists
	{
		get
		{
			NetworkManager.GatherClients();
			foreach (NetworkedClient networkedClient in NetworkManager.clientList)
			{
				if (networkedClient.partyLeader)
				{
					return true;
				}
			}
			return false;
		}
	}

	public List<NetworkedClient> GetParty()
	{
		NetworkManager.GatherClients();
		List<NetworkedClient> list = new List<NetworkedClient>();
		foreach (NetworkedClient networkedClient in NetworkManager.clientList)
		{
			if (networkedClient.inMasterParty)
			{
				list.Add(networkedClient);
			}
		}
		return list;
	}

	/// <summary>
	/// True when every master-party client wants to return. An empty party gives true.
	/// </summary>
	public bool PartyIsReady()
	{
		foreach (NetworkedClient networkedClient in this.GetParty())
		{
			if (!networkedClient.wantsToReturn)
			{
				return false;
			}
		}
		return true;
	}

	public bool PrivatePartyIsReady()
	{
		NetworkManager.GatherClients();
		foreach (NetworkedClient networkedClient in NetworkManager.clientList)
		{
			if (!networkedClient.wantsToReturn)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Steps i back after each DropOut, so the loop relies on DropOut taking the entry out of
	/// activePlayers.
	/// </summary>
	public static void DropOutNonLocalPlayers()
	{
		for (int i = 0; i < GameManager.instance.activePlayers.Count; i++)
		{
			PlayerData playerData = GameManager.instance.activePlayers[i];
			if (!playerData.photonView.isMine)
			{
				playerData.DropOut(false, false);
				i--;
			}
		}
	}

	/// <summary>
	/// In matchmaking, a master-party member drops non-party players locally and sends Kick to each
	/// non-party client. Anyone else disconnects and drops every remote player.
	/// </summary>
	public static void DropOutRandos()
	{
		if (NetworkManager.currentMode == NetworkManager.Mode.Matchmaking)
		{
			NetworkedClient myClient = NetworkManager.GetMyClient();
			if (myClient && myClient.inMasterParty)
			{
				NetworkManager.DropOutNonMasterParty();
			}
			else
			{
				PhotonNetwork.Disconnect();
				NetworkManager.DropOutNonLocalPlayers();
				return;
			}
			foreach (NetworkedClient networkedClient in NetworkManager.clientList)
			{
				if (!networkedClient.inMasterParty && networkedClient != myClient)
				{
					networkedClient.photonView.RPC("Kick", PhotonTargets.All, new object[0]);
				}
			}
		}
	}

	public static void DropOutNonMasterParty()
	{
		NetworkManager.GatherClients();
		foreach (NetworkedClient networkedClient in NetworkManager.clientList)
		{
			if (!networkedClient.inMasterParty)
			{
				for (int i = 0; i < GameManager.instance.activePlayers.Count; i++)
				{
					PlayerData playerData = GameManager.instance.activePlayers[i];
					if (playerData.photonView.ownerId == networkedClient.photonView.ownerId)
					{
						playerData.DropOut(false, false);
						i--;
					}
				}
			}
		}
	}

	/// <summary>
	/// Party members drop outsiders and clear their return flag, and only the leader loads the
	/// lobby scene here. Non-members disconnect.
	/// </summary>
	[PunRPC]
	public void MasterClientToLobby()
	{
		NetworkedClient myClient = NetworkManager.GetMyClient();
		if (myClient.inMasterParty)
		{
			NetworkManager.DropOutNonMasterParty();
			myClient.wantsToReturn = false;
			if (myClient.partyLeader)
			{
				SceneLoader.LoadOnlineLobby();
			}
			GameManager.instance.ClearPlayers();
		}
		else
		{
			PhotonNetwork.Disconnect();
		}
	}

	/// <summary>
	/// Gathers clients again only when fewer than two are cached. It reports a lost opponent if the
	/// count is still low after a match that started with more.
	/// </summary>
	public void TestErrors()
	{
		if (NetworkManager.Online() && GameManager.instance.PlayingInArena() && GameManager.instance.levelInitialized && NetworkManager.clientList.Count < 2)
		{
			NetworkManager.GatherClients();
			if (NetworkManager.clientList.Count < 2 && NetworkManager.numClients > 1)
			{
				GUIManager.instance.error.GTFO(EndgameManager.ErrorMode.LostOpponent, true, false);
			}
		}
	}

	public static bool onlineGameActive
	{
		get
		{
			return NetworkManager.currentMode != NetworkManager.Mode.None && GameManager.instance.PlayingInArena();
		}
	}

	public override void OnConnectionFail(DisconnectCause cause)
	{
		GUIManager.instance.error.GTFO(EndgameManager.ErrorMode.FailedToConnect, true, false);
	}

	/// <summary>
	/// During a match with no final winner yet, losing the host ends the game. During a search, the
	/// client starts again alone.
	/// </summary>
	public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		if (GameManager.instance.PlayingInArena() && GameManager.instance.FinalWinner() == -1)
		{
			if (NetworkManager.inGoldRoom)
			{
				GUIManager.instance.error.GoldRoomError(0);
			}
			else
			{
				GUIManager.instance.error.GTFO(EndgameManager.ErrorMode.MasterClientLeft, true, false);
			}
		}
		else if (NetworkManager.searching)
		{
			Debug.Log("Host left. Restarting search.");
			this.RestartSearchSolo();
		}
	}

	/// <summary>
	/// Returns the first client whose view this machine owns, or null.
	/// </summary>
	public static NetworkedClient GetMyClient()
	{
		using (List<NetworkedClient>.Enumerator enumerator = NetworkManager.clientList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				NetworkedClient networkedClient = enumerator.Current;
				if (networkedClient != null && networkedClient.photonView && networkedClient.photonView.isMine)
				{
					return networkedClient;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Refreshes clientList first. True when only this machine's clients remain.
	/// </summary>
	public bool OtherClientsLeft()
	{
		NetworkManager.GatherClients();
		using (List<NetworkedClient>.Enumerator enumerator = NetworkManager.clientList.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				if (!enumerator.Current.photonView.isMine)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Keeps regions with a measured ping and sorts them lowest first. It returns early when the
	/// peer or its region list is missing.
	/// </summary>
	private static void InitBackupRegions()
	{
		Debug.Log("Initializing backup regions.");
		NetworkManager.backupRegions = new List<Region>();
		if (PhotonNetwork.networkingPeer == null || PhotonNetwork.networkingPeer.AvailableRegions == null)
		{
			return;
		}
		foreach (Region availableRegion in PhotonNetwork.networkingPeer.AvailableRegions)
		{
			if (availableRegion.Ping != 0)
			{
				NetworkManager.backupRegions.Add(availableRegion);
			}
		}
		if (NetworkManager.backupRegions.Count == 0)
		{
			return;
		}
		NetworkManager.backupRegions = (from o in NetworkManager.backupRegions
		orderby o.Ping
		select o).ToList<Region>();
		NetworkManager.currentBackupRegions = new List<Region>(NetworkManager.backupRegions);
	}

	/// <summary>
	/// Master-only. Scores are packed by playerNum into four bytes; miniMe players are skipped.
	/// </summary>
	public static void SyncScore()
	{
		if (PhotonNetwork.isMasterClient && PhotonNetwork.inRoom)
		{
			byte[] scores = new byte[4];
			foreach (PlayerData playerData in GameManager.instance.activePlayers)
			{
				if (!playerData.miniMe)
				{
					scores[playerData.playerNum] = (byte)playerData.score;
				}
			}
			PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
			{
				{ "scores", scores }
			}, null, false);
		}
	}

	/// <summary>
	/// Each character of the two strings is one digit. For example, "203" queues 2, 0 and 3, so
	/// each value must be a single digit.
	/// </summary>
	[PunRPC]
	public void PushScore(string award, string penalize)
	{
		this.recievedScores = new Queue<int>();
		this.recievedPenalties = new Queue<int>();
		Debug.Log("Recieved strings: " + award + " " + penalize);
		for (int i = 0; i < award.Length; i++)
		{
			Debug.Log("parsed int " + int.Parse(award[i].ToString()));
			this.recievedScores.Enqueue(int.Parse(award[i].ToString()));
		}
		for (int j = 0; j < penalize.Length; j++)
		{
			Debug.Log("parsed int " + int.Parse(penalize[j].ToString()));
			this.recievedPenalties.Enqueue(int.Parse(penalize[j].ToString()));
		}
		GUIManager.instance.scoreRecieved = true;
		Debug.Log("Score recieved.");
	}

	public void PushScoreMaster()
	{
		this.photonView.RPC("PushScore", PhotonTargets.AllViaServer, new object[]
		{
			this.SerializeQueue(GameManager.instance.pointsToAward),
			this.SerializeQueue(GameManager.instance.pointsToCancel)
		});
	}

	/// <summary>
	/// Copies the queue so the source keeps its items, then concatenates the values as decimal
	/// text.
	/// </summary>
	private string SerializeQueue(Queue<int> q)
	{
		Queue<int> copy = new Queue<int>(q);
		string text = string.Empty;
		while (copy.Count > 0)
		{
			text += copy.Dequeue();
		}
		Debug.Log("serialized score: [" + text + "]");
		return text;
	}

	[PunRPC]
	private void LaunchMap(int selection)
	{
		// The analytics event sits in a try block, so a failure there is logged and does not stop
		// the map launch.
		try
		{
			NetworkedClient myClient = NetworkManager.GetMyClient();
			string eventName = "EnterMatchmakingGame";
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			eventData.Add("game mode", NetworkManager.selectedPlayerMode.ToString());
			eventData.Add("map mode", NetworkManager.preferredMap.ToString());
			eventData.Add("queue time", this.connectionTime);
			eventData.Add("duoQueue", this.localPartySize > 1 || (this.masterPartySize > 1 && myClient && myClient.inMasterParty));
			GameManager.AnalyticsEvent(eventName, eventData);
		}
		catch (Exception exception)
		{
			Debug.LogError(exception);
		}
		Debug.Log("Music RPC called.");
		// A friend who joined by code came in with scene sync off (JoinLobbyMenu loads the lobby itself); from here on
		// it follows the master's maps, the win screen and the way back to the lobby.
		PhotonNetwork.automaticallySyncScene = true;
		GameManager.instance.LaunchMap(selection);
	}

	/// <summary>
	/// The master asks every client, itself included, to sync stats for the players it owns.
	/// </summary>
	public void SyncStats()
	{
		if (PhotonNetwork.isMasterClient)
		{
			this.photonView.RPC("SyncStatsPrivate", PhotonTargets.All, new object[0]);
		}
	}

	[PunRPC]
	private void SyncStatsPrivate()
	{
		foreach (PlayerData playerData in GameManager.instance.activePlayers)
		{
			if (playerData.photonView.isMine)
			{
				playerData.SyncStats();
			}
		}
	}

	/// <summary>
	/// Sends the playlist and map by index. The receiver looks both up in its own lists, so all
	/// clients need the same order.
	/// </summary>
	public void SyncMap()
	{
		if (NetworkManager.IsMaster())
		{
			int playlistIndex = GameManager.GetPlaylistIndex();
			int mapIndex = GameManager.currentPlaylist.GetCurrentMapIndex();
			this.photonView.RPC("SyncMapPrivate", PhotonTargets.All, new object[]
			{
				playlistIndex,
				mapIndex
			});
		}
	}

	[PunRPC]
	private void SyncMapPrivate(int playlist, int map)
	{
		Playlist selectedPlaylist = GameManager.instance.playlists[playlist];
		GameManager.currentPlaylist = selectedPlaylist;
		selectedPlaylist.SetCurrentLevel(selectedPlaylist.maps[map]);
	}

	/// <summary>
	/// Sends the medal names of panels 0 to 3, so at least four panels must exist.
	/// </summary>
	public void SyncMedals()
	{
		if (EndgameManager.instance && PhotonNetwork.isMasterClient)
		{
			for (int i = 0; i < EndgameManager.instance.panels.Length; i++)
			{
				StatsPanel[] panels = EndgameManager.instance.panels;
				this.photonView.RPC("SyncMedalsPrivate", PhotonTargets.Others, new object[]
				{
					panels[0].medalName,
					panels[1].medalName,
					panels[2].medalName,
					panels[3].medalName
				});
			}
		}
	}

	[PunRPC]
	private void SyncMedalsPrivate(string s0, string s1, string s2, string s3)
	{
		if (EndgameManager.instance)
		{
			EndgameManager.instance.panels[0].SetMedal(s0);
			EndgameManager.instance.panels[1].SetMedal(s1);
			EndgameManager.instance.panels[2].SetMedal(s2);
			EndgameManager.instance.panels[3].SetMedal(s3);
			EndgameManager.instance.panelsAssigned = true;
		}
	}

	/// <summary>
	/// The client whose view belongs to the current Photon master, or null.
	/// </summary>
	public static NetworkedClient getMasterClient
	{
		get
		{
			foreach (NetworkedClient networkedClient in NetworkManager.clientList)
			{
				if (networkedClient.photonView.ownerId == PhotonNetwork.masterClient.ID)
				{
					return networkedClient;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// A master party forms team 0 against everyone else, and a couch party does the same.
	/// Otherwise the first repeated playerID forms team 0. Failing all of those, list order splits
	/// the players: indices 0 and 1 form team 0, and 2 and 3 form team 1.
	/// </summary>
	private void AssignTeams()
	{
		List<int> localParties = this.GetLocalParties();
		if (this.masterPartySize > 1)
		{
			foreach (PlayerData playerData in GameManager.instance.activePlayers)
			{
				if (NetworkedClient.GetClientByObject(playerData.gameObject).inMasterParty)
				{
					playerData.team = 0;
				}
				else
				{
					playerData.team = 1;
				}
			}
		}
		else if (this.localPartySize > 1)
		{
			foreach (PlayerData playerData2 in GameManager.instance.activePlayers)
			{
				if (playerData2.photonView.isMine)
				{
					playerData2.team = 0;
				}
				else
				{
					playerData2.team = 1;
				}
			}
		}
		else if (localParties.Count > 0)
		{
			foreach (PlayerData playerData3 in GameManager.instance.activePlayers)
			{
				if (localParties.Contains(playerData3.playerID))
				{
					if (localParties[0] == playerData3.playerID)
					{
						playerData3.team = 0;
					}
					else
					{
						playerData3.team = 1;
					}
				}
				else
				{
					playerData3.team = 1;
				}
			}
		}
		else
		{
			for (int i = 0; i < GameManager.instance.activePlayers.Count; i++)
			{
				PlayerData playerData4 = GameManager.instance.activePlayers[i];
				playerData4.team = ((i < 2) ? 0 : 1);
			}
		}
		TeamManager.UpdateCaptains(false);
		this.SyncTeams();
	}

	public void SyncTeams()
	{
		if (PhotonNetwork.isMasterClient)
		{
			GameManager.instance.GatherData();
			foreach (PlayerData playerData in GameManager.instance.activePlayers)
			{
				playerData.photonView.RPC("SetTeam", PhotonTargets.Others, new object[]
				{
					playerData.team
				});
			}
			// Captains are sent as playerNum bytes, and only when both are set.
			if (TeamManager.captains[0] != null && TeamManager.captains[1] != null)
			{
				byte[] captains = new byte[2];
				captains[0] = (byte)TeamManager.captains[0].playerNum;
				captains[1] = (byte)TeamManager.captains[1].playerNum;
				this.photonView.RPC("SyncCaptains", PhotonTargets.Others, new object[]
				{
					captains
				});
			}
		}
	}

	[PunRPC]
	private void SyncCaptains(byte[] captains)
	{
		TeamManager.captains[0] = GameManager.instance.GetPlayer(captains[0]);
		TeamManager.captains[1] = GameManager.instance.GetPlayer(captains[1]);
	}

	/// <summary>
	/// playerID values held by two or more active players, each listed once.
	/// </summary>
	private List<int> GetLocalParties()
	{
		List<int> list = new List<int>();
		foreach (PlayerData playerData in GameManager.instance.activePlayers)
		{
			foreach (PlayerData otherPlayerData in GameManager.instance.activePlayers)
			{
				if (playerData != otherPlayerData && playerData.playerID == otherPlayerData.playerID && !list.Contains(playerData.playerID))
				{
					list.Add(playerData.playerID);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Picks one player's preferred map at random and accepts values 1 to 98. Otherwise it uses
	/// Next(1, 5), which gives 1 to 4.
	/// </summary>
	private int ChooseRandomMap()
	{
		List<byte> preferredMaps = new List<byte>();
		foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList)
		{
			if (photonPlayer.CustomProperties.ContainsKey("preferredMap"))
			{
				preferredMaps.Add((byte)photonPlayer.CustomProperties["preferredMap"]);
			}
		}
		if (preferredMaps.Count > 0)
		{
			int map = preferredMaps[GameManager.instance.random.Next(0, preferredMaps.Count)];
			if (map > 0 && map < 99)
			{
				return map;
			}
		}
		return GameManager.instance.random.Next(1, 5);
	}

	/// <summary>
	/// The master clears a leaving player's buffered RPCs.
	/// </summary>
	public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
	{
		if (PhotonNetwork.isMasterClient)
		{
			PhotonNetwork.RemoveRPCs(otherPlayer);
		}
	}

	/// <summary>
	/// Flips 2D gravity and updates the gold room particles to match.
	/// </summary>
	[PunRPC]
	private void ReverseGravityPrivate()
	{
		Physics2D.gravity = -Physics2D.gravity;
		GameManager.instance.gold.UpdateGoldRoomParticleGravity();
	}

	/// <summary>
	/// A golden god sees every message except PlayersOnly, and everyone else sees every message
	/// except StreamOnly. The delay is then set on the shown text.
	/// </summary>
	[PunRPC]
	private void DisplayWagnerMessagePrivate(string message, GoldRoomManager.MessageMode mode, float time)
	{
		if (GUIManager.instance)
		{
			CountdownTextScript countdownText = null;
			if (NetworkManager.isGoldenGod && mode != GoldRoomManager.MessageMode.PlayersOnly)
			{
				countdownText = GUIManager.instance.CreateCountdownNum(message);
			}
			else if (!NetworkManager.isGoldenGod && mode != GoldRoomManager.MessageMode.StreamOnly)
			{
				countdownText = GUIManager.instance.CreateCountdownNum(message);
			}
			if (countdownText)
			{
				countdownText.delay = time;
			}
		}
	}

	public static bool banOutdatedClients
	{
		get
		{
			return !NetworkManager.instance || NetworkManager.instance.BAN_OUTDATED;
		}
	}

	/// <summary>
	/// True when any client reports a scene different from this machine's client.
	/// </summary>
	public static bool isOtherClientLoading
	{
		get
		{
			if (!NetworkManager.Online())
			{
				return false;
			}
			NetworkedClient myClient = NetworkManager.GetMyClient();
			if (!myClient)
			{
				return false;
			}
			using (List<NetworkedClient>.Enumerator enumerator = NetworkManager.clientList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (!enumerator.Current.currentScene.Equals(myClient.currentScene))
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	public static bool inHomeRegion
	{
		get
		{
			return PhotonNetwork.CloudRegion == NetworkManager.homeRegion;
		}
	}

	/// <summary>
	/// Compares both strings upper-cased, so "gold" matches.
	/// </summary>
	public static bool CheckGoldRoomCode(string entry)
	{
		return entry.ToUpper().Equals(NetworkManager.GOLDROOM_NAME.ToUpper());
	}

	public static CloudRegionCode goldRoomRegion
	{
		get
		{
			return GOLDROOM_REGION;
		}
	}

	public static bool inGoldRoom
	{
		get
		{
			return PhotonNetwork.inRoom && NetworkManager.CheckGoldRoomCode(PhotonNetwork.room.Name);
		}
	}

	public static bool hostGoldRoom
	{
		get
		{
			return NetworkManager.DEV_HOST_GOLDROOM;
		}
	}

	/// <summary>
	/// Hosting the gold room also counts as spectating.
	/// </summary>
	public static bool isSpectator
	{
		get
		{
			return NetworkManager.DEV_SPECTATOR || NetworkManager.DEV_HOST_GOLDROOM;
		}
	}

	public static string goldRoomName
	{
		get
		{
			return NetworkManager.GOLDROOM_NAME;
		}
	}

	public static bool isGoldenGod
	{
		get
		{
			return NetworkManager.isSpectator && NetworkManager.inGoldRoom;
		}
	}

	/// <summary>
	/// Becoming master of the gold room without the host toggle raises the gold room error.
	/// </summary>
	private void TestGoldRoomError()
	{
		if (NetworkManager.inGoldRoom && PhotonNetwork.isMasterClient && !NetworkManager.hostGoldRoom)
		{
			GUIManager.instance.error.GoldRoomError(0);
		}
	}

	public static bool WinnerIsLocal()
    {
		foreach (PlayerData playerData in GameManager.instance.activePlayers)
		{
			if (playerData.photonView.isMine && playerData.IsWinner())
			{
				return true;
			}
		}
		return false;
    }

	/// <summary>
	/// Master-only. Clears buffered RPCs for every player in the room.
	/// </summary>
	public static void RemoveAllRPCs()
	{
		if (Online() && PhotonNetwork.isMasterClient && PhotonNetwork.inRoom)
		{
			foreach (PhotonPlayer player in PhotonNetwork.playerList)
			{
				PhotonNetwork.RemoveRPCs(player);
			}
			Debug.LogError("RPCs cleared.");
		}
	}

	public void Kick()
	{
		if (PhotonNetwork.inRoom)
		{
			this.kickedCodes.Add(PhotonNetwork.room.Name);
		}
	}

	/// <summary>
	/// Online, spawns a networked terrain-destroy object with size and playerID as instantiation
	/// data. Offline nothing happens, and position and radius are used only for placement.
	/// </summary>
	public void DestroyTerrain(Vector3 position, float radius, int playerID, int size)
	{
		if (Online())
		{
			PhotonNetwork.Instantiate("NetworkedTerrainDestroy", position, Quaternion.identity, 0, new object[]
			{
				size,
				playerID
			});
		}
	}
}
