/*
 * Covers the rules and error paths behind the tracked jobs, using the same World host. The checks
 * include non-numeric terminal input, keys pressed at the terminal and attackers that are too old.
 * They also cover wiped crews, records that only rise, one-time migrations, host and client
 * reloads and how the crew is counted. One test reaches the attack tracker's private table through
 * reflection to backdate an entry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using LiveStatsHost;
using LiveStatsMod.Stats;
using Unity.Netcode;
using Xunit;

namespace LiveStatsMod.Tests
{
    // The rules, branches and error paths that the jobs rest on.
    public class RuleTests
    {
        private static GameHost Host => World.Host;

        [Fact]
        public void SellInfoAnswersAGoalAlreadyMetAndLeavesOtherInputToTheTerminal()
        {
            // A goal of 50 is below the group's credits, so the reply says it is already met.
            Assert.Contains($"TERM   | You already have {Host.Terminal.groupCredits} credits, which meets your 50 credit goal.", World.Run("sellinfo 50"));
            // Non-numeric input is not handled and falls through to the terminal.
            Assert.Contains("TERM   | (no command matched)", World.Run("sellinfo lots"));
        }

        [Fact]
        public void TheOKeyIsIgnoredWhileThePlayerIsAtTheTerminal()
        {
            // Set back to false before the assert, so a failure cannot leave the player at the
            // terminal.
            Host.Network.localPlayerController.inTerminalMenu = true;
            World.Run("key o");
            Host.Network.localPlayerController.inTerminalMenu = false;
            Assert.True(Plugin.OverlayEnabled.Value);
        }

        [Fact]
        public void AnAttackerOlderThanFifteenSecondsIsNotCredited()
        {
            // The private table maps a player's index to the enemy that last hit them and when.
            var attackers = (ConcurrentDictionary<int, (string Enemy, DateTime At)>)typeof(EnemyAttackTracker)
                .GetField("LastAttacker", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            int kills = World.Lifetime("Carol", "EnemyKills").GetValueOrDefault("JesterAI");
            int crushed = World.Lifetime("Carol", "DeathReasons").GetValueOrDefault("Crushing");
            World.Run("land Titan", "attack JesterAI 3");
            // Backdates Carol's entry (index 2, "attack … 3") by 16 s, past the 15 s window.
            attackers[2] = (attackers[2].Enemy, attackers[2].At.AddSeconds(-16));
            World.Run("die 3 Crushing", "endday 0");
            Assert.Equal(kills, World.Lifetime("Carol", "EnemyKills").GetValueOrDefault("JesterAI"));
            // No kill is credited, but the death reason is still recorded.
            Assert.Equal(crushed + 1, World.Lifetime("Carol", "DeathReasons")["Crushing"]);
        }

        [Fact]
        public void AWipedCrewsDayCountsAsAScavengeDayButNotForTheAverage()
        {
            World.Run("land Titan");
            (int days, int sum, int count) = (LiveStats.ScavengeDaysCompleted, LiveStats.AverageScrapSum, LiveStats.AverageScrapDayCount);
            // All three players die. The day still counts as a scavenge day, but its 400 stays out
            // of the sum and count behind the average.
            World.Run("die 1 Gravity", "die 2 Gravity", "die 3 Gravity", "endday 400");
            Assert.Equal((days + 1, sum, count), (LiveStats.ScavengeDaysCompleted, LiveStats.AverageScrapSum, LiveStats.AverageScrapDayCount));
        }

        [Fact]
        public void TheHighestQuotaOnlyRises()
        {
            Host.Clock.profitQuota = 5000;
            World.Run("land Titan", "endday 0");
            // A lower quota on a later day must not replace 5000. The quota is back at 130 before
            // the profile is read.
            Host.Clock.profitQuota = 200;
            World.Run("land Titan", "endday 0");
            Host.Clock.profitQuota = 130;
            Assert.Equal(5000, World.Figure(World.Run("livestats"), "Highest Quota"));
        }

        [Fact]
        public void TheShipLootRecordChangesOnlyWhenBeaten()
        {
            int record = World.Figure(World.Run("fired", "ship loot"), "Trio Max");
            Assert.Equal(record + 500, World.Figure(World.Run($"scrap {record + 500}", "ship loot"), "Trio Max"));
            // After a reset, 10 in scrap leaves the record at record + 500.
            Assert.Equal(record + 500, World.Figure(World.Run("fired", "scrap 10", "ship loot"), "Trio Max"));
        }

        [Fact]
        public void AOneTimeMigrationRunsOnce()
        {
            _ = Host;
            const string causes = "LCLiveStatsTracker_P_Dora_DeathCauses";
            // Records a death so Dora is a known player, then writes causes with both names.
            PlayerLifetimeStats.RecordDeath("Dora", "Landmine", null, null);
            ES3.Save(causes, new Dictionary<string, int> { ["Blast"] = 2, ["Landmine"] = 3 }, World.GlobalFile);
            // Deleting the done flag lets the migration run again. It merges Blast into Landmine:
            // 2 + 3 = 5.
            ES3.DeleteKey("LCLiveStatsTracker_BlastRenameDone", World.GlobalFile);
            PlayerLifetimeStats.RenameBlastToLandmineOnce();
            Assert.Equal(new Dictionary<string, int> { ["Landmine"] = 5 }, ES3.Load(causes, World.GlobalFile, new Dictionary<string, int>()));

            ES3.Save(causes, new Dictionary<string, int> { ["Blast"] = 1 }, World.GlobalFile);
            // The flag is now set, so a new Blast entry stays as it is.
            PlayerLifetimeStats.RenameBlastToLandmineOnce();
            Assert.Equal(new Dictionary<string, int> { ["Blast"] = 1 }, ES3.Load(causes, World.GlobalFile, new Dictionary<string, int>()));
        }

        [Fact]
        public void RemovingAPlayerByNameInAnotherCaseDeletesTheRecordsUnderTheStoredName()
        {
            _ = Host;
            PlayerLifetimeStats.RecordDeath("Erin", "Landmine", null, null);
            // The lower-case name must find "Erin" and delete the keys stored under "Erin".
            Assert.True(PlayerLifetimeStats.RemovePlayer("erin"));
            Assert.DoesNotContain("Erin", PlayerLifetimeStats.GetKnownPlayers());
            Assert.False(ES3.KeyExists("LCLiveStatsTracker_P_Erin_TotalDeaths", World.GlobalFile));
        }

        [Fact]
        public void AClientResetsTheRunScopedValuesAndTheHostReloadsThemFromTheSave()
        {
            World.Run("land Titan", "die 2 Gravity", "endday 120");
            int sum = LiveStats.AverageScrapSum;
            // As a client, "leave" zeroes the averages, the run moon time and the saved crew
            // deaths.
            NetworkManager.Singleton.IsHost = false;
            World.Run("leave");
            Assert.Equal((0, 0, 0.0, 0), (LiveStats.AverageScrapSum, LiveStats.AverageScrapDayCount, LiveStats.CurrentRunMoonSeconds, LiveStats.GetPersistedDeathCount("Bob")));
            NetworkManager.Singleton.IsHost = true;
            // As host again, "leave" loads those values back from the save file.
            World.Run("leave");
            Assert.Equal(sum, LiveStats.AverageScrapSum);
            Assert.True(LiveStats.GetPersistedDeathCount("Bob") > 0);
        }

        [Fact]
        public void JoiningASessionStartsItAfreshWithTheSavedCrewDeaths()
        {
            World.Run("land Titan", "die 2 Gravity", "endday 0");
            int bob = LiveStats.Players[1].DeathCount;
            // With no session listening, "leave" leaves LiveStats outside a save file.
            NetworkManager.Singleton.IsListening = false;
            World.Run("leave");
            bool inSave = LiveStats.InSaveFile;
            NetworkManager.Singleton.IsListening = true;
            // Rejoining starts with an empty day history, but Bob's death count comes back from
            // the save.
            World.Run("leave");
            Assert.False(inSave);
            Assert.Empty(LiveStats.DayHistory);
            Assert.Equal(bob, LiveStats.Players[1].DeathCount);
        }

        [Fact]
        public void TheCrewCountLeavesOutDisconnectedAndPlaceholderPlayers()
        {
            // Without player 2 in ClientPlayerList, the crew counts as two.
            Host.Round.ClientPlayerList.Remove(2);
            Assert.Contains("| Duos", World.Run("leave"));
            Host.Round.ClientPlayerList[2] = 2;
            // Slot 3 is player-controlled but keeps its placeholder name, so the crew still counts
            // as three.
            Host.Round.allPlayerScripts[3].isPlayerControlled = true;
            string screen = World.Run("leave");
            Host.Round.allPlayerScripts[3].isPlayerControlled = false;
            Assert.Equal("Player #3", LiveStats.Players[3].Name);
            Assert.Contains("| Trios", screen);
        }
    }
}
