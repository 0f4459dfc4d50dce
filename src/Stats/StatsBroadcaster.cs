using System;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace LiveStatsMod.Stats
{
    /// <summary>
    /// Copies live game state into LiveStats on each refresh. It detects landing and leaving by
    /// comparing the new state with the previous call's flags, so the order of the flag updates
    /// matters.
    /// </summary>
    internal static class StatsBroadcaster
    {
        private const string ClientSessionMarker = "__client_session__";

        /// <summary>
        /// Returns null unless this machine is the host with a save loaded. Per-save persistence is
        /// host-only.
        /// </summary>
        public static string GetPersistenceSaveFileName()
        {
            NetworkManager singleton = NetworkManager.Singleton;
            if (singleton == null || !singleton.IsHost)
            {
                return null;
            }

            if (!(GameNetworkManager.Instance != null))
            {
                return null;
            }

            return GameNetworkManager.Instance.currentSaveFileName;
        }

        /// <summary>
        /// The host counts days from its persisted scavenge days. Clients fall back to the game's
        /// daysSpent, or 0 when that is unavailable. Both add 1, so the first day is 1.
        /// </summary>
        public static int CurrentDayNumber()
        {
            if (!string.IsNullOrEmpty(GetPersistenceSaveFileName()))
            {
                return LiveStats.ScavengeDaysCompleted + 1;
            }

            StartOfRound instance = StartOfRound.Instance;
            return ((instance != null && instance.gameStats != null) ? instance.gameStats.daysSpent : 0) + 1;
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so one bad frame does not stop later refreshes.
        /// </summary>
        public static void Refresh()
        {
            try
            {
				UpdateLiveStats();
            }
            catch (Exception arg)
            {
                Plugin.Log.LogWarning($"Failed to update live stats: {arg}");
            }
        }

        private static void UpdateLiveStats()
        {
            StartOfRound instance = StartOfRound.Instance;
            TimeOfDay instance2 = TimeOfDay.Instance;
            bool flag = NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening;
            // Entering a network session from outside one resets the session figures once.
            // WasInSaveFile must be updated after this check.
            if (flag && !LiveStats.WasInSaveFile)
            {
                LiveStats.ResetForNewSession();
            }

            LiveStats.WasInSaveFile = flag;
            LiveStats.InSaveFile = flag;
            if (flag)
            {
                if (NetworkManager.Singleton.IsHost)
                {
                    string text = ((GameNetworkManager.Instance != null) ? GameNetworkManager.Instance.currentSaveFileName : null);
                    // Loads per-save values only when the save name changes, not on every refresh.
                    if (!string.IsNullOrEmpty(text) && LiveStats.PersistedValuesLoadedForSave != text)
                    {
                        LiveStats.LoadPersistedAverage(text);
                        LiveStats.LoadPersistedScavengeDays(text);
                        LiveStats.LoadPersistedRunMoonSeconds(text);
                        LiveStats.LoadPersistedDowntime(text);
						LiveStats.LoadPersistedCrewDeaths(text);
                        LiveStats.PersistedValuesLoadedForSave = text;
                    }
                }
                else if (LiveStats.PersistedValuesLoadedForSave != "__client_session__")
                {
                    LiveStats.ResetRunScopedStatsInMemory();
                    LiveStats.PersistedValuesLoadedForSave = "__client_session__";
                }
            }

            if (flag && instance != null)
            {
                LiveStats.Seed = instance.randomMapSeed;
                LiveStats.MoonName = ((instance.currentLevel != null) ? instance.currentLevel.PlanetName : "");
                LiveStats.DayNumber = CurrentDayNumber();
                if (instance.allPlayerScripts != null)
                {
                    PlayerControllerB[] allPlayerScripts = instance.allPlayerScripts;
                    foreach (PlayerControllerB playerControllerB in allPlayerScripts)
                    {
                        // Players already tracked keep being updated even after they stop being
                        // controlled, so disconnected or dead crew stay in the list.
                        if (!(playerControllerB == null) && (LiveStats.Players.ContainsKey(playerControllerB.playerClientId) || playerControllerB.isPlayerControlled || playerControllerB.isPlayerDead || playerControllerB.disconnectedMidGame))
                        {
                            PlayerStats orAdd = LiveStats.Players.GetOrAdd(playerControllerB.playerClientId, (ulong _) => new PlayerStats
                            {
                                Name = playerControllerB.playerUsername,
								DeathCount = LiveStats.GetPersistedDeathCount(playerControllerB.playerUsername)
                            });
                            orAdd.Name = playerControllerB.playerUsername;
                            orAdd.Alive = !playerControllerB.isPlayerDead;
                            bool flag2 = instance.ClientPlayerList != null && instance.ClientPlayerList.ContainsKey(playerControllerB.actualClientId);
                            // A player missing from ClientPlayerList is shown as disconnected,
                            // even without the mid-game flag.
                            orAdd.Disconnected = playerControllerB.disconnectedMidGame || !flag2;
                        }
                    }
                }
            }

            if (flag && instance2 != null)
            {
                LiveStats.Weather = instance2.currentLevelWeather.ToString();
                LiveStats.ProfitQuota = instance2.profitQuota;
                LiveStats.QuotaFulfilled = instance2.quotaFulfilled;
                LiveStats.TimeUntilDeadline = instance2.timeUntilDeadline;
                LiveStats.DaysUntilDeadline = instance2.daysUntilDeadline;
                LiveStats.QuotaNumber = instance2.timesFulfilledQuota + 1;
                bool currentDayTimeStarted = instance2.currentDayTimeStarted;
                // The landing edge stamps the arrival time. The leaving edge credits the elapsed
                // time to every present player, including dead ones.
                if (currentDayTimeStarted && !LiveStats.IsLanded)
                {
                    LiveStats.MoonArrivedAt = new DateTime?(DateTime.UtcNow);
                }
                else if (!currentDayTimeStarted && LiveStats.IsLanded && LiveStats.MoonArrivedAt.HasValue)
                {
                    double totalSeconds = (DateTime.UtcNow - LiveStats.MoonArrivedAt.Value).TotalSeconds;
                    if (instance != null && instance.allPlayerScripts != null)
                    {
						PlayerControllerB[] allPlayerScripts2 = instance.allPlayerScripts;
                        foreach (PlayerControllerB playerControllerB2 in allPlayerScripts2)
                        {
                            if (!(playerControllerB2 == null) && !playerControllerB2.disconnectedMidGame && (playerControllerB2.isPlayerControlled || playerControllerB2.isPlayerDead))
                            {
                                PlayerLifetimeStats.RecordMoonTime(playerControllerB2.playerUsername, totalSeconds);
                            }
                        }
                    }
                }

                // Must be assigned only after both edge checks above, because they compare against
                // the previous call's value.
                LiveStats.IsLanded = currentDayTimeStarted;
                // Counts time on a moon that spawns no enemies or scrap, with the ship doors
                // enabled, as run time even before the day clock starts.
                bool flag3 = !currentDayTimeStarted && instance != null && instance.currentLevel != null && !instance.currentLevel.spawnEnemiesAndScrap && instance.shipDoorsEnabled;
                bool flag4 = currentDayTimeStarted || flag3;
                if (flag4 && !LiveStats.CurrentRunSegmentActive)
                {
                    LiveStats.CurrentRunSegmentStartedAt = new DateTime?(DateTime.UtcNow);
                }
                else if (!flag4 && LiveStats.CurrentRunSegmentActive && LiveStats.CurrentRunSegmentStartedAt.HasValue)
                {
                    // Each closed segment is added to the run total and persisted at once for the
                    // host. A segment still open when the session ends is not added.
                    double num = (DateTime.UtcNow - LiveStats.CurrentRunSegmentStartedAt.Value).TotalSeconds;
                    LiveStats.CurrentRunMoonSeconds += num;
                    string persistenceSaveFileName = GetPersistenceSaveFileName();
                    if (!string.IsNullOrEmpty(persistenceSaveFileName))
                    {
                        ES3.Save("LCLiveStatsTracker_RunMoonSeconds", LiveStats.CurrentRunMoonSeconds, persistenceSaveFileName);
                    }

                }

                LiveStats.CurrentRunSegmentActive = flag4;
                // Downtime is exactly the complement of the run-segment condition, so each moment
                // falls into one of the two totals.
                bool flag5 = !currentDayTimeStarted && !flag3;
                if (flag5 && !LiveStats.DowntimeActive)
                {
                    LiveStats.DowntimeSegmentStartedAt = new DateTime?(DateTime.UtcNow);
                }
                else if (!flag5 && LiveStats.DowntimeActive && LiveStats.DowntimeSegmentStartedAt.HasValue)
                {
                    double num2 = (DateTime.UtcNow - LiveStats.DowntimeSegmentStartedAt.Value).TotalSeconds;
                    LiveStats.CurrentRunDowntimeSeconds += num2;
                    string persistenceSaveFileName2 = GetPersistenceSaveFileName();
                    if (!string.IsNullOrEmpty(persistenceSaveFileName2))
                    {
                        ES3.Save("LCLiveStatsTracker_RunDowntimeSeconds", LiveStats.CurrentRunDowntimeSeconds, persistenceSaveFileName2);
                    }
                }

                LiveStats.DowntimeActive = flag5;
            }
            else
            {
                LiveStats.IsLanded = false;
            }

            if (flag && instance != null)
            {
                LiveStats.ScrapValueOnShip = instance.GetValueOfAllScrap(true, false);
                LiveStats.ScrapValueCollected = ((instance.gameStats != null) ? instance.gameStats.scrapValueCollected : 0);

				// Called on every refresh. RecordShipLoot saves only when a bucket's record is
				// beaten.
				PlayerLifetimeStats.RecordShipLoot(LiveStats.ScrapValueOnShip, LiveStats.ActiveCrewCount());
			}
        }
    }
}
