/*
 * Keeps lifetime per-player statistics and per-party-size ship loot records in one shared ES3
 * file, separate from any game save, and turns them into display text. Each record call loads a
 * value under a key built from the username and a stat suffix, changes it and saves it back at
 * once, so there is no in-memory cache and every call reads the current file state. Each Record
 * method except RecordShipLoot also adds the username to a known-players list, which RemovePlayer
 * and the one-time reset methods walk. Each Reset/Rename "Once" method checks its own done flag in
 * the same file, so it runs its change only until it completes once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LiveStatsMod.Stats
{
    internal static class PlayerLifetimeStats
    {
        /// <summary>
        /// Name of the ES3 file every load and save in this class uses; all players share it.
        /// </summary>
        private const string GlobalFile = "LCLiveStatsTracker_GlobalPlayerStats";

        /// <summary>
        /// Key of the list of usernames that have had any stat recorded; the reset methods only
        /// reach players listed here.
        /// </summary>
        private const string KnownPlayersKey = "LCLiveStatsTracker_KnownPlayers";

        /// <summary>
        /// Every per-player suffix that RemovePlayer deletes; a new per-player stat needs its
        /// suffix added here or it survives a removal.
        /// </summary>
        private static readonly string[] AllSuffixes = new string[]
        {
            "DaysSurvived",
            "CurrentStreak",
            "MaxStreak",
            "TotalSteps",
            "TotalScrapCollected",
            "SoloScrapSum",
            "SoloScrapDayCount",
            "TotalJumps",
            "TotalDamageTaken",
            "HighestQuota",
            "MoonVisits",
            "TotalMoonTimeSeconds",
            "TotalDeaths",
            "DeathCauses",
            "DeathMoons",
            "EnemyKills",
            "DeathReasons"
        };

        /// <summary>
        /// Done flags for the one-time migrations below; each one is set only after its loop
        /// finishes, so an interrupted run repeats the whole migration next time.
        /// </summary>
        private const string HighestQuotaResetDoneKey = "LCLiveStatsTracker_HighestQuotaResetDone";

        private const string ArchNemesisResetDoneKey = "LCLiveStatsTracker_ArchNemesisResetDone";

        private const string ScrapTotalsResetDoneKey = "LCLiveStatsTracker_ScrapTotalsResetDone";

        private const string BlastRenameDoneKey = "LCLiveStatsTracker_BlastRenameDone";

        private const string SoloScrapIsSoloFixResetDoneKey = "LCLiveStatsTracker_SoloScrapIsSoloFixResetDone";

        /// <summary>
        /// Global key, not per player: one dictionary from party-size bucket to the best ship loot
        /// seen.
        /// </summary>
        private const string HighestShipLootByPartySizeKey = "LCLiveStatsTracker_HighestShipLootByPartySize";

        private static string Key(string username, string suffix)
        {
            // For example, username "Player1" with suffix "MaxStreak" gives
            // "LCLiveStatsTracker_P_Player1_MaxStreak"; keys are case-sensitive, so differently
            // cased names get separate stats.
            return "LCLiveStatsTracker_P_" + username + "_" + suffix;
        }

        private static void RememberPlayer(string username)
        {
            // A missing key yields an empty list; saving only when a name is new avoids rewriting
            // the file on every stat update.
            List<string> list = ES3.Load<List<string>>(KnownPlayersKey, GlobalFile, new List<string>());
            if (list.Contains(username))
            {
                return;
            }

            list.Add(username);
            ES3.Save(KnownPlayersKey, list, GlobalFile);
        }
        /// <summary>
        /// Adds one finished day to a player's totals; counters whose round value is zero or
        /// negative are left unwritten, and an empty or null username records nothing.
        /// </summary>
        public static void RecordDayEnd(string username, bool survived, int stepsThisRound, int scrapThisRound, int jumpsThisRound, int damageTakenThisRound, int currentQuota, string moonName, bool countsForMoon, bool isSolo)
        {
            if (string.IsNullOrEmpty(username))
            {
                return;
            }

            RememberPlayer(username);
            if (survived)
            {
                // Streak trace: CurrentStreak 2 and MaxStreak 2, a survived day makes both 3; a
                // death then resets CurrentStreak to 0 while MaxStreak stays 3.
                ES3.Save(Key(username, "DaysSurvived"), ES3.Load<int>(Key(username, "DaysSurvived"), GlobalFile, 0) + 1, GlobalFile);
                int currentStreak = ES3.Load<int>(Key(username, "CurrentStreak"), GlobalFile, 0) + 1;
                ES3.Save(Key(username, "CurrentStreak"), currentStreak, GlobalFile);
                if (currentStreak > ES3.Load<int>(Key(username, "MaxStreak"), GlobalFile, 0))
                {
                    ES3.Save(Key(username, "MaxStreak"), currentStreak, GlobalFile);
                }
            }
            else
            {
                ES3.Save(Key(username, "CurrentStreak"), 0, GlobalFile);
            }

            if (stepsThisRound > 0)
            {
                ES3.Save(Key(username, "TotalSteps"), ES3.Load<int>(Key(username, "TotalSteps"), GlobalFile, 0) + stepsThisRound, GlobalFile);
            }

            if (scrapThisRound > 0)
            {
                // Scrap counts toward the lifetime total whether or not the player survived.
                ES3.Save(Key(username, "TotalScrapCollected"), ES3.Load<int>(Key(username, "TotalScrapCollected"), GlobalFile, 0) + scrapThisRound, GlobalFile);
            }

            // Solo days feed the profile's daily average; the day count rises even when
            // scrapThisRound is 0, so a zero-scrap solo day lowers the average.
            if (countsForMoon && isSolo && survived)
            {
                ES3.Save(Key(username, "SoloScrapSum"), ES3.Load<int>(Key(username, "SoloScrapSum"), GlobalFile, 0) + scrapThisRound, GlobalFile);
                ES3.Save(Key(username, "SoloScrapDayCount"), ES3.Load<int>(Key(username, "SoloScrapDayCount"), GlobalFile, 0) + 1, GlobalFile);
            }

            if (jumpsThisRound > 0)
            {
                ES3.Save(Key(username, "TotalJumps"), ES3.Load<int>(Key(username, "TotalJumps"), GlobalFile, 0) + jumpsThisRound, GlobalFile);
            }

            if (damageTakenThisRound > 0)
            {
                ES3.Save(Key(username, "TotalDamageTaken"), ES3.Load<int>(Key(username, "TotalDamageTaken"), GlobalFile, 0) + damageTakenThisRound, GlobalFile);
            }

            // The highest-quota record only moves in lobbies that are not public.
            if (!LobbyPrivacy.IsCurrentLobbyPublic() && currentQuota > ES3.Load<int>(Key(username, "HighestQuota"), GlobalFile, 0))
            {
                ES3.Save(Key(username, "HighestQuota"), currentQuota, GlobalFile);
            }

            if (countsForMoon && !string.IsNullOrEmpty(moonName))
            {
                Dictionary<string, int> moonVisits = ES3.Load(Key(username, "MoonVisits"), GlobalFile, new Dictionary<string, int>());
                // Absent moon starts at 1, otherwise increments: {"X":2} after a visit to X
                // becomes {"X":3}.
                moonVisits[moonName] = moonVisits.TryGetValue(moonName, out var visits) ? visits + 1 : 1;
                ES3.Save(Key(username, "MoonVisits"), moonVisits, GlobalFile);
            }
        }

        /// <summary>
        /// Adds time spent on a moon; zero or negative durations and empty names are ignored, and
        /// the total is kept as fractional seconds.
        /// </summary>
        public static void RecordMoonTime(string username, double elapsedSeconds)
        {
            if (string.IsNullOrEmpty(username) || elapsedSeconds <= 0.0)
            {
                return;
            }

            RememberPlayer(username);
            double totalSeconds = ES3.Load<double>(Key(username, "TotalMoonTimeSeconds"), GlobalFile, 0.0) + elapsedSeconds;
            ES3.Save(Key(username, "TotalMoonTimeSeconds"), totalSeconds, GlobalFile);
        }

        /// <summary>
        /// Always bumps TotalDeaths and the cause tally; the moon and enemy tallies are touched
        /// only when those strings are non-empty.
        /// </summary>
        public static void RecordDeath(string username, string cause, string moonName, string killedBy)
        {
            if (string.IsNullOrEmpty(username))
            {
                return;
            }

            RememberPlayer(username);
            ES3.Save(Key(username, "TotalDeaths"), ES3.Load<int>(Key(username, "TotalDeaths"), GlobalFile, 0) + 1, GlobalFile);
            Dictionary<string, int> deathCauses = ES3.Load(Key(username, "DeathCauses"), GlobalFile, new Dictionary<string, int>());
            deathCauses[cause] = deathCauses.TryGetValue(cause, out var causeCount) ? causeCount + 1 : 1;
            ES3.Save(Key(username, "DeathCauses"), deathCauses, GlobalFile);
            if (!string.IsNullOrEmpty(moonName))
            {
                Dictionary<string, int> deathMoons = ES3.Load(Key(username, "DeathMoons"), GlobalFile, new Dictionary<string, int>());
                deathMoons[moonName] = deathMoons.TryGetValue(moonName, out var moonCount) ? moonCount + 1 : 1;
                ES3.Save(Key(username, "DeathMoons"), deathMoons, GlobalFile);
            }

            if (!string.IsNullOrEmpty(killedBy))
            {
                Dictionary<string, int> enemyKills = ES3.Load(Key(username, "EnemyKills"), GlobalFile, new Dictionary<string, int>());
                enemyKills[killedBy] = enemyKills.TryGetValue(killedBy, out var killCount) ? killCount + 1 : 1;
                ES3.Save(Key(username, "EnemyKills"), enemyKills, GlobalFile);
            }

            // DeathReasons prefers the killer over the generic cause, so a death with killedBy set
            // counts once under the killer and not under the cause.
            string reason = !string.IsNullOrEmpty(killedBy) ? killedBy : cause;
            Dictionary<string, int> deathReasons = ES3.Load(Key(username, "DeathReasons"), GlobalFile, new Dictionary<string, int>());
            deathReasons[reason] = deathReasons.TryGetValue(reason, out var reasonCount) ? reasonCount + 1 : 1;
            ES3.Save(Key(username, "DeathReasons"), deathReasons, GlobalFile);
        }

        /// <summary>
        /// Maps crew count to a record bucket: 0 and 1 are Solo, 2 Duo, 3 Trio, and anything else,
        /// including 4 or more, is Squad.
        /// </summary>
        private static string PartySizeBucket(int crewCount)
        {
            return crewCount switch
            {
                0 or 1 => "Solo",
                2 => "Duo",
                3 => "Trio",
                _ => "Squad",
            };
        }

        /// <summary>
        /// Keeps the highest ship loot per bucket; nothing is recorded in public lobbies, and the
        /// file is written only when a bucket is new or beaten.
        /// </summary>
        public static void RecordShipLoot(int currentShipLoot, int crewCount)
        {
            if (LobbyPrivacy.IsCurrentLobbyPublic())
            {
                return;
            }

            string bucket = PartySizeBucket(crewCount);
            Dictionary<string, int> records = ES3.Load(HighestShipLootByPartySizeKey, GlobalFile, new Dictionary<string, int>());
            // A missing bucket always takes the current value, even 0; an existing record of 800
            // is replaced by 900 but not by 800.
            if (!records.TryGetValue(bucket, out var record) || currentShipLoot > record)
            {
                records[bucket] = currentShipLoot;
                ES3.Save(HighestShipLootByPartySizeKey, records, GlobalFile);
            }
        }

        public static string BuildShipLootText(int currentShipLoot)
        {
            Dictionary<string, int> records = ES3.Load(HighestShipLootByPartySizeKey, GlobalFile, new Dictionary<string, int>());
            // Buckets never recorded show as 0 in the text.
            Func<string, int> recordFor = delegate (string bucket)
            {
                if (!records.TryGetValue(bucket, out var value))
                {
                    return 0;
                }

                return value;
            };
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("SHIP LOOT");
            stringBuilder.AppendLine();
            // The "$" before each brace is a literal dollar sign, so 250 prints as "Current:
            // $250".
            stringBuilder.AppendLine($"Current: ${currentShipLoot}");
            stringBuilder.AppendLine($"Solo Max: ${recordFor("Solo")}");
            stringBuilder.AppendLine($"Duo Max: ${recordFor("Duo")}");
            stringBuilder.AppendLine($"Trio Max: ${recordFor("Trio")}");
            stringBuilder.AppendLine($"Squad Max: ${recordFor("Squad")}");
            return stringBuilder.ToString();
        }

        public static List<string> GetKnownPlayers()
        {
            return ES3.Load<List<string>>(KnownPlayersKey, GlobalFile, new List<string>());
        }

        /// <summary>
        /// The name match ignores case, and the keys are deleted under each stored name that
        /// matched, in its own casing. Returns false when no name matched.
        /// </summary>
        public static bool RemovePlayer(string username)
        {
            List<string> list = GetKnownPlayers();
            List<string> removed = list.FindAll(n => string.Equals(n, username, StringComparison.OrdinalIgnoreCase));
            // The removal list holds the stored strings exactly, so this removes each
            // case-insensitive match while Contains compares ordinally against those same strings.
            if (list.RemoveAll(removed.Contains) == 0)
            {
                return false;
            }

            foreach (string name in removed)
            {
                foreach (string suffix in AllSuffixes)
                {
                    // Only per-player keys are deleted; the global ship loot records are untouched
                    // by a removal.
                    ES3.DeleteKey(Key(name, suffix), GlobalFile);
                }
            }

            // The known list is saved after the keys are deleted, so it no longer names the
            // removed player.
            ES3.Save(KnownPlayersKey, list, GlobalFile);
            return true;
        }

        public static void ResetAllHighestQuotasOnce()
        {
            if (ES3.Load(HighestQuotaResetDoneKey, GlobalFile, false))
            {
                return;
            }

            foreach (string knownPlayer in GetKnownPlayers())
            {
                // Writes 0 rather than deleting the key; the record then rebuilds from later
                // RecordDayEnd calls.
                ES3.Save(Key(knownPlayer, "HighestQuota"), 0, GlobalFile);
            }

            ES3.Save(HighestQuotaResetDoneKey, true, GlobalFile);
        }

        public static void ResetArchNemesisTallyOnce()
        {
            if (ES3.Load(ArchNemesisResetDoneKey, GlobalFile, false))
            {
                return;
            }

            foreach (string knownPlayer in GetKnownPlayers())
            {
                // Deleting EnemyKills leaves the profile's Arch Nemesis as "-" until a new death
                // with a killer is recorded.
                ES3.DeleteKey(Key(knownPlayer, "EnemyKills"), GlobalFile);
            }

            ES3.Save(ArchNemesisResetDoneKey, true, GlobalFile);
        }

        public static void ResetScrapTotalsOnce()
        {
            if (ES3.Load(ScrapTotalsResetDoneKey, GlobalFile, false))
            {
                return;
            }

            foreach (string knownPlayer in GetKnownPlayers())
            {
                // Clears the lifetime scrap total together with both solo-average inputs, so the
                // average restarts from no days.
                ES3.Save(Key(knownPlayer, "TotalScrapCollected"), 0, GlobalFile);
                ES3.Save(Key(knownPlayer, "SoloScrapSum"), 0, GlobalFile);
                ES3.Save(Key(knownPlayer, "SoloScrapDayCount"), 0, GlobalFile);
            }

            ES3.Save(ScrapTotalsResetDoneKey, true, GlobalFile);
        }

        public static void RenameBlastToLandmineOnce()
        {
            if (ES3.Load(BlastRenameDoneKey, GlobalFile, false))
            {
                return;
            }

            foreach (string knownPlayer in GetKnownPlayers())
            {
                // Both tallies that key on the cause string are renamed; DeathMoons and EnemyKills
                // do not hold cause names.
                RenameDictionaryKey(Key(knownPlayer, "DeathCauses"), "Blast", "Landmine");
                RenameDictionaryKey(Key(knownPlayer, "DeathReasons"), "Blast", "Landmine");
            }

            ES3.Save(BlastRenameDoneKey, true, GlobalFile);
        }

        /// <summary>
        /// Moves a count from oldName to newName, merging with any existing count, and saves only
        /// when oldName was present.
        /// </summary>
        private static void RenameDictionaryKey(string key, string oldName, string newName)
        {
            Dictionary<string, int> counts = ES3.Load(key, GlobalFile, new Dictionary<string, int>());
            if (!counts.TryGetValue(oldName, out var oldCount))
            {
                return;
            }

            counts.Remove(oldName);
            // Merge trace: {"Blast":2,"Landmine":3} becomes {"Landmine":5}; {"Blast":2} alone
            // becomes {"Landmine":2}.
            counts[newName] = counts.TryGetValue(newName, out var newCount) ? newCount + oldCount : oldCount;
            ES3.Save(key, counts, GlobalFile);
        }

        public static void ResetSoloScrapIsSoloFixOnce()
        {
            if (ES3.Load(SoloScrapIsSoloFixResetDoneKey, GlobalFile, false))
            {
                return;
            }

            foreach (string knownPlayer in GetKnownPlayers())
            {
                // Clears only the two solo-average inputs; TotalScrapCollected is kept.
                ES3.Save(Key(knownPlayer, "SoloScrapSum"), 0, GlobalFile);
                ES3.Save(Key(knownPlayer, "SoloScrapDayCount"), 0, GlobalFile);
            }

            ES3.Save(SoloScrapIsSoloFixResetDoneKey, true, GlobalFile);
        }

        /// <summary>
        /// Reads every stat with a zero or empty default, so a name never recorded yields a profile
        /// of zeros and "-".
        /// </summary>
        public static string BuildProfileText(string username)
        {
            int daysSurvived = ES3.Load<int>(Key(username, "DaysSurvived"), GlobalFile, 0);
            int maxStreak = ES3.Load<int>(Key(username, "MaxStreak"), GlobalFile, 0);
            int highestQuota = ES3.Load<int>(Key(username, "HighestQuota"), GlobalFile, 0);
            int totalDeaths = ES3.Load<int>(Key(username, "TotalDeaths"), GlobalFile, 0);
            int totalScrapCollected = ES3.Load<int>(Key(username, "TotalScrapCollected"), GlobalFile, 0);
            int soloScrapSum = ES3.Load<int>(Key(username, "SoloScrapSum"), GlobalFile, 0);
            int soloScrapDayCount = ES3.Load<int>(Key(username, "SoloScrapDayCount"), GlobalFile, 0);
            int totalSteps = ES3.Load<int>(Key(username, "TotalSteps"), GlobalFile, 0);
            int totalJumps = ES3.Load<int>(Key(username, "TotalJumps"), GlobalFile, 0);
            int totalDamageTaken = ES3.Load<int>(Key(username, "TotalDamageTaken"), GlobalFile, 0);
            double moonTimeSeconds = ES3.Load<double>(Key(username, "TotalMoonTimeSeconds"), GlobalFile, 0.0);
            Dictionary<string, int> moonVisits = ES3.Load(Key(username, "MoonVisits"), GlobalFile, new Dictionary<string, int>());
            Dictionary<string, int> deathMoons = ES3.Load(Key(username, "DeathMoons"), GlobalFile, new Dictionary<string, int>());
            Dictionary<string, int> enemyKills = ES3.Load(Key(username, "EnemyKills"), GlobalFile, new Dictionary<string, int>());
            // Integer division drops the remainder: 1000 over 3 solo days shows 333.
            int soloDailyAverage = soloScrapDayCount > 0 ? soloScrapSum / soloScrapDayCount : 0;
            // Each "-" marks an empty tally; on a tie OrderByDescending is stable, so the entry
            // the dictionary enumerates first wins.
            string favoriteMoon = moonVisits.Count > 0 ? moonVisits.OrderByDescending(kv => kv.Value).First().Key : "-";
            // Least Favorite Moon is the moon with the most recorded deaths, not the fewest
            // visits.
            string leastFavoriteMoon = deathMoons.Count > 0 ? deathMoons.OrderByDescending(kv => kv.Value).First().Key : "-";
            string archNemesis = enemyKills.Count > 0 ? enemyKills.OrderByDescending(kv => kv.Value).First().Key : "-";
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("PROFILE: " + username);
            stringBuilder.AppendLine();
            stringBuilder.AppendLine($"Days Survived: {daysSurvived}");
            stringBuilder.AppendLine($"Best Streak: {maxStreak}");
            stringBuilder.AppendLine($"Total Deaths: {totalDeaths}");
            stringBuilder.AppendLine("Arch Nemesis: " + archNemesis);
            stringBuilder.AppendLine($"Highest Quota: ${highestQuota}");
            stringBuilder.AppendLine($"Total Scrap Collected: ${totalScrapCollected}");
            stringBuilder.AppendLine($"Solo Daily Average: ${soloDailyAverage}");
            stringBuilder.AppendLine("Favorite Moon: " + favoriteMoon);
            stringBuilder.AppendLine("Least Favorite Moon: " + leastFavoriteMoon);
            stringBuilder.AppendLine("Moon Time: " + FormatDuration(moonTimeSeconds));
            stringBuilder.AppendLine($"Total Steps: {totalSteps}");
            stringBuilder.AppendLine($"Total Jumps: {totalJumps}");
            stringBuilder.AppendLine($"Total Damage Taken: {totalDamageTaken}");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Lists death reasons from most to least frequent, or a single placeholder line when the
        /// player has none.
        /// </summary>
        public static string BuildDeathsListText(string username)
        {
            Dictionary<string, int> deathReasons = ES3.Load(Key(username, "DeathReasons"), GlobalFile, new Dictionary<string, int>());
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("DEATHS: " + username);
            stringBuilder.AppendLine();
            if (deathReasons.Count == 0)
            {
                stringBuilder.AppendLine("No recorded deaths yet.");
            }
            else
            {
                foreach (KeyValuePair<string, int> item in deathReasons.OrderByDescending(kv => kv.Value))
                {
                    stringBuilder.AppendLine($"{item.Key}: {item.Value}");
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Under an hour shows minutes and seconds, e.g. 754 s gives "12m 34s"; from an hour up
        /// seconds are dropped, e.g. 3725 s gives "1h 2m", and whole days fold into hours, so 90000
        /// s gives "25h 0m".
        /// </summary>
        private static string FormatDuration(double totalSeconds)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(totalSeconds);
            if (timeSpan.TotalHours < 1.0)
            {
                return $"{timeSpan.Minutes}m {timeSpan.Seconds}s";
            }

            return $"{(int)timeSpan.TotalHours}h {timeSpan.Minutes}m";
        }
    }
}
