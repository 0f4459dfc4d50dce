/*
 * Rebuilds the shared LiveStats state from the game's singletons each time Refresh runs, and
 * passes landing and loot events on to PlayerLifetimeStats. Detecting each change depends on
 * comparing the current game state with flags LiveStats kept from the previous call (session,
 * landed, run segment, downtime), so the timing of calls sets how precise the timers are. Per-save
 * values are loaded only on the host and only once per save name, while a client resets its
 * run-scoped values once per session. Writes to the game save file happen only when
 * GetPersistenceSaveFileName returns a name, which is only on the host.
 */
using System;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace LiveStatsMod.Stats
{
    internal static class StatsBroadcaster
    {
        /// <summary>
        /// Sentinel stored in PersistedValuesLoadedForSave to note that a client session has
        /// already had its run stats reset.
        /// </summary>
        private const string ClientSessionMarker = "__client_session__";

        /// <summary>
        /// Returns the current save file name only for the host; clients and a missing network
        /// manager get null, which callers treat as "do not persist".
        /// </summary>
        public static string GetPersistenceSaveFileName()
        {
            NetworkManager singleton = NetworkManager.Singleton;
            if (singleton == null || !singleton.IsHost)
            {
                return null;
            }

            if (GameNetworkManager.Instance == null)
            {
                return null;
            }

            return GameNetworkManager.Instance.currentSaveFileName;
        }

        /// <summary>
        /// Host uses its own counted scavenge days; others fall back to the game's daysSpent, and
        /// with no round data this gives day 1.
        /// </summary>
        public static int CurrentDayNumber()
        {
            if (!string.IsNullOrEmpty(GetPersistenceSaveFileName()))
            {
                return LiveStats.ScavengeDaysCompleted + 1;
            }

            StartOfRound playersManager = StartOfRound.Instance;
            return (playersManager != null && playersManager.gameStats != null ? playersManager.gameStats.daysSpent : 0) + 1;
        }

        /// <summary>
        /// Swallows and logs any exception so a failed update never propagates to the caller.
        /// </summary>
        public static void Refresh()
        {
            try
            {
                UpdateLiveStats();
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"Failed to update live stats: {ex}");
            }
        }

        private static void UpdateLiveStats()
        {
            StartOfRound playersManager = StartOfRound.Instance;
            TimeOfDay timeOfDay = TimeOfDay.Instance;
            bool inSession = NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening;
            // Rising edge of the session flag: state resets once when a session starts, not on
            // every refresh within it.
            if (inSession && !LiveStats.WasInSaveFile)
            {
                LiveStats.ResetForNewSession();
            }

            LiveStats.WasInSaveFile = inSession;
            LiveStats.InSaveFile = inSession;
            if (inSession)
            {
                if (NetworkManager.Singleton.IsHost)
                {
                    string saveFileName = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.currentSaveFileName : null;
                    // Loading is keyed by save name, so switching saves in one session reloads
                    // while repeated refreshes on the same save do not.
                    if (!string.IsNullOrEmpty(saveFileName) && LiveStats.PersistedValuesLoadedForSave != saveFileName)
                    {
                        LiveStats.LoadPersistedAverage(saveFileName);
                        LiveStats.LoadPersistedScavengeDays(saveFileName);
                        LiveStats.LoadPersistedRunMoonSeconds(saveFileName);
                        LiveStats.LoadPersistedDowntime(saveFileName);
                        LiveStats.LoadPersistedCrewDeaths(saveFileName);
                        LiveStats.PersistedValuesLoadedForSave = saveFileName;
                    }
                }
                else if (LiveStats.PersistedValuesLoadedForSave != ClientSessionMarker)
                {
                    // Clients have no save file name, so they start run stats from memory defaults
                    // once per session instead.
                    LiveStats.ResetRunScopedStatsInMemory();
                    LiveStats.PersistedValuesLoadedForSave = ClientSessionMarker;
                }
            }

            if (inSession && playersManager != null)
            {
                LiveStats.Seed = playersManager.randomMapSeed;
                LiveStats.MoonName = playersManager.currentLevel != null ? playersManager.currentLevel.PlanetName : "";
                LiveStats.DayNumber = CurrentDayNumber();
                if (playersManager.allPlayerScripts != null)
                {
                    foreach (PlayerControllerB player in playersManager.allPlayerScripts)
                    {
                        // Empty slots are skipped, but a player already tracked keeps being
                        // updated even after becoming neither controlled nor dead.
                        if (player != null && (LiveStats.Players.ContainsKey(player.playerClientId) || player.isPlayerControlled || player.isPlayerDead || player.disconnectedMidGame))
                        {
                            // A new entry starts from the persisted death count for that username;
                            // later refreshes overwrite the name in case it changed.
                            PlayerStats playerStats = LiveStats.Players.GetOrAdd(player.playerClientId, _ => new PlayerStats
                            {
                                Name = player.playerUsername,
                                DeathCount = LiveStats.GetPersistedDeathCount(player.playerUsername)
                            });
                            playerStats.Name = player.playerUsername;
                            playerStats.Alive = !player.isPlayerDead;
                            bool inClientList = playersManager.ClientPlayerList != null && playersManager.ClientPlayerList.ContainsKey(player.actualClientId);
                            // A player missing from the client list by actualClientId counts as
                            // disconnected even without the mid-game flag.
                            playerStats.Disconnected = player.disconnectedMidGame || !inClientList;
                        }
                    }
                }
            }

            if (inSession && timeOfDay != null)
            {
                LiveStats.Weather = timeOfDay.currentLevelWeather.ToString();
                LiveStats.ProfitQuota = timeOfDay.profitQuota;
                LiveStats.QuotaFulfilled = timeOfDay.quotaFulfilled;
                LiveStats.TimeUntilDeadline = timeOfDay.timeUntilDeadline;
                LiveStats.DaysUntilDeadline = timeOfDay.daysUntilDeadline;
                LiveStats.QuotaNumber = timeOfDay.timesFulfilledQuota + 1;
                bool currentDayTimeStarted = timeOfDay.currentDayTimeStarted;
                // IsLanded still holds the previous refresh's value here, so this compares old and
                // new state; it is overwritten only after the moon time is recorded.
                if (currentDayTimeStarted && !LiveStats.IsLanded)
                {
                    LiveStats.MoonArrivedAt = DateTime.UtcNow;
                }
                else if (!currentDayTimeStarted && LiveStats.IsLanded && LiveStats.MoonArrivedAt.HasValue)
                {
                    // Each present player gets the same whole visit length, e.g. an arrival 600 s
                    // earlier adds 600 s to every controlled or dead player still connected.
                    double totalSeconds = (DateTime.UtcNow - LiveStats.MoonArrivedAt.Value).TotalSeconds;
                    if (playersManager != null && playersManager.allPlayerScripts != null)
                    {
                        foreach (PlayerControllerB player in playersManager.allPlayerScripts)
                        {
                            if (player != null && !player.disconnectedMidGame && (player.isPlayerControlled || player.isPlayerDead))
                            {
                                PlayerLifetimeStats.RecordMoonTime(player.playerUsername, totalSeconds);
                            }
                        }
                    }
                }

                LiveStats.IsLanded = currentDayTimeStarted;
                // Being on a moon with no enemies or scrap, doors enabled and day time not started
                // counts as run time rather than downtime.
                bool onScrapFreeMoon = !currentDayTimeStarted && playersManager != null && playersManager.currentLevel != null && !playersManager.currentLevel.spawnEnemiesAndScrap && playersManager.shipDoorsEnabled;
                bool inRunSegment = currentDayTimeStarted || onScrapFreeMoon;
                if (inRunSegment && !LiveStats.CurrentRunSegmentActive)
                {
                    LiveStats.CurrentRunSegmentStartedAt = DateTime.UtcNow;
                }
                else if (!inRunSegment && LiveStats.CurrentRunSegmentActive && LiveStats.CurrentRunSegmentStartedAt.HasValue)
                {
                    // Segment seconds are added only on the falling edge, so time in a segment
                    // still in progress is not yet in CurrentRunMoonSeconds.
                    LiveStats.CurrentRunMoonSeconds += (DateTime.UtcNow - LiveStats.CurrentRunSegmentStartedAt.Value).TotalSeconds;
                    string saveFileName = GetPersistenceSaveFileName();
                    if (!string.IsNullOrEmpty(saveFileName))
                    {
                        ES3.Save("LCLiveStatsTracker_RunMoonSeconds", LiveStats.CurrentRunMoonSeconds, saveFileName);
                    }
                }

                LiveStats.CurrentRunSegmentActive = inRunSegment;
                // Downtime is exactly the complement of the run segment, so at most one of the two
                // timers is accumulating at any refresh.
                bool inDowntime = !currentDayTimeStarted && !onScrapFreeMoon;
                if (inDowntime && !LiveStats.DowntimeActive)
                {
                    LiveStats.DowntimeSegmentStartedAt = DateTime.UtcNow;
                }
                else if (!inDowntime && LiveStats.DowntimeActive && LiveStats.DowntimeSegmentStartedAt.HasValue)
                {
                    LiveStats.CurrentRunDowntimeSeconds += (DateTime.UtcNow - LiveStats.DowntimeSegmentStartedAt.Value).TotalSeconds;
                    string saveFileName = GetPersistenceSaveFileName();
                    if (!string.IsNullOrEmpty(saveFileName))
                    {
                        ES3.Save("LCLiveStatsTracker_RunDowntimeSeconds", LiveStats.CurrentRunDowntimeSeconds, saveFileName);
                    }
                }

                LiveStats.DowntimeActive = inDowntime;
            }
            else
            {
                LiveStats.IsLanded = false;
            }

            if (inSession && playersManager != null)
            {
                LiveStats.ScrapValueOnShip = playersManager.GetValueOfAllScrap(true, false);
                LiveStats.ScrapValueCollected = playersManager.gameStats != null ? playersManager.gameStats.scrapValueCollected : 0;

                // Ship loot records are checked every refresh, with the bucket chosen from the
                // active crew count at that moment.
                PlayerLifetimeStats.RecordShipLoot(LiveStats.ScrapValueOnShip, LiveStats.ActiveCrewCount());
            }
        }
    }
}
