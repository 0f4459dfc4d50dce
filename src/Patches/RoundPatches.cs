/*
 * Keeps run-level counters in step with the game's round lifecycle. A new day refreshes the
 * broadcast and clears recorded attackers. Ship resets and save resets zero the timers, averages
 * and crew deaths, both in memory and in the ES3 save. A listener counts jumps, and the
 * end-of-game prefix folds the finished day into averages, lifetime stats and day history. The
 * HUD's control tips are hidden while the overlay is shown in a save. Several hooks write the same
 * LCLiveStatsTracker_ ES3 keys, so renaming a key means changing it everywhere.
 */
using GameNetcodeStuff;
using HarmonyLib;
using LiveStatsMod.Stats;
using UnityEngine;
using UnityEngine.Events;

namespace LiveStatsMod.Patches
{
    [HarmonyPatch(typeof(TimeOfDay), "OnDayChanged")]
    internal static class DayChangedPatch
    {
        static void Postfix()
        {
            StatsBroadcaster.Refresh();
            // Clearing attackers each day stops a hit recorded on one day from being credited to a
            // death on a later day.
            EnemyAttackTracker.ClearAll();
        }
    }

    [HarmonyPatch(typeof(StartOfRound), "FirePlayersAfterDeadlineClientRpc")]
    internal static class PlayersFiredPatch
    {
        static void Postfix()
        {
            StatsBroadcaster.Refresh();
        }
    }

    [HarmonyPatch(typeof(StartOfRound), "ResetShip")]
    internal static class ShipResetPatch
    {
        static void Postfix()
        {
            LiveStats.CurrentRunMoonSeconds = 0;
            LiveStats.CurrentRunSegmentActive = false;
            // Both in-progress segments are dropped along with the totals, so the shown timers
            // restart from zero.
            LiveStats.CurrentRunSegmentStartedAt = default;
            LiveStats.CurrentRunDowntimeSeconds = 0;
            LiveStats.DowntimeActive = false;
            LiveStats.DowntimeSegmentStartedAt = default;
            string saveFileName = StatsBroadcaster.GetPersistenceSaveFileName();
            // With no save file name nothing is written to disk here, but the crew-death reset
            // below still runs with that name.
            if (!string.IsNullOrEmpty(saveFileName))
            {
                ES3.Save<double>("LCLiveStatsTracker_RunMoonSeconds", 0, saveFileName);
                ES3.Save<double>("LCLiveStatsTracker_RunDowntimeSeconds", 0, saveFileName);
            }
            // New ship = new crew: old "Player 1"/"Player 2" keys would otherwise keep
            // double-counting onto new players with the same default names forever.
            LiveStats.ResetCrewDeaths(saveFileName);
            // Jump counts live on each player entry and restart with the ship.
            foreach (var player in LiveStats.Players.Values)
                player.JumpsThisRound = 0;
        }
    }

    [HarmonyPatch(typeof(StartOfRound), "Awake")]
    internal static class JumpTrackingPatch
    {
        static void Postfix(StartOfRound __instance)
        {
            // OnPlayerJump creates a stats entry on a player's first jump, using the same
            // initializer as the death patch.
            __instance.PlayerJumpEvent.AddListener(OnPlayerJump);
        }

        private static void OnPlayerJump(PlayerControllerB player)
        {
            if (player == null) return;
            var playerStats = LiveStats.Players.GetOrAdd(player.playerClientId,
                _ => new Stats.PlayerStats { Name = player.playerUsername, DeathCount = LiveStats.GetPersistedDeathCount(player.playerUsername) });
            playerStats.JumpsThisRound += 1;
        }
    }

