// Stand-in for the game's own classes: the fields that the plug-in reads and plain bodies that let
// its code run. Each method that a Harmony patch targets is declared here with the parameter names
// that the patch reads, and is never inlined, so every patch fires.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Steamworks.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance;

    public TextMeshProUGUI[] controlTipLines;

#pragma warning disable CS0169 // read through reflection by the plug-in
    private Coroutine forceChangeTextCoroutine;
#pragma warning restore CS0169

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChangeControlTip(int toolTipNumber, string changeTo)
    {
        controlTipLines[toolTipNumber].text = changeTo;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChangeControlTipMultiple(string[] allLines)
    {
        for (int i = 0; i < controlTipLines.Length; i++)
            controlTipLines[i].text = i < allLines.Length ? allLines[i] : "";
    }
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;

    public PlayerControllerB[] allPlayerScripts;
    // Connected clients: client id to player index.
    public Dictionary<ulong, int> ClientPlayerList = new Dictionary<ulong, int>();
    public SelectableLevel currentLevel;
    public int livingPlayers;
    public EndOfGameStats gameStats = new EndOfGameStats();
    public float companyBuyingRate = 1f;
    public int randomMapSeed;
    public bool shipDoorsEnabled;
    public UnityEvent<PlayerControllerB> PlayerJumpEvent = new UnityEvent<PlayerControllerB>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => Instance = this;

    // The value of the scrap in the world, or only of what lies in the ship, or only of what is held.
    public int GetValueOfAllScrap(bool onlyInShip, bool onlyHeld)
    {
        return FindObjectsOfType<GrabbableObject>()
            .Where(item => (!onlyInShip || item.isInShipRoom) && (!onlyHeld || item.isHeld))
            .Sum(item => item.scrapValue);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EndOfGame(int scrapCollected) { }

    /// <summary>
    /// Empty here; in the game this RPC ends the run after a missed quota, so the host's fired line
    /// destroys the ship's scrap and restores the quota itself.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FirePlayersAfterDeadlineClientRpc() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetShip() { }
}

public class EndOfGameStats
{
    public PlayerStats[] allPlayerStats = new PlayerStats[0];
    public int daysSpent;
    public int scrapValueCollected;
}

// One player's running figures for the game.
public class PlayerStats
{
    public int profitable;
    public int stepsTaken;
    public int damageTaken;
}

public class TimeOfDay : MonoBehaviour
{
    public static TimeOfDay Instance;

    public int profitQuota;
    public int timesFulfilledQuota;
    public int quotaFulfilled;
    public float timeUntilDeadline;
    public int daysUntilDeadline;
    public LevelWeatherType currentLevelWeather;
    public bool currentDayTimeStarted;

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDayChanged() { }
}

public enum LevelWeatherType
{
    None,
    DustClouds,
    Rainy,
    Stormy,
    Foggy,
    Flooded,
    Eclipsed,
}

public enum CauseOfDeath
{
    Unknown,
    Bludgeoning,
    Gravity,
    Blast,
    Strangulation,
    Suffocation,
    Mauling,
    Gunshots,
    Crushing,
    Drowning,
    Electrocution,
    Burning,
}

public class SelectableLevel : ScriptableObject
{
    public string PlanetName;
    public bool spawnEnemiesAndScrap;
}

public class Terminal : MonoBehaviour
{
    public TMP_InputField screenText;
    // How many characters the player typed since the last node was shown.
    public int textAdded;
    public int groupCredits;

    // The game's own words match nothing here: only the plug-in's patches answer.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public TerminalNode ParsePlayerSentence() => null;
}

public class TerminalNode : ScriptableObject
{
    public string displayText;
    public bool clearPreviousText;
}

public class HostSettings
{
    public HostSettings(bool isLobbyPublic) => this.isLobbyPublic = isLobbyPublic;

    public bool isLobbyPublic;
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;

    public PlayerControllerB localPlayerController;
    public string currentSaveFileName;
    public HostSettings lobbyHostSettings;
    public Lobby? currentLobby;

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SteamMatchmaking_OnLobbyCreated(Lobby lobby) => currentLobby = lobby;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetSavedGameValues() { }
}

public class MenuManager : MonoBehaviour
{
    public bool isInitScene;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }
}

public class QuickMenuManager : MonoBehaviour
{
    public bool isMenuOpen;
    public GameObject menuContainer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }

    public void OpenQuickMenu()
    {
        isMenuOpen = true;
        menuContainer.SetActive(true);
    }

    public void CloseQuickMenu()
    {
        CloseQuickMenuPanels();
        menuContainer.SetActive(false);
        isMenuOpen = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseQuickMenuPanels() { }
}

public class GrabbableObject : MonoBehaviour
{
    public int scrapValue;
    public bool isInShipRoom;
    public bool isHeld;
    public string[] toolTips = new string[0];

    public void SetControlTipsForItem() => HUDManager.Instance.ChangeControlTipMultiple(toolTips);
}

public class ShotgunItem : GrabbableObject
{
    public bool safetyOn = true;
}

public class EnemyType : ScriptableObject
{
    public string enemyName;
}

public class EnemyAI : MonoBehaviour
{
    public EnemyType enemyType;
    public PlayerControllerB targetPlayer;

    // The player behind the collider, while that player is alive and playing.
    public PlayerControllerB MeetsStandardPlayerCollisionConditions(Collider other, bool inKillAnimation, bool ignoreInsideCheck)
    {
        // Both flags are ignored here; the game's version also rejects the player while
        // inKillAnimation is true, and unless ignoreInsideCheck is set it also checks that the
        // player is on the same side of the facility as the enemy.
        PlayerControllerB player = other.gameObject.GetComponent<PlayerControllerB>();
        return player != null && player.isPlayerControlled && !player.isPlayerDead ? player : null;
    }

    public virtual void OnCollideWithPlayer(Collider other) { }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public ulong playerClientId;
        public ulong actualClientId;
        public string playerUsername;
        public bool isPlayerDead;
        public bool isPlayerControlled;
        public bool disconnectedMidGame;
        public bool inTerminalMenu;
        public bool isTypingChat;
        public QuickMenuManager quickMenuManager;
        public GrabbableObject currentlyHeldObjectServer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void KillPlayerClientRpc(int playerId, int causeOfDeath) => isPlayerDead = true;
    }
}
