/*
 * Keeps one player's long-lived record across scene loads: input binding, character, score,
 * stocks, per-round stats and personal mod overrides. Each frame, Update switches input on or off
 * by local ownership, runs a controller connection debounce, copies an owning human's controller
 * onto bots, shares the keyboard between controller ids 0 and 1, and online mirrors the score from
 * room properties. State changes that must reach every machine go through Photon RPCs; public
 * wrappers call the private handler directly offline and send the RPC when online. Spawn methods
 * create a tank Player and link it back here, and RespawnOnline replaces this object with a
 * networked clone. In team modes, colour, score and kill credit come from the team captain held by
 * GameManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using Rewired;
using TANKS;

public class PlayerData : Photon.PunBehaviour {
	#region fields
	//Rewired things
	public Rewired.Player controller;
	/// <summary>
	/// Input wrapper that Update enables only while local is true; controller is the Rewired player
	/// behind it, whose ids 0 and 1 are treated as the shared keyboard.
	/// </summary>
	public PlayerControls controls;

	//physical things
	[HideInInspector]
	public GameObject tankPrefab;
	[HideInInspector]
	public GameObject deathTarget;
	/// <summary>
	/// Current tank, or null between spawns; RespawnDeathmatch only spawns when this is null.
	/// </summary>
	public Player player;
	/// <summary>
	/// Slot index; UpdateScore reads room scores only for 0 to 3, and RespawnOnline sets the
	/// discarded original to -1 so lookups by number find the clone.
	/// </summary>
	public int playerNum;
	[HideInInspector]
	public Sprite portrait;

	public int score;
	public int team;
	public int spawnNum;
	public int teamIndex;
	public int playerID;
	/// <summary>
	/// Remaining lives in stock mode; OnDeath clamps it at 0, and a player can only steal from a
	/// teammate while at 0.
	/// </summary>
	public int stocks;


	//data
	public int roundKills;
	public Character character;
	/// <summary>
	/// Raw name, read through playerName, which strips tags; remote copies receive it in
	/// OnPhotonSerializeView.
	/// </summary>
	string player_Name = string.Empty;

	//online stats reset every round
	public Dictionary<Stat, float> stats;
	public bool comeback;
	public bool bot;
	[HideInInspector]
	public string medal;

	/// <summary>
	/// Debounced result of TestConnection; Connected() also reports true for bots.
	/// </summary>
	bool connected_ = true;
	public LobbyPanel panel;
	public List<DrinkEvent> drinkEvents;
	public bool keybord;
	[HideInInspector]
	public bool testPlayer;
	[HideInInspector]
	public bool miniMe;

	[HideInInspector]
	public bool wonLastRound = true;

	[HideInInspector]
	public Vector3 recentPlayerPosition;

	public int userWins;

	/// <summary>
	/// Number of Update frames without a controller before connected_ drops, and also the number of
	/// frames with one before it comes back.
	/// </summary>
	int disconnectDelay = 10;

	[HideInInspector]
	public enum Stat
	{
		kills,
		deaths,
		airTime,
		slideDist,
		suicides,
		airShots,
		waterTime,
		rotation,
		squanches,
		spam,
		longShots,
		clashes,
		chargeKills,
		windmillTime,
		slideTime,
		groundTime,
		hatTricks,
		plummetKills,
		scienceKills,
		physicsKills,
		longestHangtime,
		campingShots,
		snowCleared,
		cratesCollected,
	}

	/// <summary>
	/// Ascending win thresholds whose index is the rank, e.g. 60 wins gives rank 2 because 60 &gt;=
	/// 50 but &lt; 200; rankColors is indexed by the same rank, so both arrays must keep the same
	/// length.
	/// </summary>
	static public int[] ranks = {0, 10, 50, 200, 500, 2000};
	static public Color[] rankColors = {new Color(.553f, .263f, .216f), new Color(.549f, .557f, .698f), new Color(.91f, .698f, 0), new Color(.322f, .608f, 1), new Color(.02f, .906f, .722f), new Color(.898f, .259f, .694f)};

	public bool printRumbles;

	[HideInInspector]
	public int botDifficulty;
	/// <summary>
	/// Set when the owning Photon player leaves; after that, names are no longer overwritten by the
	/// setter or by incoming stream data.
	/// </summary>
	bool ownerDisconnected;
	#endregion
	#region unity
	/// <summary>
	/// Frame counter for TestConnection, moving between 0 and disconnectDelay.
	/// </summary>
	int disconnectedTimer = 0;

	public GameObject emotePrefab;
	[HideInInspector]
	public EmoteWheel emoteWheel;
	public GameObject [] botBrains;

    /// <summary>
    /// Human data whose controller a bot copies every frame in UpdateBotController; assigned in
    /// Initialize(Rewired.Player).
    /// </summary>
    public PlayerData owner = null;
    public bool local; //this player data can send gameplay stuff from the controller

	/// <summary>
	/// Unscaled time of the last OnDeath call.
	/// </summary>
	float lastKilledTime;

	[HideInInspector]
	public int killedByShellID;
	[HideInInspector]
	public bool cheater;

	/// <summary>
	/// Per-player overrides. In ModActive, personalNegativeMods wins over personalMods, which wins
	/// over the global mod state.
	/// </summary>
	public List<ModObject> personalMods;
	public List<ModObject> personalNegativeMods;

	public PlayerOptions settings;

    public bool testBrokenCharacter;
    
    //used for preventing other players from stealing stock on death
    bool stealStockLocked = false;

	#endregion
	#region init
	/// <summary>
	/// Runs before Start, so controls and stats exist before any Initialize call; only the locally
	/// owned copy gets an emote wheel.
	/// </summary>
	void Awake() {
		controls = new PlayerControlsUser();
		personalMods = new List<ModObject>();
		InitStats();

		if(mine) {
			CreateEmoteWheel();
		}
	}

	void Start() {
        // Computed once here; Update uses it to enable or disable controls each frame.
        local = mine;
        
		// Online, playerID takes the Photon owner id, and the first instantiation item is the
		// miniMe flag passed by NewData.
		if(NetworkManager.Online()) {
			playerID = photonView.ownerId;
			if(photonView.instantiationData.Length > 0) {
				miniMe = (bool)photonView.instantiationData[0];
			}
		}

		// A miniMe always carries LittleTanks as a personal mod; ActivateMods applies it at once
		// if a tank already exists.
		if(miniMe) {
			personalMods.Add(ModManager.instance.GetModObject(ModManager.Mod.LittleTanks));
            if(player)
                player.ActivateMods();
		}

	    // Test and miniMe data stay tied to the current scene and are destroyed with it; all other
	    // data survives scene loads.
	    if ( !testPlayer && !miniMe)
	    {
	        DontDestroyOnLoad(gameObject);
	    }

		// NewData may already have registered this object, so the check keeps activePlayers free
		// of duplicates.
		if(!GameManager.instance.activePlayers.Contains(this)) {
			GameManager.instance.activePlayers.Add(this);
		}

		// The failsafe loops for the whole lifetime of this object.
		StartCoroutine(LobbyFailSafe());
	}

	/// <summary>
	/// Clears this view's buffered RPCs so later joiners do not replay them; the emote wheel is
	/// destroyed explicitly because DontDestroyOnLoad keeps it separate from this object.
	/// </summary>
	private void OnDestroy() {
		if(NetworkManager.Online()) {
	    	if(photonView.isMine) {
		    	PhotonNetwork.RemoveRPCs(photonView);
		    }
		}
		if(controller != null) controller.StopVibration();

		if(emoteWheel) {
			Destroy(emoteWheel.gameObject);
		}
	}

	private void OnApplicationQuit() {
	}

	void CreateEmoteWheel() {
		emoteWheel = Instantiate(emotePrefab).GetComponent<EmoteWheel>();
		emoteWheel.data = this;
		// The wheel persists across scenes just like this data.
		DontDestroyOnLoad(emoteWheel.gameObject);
	}
	#endregion

	protected void Update() {
        //Online controlling
        if (controls != null)
        {
            // Remote copies must never read input, and a local copy turns its controls back on if
            // anything disabled them.
            if (!local && controls.IsEnabled())
            {
                controls.DisableControls();
            }
            else if (local)
            {
                if (!controls.IsEnabled())
                {
                    controls.EnableControls();
                }
            }
        }

        // Called before the timeScale check, so the connection debounce keeps counting while the
        // game is paused.
        TestConnection();

		// Everything below is skipped while paused.
		if(Time.timeScale == 0){
			return;
		}
		if(bot)
			UpdateBotController();

		// Rebuilds the wheel if it was destroyed since Awake.
		if(!emoteWheel && mine) {
			CreateEmoteWheel();
		}

		UpdateKeyboardControls(); 

		keybord = IsKeyboard();
		// Editor-only renaming so the hierarchy shows which character this data holds.
		if(character != null && Application.isEditor) {
			name = "PlayerData_" + character.characterName;

			if(miniMe) {
				name = name + "_Jingus";
			}
		}
		
		if(player) {
			recentPlayerPosition = player.transform.position;
		}

		if(NetworkManager.Online()) {

			if(GameManager.InOnlineLobby() && photonView.isMine) {
				DeleteIfDuplicate();
			}
			UpdateScore();
		}

		// Only the owning copy reads wins, clamped to at least 0; remote copies receive userWins
		// through OnPhotonSerializeView.
		if(!NetworkManager.Online() || photonView.isMine) {
		    userWins = Mathf.Max(GameSparksManager.instance.playerWins, 0);
		}

		TestStealStock();
	}

	/// <summary>
	/// Controller ids 0 and 1 share the keyboard. While the other id is in use, this one's keyboard
	/// maps in category 2 are switched off (layouts 0 and 2 for id 0, layout 1 for id 1), and they
	/// are switched back on when it is free.
	/// </summary>
	void UpdateKeyboardControls() {
		if(controller != null && controller.id == 0) {
			if(GameManager.instance.ControllerInUse(1)) {
				controller.controllers.maps.SetMapsEnabled(false, ControllerType.Keyboard, 2, 0);
				controller.controllers.maps.SetMapsEnabled(false, ControllerType.Keyboard, 2, 2);
			}else{
				controller.controllers.maps.SetMapsEnabled(true, ControllerType.Keyboard, 2, 0);
				controller.controllers.maps.SetMapsEnabled(true, ControllerType.Keyboard, 2, 2);
			}
		}else if(controller != null && controller.id == 1) {
			if(GameManager.instance.ControllerInUse(0)) {
				controller.controllers.maps.SetMapsEnabled(false, ControllerType.Keyboard, 2, 1);
			}else{
				controller.controllers.maps.SetMapsEnabled(true, ControllerType.Keyboard, 2, 1);
			}
		}
	}

	/// <summary>
	/// Non-master clients copy their score from the room's "scores" byte array, indexed by
	/// playerNum, e.g. scores {3,0,5,1} with playerNum 2 gives 5; the master keeps its local score.
	/// </summary>
	void UpdateScore() {
		if(NetworkManager.Online() && !PhotonNetwork.isMasterClient) {
			if(PhotonNetwork.inRoom && PhotonNetwork.room.CustomProperties.ContainsKey("scores")) {
				if(playerNum > -1 && playerNum < 4) {
					score = (int)((byte[])PhotonNetwork.room.CustomProperties["scores"])[playerNum];
				}
			}
		}
	}

	/// <summary>
	/// Batch form of AddPersonalMod(int); each byte is a mod index passed to ModManager.
	/// </summary>
	[PunRPC]
	public void AddPersonalMods(byte[] indices) {
		for(int i=0; i<indices.Length; i++) {
			AddPersonalMod((int)indices[i]);
		}
	}

    /// <summary>
    /// Touches only the positive list; a negative entry for the same mod stays in place.
    /// </summary>
    public void RemovePersonalMod(int index) {
        ModObject mod = ModManager.instance.GetModObject(index);
        if (mod != null && personalMods.Contains(mod))
        {
            personalMods.Remove(mod);
        }
    }

    /// <summary>
    /// True only when a miniMe sharing playerNum num exists and its tank is alive.
    /// </summary>
    public static bool JingusExists(int num) {
        foreach(PlayerData p in GameManager.instance.activePlayers) {
            if (p.miniMe && p.playerNum == num) {
                if (p.player) {
                    if (!p.player.dead_) {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Called by name through Invoke after a delay, so every condition is checked again when it
    /// fires; an existing tank, an ended round or a miniMe cancels the spawn.
    /// </summary>
    public void RespawnDeathmatch() {
        if (!player && GameManager.instance.PlayingInArena() && GameManager.instance.roundInProgress && ModManager.DeathmatchActive() && !miniMe) {
            GameManager.instance.spawner.SpawnPlayerDeathmatch(this);
        }
    }

    [PunRPC]
    public void AddPersonalMod(int index) {
        AddPersonalMod(ModManager.instance.GetModObject(index));
    }

    /// <summary>
    /// A negative mod goes straight into personalNegativeMods. Then, for each member of m's group:
    /// members of another type that are globally active are added to the negatives, and every
    /// member, m included, is removed from the positives. Finally m is added back if positive.
    /// Example: group {A, B} with B globally on; adding A leaves B negative and A positive, so
    /// ModActive gives A true and B false.
    /// </summary>
    public void AddPersonalMod(ModObject m, bool positive = true) {
        if(m == null) {
            print("mod is null!");
            return;
        }
        if (!positive) {
            personalNegativeMods.Add(m);
        }

        ModGroup group = ModManager.instance.GetGroup(m);
        if(group != null) {
            foreach(ModObject mod in group.mods) {
                if(m.type != mod.type && ModManager.ModActive(mod.type) && !personalNegativeMods.Contains(mod)) {
                    personalNegativeMods.Add(mod);
                }
                if(personalMods.Contains(mod)) {
                    personalMods.Remove(mod);
                }
            }
        }


		//resolve other add-on conflicts (Gold Card)
		if(m.type == ModManager.Mod.ShieldPickup && player && mine) {
			// The shield is granted immediately only on the owning copy and only when a tank
			// exists.
			player.GiveShield();
		}

        // The Contains check keeps the positive list free of duplicates.
        if (positive && !personalMods.Contains(m)) {
            personalMods.Add(m);
        }
    }

	
	
	/// <summary>
	/// Each Initialize overload replaces controls and resets stats.
	/// </summary>
	public void Initialize(int num) {
		controls = new PlayerControlsUser();
		InitStats();
	}
	
	public void Initialize() {
		controls = new PlayerControlsUser();
		controller = ReInput.players.SystemPlayer;
		InitStats();
	}
	
	public void Initialize(PlayerControls pc) {
		controls = pc;
		InitStats();
	}

	/// <summary>
	/// Binds a Rewired player. For a human, any bot already bound to the same controller adopts
	/// this data as owner, so UpdateBotController keeps it in step.
	/// </summary>
	public void Initialize(Rewired.Player p) {
		controls = new PlayerControlsUser(p);
		controller = p;
		InitStats();
		ResetConnectionState();
		if(!bot && controller != null) {
			foreach(PlayerData data in GameManager.instance.activePlayers) {
				if(data.bot && data.controller == controller) {
					data.owner = this;
				}
			}
		}
	}

	/// <summary>
	/// Follows the owner's current controller, so a rebind of the human carries over to its bots.
	/// </summary>
	void UpdateBotController() {
		if(owner && controller != owner.controller) {
			controller = owner.controller;
		}
	}

	/// <summary>
	/// Only acts in a live, unlocked deathmatch arena round. Mods are cleared unless
	/// AccumulateCrates is active, and nothing further happens once the game is over.
	/// </summary>
	public void OnDeath() {
		lastKilledTime = Time.unscaledTime;
		if (ModManager.DeathmatchActive() && GameManager.instance.PlayingInArena() && GUIManager.instance != null && GameManager.instance.roundInProgress && !GUIManager.instance.scoreLocked) {
			if (!ModManager.ModActive(ModManager.Mod.AccumulateCrates)) ClearMods();
			
			if (GameManager.instance.GameOver()){
    			return;
    		} 
			// Stock example: 2 stocks becomes 1 and a respawn is scheduled; 1 becomes 0, with no
			// respawn and stealing locked for 1 second. Respawns are scheduled only on the owning
			// copy and never for a miniMe.
			if (ModManager.StockModeActive()) {
				stocks = Mathf.Max(0, stocks-1);
				if (stocks > 0)
				{
					if (mine && !miniMe)
					{
						StartRespawnDeathmatch();
					}
				}
				else
				{
                    stealStockLocked = true;
                    Invoke("UnlockStealStock", 1f);
				}
			}else if (mine && !miniMe) {
				StartRespawnDeathmatch();
			}
		}
	}

	void StartRespawnDeathmatch() {
		// RespawnDeathmatch is invoked by its string name, so that method must keep its name.
		Invoke("RespawnDeathmatch", GameManager.instance.deathmatchRespawnTime);
	}

    /// <summary>
    /// True only for the owning copy of a stockless player in team stock mode, outside the
    /// cooldown.
    /// </summary>
    bool canStealStock {
        get {
            return !stealStockLocked && mine && ModManager.StockModeActive() && ModManager.TeamsActive() && stocks == 0;
        }
    }

    void UnlockStealStock()
    {
        stealStockLocked = false;
    }

    /// <summary>
    /// A jump press triggers a steal; the 3-second lock is set before StealStock, so repeated
    /// presses do nothing until UnlockStealStock runs.
    /// </summary>
    void TestStealStock() {
        if(canStealStock && controls.JumpPressed()) {
            stealStockLocked = true;
            Invoke("UnlockStealStock", 3f);
            StealStock();
        }
    }

    /// <summary>
    /// Takes only from a teammate with more than one stock, so a steal never leaves the victim at
    /// 0.
    /// </summary>
    void StealStock() {
        print("stealing stock.");
        PlayerData victim = GetStockiestTeammate();
        if(victim && victim.stocks > 1) {
            print("victim found.");
            victim.SuccStock(playerNum);
        }
    }

    /// <summary>
    /// Picks the teammate with the most stocks; on a tie the first one in activePlayers order wins;
    /// null when there is no teammate.
    /// </summary>
    PlayerData GetStockiestTeammate() {
        PlayerData victim = null;
        foreach(PlayerData p in GameManager.instance.activePlayers) {
            if(p.team == team && p != this) {
                if(victim == null || p.stocks > victim.stocks) {
                    victim = p;
                }
            }
        }
        return victim;
    }

    /// <summary>
    /// Runs on the victim; online the RPC goes to all, but only the owning copy passes the mine
    /// check in SuccStockPrivate.
    /// </summary>
    protected void SuccStock(int stealerID) {
        if(!NetworkManager.Online()) {
            SuccStockPrivate(stealerID);
        }else{
            photonView.RPC("SuccStockPrivate", PhotonTargets.All, stealerID);
        }
    }

    /// <summary>
    /// Checks again on the victim's owner, where stocks is current. Example: victim 3 and stealer 0
    /// become victim 2 and stealer 1, and then the stealer respawns.
    /// </summary>
    [PunRPC]
    void SuccStockPrivate(int stealerID) {
        //to be safe, do the code on both the client and the victim machine
        if (mine && ModManager.StockModeActive() && stocks > 1){
            PlayerData stealer = GameManager.instance.GetPlayer(stealerID);
            if(stealer && stealer.stocks == 0) {
                stocks--;
                if(!NetworkManager.Online()) {
                    stealer.GrantStockPrivate();
                }else{
                    stealer.photonView.RPC("GrantStockPrivate", PhotonTargets.All);
                }
            }
        }
    }

    /// <summary>
    /// Grants a stock only to an owning copy with 0 stocks and no tank. The lock stays set until
    /// the UnlockStealStock invoked by TestStealStock fires.
    /// </summary>
    [PunRPC]
    void GrantStockPrivate() {
        //to be safe, do the code on both the client and the victim machine
        if (mine && ModManager.StockModeActive() && stocks == 0){
            if(!player) {
                stocks++;
                stealStockLocked = true;
                RespawnDeathmatch();
            }
        }
    }

	/// <summary>
	/// Builds a new dictionary and sets every Stat key to 0, so indexer reads never miss; a new
	/// Stat member needs a line here too.
	/// </summary>
	public void InitStats() {
		stats = new Dictionary<Stat, float>();

		stats[Stat.kills] = 0;
		stats[Stat.deaths] = 0;
		stats[Stat.airTime] = 0;
		stats[Stat.slideDist] = 0;
		stats[Stat.slideTime] = 0;
		stats[Stat.groundTime] = 0;
		stats[Stat.suicides] = 0;
		stats[Stat.airShots] = 0;
		stats[Stat.waterTime] = 0;
		stats[Stat.rotation] = 0;
		stats[Stat.squanches] = 0;
		stats[Stat.spam] = 0;
		stats[Stat.longShots] = 0;
		stats[Stat.clashes] = 0;
		stats[Stat.chargeKills] = 0;
		stats[Stat.windmillTime] = 0;
		stats[Stat.hatTricks] = 0;
		stats[Stat.plummetKills] = 0;
		stats[Stat.scienceKills] = 0;
		stats[Stat.physicsKills] = 0;
		stats[Stat.longestHangtime] = 0;
		stats[Stat.campingShots] = 0;
		stats[Stat.snowCleared] = 0;
		stats[Stat.cratesCollected] = 0;

		comeback = false;
	}

	//return true if the PlayerData is connected to a player (including the transitive player object between rounds), even if the player tank isn't there
	public bool ControllingPlayer() {
		// An active tank, or a deathTarget between rounds, counts as controlling.
		if(player != null) {
			if(player.active) {
				return true;
			}
		}
		if(deathTarget != null) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Scans thresholds from the highest down and returns the first one met; values below every
	/// threshold, including negatives, give rank 0.
	/// </summary>
	public int GetRank() {
		for(int i=ranks.Length-1; i>=0; i--) {
			if(wins >= ranks[i]) return i;
		}
		return 0;
	}
	public static int GetRank(int wins) {
        for (int i=ranks.Length-1; i>=0; i--) {
			if(wins >= ranks[i]) return i;
		}
		return 0;
	}

	public Color GetRankColor() {
		return rankColors[GetRank()];
	}

	/// <summary>
	/// A rank outside rankColors falls back to the first colour through the catch.
	/// </summary>
	public static Color GetRankColor(int rank) {
		try{
			return rankColors[rank];
		}catch{
			return rankColors[0];
		}
	}

	#region character
	public void AssignCharacter(Character character) {
		this.character = character;
		portrait = character.portrait;
		tankPrefab = character.tankPrefab;
	}

	/// <summary>
	/// In matchmaking, remote copies may swap a character already taken by another owner. An index
	/// outside characters logs a warning and leaves both the character and playerNum unchanged.
	/// </summary>
	[PunRPC]
	public void AssignCharacter(int c, int num) {
		if(NetworkManager.Online() && !photonView.isMine && NetworkManager.currentMode == NetworkManager.Mode.Matchmaking) {
			c = SwapDuplicateCharacter(c);
		}
		Character assigned = c >= 0 ? GameManager.instance.characters.ElementAtOrDefault(c) : null;
		if(assigned == null) {
			Debug.LogWarning("Character index out of range: " + c);
			return;
		}
		AssignCharacter(assigned);
		playerNum = num;
	}

	/// <summary>
	/// Refreshes player data first, then asks LobbyManager for a free character when another
	/// owner's data already holds c; otherwise c is returned unchanged.
	/// </summary>
	int SwapDuplicateCharacter(int c) {
		GameManager.instance.GatherData();
		foreach(PlayerData data in GameManager.instance.activePlayers) {
			if(data != this && data.character && data.character.characterID == c && data.photonView.owner != photonView.owner) {
    			return LobbyManager.instance.GetFreeCharacterData();
			}
		}
		return c;
	}

	[PunRPC]
	public void SetPlayerNum(byte num) {
		playerNum = num;
	}
	#endregion


	#region connectivity
	//for letting controlled bots do their vibration
	public bool Connected() {
		return connected_ || bot;
	}

	public void ResetConnectionState() {
		disconnectedTimer = 0;
		connected_ = true;
	}

	/// <summary>
	/// Controllers can only be enumerated, so they are counted; one or more controllers means
	/// connected.
	/// </summary>
	bool HasController() {
		if(controller == null) {
			return false;
		}

		int total = 0;
		foreach(Controller c in controller.controllers.Controllers) {
			total++;
		}
		return total > 0;
	}

	/// <summary>
	/// Debounce with disconnectDelay 10: when connected with no controller, the timer climbs 1 to
	/// 10 over ten frames and the eleventh frame clears connected_. When disconnected, the timer is
	/// held at 10 while no controller is present, so reconnecting always takes ten frames counting
	/// down to 0 plus one more frame.
	/// </summary>
	void TestConnection() {
		if(connected_) {
			if(!HasController()) {
				if(disconnectedTimer < disconnectDelay) {
					disconnectedTimer++;
					Debug.Log("Disconnecting... " + disconnectedTimer);
				}else{
					Debug.Log("Fully disconnected.");
					connected_ = false;
				}
			}else{
				if(disconnectedTimer != 0) Debug.Log("Connected. Timer reset.");
				disconnectedTimer = 0;
			}
		}else{
			if(!HasController()) {
				if(disconnectedTimer != disconnectDelay) Debug.Log("Disconnected. Timer reset.");
				disconnectedTimer = disconnectDelay;
			}else{
				if(disconnectedTimer > 0) {
					disconnectedTimer--;
					Debug.Log("Connecting... " + disconnectedTimer);
				}else{
					Debug.Log("Fully connected.");
					connected_ = true;
				}
			}
		}
	}

	//for letting controlled bots do their vibration
	public Controller GetController() {
		// Returns the first assigned controller, or null.
		if(controller != null) {
			foreach(Controller c in controller.controllers.Controllers) {
				return c;
			}
		}
		return null;
	}
	#region death

	/// <summary>
	/// Leaves the captain list and activePlayers first, so no lookup finds this data while it is
	/// torn down. effects chooses ForceDestroy over Delete for the tank.
	/// </summary>
	[PunRPC]
	public void DropOut(bool effects = true, bool offline = false) {
        TeamManager.RemoveFromCaptains(this);
        GameManager.instance.activePlayers.Remove(this);
		if(player != null) {
            if (effects)
            {
                player.ForceDestroy();
            }
            else
            {
                player.Delete();
            }
		}

		// Online with a valid view, only the owner destroys the object through the network.
		// Passing offline = true forces a plain local Destroy.
		if(NetworkManager.Online() && photonView.viewID > 0 && !offline) {
			if(photonView.isMine) {
				PhotonNetwork.Destroy(photonView);
			}
		}else{
			Destroy(gameObject);
		}
	}
	#endregion
	#endregion

	#region helper functions

	/// <summary>
	/// Teammates are protected unless FriendlyFire is on; a miniMe and the data that share its
	/// playerNum cannot kill each other.
	/// </summary>
	public bool CanKill(PlayerData data) {
		if(ModManager.TeamsActive()) {
			if(team == data.team && !ModManager.ModActive(ModManager.Mod.FriendlyFire)) {
				return false;
			}
		}
		if(miniMe || data.miniMe) {
			if(data.playerNum == playerNum) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// A miniMe forwards points to the non-miniMe data with its playerNum; if there is none, the
	/// points are dropped.
	/// </summary>
	public void AddScore(int amount) {
		if(miniMe) {
			PlayerData p = GameManager.instance.GetPlayer(playerNum);
			if(p && !p.miniMe) {
				p.AddScore(amount);
			}
		}else{
			score += amount;
		}
	}

	/// <summary>
	/// The point goes to the captain in team mode and to this data otherwise, and is queued in
	/// pointsToAward. A miniMe forwards to its main data and also shows its own +1 marker.
	/// </summary>
	public void AddDeathmatchKill() {
		if(miniMe) {
			PlayerData p = GameManager.instance.GetPlayer(playerNum);
			if(p && !p.miniMe) {
				p.AddDeathmatchKill();
			}
			GUIManager.instance.SpawnTimerPlusMinus(this, 1);
		}else if (ModManager.TeamsActive()) {
            PlayerData captain = GetCaptain();
            captain.roundKills++;
            captain.score++;
            GameManager.instance.pointsToAward.Enqueue(captain.playerNum);
            print("POINT QUEUED (TEAM BLITZ TIMER): " + captain.playerNum);
            GUIManager.instance.SpawnTimerPlusMinus(captain, 1);
        }else{
			roundKills++;
			score++;
			GameManager.instance.pointsToAward.Enqueue(playerNum);
			print("POINT QUEUED (BLITZ TIMER): " + playerNum);
			GUIManager.instance.SpawnTimerPlusMinus(this, 1);
		}
	}

	/// <summary>
	/// Counters never drop below 0, but the -1 marker and the pointsToCancel entry happen even when
	/// nothing was subtracted.
	/// </summary>
	public void SubtractDeathmatchKill() {
		if(miniMe) {
			return;
		}else if(ModManager.TeamsActive()) {
			PlayerData captain = GetCaptain();
			GUIManager.instance.SpawnTimerPlusMinus(captain, -1);
			if(captain.roundKills > 0) {
				captain.roundKills--;
				captain.score--;
			}
			GameManager.instance.pointsToCancel.Enqueue(captain.playerNum);
		}else{
			GUIManager.instance.SpawnTimerPlusMinus(this, -1);
			if(roundKills > 0) {
				roundKills--;
				score--;
			}
			GameManager.instance.pointsToCancel.Enqueue(playerNum);
		}
	}

	public bool IsKeyboard(){
		return controller != null && (controller.id == 0 || controller.id == 1);
	}

	/// <summary>
	/// FinalWinner returns -1 when there is no winner. In team mode the winner number indexes
	/// activePlayers to find the winning team; otherwise it is compared with playerNum.
	/// </summary>
	public bool IsWinner() {
		int winnerNum = GameManager.instance.FinalWinner();
		if(winnerNum == -1) {
			return false;
		}
		if(ModManager.TeamsActive()) {
			return team == GameManager.instance.activePlayers[winnerNum].team;
		}else{
			return winnerNum == playerNum;
		}
	}

	/// <summary>
	/// Non-captain teammates take the captain's colour, except under FriendlyFire, where each keeps
	/// its own character colour.
	/// </summary>
	public Color GetColor() {
		if(character == null) {
			return Color.white;
		}

		if(ModManager.TeamsActive() && GetCaptain() != this) {
			if(ModManager.ModActive(ModManager.Mod.FriendlyFire)) {
				return character.color;
			}else{
				return GetCaptain().GetColor();
			}
		}else{
			return character.color;
		}
	}

	/// <summary>
	/// In team mode, non-captains always use the captain's gib material, whatever FriendlyFire is
	/// set to.
	/// </summary>
	public Material GetGibMaterial() {
		if(character == null) {
			return null;
		}

		if(ModManager.TeamsActive() && GetCaptain() != this) {
			return GetCaptain().GetGibMaterial();
		}else{
			return character.gibMaterial;
		}
	}

	/// <summary>
	/// Returns 2 without a character; otherwise the character ID, replaced by the captain's for
	/// non-captains unless FriendlyFire is on.
	/// </summary>
	public int GetTeamID() {
		if(character == null) {
			return 2;
		}

		if(ModManager.TeamsActive() && GetCaptain() != this) {
			if(ModManager.ModActive(ModManager.Mod.FriendlyFire)) {
				return character.characterID;
			}else{
				return GetCaptain().GetTeamID();
			}
		}else{
			return character.characterID;
		}
	}

    /// <summary>
    /// Same as GetTeamID but ignores FriendlyFire, so teammates always share the captain's ID.
    /// </summary>
    public int GetTeamIDFriendlyFireAgnostic() {
        if (character == null) {
            return 2;
        }

        if (ModManager.TeamsActive() && GetCaptain() != this) {
            return GetCaptain().GetTeamID();
        }
        else {
            return character.characterID;
        }
    }

	public Color GetGlowColor() {
		if(character == null) {
			return Color.white;
		}

		if(ModManager.TeamsActive()) {
            PlayerData captain = GetCaptain();
			if(ModManager.ModActive(ModManager.Mod.FriendlyFire) || captain == null || captain == this) {  
				return character.glowColor;
			}else{
				return captain.GetGlowColor();
			}
		}else{
			return character.glowColor;
		}
	}

	/// <summary>
	/// Falls back to this data when no captain is registered for the team, so it never returns
	/// null.
	/// </summary>
	public PlayerData GetCaptain() {
        if (ModManager.TeamsActive()) {
            PlayerData c = GameManager.instance.teams.GetCaptain(team);
            if (c) {
                return c;
            }else{
                return this;
            }
        }else{
            return this;
        }
	}

	//for gibs
	public Color GetMainColor() {
		if(character == null) {
			return Color.white;
		}else{
			return character.tankMainColor;
		}
	}

	//for gibs
	public Color GetSecondaryColor() {
		if(character == null) {
			return Color.white;
		}else{
			return character.tankSecondaryColor;
		}
	}
	#endregion

	#region spawning

	/// <summary>
	/// Offline, creates the prefab and applies the test flag. Online, creates the "PlayerData"
	/// resource with miniMe as instantiation data, which Start reads. It is registered in
	/// activePlayers at once, before its Start runs.
	/// </summary>
	public static PlayerData NewData(bool test = false, bool miniMe = false) {
		PlayerData data;
		if(!NetworkManager.Online()) {
			data = ((GameObject)Instantiate(GameManager.instance.playerDataPrefab)).GetComponent<PlayerData>();
			data.testPlayer = test;
		}else{
			Debug.Log("Spawning player online.");
			object[] spawnData = new object[1];
			spawnData[0] = miniMe;
			data = PhotonNetwork.Instantiate("PlayerData", Vector3.zero, Quaternion.identity, 0, spawnData).GetComponent<PlayerData>();
		}

		if(!GameManager.instance.activePlayers.Contains(data)) {
			GameManager.instance.activePlayers.Add(data);
		}
		if(NetworkManager.isGoldenGod) {
			data.cheater = true;
		}
		return data;
	}

	[PunRPC]
	void SetSpawnNumPrivate(byte num) {
		spawnNum = num;
	}

	public void SetSpawnNum(byte num) {
		if(!NetworkManager.Online()) {
			SetSpawnNumPrivate(num);
		}else{
			photonView.RPC("SetSpawnNumPrivate", PhotonTargets.All, num);
		}
	}

	/// <summary>
	/// Offline, spawns the character's tankPrefab; online, spawns the "Player" resource.
	/// </summary>
	public Player SpawnPlayer(Vector3 position, Quaternion rotation) {
		Player p;
		if(!NetworkManager.Online()) {
			p = ((GameObject)Instantiate(tankPrefab, position, rotation)).GetComponent<Player>();
		}else{
			Debug.Log("Spawning player online.");
			p = PhotonNetwork.Instantiate("Player", position, rotation, 0, null).GetComponent<Player>();
		}
		ParticleManager.instance.spawnSmokeExplosion(position);
		// LinkPlayer has no yield before its end, so StartCoroutine runs it fully and the tank is
		// linked before this method returns.
		IEnumerator linker = LinkPlayer(p);
		StartCoroutine(linker);
		return p;
	}

	/// <summary>
	/// difficulty counts from 1: difficulty 1 uses botBrains[0]. The brain is attached before the
	/// tank spawns.
	/// </summary>
	public Player SpawnBot(Vector3 position, Quaternion rotation, int difficulty) {
		GameObject bot = botBrains[difficulty-1];
		botDifficulty = difficulty;
		Assimilate(bot);

		return SpawnPlayer(position, rotation);
	}

	/// <summary>
	/// The brain is parented under this object, so it is destroyed along with it.
	/// </summary>
	public void Assimilate(GameObject brainObj) {
		GameObject brain = (GameObject)Instantiate(brainObj, transform.position, Quaternion.identity, transform);
		BotBrain bb = brain.GetComponent<BotBrain>();
		bb.TakeOverData(this);
	}

	/// <summary>
	/// Manual network spawn: a new view ID, then a buffered RPC to the others, so players who join
	/// later also create the tank. Does nothing without a tank.
	/// </summary>
	public void SendPlayerAcrossNetwork() {
		if(!player) {
			return;
		}
	    //viewID for Player Instantiation
		player.photonView.viewID = PhotonNetwork.AllocateViewID();
	    NetworkManager.instance.photonView.RPC("SpawnPlayerOnNetwork", PhotonTargets.OthersBuffered, player.transform.position, player.transform.rotation, player.photonView.viewID, playerNum);
	}


	public void SendDataAcrossNetwork() {
		photonView.viewID = PhotonNetwork.AllocateViewID();
	    NetworkManager.instance.photonView.RPC("SpawnDataOnNetwork", PhotonTargets.OthersBuffered, photonView.viewID, playerNum);
	}


	/// <summary>
	/// Online, the buffered LinkData RPC reaches every machine, including this one.
	/// </summary>
	IEnumerator LinkPlayer(Player p) {
		if(!NetworkManager.Online()) {
			p.LinkData(this);
		}else{
			p.photonView.RPC("LinkData", PhotonTargets.AllBuffered, photonView.viewID);
		}

		p.data = this;
		yield break;
	}

	/// <summary>
	/// Searches tagged objects rather than activePlayers, so it also finds data that is not
	/// registered.
	/// </summary>
	public static PlayerData FindDataByNum(int num) {
		GameObject[] datas = GameObject.FindGameObjectsWithTag("PlayerData");
		foreach(GameObject data in datas) {
			PlayerData d = data.GetComponent<PlayerData>();
			if(d.playerNum == num) {
				return d;
			}
		}
		return null;
	}
	#endregion

	#region respawning online

	/// <summary>
	/// While searching, the data is respawned without a new tank and the existing one is kept.
	/// </summary>
	public override void OnJoinedRoom () {
		if(NetworkManager.searching) {
			RespawnOnline(false);
		}else{
			RespawnOnline();
		}
	}

	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
	}

	#region respawning online duplicate

	/// <summary>
	/// Creates a new data through NewData (networked online) that shares this controller and
	/// controls object; a bot clone gets the same brain.
	/// </summary>
	public PlayerData CloneData() {
		PlayerData d = NewData();
		if(controller != null)
		d.controller = controller;
		if(controls != null)
		d.controls = controls;

		if(bot) {
			d.botDifficulty = botDifficulty;
			d.Assimilate(GetBotBrain());
		}

		return d;
	}

	/// <summary>
	/// Needs botDifficulty to be 1 or more.
	/// </summary>
	public GameObject GetBotBrain() {
		return botBrains[botDifficulty-1];
	}

    /// <summary>
    /// Removes itself first, then builds a clone that receives a buffered AssignCharacter with this
    /// character. Needs a character to be assigned.
    /// </summary>
    public void RespawnOnline(bool spawnPlayer = true) {
		print("RESPAWNING");
		GameManager.instance.activePlayers.Remove(this);

		PlayerData clone = CloneData();
		clone.photonView.RPC("AssignCharacter", PhotonTargets.AllBuffered, character.characterID, playerNum);
		
		int id = clone.photonView.viewID;
		// The original gives up its number so lookups by playerNum resolve to the clone.
		playerNum = -1;
		Player p = null;
		Player originalPlayer = null;
		if(player) {
		    print("player exists.");
			bool flipped = player.Flipped();
			originalPlayer = player;
			Vector3 position = player.transform.position;
			Quaternion rotation = player.transform.rotation;

			if(spawnPlayer) {
				p = PhotonNetwork.Instantiate("Player", position, rotation, 0).GetComponent<Player>();
				p.photonView.RPC("LinkData", PhotonTargets.AllBuffered, id);
				p.FlipInstant(flipped);
			}else{
			    p = player;
				p.data = clone;
			}
			clone.player = p;
		}
		if(panel) {
		    print("panel exists.");
			if(originalPlayer) {
		        print("player exists. Setting panel data...");
				panel.player = p.gameObject;
			}
			panel.data = clone;

			panel.charNum = character.characterID;
			clone.panel = panel;
		}
		// The old tank is deleted only after the panel points at the new one, and only when a
		// replacement was spawned.
		if(originalPlayer) {
		    if (spawnPlayer)
		    {
		        originalPlayer.Delete();
		    }
		}
		if(photonView.viewID > 0 && photonView.isMine) {
			PhotonNetwork.Destroy(gameObject);
		}else{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Asks the owner of each remote data to run RespawnOnline; data owned here is skipped.
	/// </summary>
	public static void RespawnAllData() {
		GameManager.instance.GatherData();
		// A copy is needed because RespawnOnline changes activePlayers during the loop.
		List<PlayerData> datas = new List<PlayerData>(GameManager.instance.activePlayers);
		foreach(PlayerData data in datas) {
			if(!data.photonView.isMine) {
				data.photonView.RPC("RespawnRPC", PhotonTargets.All);
			}
		}
	}

	/// <summary>
	/// In the online lobby, owned data without a tank destroys itself when another data with the
	/// same character already has a tank.
	/// </summary>
	void DeleteIfDuplicate() {
	    if(NetworkManager.Online() && photonView.isMine && GameManager.InOnlineLobby() && !player) {
	        foreach(PlayerData data in GameManager.instance.activePlayers) {
	            if(data != null && data != this) {
	                if(data.character && character) {
	                    if(data.character.characterID == character.characterID) {
	                        if(data.player) {
			                    PhotonNetwork.Destroy(gameObject);
					        }
	                    }
	                }
	            }
	        }
	    }
	}

	[PunRPC]
	void RespawnRPC() {
		if(photonView.isMine) {
			RespawnOnline();
		}
	}

	[PunRPC]
	void SetTeam(int team) {
		this.team = team;
	}
	#endregion
	#endregion

	#region disconnecting

	/// <summary>
	/// Only the data owned by the leaving player reacts; it drops out only while there is no final
	/// winner, so finished results keep its entry.
	/// </summary>
	public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
		if(otherPlayer.ID == playerID) {
			ownerDisconnected = true;
			if(GameManager.instance.FinalWinner() == -1) {
				DropOut(true, false);
			}
			
		}
	}
	#endregion

	public int GetScore() {
		if(ModManager.TeamsActive()) {
			return GetCaptain().score;
		}else{
			return score;
		}
	}

	#region stats

	/// <summary>
	/// Stat keys are sent as bytes for Photon serialization, and only to the other clients.
	/// </summary>
	public void SyncStats() {
		if(photonView.isMine) {
			Dictionary<byte, float> newStats = new Dictionary<byte, float>();
			foreach(Stat id in stats.Keys) {
				newStats.Add((byte)id, stats[id]);
			}
			photonView.RPC("SyncStatsRPC", PhotonTargets.Others, newStats);
		}
	}

	/// <summary>
	/// Replaces the whole dictionary, so keys missing from the sender disappear here.
	/// </summary>
	[PunRPC]
	void SyncStatsRPC(Dictionary<byte, float> statDict) {
		stats.Clear();
		foreach(byte a in statDict.Keys) {
			stats.Add((Stat)a, statDict[a]);
		}
	}
	#endregion

	#region custom data syncing
	/// <summary>
	/// Reads must stay in the same order as writes: name, wins, cheater, bot, stocks.
	/// </summary>
	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
		if(stream.isWriting && photonView.isMine) {
			stream.SendNext(player_Name);
			stream.SendNext(userWins);
			stream.SendNext(cheater);
			stream.SendNext(bot);
			stream.SendNext(stocks);
		}else if(!photonView.isMine) {
			string newName = (string)stream.ReceiveNext();
			userWins = (int)stream.ReceiveNext();
			cheater = (bool)stream.ReceiveNext();
			bot = (bool)stream.ReceiveNext();
			stocks = (int)stream.ReceiveNext();

			// Empty names are ignored, and names are frozen once the owner has disconnected.
			if(newName != null && !newName.Equals(string.Empty) && !ownerDisconnected) {
				player_Name = newName;
			}
		}
	}
	#endregion

	/// <summary>
	/// deletes duplicate data when joining a brand new room in offline mode with the lingering data from the last room NOTE: does not remove the physical tank!
	/// </summary>
	/// <returns>The fail safe.</returns>
	IEnumerator LobbyFailSafe() {
		// Polls every 0.2 real seconds. An illegal state is checked again after 1.5 seconds before
		// dropping out, so a brief gap in panel assignment does not delete the data; bots are
		// exempt. Realtime waits keep it running while paused.
		for(;;) {
			if(isIllegal) {
				yield return new WaitForSecondsRealtime(1.5f);
				if(isIllegal && !bot) {
					Debug.Log("DATA DELETED VIA FAILSAFE.");
					DropOut(true, false);
				}
			}
			yield return new WaitForSecondsRealtime(.2f);
		}
	}

	#region get/set
	/// <summary>
	/// Owned data in an active online lobby is illegal unless a panel that this client owns points
	/// back to it.
	/// </summary>
	bool isIllegal {
		get {
			return GameManager.InOnlineLobby() && LobbyManager.instance.active && mine && (!panel || panel.data != this || !panel.mine);
		}
	}

	public bool mine {
	get {
			return !NetworkManager.Online() || photonView.isMine;
		}
	}

	/// <summary>
	/// Compares the stored playerID rather than view ownership.
	/// </summary>
	public bool IDIsMine() {
		return !NetworkManager.Online() || playerID == PhotonNetwork.player.ID;
	}

	/// <summary>
	/// Returns a fixed value instead of userWins when isGoldWagner is true; GetRank uses this.
	/// </summary>
	public int wins {
		get {
			if(isGoldWagner) {
                return 79;
            }
			return userWins;
		}
	}

	public string winString {
		get {
			if(isGoldWagner) {
				return "???";
			}
			return wins.ToString();
		}
	}

	public string playerName {
		get {
			if(isGoldWagner) {
				return "???";
			}
			return StripHTML(player_Name);
		}
		set {
			if(!ownerDisconnected) player_Name = value;
		}
	}

	/// <summary>
	/// The lazy pattern removes each tag on its own, e.g. "&lt;b&gt;Tank&lt;/b&gt;" becomes "Tank".
	/// </summary>
	static public string StripHTML (string input)
    {
        return Regex.Replace(input, "<.*?>", string.Empty);
    }

	public bool isGoldWagner {
		get {
			return character != null && character.characterID == 5;
		}
	}
	#endregion

	/// <summary>
	/// Negative indices do nothing. Chat lines are added only online outside the lobby, and the
	/// emoji only when a tank exists.
	/// </summary>
	[PunRPC]
	public void SayEmote(int x) {
		if(x >= 0) {
			PlayEmoteSound(x);

            if (NetworkManager.Online() && !GameManager.LobbyActive())
            {
                GUIManager.instance.AddToChat(playerName, x, character.characterID);
            }

            if (player) {
				DisplayEmoji(x);
			}
		}
	}

    /// <summary>
    /// Indices 0, 3 and 4 use the lock-in sound, 5 and 6 the grumble, and all others the mouse-over
    /// sound, each picked by characterID and played at the tank position or at the origin.
    /// </summary>
    void PlayEmoteSound(int x) {
        
        if(x == 0 || x == 4 || x == 3) {

            if(player) {
                FMODUnity.RuntimeManager.PlayOneShot(LobbyPanel.LockinPathArray[character.characterID], MusicManager.instance.normalizeSoundPosition(player.transform.position));
            }else{
                FMODUnity.RuntimeManager.PlayOneShot(LobbyPanel.LockinPathArray[character.characterID], new Vector3());
            }
        }else if(x == 5 || x == 6) {
            if(player) {
                FMODUnity.RuntimeManager.PlayOneShot(ScorePillar.grumbleSounds[character.characterID], MusicManager.instance.normalizeSoundPosition(player.transform.position));
            }else{
                FMODUnity.RuntimeManager.PlayOneShot(ScorePillar.grumbleSounds[character.characterID], new Vector3());
            }
        }else{
            if(player) {
                FMODUnity.RuntimeManager.PlayOneShot(LobbyPanel.mouseOverPathArray[character.characterID], MusicManager.instance.normalizeSoundPosition(player.transform.position));
            }else{
                FMODUnity.RuntimeManager.PlayOneShot(LobbyPanel.mouseOverPathArray[character.characterID], new Vector3());
            }
        }
    }

	/// <summary>
	/// Creates the emotes object under the tank's particles the first time it is needed, then
	/// reuses it.
	/// </summary>
	void DisplayEmoji(int x) {
		if(player && player.viewUtil) {
			TankViewUtility t = player.viewUtil;
			if(t.particles.emotes == null) {
				GameObject e = Instantiate(t.particles.emotesGameObject);
				e.transform.parent = t.particles.transform;
				e.transform.localPosition = Vector3.zero;
				e.transform.localRotation = Quaternion.identity;
				t.particles.emotes = e.GetComponent<Emotes>();
			}
			t.anim.SetTrigger("honk");
			t.particles.emotes.Play(x);
		}
	}

	public bool DecidingEmote() {
		bool hasWheel = this.emoteWheel != null;
		return hasWheel && emoteWheel.decidingEmote;
	}

	public void ClearMods() {
		personalMods.Clear();
		personalNegativeMods.Clear();
	}

	#region settings
	/// <summary>
	/// Precedence: a personal negative turns the mod off, then a personal positive turns it on, and
	/// otherwise the global state applies.
	/// </summary>
	public bool ModActive(ModManager.Mod m) {
		foreach(ModObject mod in personalNegativeMods) {
			if(mod != null && mod.type == m) {
				return false;
			}
		}
		foreach(ModObject mod in personalMods) {
			if(mod != null && mod.type == m) {
				return true;
			}
		}
		return ModManager.ModActive(m);
	}

	/// <summary>
	/// Null data falls back to the global mod state.
	/// </summary>
	public static bool ModActive(ModManager.Mod m, PlayerData d) {
		if(d == null) {
			return ModManager.ModActive(m);
		}

		foreach(ModObject mod in d.personalNegativeMods) {
			if(mod != null && mod.type == m) {
				return false;
			}
		}
		foreach(ModObject mod in d.personalMods) {
			if(mod != null && mod.type == m) {
				return true;
			}
		}
		return ModManager.ModActive(m);
	}
	#endregion

	/// <summary>
	/// Unlike CanKill, this ignores FriendlyFire, so teammates always count as friendly.
	/// </summary>
	public bool IsFriendly(PlayerData p) {
		if(ModManager.TeamsActive()) {
			if(team == p.team) {
				return true;
			}
		}
		if(miniMe || p.miniMe) {
			if(p.playerNum == playerNum) {
				return true;
			}
		}
		return false;
	}

	public List<Player> GetEnemies() {
		List<Player> enemies = new List<Player>();
		foreach(PlayerData d in GameManager.instance.activePlayers) {
			if(d.player && !IsFriendly(d)) {
				enemies.Add(d.player);
			}
		}
		return enemies;
	}

	/// <summary>
	/// Sorts enemy tanks by distance to pos and returns the nearest, or null when there are none.
	/// </summary>
	public Player GetClosestEnemy(Vector3 pos) {
		
		List<Player> enemies = GetEnemies();
		if(enemies.Count == 0) {
			return null;
		}
		enemies = enemies.OrderBy(e => Vector3.Distance(e.transform.position, pos)).ToList();
		return enemies[0];
	}

	/// <summary>
	/// Returns positive infinity when there is no enemy, so any distance threshold test fails.
	/// </summary>
	public float GetEnemyDistance(Vector3 pos) {
		Player enemy = GetClosestEnemy(pos);
		if(!enemy) {
			return float.PositiveInfinity;
		}
		return Vector3.Distance(enemy.transform.position, pos);
	}
}