    [HarmonyPatch(typeof(StartOfRound), "EndOfGame")]
    internal static class EndOfDayScrapPatch
    {
        /// <summary>
        /// As a prefix, this reads the current level, living count and per-player game stats before
        /// the original EndOfGame runs.
        /// </summary>
        static void Prefix(int scrapCollected)
        {
            LiveStats.LastDayScrapCollected = scrapCollected;
            StartOfRound playersManager = StartOfRound.Instance;
            string saveFileName = StatsBroadcaster.GetPersistenceSaveFileName();
            SelectableLevel endedLevel = playersManager != null ? playersManager.currentLevel : null;
            // Only levels that spawn enemies and scrap count as recorded days. Other levels still
            // feed lifetime stats, with record false, and add no day history.
            bool record = endedLevel != null && endedLevel.spawnEnemiesAndScrap;
            bool soloCrew = LiveStats.ActiveCrewCount() == 1;
            bool crewWiped = playersManager != null && playersManager.livingPlayers == 0;
            int endedDayNumber = StatsBroadcaster.CurrentDayNumber();

            if (record)
                LiveStats.RecordScavengeDay(saveFileName);

            // Days where the whole crew died are left out of the scrap average. For example, a sum
            // of 900 over 3 days plus a 300 day becomes 1200 over 4.
            if (record && !crewWiped)
            {
                LiveStats.AverageScrapSum += scrapCollected;
                LiveStats.AverageScrapDayCount += 1;
                if (!string.IsNullOrEmpty(saveFileName))
                {
                    ES3.Save<int>("LCLiveStatsTracker_AvgScrapSum", LiveStats.AverageScrapSum, saveFileName);
                    ES3.Save<int>("LCLiveStatsTracker_AvgScrapDayCount", LiveStats.AverageScrapDayCount, saveFileName);
                }
            }

            if (playersManager != null && playersManager.gameStats != null &&
                playersManager.allPlayerScripts != null)
            {
                string endedMoonName = endedLevel != null ? endedLevel.PlanetName : null;
                int endedProfitQuota = TimeOfDay.Instance != null ? TimeOfDay.Instance.profitQuota : 0;
                var playerStatsArr = playersManager.gameStats.allPlayerStats;
                var daySnapshot = new DaySnapshot
                {
                    DayNumber = endedDayNumber,
                    MoonName = endedMoonName,
                    Weather = LiveStats.Weather,
                    QuotaNumber = (TimeOfDay.Instance != null ? TimeOfDay.Instance.timesFulfilledQuota : 0) + 1,
                    ProfitQuota = endedProfitQuota,
                    ScrapCollected = scrapCollected,
                };
                for (int i = 0; i < playersManager.allPlayerScripts.Length && i < playerStatsArr.Length; i++)
                {
                    PlayerControllerB player = playersManager.allPlayerScripts[i];
                    // Empty slots are skipped. A slot counts if its player is controlled, dead or
                    // disconnected mid-game.
                    if (player == null || (!player.isPlayerControlled && !player.isPlayerDead && !player.disconnectedMidGame)) continue;
                    if (player.isPlayerDead)
                        daySnapshot.Deaths.Add(player.playerUsername);
                    Stats.PlayerStats liveStat;
                    LiveStats.Players.TryGetValue(player.playerClientId, out liveStat);
                    int jumpsThisDay = liveStat != null ? liveStat.JumpsThisRound : 0;
                    // The day's jump count is taken and then reset, so the next day starts at
                    // zero.
                    if (liveStat != null) liveStat.JumpsThisRound = 0;
                    int profitableAfter = playerStatsArr[i].profitable;
                    // The game's profitable figure is treated as a running total, so the day's
                    // share is the increase over the stored baseline, floored at 0. A baseline of
                    // 150 with 400 now gives 250, and the baseline becomes 400.
                    int dayProfitable = Mathf.Max(0, profitableAfter - (liveStat != null ? liveStat.ProfitableBaseline : 0));
                    if (liveStat != null) liveStat.ProfitableBaseline = profitableAfter;
                    PlayerLifetimeStats.RecordDayEnd(player.playerUsername, !player.isPlayerDead, playerStatsArr[i].stepsTaken, dayProfitable, jumpsThisDay, playerStatsArr[i].damageTaken, endedProfitQuota, endedMoonName, record, soloCrew);
                }
                if (record)
                    LiveStats.DayHistory.Add(daySnapshot);
            }
        }
    }

    [HarmonyPatch(typeof(HUDManager))]
    internal static class ControlTipSuppressPatch
    {
        /// <summary>
        /// Tips are suppressed only while the overlay option is on and a save file is loaded.
        /// Returning false from these prefixes skips the original HUD method.
        /// </summary>
        private static bool ShouldSuppress()
        {
            return Plugin.OverlayEnabled.Value && LiveStats.InSaveFile;
        }

        [HarmonyPatch("ChangeControlTip"), HarmonyPrefix]
        static bool ChangeControlTipPrefix()
        {
            return !ShouldSuppress();
        }

        [HarmonyPatch("ChangeControlTipMultiple"), HarmonyPrefix]
        static bool ChangeControlTipMultiplePrefix()
        {
            return !ShouldSuppress();
        }
    }

    [HarmonyPatch(typeof(GameNetworkManager), "ResetSavedGameValues")]
    internal static class ResetSavedGameValuesPatch
    {
        /// <summary>
        /// Runs when the game resets saved values, zeroing averages, scavenge days, run timers and
        /// crew deaths and writing the zeros to that save file.
        /// </summary>
        static void Postfix(GameNetworkManager __instance)
        {
            LiveStats.AverageScrapSum = 0;
            LiveStats.AverageScrapDayCount = 0;
            LiveStats.ResetScavengeDays(__instance.currentSaveFileName);
            LiveStats.CurrentRunMoonSeconds = 0;
            LiveStats.CurrentRunDowntimeSeconds = 0;
            ES3.Save<int>("LCLiveStatsTracker_AvgScrapSum", 0, __instance.currentSaveFileName);
            ES3.Save<int>("LCLiveStatsTracker_AvgScrapDayCount", 0, __instance.currentSaveFileName);
            ES3.Save<double>("LCLiveStatsTracker_RunMoonSeconds", 0, __instance.currentSaveFileName);
            ES3.Save<double>("LCLiveStatsTracker_RunDowntimeSeconds", 0, __instance.currentSaveFileName);
            LiveStats.ResetCrewDeaths(__instance.currentSaveFileName);
        }
    }
}
