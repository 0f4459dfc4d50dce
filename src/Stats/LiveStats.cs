/*
 * Holds the mod's run state as static fields that other code reads and writes directly, along with
 * per-player stats and a per-day history. Values that must survive a reload are stored through ES3
 * under fixed keys in the given save file: the average-scrap sum and count, scavenge days, moon
 * and downtime seconds, and crew deaths by username. The load methods pull these back, defaulting
 * to zero or empty when a key is missing, and the save paths write only when a save file name is
 * given. ResetForNewSession clears session state but keeps those counters, while
 * ResetRunScopedStatsInMemory zeroes the counters without touching the file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LiveStatsMod.Stats
{
    // Raw, unformatted state.
    internal static class LiveStats
    {
        public static bool InSaveFile = false;
        public static int DayNumber = 1;
        // How many scavenge days have been completed - separate from DayNumber. Persisted per
        // save file.
        public static int ScavengeDaysCompleted = 0;
        public static readonly List<DaySnapshot> DayHistory = new List<DaySnapshot>();
        private const string ScavengeDaysKey = "LCLiveStatsTracker_ScavengeDays";
        public static int Seed = 0;
        public static string MoonName = "";
        public static string Weather = "";
        public static string OnScreenMessage = "";
        public static float TimeUntilDeadline = 0;
        public static int DaysUntilDeadline = 0;
        public static int ProfitQuota = 0;
        public static int QuotaFulfilled = 0;
        public static int ScrapValueOnShip = 0;
        // Running sum and day count behind AverageScrapPerDay, seeded from the save file when
        // a save loads.
        public static int AverageScrapSum = 0;
        public static int AverageScrapDayCount = 0;
        public static int QuotaNumber = 0;
        public static int ScrapValueCollected = 0;
        public static int LastDayScrapCollected = 0;
        public static bool IsLanded = false;
        /// <summary>
        /// Null when unset; ResetForNewSession sets it back to null together with IsLanded false.
        /// </summary>
        public static DateTime? MoonArrivedAt = null;

        /// <summary>
        /// ActiveCrewCount filters these entries and ResetCrewDeaths zeroes DeathCount on each of
        /// them.
        /// </summary>
        public static readonly ConcurrentDictionary<ulong, PlayerStats> Players = new ConcurrentDictionary<ulong, PlayerStats>();

        public static bool WasInSaveFile = false;
        /// <summary>
        /// The total is restored by LoadPersistedRunMoonSeconds; the segment flag and start time
        /// are session-only and are cleared by ResetForNewSession while the total is not.
        /// </summary>
        public static double CurrentRunMoonSeconds = 0;
        public static bool CurrentRunSegmentActive = false;
        public static DateTime? CurrentRunSegmentStartedAt = null;
        private const string RunMoonSecondsKey = "LCLiveStatsTracker_RunMoonSeconds";

        /// <summary>
        /// Follows the same pattern as the moon seconds: the total is loaded from the save, and the
        /// active flag and start time live only in memory.
        /// </summary>
        public static double CurrentRunDowntimeSeconds = 0;
        public static bool DowntimeActive = false;
        public static DateTime? DowntimeSegmentStartedAt = null;
        private const string RunDowntimeSecondsKey = "LCLiveStatsTracker_RunDowntimeSeconds";

        // The save file whose persisted values were already restored this session, or null.
        public static string PersistedValuesLoadedForSave = null;

        private const string CrewDeathsKey = "LCLiveStatsTracker_CrewDeaths";

        private static readonly Dictionary<string, int> PersistedCrewDeathsByUsername = new Dictionary<string, int>();

        // Falls back to the average's day count when the save has no scavenge-day key yet.
        public static void LoadPersistedScavengeDays(string saveFileName)
        {
            // A save that has no key but an AverageScrapDayCount of 7 gets 7, so
            // LoadPersistedAverage must run first for this fallback to see the loaded count.
            if (ES3.KeyExists(ScavengeDaysKey, saveFileName))
            {
                ScavengeDaysCompleted = ES3.Load<int>(ScavengeDaysKey, saveFileName, 0);
                return;
            }
            ScavengeDaysCompleted = AverageScrapDayCount;
        }

        public static void RecordScavengeDay(string saveFileName)
        {
            // The count rises in memory even with a null or empty save name; only the write is
            // skipped.
            ScavengeDaysCompleted += 1;
            if (!string.IsNullOrEmpty(saveFileName))
            {
                ES3.Save<int>(ScavengeDaysKey, ScavengeDaysCompleted, saveFileName);
            }
        }

        public static void ResetScavengeDays(string saveFileName)
        {
            ScavengeDaysCompleted = 0;
            if (!string.IsNullOrEmpty(saveFileName))
            {
                ES3.Save<int>(ScavengeDaysKey, 0, saveFileName);
            }
        }

        public static int AverageScrapPerDay()
        {
            if (AverageScrapDayCount == 0)
            {
                return 0;
            }
            // Math.Round rounds midpoints to even: a sum of 250 over 4 days is 62.5 and gives 62,
            // while 1000 over 3 days gives 333.
            return (int)Math.Round(AverageScrapSum / (double)AverageScrapDayCount);
        }

        public static void LoadPersistedAverage(string saveFileName)
        {
            // A missing key yields 0 for both values, which makes AverageScrapPerDay return 0.
            AverageScrapSum = ES3.Load<int>("LCLiveStatsTracker_AvgScrapSum", saveFileName, 0);
            AverageScrapDayCount = ES3.Load<int>("LCLiveStatsTracker_AvgScrapDayCount", saveFileName, 0);
        }

        public static void LoadPersistedRunMoonSeconds(string saveFileName)
        {
            CurrentRunMoonSeconds = ES3.Load<double>(RunMoonSecondsKey, saveFileName, 0);
        }

        public static void LoadPersistedDowntime(string saveFileName)
        {
            CurrentRunDowntimeSeconds = ES3.Load<double>(RunDowntimeSecondsKey, saveFileName, 0);
        }

        // Count of players still in the crew: not disconnected and not carrying a placeholder
        // "Player #N" name.
        private static readonly Regex PhantomPlayerName = new Regex(@"^Player #\d+$", RegexOptions.IgnoreCase);

        public static int ActiveCrewCount()
        {
            // A null Name is treated as empty, which fails the anchored, case-insensitive pattern,
            // so that player still counts unless disconnected; "player #3" is excluded while
            // "Player #3x" is not.
            return Players.Values.Count(p => !p.Disconnected
                                             && !PhantomPlayerName.IsMatch((p.Name ?? "").Trim()));
        }

        public static void LoadPersistedCrewDeaths(string saveFileName)
        {
            // Cleared first so usernames from a previously loaded save don't linger; a missing key
            // loads an empty dictionary.
            PersistedCrewDeathsByUsername.Clear();
            var dict = ES3.Load<Dictionary<string, int>>(CrewDeathsKey, saveFileName, new Dictionary<string, int>());
            foreach (var kvp in dict)
            {
                PersistedCrewDeathsByUsername[kvp.Key] = kvp.Value;
            }
        }

        // A player's death count across every round played so far on this save, keyed by
        // username - 0 for an unknown or null/empty username.
        public static int GetPersistedDeathCount(string username)
        {
            if (string.IsNullOrEmpty(username))
            {
                return 0;
            }
            return PersistedCrewDeathsByUsername.TryGetValue(username, out var count) ? count : 0;
        }

        public static void ResetRunScopedStatsInMemory()
        {
            // Only memory changes here; a later load from the same save brings the stored values
            // back.
            AverageScrapSum = 0;
            AverageScrapDayCount = 0;
            CurrentRunMoonSeconds = 0;
            CurrentRunDowntimeSeconds = 0;
            PersistedCrewDeathsByUsername.Clear();
        }

        public static void PersistCrewDeath(string username, int deathCount, string saveFileName)
        {
            // Memory is updated first; the file's whole dictionary is then read, this username
            // set, and the result written back, so other usernames stored on disk are kept.
            PersistedCrewDeathsByUsername[username] = deathCount;
            if (string.IsNullOrEmpty(saveFileName))
            {
                return;
            }
            var dict = ES3.Load<Dictionary<string, int>>(CrewDeathsKey, saveFileName, new Dictionary<string, int>());
            dict[username] = deathCount;
            ES3.Save(CrewDeathsKey, dict, saveFileName);
        }

        public static void ResetCrewDeaths(string saveFileName)
        {
            // Zeroes the live count of every player and the persisted map, then overwrites the
            // file's dictionary with an empty one.
            foreach (var kvp in Players)
            {
                kvp.Value.DeathCount = 0;
            }
            PersistedCrewDeathsByUsername.Clear();
            if (!string.IsNullOrEmpty(saveFileName))
            {
                ES3.Save(CrewDeathsKey, new Dictionary<string, int>(), saveFileName);
            }
        }

        public static void ResetForNewSession()
        {
            // Deliberately does NOT touch ScavengeDaysCompleted.
            DayNumber = 1;
            Seed = 0;
            MoonName = "";
            Weather = "";
            TimeUntilDeadline = 0;
            DaysUntilDeadline = 0;
            ProfitQuota = 0;
            QuotaFulfilled = 0;
            ScrapValueOnShip = 0;

            QuotaNumber = 0;
            ScrapValueCollected = 0;
            LastDayScrapCollected = 0;
            // Deliberately does NOT reset AverageScrapSum/AverageScrapDayCount.
            IsLanded = false;
            MoonArrivedAt = null;
            CurrentRunSegmentActive = false;
            CurrentRunSegmentStartedAt = null;
            DowntimeActive = false;
            DowntimeSegmentStartedAt = null;
            // Clearing this lets persisted values be restored again on the next save load.
            PersistedValuesLoadedForSave = null;
            // With Players emptied, ActiveCrewCount returns 0 until entries are added again.
            Players.Clear();
            DayHistory.Clear();
        }
    }

    /// <summary>
    /// One record per entry in DayHistory; the Deaths list is created with the object and only its
    /// contents change.
    /// </summary>
    internal class DaySnapshot
    {
        public int DayNumber;
        public string MoonName;
        public string Weather;
        public int QuotaNumber;
        public int ProfitQuota;
        public int ScrapCollected;
        public readonly List<string> Deaths = new List<string>();
    }

    /// <summary>
    /// Mutable per-player record held as a value in LiveStats.Players, which callers update in
    /// place.
    /// </summary>
    internal class PlayerStats
    {
        public string Name;
        public bool Alive = true;
        // True once this player has left the session.
        public bool Disconnected = false;
        public string CauseOfDeath = null;
        // Deaths this player has suffered on the current save file.
        public int DeathCount = 0;

        public int JumpsThisRound = 0;
        public int ProfitableBaseline = 0;
    }
}
