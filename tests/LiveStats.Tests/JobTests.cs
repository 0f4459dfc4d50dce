/*
 * Drives the LiveStats plug-in through the shared World host. Each test runs commands with
 * World.Run and checks the screen text that comes back, or reads LiveStats values and ES3 save
 * keys directly. Most checks compare a figure taken before the commands with one taken after,
 * rather than expecting an absolute value. Tests that change host settings, config entries or the
 * lobby put them back before they end. Where a test calls Engine.RunFrame, that call stands in for
 * Unity's player loop and moves the clock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using LethalConfig;
using LiveStatsHost;
using LiveStatsMod;
using LiveStatsMod.Overlay;
using LiveStatsMod.Stats;
using Steamworks.Data;
using UnityEngine;
using Xunit;

namespace LiveStatsMod.Tests
{
    // One short test for each job of shared/JOBS.md, started the way the game starts it.
    public class JobTests
    {
        /// <summary>
        /// Tests that need nothing else from World still read this with `_ = Host`, so the host
        /// exists before they look at plug-in state.
        /// </summary>
        private static GameHost Host => World.Host;

        [Fact]
        public void LoadingBindsConfigPatchesRunsTheMigrationsAndAddsLethalConfigItems()
        {
            string[] keys = { "HeartbeatSeconds", "Enabled", "ShowStreamSchedule" };
            _ = Host;
            Assert.Equal(keys, new ConfigEntryBase[] { Plugin.HeartbeatSeconds, Plugin.OverlayEnabled, Plugin.ShowStreamSchedule }.Select(e => e.Definition.Key));
            // Asking for exactly four prefixes on Terminal.ParsePlayerSentence also fails if
            // patches were applied twice.
            Assert.Equal(4, Harmony.GetPatchInfo(AccessTools.Method(typeof(Terminal), "ParsePlayerSentence")).Prefixes.Count);
            // ES3.Load falls back to false, so a migration whose done flag was never written fails
            // here under its own name.
            foreach (string migration in new[] { "HighestQuotaResetDone", "ArchNemesisResetDone", "ScrapTotalsResetDone", "BlastRenameDone", "SoloScrapIsSoloFixResetDone" })
                Assert.True(ES3.Load("LCLiveStatsTracker_" + migration, World.GlobalFile, false), migration);
            Assert.Equal(keys, LethalConfigManager.Items.Select(item => item.Entry.Definition.Key));
            Assert.Contains("LiveStats v1.4.5 loaded.", World.LoadLog);
        }

        /// <summary>
        /// Loads the plug-in a second time on a new GameObject with LethalConfig taken out of
        /// Chainloader.PluginInfos.
        /// </summary>
        [Fact]
        public void ASecondLaunchWithoutLethalConfigSkipsItAndChangesNoRecord()
        {
            _ = Host;
            string global = Path.Combine(World.SaveFolder, World.GlobalFile);
            string before = File.ReadAllText(global);
            var entries = (Plugin.HeartbeatSeconds, Plugin.OverlayEnabled, Plugin.ShowStreamSchedule);
            int items = LethalConfigManager.Items.Count;
            // Removes every patch made under the plug-in's Guid first, so the second load cannot
            // stack onto the existing patches.
            new Harmony(Plugin.Guid).UnpatchAll(Plugin.Guid);
            Chainloader.PluginInfos.Remove("ainavt.lc.lethalconfig");
            string log = World.ConsoleOf(() => new GameObject("BepInEx_Manager").AddComponent<Plugin>());
            Chainloader.PluginInfos["ainavt.lc.lethalconfig"] = new PluginInfo();
            (Plugin.HeartbeatSeconds, Plugin.OverlayEnabled, Plugin.ShowStreamSchedule) = entries;

            Assert.Contains("LiveStats v1.4.5 loaded.", log);
            // With LethalConfig missing from PluginInfos, no menu item may be added.
            Assert.Equal(items, LethalConfigManager.Items.Count);
            Assert.Equal(before, File.ReadAllText(global));
        }

        [Fact]
        public void TheMenuSpawnsTheDriversOnceAndTheHeartbeatRefreshesOnItsInterval()
        {
            _ = Host;
            new GameObject("MenuManager").AddComponent<MenuManager>().Start();
            // Exactly one of each driver must exist, even if an earlier test already opened the
            // menu.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<HeartbeatDriver>());
            Assert.Single(UnityEngine.Object.FindObjectsOfType<OverlayDriver>());

            // Traced from here: the interval becomes 3 s and the quota 777. After two 1 s frames
            // ProfitQuota still differs, and only the third frame brings it to 777.
            Engine.RunFrame(1f);
            Plugin.HeartbeatSeconds.Value = 3f;
            Host.Clock.profitQuota = 777;
            Engine.RunFrame(1f);
            Engine.RunFrame(1f);
            Assert.NotEqual(777, LiveStats.ProfitQuota);
            Engine.RunFrame(1f);
            Assert.Equal(777, LiveStats.ProfitQuota);
            // Puts back the 1 s interval and the quota of 130 for the tests that follow.
            Plugin.HeartbeatSeconds.Value = 1f;
            Host.Clock.profitQuota = 130;
        }

        [Fact]
        public void ARefreshTracksCrewMoonScrapTimersAndLifetimeMoonTime()
        {
            double lifetimeBefore = ES3.Load("LCLiveStatsTracker_P_Bob_TotalMoonTimeSeconds", World.GlobalFile, 0.0);
            World.Run("land Vow Stormy", "scrap 40");
            Assert.Equal(("Vow", "Stormy", true), (LiveStats.MoonName, LiveStats.Weather, LiveStats.IsLanded));
            Assert.Equal(Host.Round.GetValueOfAllScrap(true, false), LiveStats.ScrapValueOnShip);
            // Placeholder slots named "Player #…" are dropped and the names sorted, so the check
            // ignores slot order.
            Assert.Equal(new[] { "Alice", "Bob", "Carol" }, LiveStats.Players.Values.Select(p => p.Name).Where(n => !n.StartsWith("Player #")).OrderBy(n => n));

            double runBefore = LiveStats.CurrentRunMoonSeconds;
            // Both timestamps are backdated by 90 s, so "leave" adds about 90 s. The range up to
            // 100 leaves room for real time passing during the test.
            LiveStats.CurrentRunSegmentStartedAt = LiveStats.MoonArrivedAt = DateTime.UtcNow.AddSeconds(-90);
            World.Run("leave");
            Assert.InRange(LiveStats.CurrentRunMoonSeconds - runBefore, 90, 100);
            // The in-memory run total must equal the value written to the save file.
            Assert.Equal(LiveStats.CurrentRunMoonSeconds, ES3.Load("LCLiveStatsTracker_RunMoonSeconds", GameHost.SaveFileName, 0.0));
            // Bob is not the local player, yet his lifetime moon time grows by the same span.
            Assert.InRange(ES3.Load("LCLiveStatsTracker_P_Bob_TotalMoonTimeSeconds", World.GlobalFile, 0.0) - lifetimeBefore, 90, 100);
            Assert.True(LiveStats.DowntimeActive);
        }

        [Fact]
        public void TheHudShowsDayMoonQuotaAndAverageAndClearsForTheQuickMenu()
        {
            string screen = World.Run("land Titan Rainy");
            // The day shown is ScavengeDaysCompleted + 1, the day in progress. "Trios" follows
            // from the three named crew members.
            Assert.Contains($"HUD    | Day: {LiveStats.ScavengeDaysCompleted + 1} | Trios", screen);
            Assert.Contains("HUD    | Moon: Titan ☂", screen);
            // The quota number is timesFulfilledQuota + 1, the quota being worked on.
            Assert.Contains($"HUD    | Quota {Host.Clock.timesFulfilledQuota + 1}: ${Host.Clock.profitQuota}", screen);
            Assert.Contains($"HUD    | Avg Loot/Day: ${LiveStats.AverageScrapPerDay()}", screen);

            // While the overlay is shown, a control tip the game sets does not reach the screen.
            Host.Hud.ChangeControlTip(0, "Grab: [E]");
            Assert.DoesNotContain("Grab", Host.Screen());
            Assert.DoesNotContain("HUD", World.Run("pause"));
            // Resumes first, so the screen after "leave" has the HUD back with the ship in orbit.
            Assert.Contains("HUD    | Moon: In Orbit", World.Run("resume", "leave"));
        }

        [Fact]
        public void HoldingAShotgunShowsItsSafetyLineUnderTheHud()
        {
            // The safety line must sit at index 4, directly under the average-loot line at index
            // 3.
            string[] lines = World.Run("hold shotgun").Split(Environment.NewLine);
            Assert.StartsWith("HUD    | Avg Loot/Day", lines[3]);
            Assert.Equal("HUD    | Turn safety off: [Q]", lines[4]);
            ((ShotgunItem)Host.Network.localPlayerController.currentlyHeldObjectServer).safetyOn = false;
            Assert.Contains("HUD    | Turn safety on: [Q]", World.Run("wait 0"));
            Assert.DoesNotContain("safety", World.Run("hold nothing"));
        }

        [Fact]
        public void TheOKeyTurnsTheOverlayOffWithTheItemsTipsBackAndOnAgain()
        {
            World.Run("hold shotgun");
            string off = World.Run("key o");
            // With the overlay off, the screen is exactly the shotgun's three control tips.
            // Newlines become "|" so the whole screen compares as one string.
            Assert.Equal("HUD    | Fire: [LMB]|HUD    | Reload: [E]|HUD    | Turn safety off: [Q]|", off.Replace(Environment.NewLine, "|"));
            Assert.Contains("HUD    | Day:", World.Run("key o"));
            // Leaves the player holding nothing, so later screens carry no item lines.
            World.Run("hold nothing");
        }

        [Fact]
        public void TheViewerNoteIsSetAddedToAndClearedOnScreen()
        {
            Assert.Contains("TERM   | Message set: \"Hello\"", World.Run("message Hello"));
            // "add" with no text is not a command. The note stays "Hello", and "add" is not
            // treated as its text.
            string bare = World.Run("message add");
            Assert.Contains("TERM   | (no command matched)", bare);
            Assert.Contains("SCREEN | Hello", bare);
            Assert.DoesNotContain("SCREEN | add", bare);
            // Text after "add" is appended to the note with a space.
            Assert.Contains("SCREEN | Hello world", World.Run("message add world"));
            string cleared = World.Run("message clear");
            Assert.Contains("TERM   | Message cleared.", cleared);
            // Once cleared, no SCREEN line is drawn at all.
            Assert.DoesNotContain("SCREEN", cleared);
        }

        [Fact]
        public void ThePauseTabShowsTheRunTheRecordedDaysAndTheScheduleBox()
        {
            // Player 2 dies on Rend and the day ends with 250, so the tab has a death and a
            // recorded day to show.
            World.Run("land Rend", "die 2 Gravity", "endday 250");
            string tab = World.Run("pause", "tab");
            Assert.Contains("MENU   | CURRENT RUN: ", tab);
            // Player numbers in commands count from 1, while LiveStats.Players counts from 0: "die
            // 2" is Players[1], Bob.
            Assert.Contains($"MENU   | Bob: {LiveStats.Players[1].DeathCount} deaths", tab);
            Assert.Contains($"MENU   | DAY {LiveStats.DayHistory.Last().DayNumber}", tab);
            // The tab ends with the DEATHS heading followed by Bob, the only one who died.
            Assert.EndsWith("MENU   | DEATHS" + Environment.NewLine + "MENU   | Bob" + Environment.NewLine, tab);
            Assert.Contains("MENU   | STREAM SCHEDULE", World.Run("config ShowStreamSchedule true"));

            World.Run("resume");
            // After resuming and pausing again, the default page is shown rather than the tab.
            Assert.DoesNotContain("CURRENT RUN", World.Run("pause"));
            // Turns the schedule box off again for later tests.
            World.Run("resume", "config ShowStreamSchedule false");
        }

        [Fact]
        public void HelpListsTheCommands()
        {
            // The trailing "?" still gets the help list.
            Assert.Contains("TERM   | livestats help - this list", World.Run("livestats help?"));
        }

        [Fact]
        public void TheProfileIsTheLocalPlayers()
        {
            string profile = World.Run("livestats");
            Assert.Contains("TERM   | PROFILE: Alice", profile);
            Assert.Contains("TERM   | Arch Nemesis: ", profile);
        }

        [Fact]
        public void DeathsListsTheReasonsHighestFirst()
        {
            // Two Blast deaths and one Drowning, each on its own day, give reasons with different
            // counts.
            World.Run("land Titan", "die 1 Blast", "endday 0", "die 1 Blast", "endday 0", "die 1 Drowning", "endday 0");
            string deaths = World.Run("deaths");
            // The prefix "dea" must give exactly the same reply.
            Assert.Equal(deaths, World.Run("dea"));
            // The first two TERM lines are headings. Each remaining line ends with its count after
            // the last space.
            int[] counts = deaths.Split(Environment.NewLine).Where(l => l.StartsWith("TERM")).Skip(2)
                .Select(l => int.Parse(l.Substring(l.LastIndexOf(' ') + 1))).ToArray();
            Assert.Equal(counts.OrderByDescending(c => c), counts);
            Assert.Contains("TERM   | Landmine: ", deaths);
            // Blast deaths are listed as Landmine, and the word Blast never appears.
            Assert.DoesNotContain("Blast", deaths);
        }

        [Fact]
        public void ShipLootShowsTheShipAndTheBestForThisPartySize()
        {
            string loot = World.Run("scrap 30", "ship loot");
            Assert.Equal(LiveStats.ScrapValueOnShip, World.Figure(loot, "Current"));
            // The record for the party size is at least the loot now on the ship.
            Assert.InRange(World.Figure(loot, "Trio Max"), LiveStats.ScrapValueOnShip, int.MaxValue);
        }

        [Fact]
        public void SellInfoGrossesUpTheNeededCreditsAtTheBuyingRate()
        {
            // The goal is 100 credits above the group's credits. Grossed up at 30%, that is 100 /
            // 0.3 = 333.33, shown as $334.
            Host.Round.companyBuyingRate = 0.3f;
            string reply = World.Run("sellinfo " + (Host.Terminal.groupCredits + 100));
            // A goal of a billion needs about 3.3 billion in scrap, past int.MaxValue, and its
            // leading digits must still appear.
            string large = World.Run("sellinfo 1000000000");
            // The rate is reset before the asserts, so a failed assert cannot leave it at 30%.
            Host.Round.companyBuyingRate = 1f;
            Assert.Contains("TERM   | Sell $334 worth of scrap", reply);
            Assert.Contains("(Company buying at 30%).", reply);
            Assert.Contains("TERM   | Sell $3333333", large);
        }

        [Fact]
        public void ADeathCountsForTheCrewOnceAndForTheLifetimeRecords()
        {
            World.Run("land Titan");
            int crew = LiveStats.Players[2].DeathCount;
            int total = ES3.Load("LCLiveStatsTracker_P_Carol_TotalDeaths", World.GlobalFile, 0);
            int landmine = World.Lifetime("Carol", "DeathCauses").GetValueOrDefault("Landmine");
            // Carol dies twice in one round but must be counted once. The Blast death is recorded
            // as Landmine.
            World.Run("die 3 Blast", "die 3 Blast");
            Assert.Equal(crew + 1, LiveStats.Players[2].DeathCount);
            // The crew death count is also saved per name in the save file.
            Assert.Equal(crew + 1, ES3.Load("LCLiveStatsTracker_CrewDeaths", GameHost.SaveFileName, new Dictionary<string, int>())["Carol"]);
            Assert.Equal(total + 1, ES3.Load("LCLiveStatsTracker_P_Carol_TotalDeaths", World.GlobalFile, 0));
            Assert.Equal(landmine + 1, World.Lifetime("Carol", "DeathCauses")["Landmine"]);
            Assert.True(World.Lifetime("Carol", "DeathMoons")["Titan"] > 0);
            // Ends the round so later tests do not start on the moon.
            World.Run("endday 0");
        }

        [Fact]
        public void TheEnemyThatHitThePlayerIsCreditedWithTheKill()
        {
            int kills = World.Lifetime("Bob", "EnemyKills").GetValueOrDefault("MouthDogAI");
            // The attack on player 2 comes before Bob's Mauling death, so the kill goes to
            // MouthDogAI.
            World.Run("land Titan", "attack MouthDogAI 2", "die 2 Mauling", "endday 0");
            Assert.Equal(kills + 1, World.Lifetime("Bob", "EnemyKills")["MouthDogAI"]);
        }

        /// <summary>
        /// One case for each subclass of EnemyAI in its assembly, named by type.
        /// </summary>
        public static IEnumerable<object[]> Enemies =>
            typeof(EnemyAI).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(EnemyAI))).Select(t => new object[] { t.Name });

        [Theory]
        [MemberData(nameof(Enemies))]
        public void EachPatchedEnemyIsRecordedAsTheAttacker(string enemy)
        {
            // Clears old attackers, so one left by an earlier test cannot satisfy the check.
            EnemyAttackTracker.ClearAll();
            World.Run($"attack {enemy} 1");
            // The attack on player 1 is stored under index 0.
            Assert.True(EnemyAttackTracker.TryGetAttacker(0, out string attacker));
            Assert.Equal(enemy, attacker);
        }

        [Fact]
        public void TheDayEndCountsTheDayAndRecordsItAndTheLifetimeFigures()
        {
            World.Run("land Adamance Foggy");
            (int days, int sum, int count) = (LiveStats.ScavengeDaysCompleted, LiveStats.AverageScrapSum, LiveStats.AverageScrapDayCount);
            int visits = World.Lifetime("Alice", "MoonVisits").GetValueOrDefault("Adamance");
            string before = World.Run("livestats");
            World.Run("endday 300");
            // A day ending with 300 adds one scavenge day, 300 to the sum and one to the count
            // used for the average.
            Assert.Equal((days + 1, sum + 300, count + 1), (LiveStats.ScavengeDaysCompleted, LiveStats.AverageScrapSum, LiveStats.AverageScrapDayCount));
            DaySnapshot day = LiveStats.DayHistory.Last();
            Assert.Equal((days + 1, "Adamance", "Foggy", 300), (day.DayNumber, day.MoonName, day.Weather, day.ScrapCollected));
            string after = World.Run("livestats");
            // The profile's figures come from the lifetime records, which the day end also
            // updates.
            Assert.Equal(World.Figure(before, "Days Survived") + 1, World.Figure(after, "Days Survived"));
            Assert.True(World.Figure(after, "Total Steps") > World.Figure(before, "Total Steps"));
            Assert.Equal(visits + 1, World.Lifetime("Alice", "MoonVisits")["Adamance"]);
        }

        [Fact]
        public void JumpsAreCountedForTheDayIntoTheLifetimeTotal()
        {
            int before = World.Figure(World.Run("livestats"), "Total Jumps");
            World.Run("land Titan", "jump 1", "jump 1");
            // The jumps are held for the round until "endday" adds them to the lifetime total.
            Assert.Equal(2, LiveStats.Players[0].JumpsThisRound);
            World.Run("endday 0");
            Assert.Equal(before + 2, World.Figure(World.Run("livestats"), "Total Jumps"));
        }

        [Fact]
        public void AShipResetAndANewSaveZeroTheRunInMemoryAndInTheSave()
        {
            // "fired" after a recorded day must zero the run in memory and in the save file.
            World.Run("land Titan", "die 2 Gravity", "endday 100", "fired");
            Assert.Equal(0, LiveStats.CurrentRunMoonSeconds);
            Assert.All(LiveStats.Players.Values, p => Assert.Equal(0, p.DeathCount));
            // The fallback holds one entry, so Assert.Empty passes only if an empty dictionary was
            // actually saved.
            Assert.Empty(ES3.Load("LCLiveStatsTracker_CrewDeaths", GameHost.SaveFileName, new Dictionary<string, int> { ["-"] = 1 }));
            // The -1 fallbacks here and below tell a saved 0 apart from a missing key.
            Assert.Equal(0.0, ES3.Load("LCLiveStatsTracker_RunMoonSeconds", GameHost.SaveFileName, -1.0));

            World.Run("newsave");
            Assert.Equal((0, 0, 0), (LiveStats.AverageScrapSum, LiveStats.AverageScrapDayCount, LiveStats.ScavengeDaysCompleted));
            Assert.Equal(0, ES3.Load("LCLiveStatsTracker_AvgScrapSum", GameHost.SaveFileName, -1));
            Assert.Equal(0, ES3.Load("LCLiveStatsTracker_ScavengeDays", GameHost.SaveFileName, -1));
        }

        [Fact]
        public void APublicLobbyRecordsNoHighestQuotaAndNoShipLoot()
        {
            // A lobby created with HostSettings(true) is live while the quota and ship loot reach
            // 100000.
            Host.Network.lobbyHostSettings = new HostSettings(true);
            Host.Network.SteamMatchmaking_OnLobbyCreated(new Lobby(2));
            Host.Clock.profitQuota = 100000;
            World.Run("scrap 100000", "land Titan", "endday 0", "fired");
            // Switches back to a lobby made with HostSettings(false) before the asserts, so later
            // tests record again.
            Host.Network.lobbyHostSettings = new HostSettings(false);
            Host.Network.SteamMatchmaking_OnLobbyCreated(new Lobby(3));

            Assert.True(World.Figure(World.Run("ship loot"), "Trio Max") < 100000);
            Assert.True(World.Figure(World.Run("livestats"), "Highest Quota") < 100000);
        }
    }
}
