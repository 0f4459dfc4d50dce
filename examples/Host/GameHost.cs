// The host's part: loads the plug-in as BepInEx does, then plays the game's side on the stand-ins
// in stubs/: the main menu, a hosted save, a round with its crew, HUD, terminal and quick menu.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using LethalConfig;
using LiveStatsMod;
using Steamworks.Data;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace LiveStatsHost
{
    /// <summary>
    /// Builds one hosted game in its constructor, then advances it one typed line at a time through
    /// Run; the public fields are the game objects it made, so a caller can read or change them
    /// between lines.
    /// </summary>
    public sealed class GameHost
    {
        /// <summary>
        /// Set as the network manager's current save file name before the lobby is created.
        /// </summary>
        public const string SaveFileName = "LCSaveFile1";
        /// <summary>
        /// Listed in Chainloader.PluginInfos before the plug-in's component is added, so the
        /// plug-in finds LethalConfig among the loaded plug-ins from the start.
        /// </summary>
        private const string LethalConfigGuid = "ainavt.lc.lethalconfig";

        public readonly GameNetworkManager Network;
        public readonly HUDManager Hud;
        public readonly TimeOfDay Clock;
        public readonly StartOfRound Round;
        public readonly QuickMenuManager QuickMenu;
        public readonly Terminal Terminal;
        private readonly Transform _controlTips;
        /// <summary>
        /// The terminal's answer to the last line typed at it; Run sets it to null first, so Screen
        /// shows a reply only in the frame that produced it.
        /// </summary>
        private string _reply;

        public GameHost(string saveFolder, bool publicLobby, string[] crew)
        {
            Directory.CreateDirectory(saveFolder);
            Application.persistentDataPath = saveFolder;

            // BepInEx: LethalConfig is loaded first, then the plug-in is added to a GameObject.
            Chainloader.PluginInfos[LethalConfigGuid] = new PluginInfo();
            // LethalConfig is registered on the line above, so it is already listed when the
            // plug-in's component is added here.
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();

            // Start is called directly, so any patch on it runs as it would when the main menu
            // opens.
            new GameObject("MenuManager").AddComponent<MenuManager>().Start();

            // Hosting a save, in a lobby that Steam has just created.
            NetworkManager.Singleton = new NetworkManager { IsHost = true, IsListening = true };
            Network = new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
            Network.currentSaveFileName = SaveFileName;
            Network.lobbyHostSettings = new HostSettings(publicLobby);
            // Lobby id 1 plays Steam reporting the new lobby; the save name and lobby settings are
            // set first, so they are in place when the handler runs.
            Network.SteamMatchmaking_OnLobbyCreated(new Lobby(1));

            Hud = new GameObject("HUDManager").AddComponent<HUDManager>();
            // Parent of the HUD's control-tip lines; Screen reads the tips back from its children
            // in order.
            _controlTips = new GameObject("ControlTips", typeof(RectTransform)).transform;
            var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            // Range(32, 95) covers character codes 32 to 126, the printable ASCII set, and six
            // symbols are added after them.
            font.characters = new string(Enumerable.Range(32, 95).Select(c => (char)c).ToArray()) + "☀☁☂⚡≈☾";
            // ChangeControlTipMultiple fills these four lines in order and blanks any line past
            // the tips it is given.
            Hud.controlTipLines = new TextMeshProUGUI[4];
            for (int i = 0; i < Hud.controlTipLines.Length; i++)
            {
                var line = new GameObject("ControlTip" + i, typeof(RectTransform), typeof(TextMeshProUGUI));
                line.transform.SetParent(_controlTips);
                line.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -20f * i);
                Hud.controlTipLines[i] = line.GetComponent<TextMeshProUGUI>();
                Hud.controlTipLines[i].font = font;
            }

            Clock = new GameObject("TimeOfDay").AddComponent<TimeOfDay>();
            Clock.profitQuota = 130;
            // The fired line restores the same quota of 130.
            Clock.daysUntilDeadline = 3;
            Round = new GameObject("StartOfRound").AddComponent<StartOfRound>();

            QuickMenu = new GameObject("QuickMenu").AddComponent<QuickMenuManager>();
            QuickMenu.menuContainer = new GameObject("MenuContainer");
            // The quick menu starts closed; Screen lists the container's children only while
            // isMenuOpen is true.
            QuickMenu.menuContainer.SetActive(false);

            // Four player slots; the ones nobody plays keep the game's placeholder names.
            Round.allPlayerScripts = new PlayerControllerB[Math.Max(4, crew.Length)];
            for (int i = 0; i < Round.allPlayerScripts.Length; i++)
            {
                var player = new GameObject("Player" + i, typeof(Collider), typeof(PlayerControllerB)).GetComponent<PlayerControllerB>();
                // The client id equals the slot index, so player number n in the input is slot n-1
                // with client id n-1.
                player.playerClientId = player.actualClientId = (ulong)i;
                player.quickMenuManager = QuickMenu;
                player.playerUsername = i < crew.Length ? crew[i] : "Player #" + i;
                // Only named crew are controlled and entered in ClientPlayerList: with two names,
                // slots 2 and 3 are "Player #2" and "Player #3", and they never walk and never
                // count as living.
                player.isPlayerControlled = i < crew.Length;
                if (player.isPlayerControlled)
                    Round.ClientPlayerList[(ulong)i] = i;
                Round.allPlayerScripts[i] = player;
            }
            // One PlayerStats per slot, indexed by playerClientId, which is why the ids have to
            // equal the slot indexes.
            Round.gameStats.allPlayerStats = Round.allPlayerScripts.Select(_ => new PlayerStats()).ToArray();
            // Slot 0, the first name given, is the local player, player number 1 in the input.
            Network.localPlayerController = Round.allPlayerScripts[0];
            // Called only after every player is linked to this menu.
            QuickMenu.Start();

            Terminal = new GameObject("Terminal").AddComponent<Terminal>();
            Terminal.screenText = new GameObject("ScreenText").AddComponent<TMP_InputField>();
            Terminal.groupCredits = 60;
        }

        // Plays one line, runs one frame (of one second, or of the time waited) and returns what a
        // player sees.
        public string Run(string line)
        {
            // Empty entries are removed, so extra spaces do not shift the arguments; an empty line
            // has no first word and is typed at the terminal.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A frame lasts one second unless the line is wait.
            float seconds = 1f;
            _reply = null;
            // Command words match in any case; a line that names no command, such as "key p", is
            // typed at the terminal as it stands.
            switch (words.FirstOrDefault()?.ToLowerInvariant())
            {
                case "land":
                    Round.currentLevel = ScriptableObject.CreateInstance<SelectableLevel>();
                    Round.currentLevel.PlanetName = words[1];
                    Round.currentLevel.spawnEnemiesAndScrap = true;
                    // The weather name is matched in any case and defaults to None, so "land Moon
                    // rainy" gives Rainy; an unknown name throws.
                    Clock.currentLevelWeather = Enum.Parse<LevelWeatherType>(words.Length > 2 ? words[2] : "None", true);
                    // While this is true, the living crew gain steps after each line.
                    Clock.currentDayTimeStarted = true;
                    break;
                case "leave":
                    Clock.currentDayTimeStarted = false;
                    break;
                case "attack":
                    Attack(words[1], Player(words[2]));
                    break;
                case "die":
                    // The player number minus one is also passed as the playerId, so "die 2
                    // gravity" kills slot 1 with cause Gravity (2).
                    Player(words[1]).KillPlayerClientRpc(int.Parse(words[1]) - 1, (int)Enum.Parse<CauseOfDeath>(words[2], true));
                    break;
                case "jump":
                    Round.PlayerJumpEvent.Invoke(Player(words[1]));
                    break;
                case "scrap":
                    var scrap = new GameObject("Scrap", typeof(GrabbableObject)).GetComponent<GrabbableObject>();
                    // The item lies in the ship, so GetValueOfAllScrap counts it, and its value is
                    // also added to the local player's profitable total.
                    scrap.scrapValue = int.Parse(words[1]);
                    scrap.isInShipRoom = true;
                    Round.gameStats.allPlayerStats[0].profitable += scrap.scrapValue;
                    break;
                case "endday":
                    EndDay(int.Parse(words[1]));
                    break;
                case "fired":
                    // The ship's scrap is destroyed and the quota is reset before the RPC and
                    // ResetShip run.
                    foreach (GrabbableObject item in Object.FindObjectsOfType<GrabbableObject>().Where(item => item.isInShipRoom))
                        Object.Destroy(item.gameObject);
                    Clock.timesFulfilledQuota = 0;
                    Clock.profitQuota = 130;
                    Round.FirePlayersAfterDeadlineClientRpc();
                    Round.ResetShip();
                    break;
                case "newsave":
                    // The host changes no values itself here; it only calls the game's reset.
                    Network.ResetSavedGameValues();
                    break;
                case "hold":
                    // Any word other than shotgun empties the hands; "hold" on its own has no
                    // second word, so the line fails.
                    Hold(words[1] == "shotgun");
                    break;
                case "key" when words.Length > 1 && words[1] == "o":
                    // O counts as pressed for this one frame only; it is cleared again after the
                    // frame runs.
                    Keyboard.current.oKey.wasPressedThisFrame = true;
                    break;
                case "pause":
                    QuickMenu.OpenQuickMenu();
                    break;
                case "tab":
                    // The first button labelled LiveStats is pressed, so the pause menu's tab must
                    // be installed first or First throws.
                    Object.FindObjectsOfType<Button>().First(b => b.GetComponent<TextMeshProUGUI>().text == "LiveStats").onClick.Invoke();
                    break;
                case "resume":
                    QuickMenu.CloseQuickMenu();
                    break;
                case "config":
                    // The value goes in as the typed text to the first LethalConfig item whose key
                    // matches exactly.
                    LethalConfigManager.Items.First(item => item.Entry.Definition.Key == words[1]).SetValue(words[2]);
                    break;
                case "wait":
                    seconds = float.Parse(words[1]);
                    // The host really sleeps and then also runs the frame with the same seconds,
                    // so wall-clock time and frame time both move forward.
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    break;
                default:
                    TypeAtTerminal(line.Trim());
                    break;
            }

            // The living crew walk while the day runs.
            if (Clock.currentDayTimeStarted)
                foreach (PlayerControllerB player in Round.allPlayerScripts.Where(p => p.isPlayerControlled && !p.isPlayerDead))
                    Round.gameStats.allPlayerStats[(int)player.playerClientId].stepsTaken += (int)(seconds * 2);

            // By now each living crew member has gained (int)(seconds * 2) steps: 2 for a plain
            // line, 5 for "wait 2.5".
            Engine.RunFrame(seconds);
            // Cleared after the frame, so the next line starts with O released.
            Keyboard.current.oKey.wasPressedThisFrame = false;
            // Read after the frame, so the screen shows what that frame drew.
            return Screen();
        }

        // The HUD's lines, what OnGUI drew, the terminal's reply and the open quick menu.
        public string Screen()
        {
            var screen = new StringBuilder();
            // Tips are read in child order, and hidden or blank lines are skipped, so cleared tips
            // disappear.
            for (int i = 0; i < _controlTips.childCount; i++)
            {
                Transform line = _controlTips.GetChild(i);
                string text = line.GetComponent<TextMeshProUGUI>().text;
                if (line.gameObject.activeInHierarchy && !string.IsNullOrEmpty(text))
                    screen.AppendLine("HUD    | " + text);
            }
            foreach (string drawn in Engine.Drawn)
                screen.AppendLine("SCREEN | " + drawn);
            // Trailing whitespace is trimmed, then each line of the reply gets its own prefixed
            // line.
            if (_reply != null)
                foreach (string text in _reply.TrimEnd().Split('\n'))
                    screen.AppendLine("TERM   | " + text);
            // The menu tree is walked only while the quick menu is open.
            if (QuickMenu.isMenuOpen)
                AppendMenu(screen, QuickMenu.menuContainer.transform);
            return screen.ToString();
        }

        /// <summary>
        /// Depth-first, each node before its children; an inactive node is skipped together with
        /// all its children, since none of them is active in the hierarchy.
        /// </summary>
        private static void AppendMenu(StringBuilder screen, Transform node)
        {
            for (int i = 0; i < node.childCount; i++)
            {
                Transform child = node.GetChild(i);
                if (!child.gameObject.activeInHierarchy)
                    continue;
                // Rich-text tags are stripped, so "<b>STREAM SCHEDULE</b>" prints as "STREAM
                // SCHEDULE"; a node with no text still prints an empty MENU line.
                string text = Regex.Replace(child.GetComponent<TextMeshProUGUI>()?.text ?? "", "<[^>]*>", "");
                // Buttons are shown in brackets, so the tab reads [LiveStats].
                if (child.GetComponent<Button>() != null)
                    text = "[" + text + "]";
                foreach (string line in text.TrimEnd().Split('\n'))
                    screen.AppendLine("MENU   | " + line);
                AppendMenu(screen, child);
            }
        }

        // Player numbers start at 1, the local player.
        private PlayerControllerB Player(string number) => Round.allPlayerScripts[int.Parse(number) - 1];

        // The enemy hits the player through the method that the plug-in patches for its class.
        private void Attack(string enemyClass, PlayerControllerB player)
        {
            // The class name is matched in any case and an unknown one throws, so "attack jesterai
            // 2" finds JesterAI.
            Type type = typeof(EnemyAI).Assembly.GetType(enemyClass, true, true);
            var enemy = (EnemyAI)new GameObject(type.Name).AddComponent(type);
            enemy.enemyType = ScriptableObject.CreateInstance<EnemyType>();
            enemy.enemyType.enemyName = type.Name;
            // Public fields include inherited ones, so targetPlayer and fields such as
            // clingingToPlayer or hauntingPlayer all point at the player.
            foreach (FieldInfo target in type.GetFields().Where(f => f.FieldType == typeof(PlayerControllerB)))
                target.SetValue(enemy, player);
            // The hit is the public instance method the class declares itself with the most
            // parameters, so ForestGiantAI uses BeginEatPlayer rather than AnimationEventA; on a
            // tie, as in RedLocustBees, the sort is stable and the method reflection lists first
            // wins.
            MethodInfo hit = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .OrderByDescending(m => m.GetParameters().Length).First();
            // A Collider parameter gets the player's collider, an int the player's client id, and
            // any other type the player itself; JesterAI's KillPlayerClientRpc for player 2 gets
            // 1.
            object[] arguments = hit.GetParameters()
                .Select(p => p.ParameterType == typeof(Collider) ? player.GetComponent<Collider>()
                    : p.ParameterType == typeof(int) ? (object)(int)player.playerClientId : player)
                .ToArray();
            hit.Invoke(enemy, arguments);
            // The enemy's method has an empty body, so the host books a fixed 20 damage for each
            // attack.
            Round.gameStats.allPlayerStats[(int)player.playerClientId].damageTaken += 20;
            // The enemy lives only for this one hit.
            Object.Destroy(enemy.gameObject);
        }

        // The ship leaves, the game ends the day with that scrap, then the dead are revived.
        private void EndDay(int scrapCollected)
        {
            // The clock stops first, so the crew stop walking before EndOfGame runs.
            Clock.currentDayTimeStarted = false;
            // Counted before anyone is revived: with three crew and one dead, it is 2.
            Round.livingPlayers = Round.allPlayerScripts.Count(p => p.isPlayerControlled && !p.isPlayerDead);
            Round.EndOfGame(scrapCollected);
            foreach (PlayerControllerB player in Round.allPlayerScripts)
                player.isPlayerDead = false;
            // The day count rises before OnDayChanged, so code run from it reads the new count.
            Round.gameStats.daysSpent++;
            Clock.OnDayChanged();
        }

        private void Hold(bool shotgun)
        {
            PlayerControllerB player = Network.localPlayerController;
            // Whatever the local player held is destroyed first, so the player holds at most one
            // item.
            if (player.currentlyHeldObjectServer != null)
                Object.Destroy(player.currentlyHeldObjectServer.gameObject);
            player.currentlyHeldObjectServer = null;
            if (!shotgun)
            {
                // An empty array blanks all four control-tip lines.
                Hud.ChangeControlTipMultiple(new string[0]);
                return;
            }

            var gun = new GameObject("Shotgun", typeof(ShotgunItem)).GetComponent<ShotgunItem>();
            // Held, so GetValueOfAllScrap with onlyHeld counts it, at a scrapValue of 0.
            gun.isHeld = true;
            gun.toolTips = new[] { "Fire: [LMB]", "Reload: [E]", "Turn safety off: [Q]" };
            player.currentlyHeldObjectServer = gun;
            // Fills the first three HUD lines with these tips and blanks the fourth, through
            // ChangeControlTipMultiple.
            gun.SetControlTipsForItem();
        }

        // Typed at the terminal: appended to the screen, then the game parses what was added.
        private void TypeAtTerminal(string text)
        {
            // The typed text goes in after a newline, the way the game's input field receives it.
            Terminal.screenText.text += "\n" + text;
            // Tells the parser how many trailing characters are the new command; "help" sets 4.
            Terminal.textAdded = text.Length;
            TerminalNode node = Terminal.ParsePlayerSentence();
            // A null node means nothing matched, and a fixed notice is shown instead.
            _reply = node != null ? node.displayText : "(no command matched)";
            // A node that clears the screen replaces all of the text with its own; otherwise the
            // reply is added after the typed line.
            Terminal.screenText.text = node != null && node.clearPreviousText ? node.displayText : Terminal.screenText.text + "\n" + _reply;
            // Reset, so the next typed line is counted from zero.
            Terminal.textAdded = 0;
        }
    }
}
