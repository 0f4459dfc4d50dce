using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LiveStatsMod.Stats
{
    /// <summary>
    /// Stores every player's lifetime figures in a single Easy Save file, with keys built by Key.
    /// Each record is a separate load-and-save, so a crash between two saves can leave one figure
    /// updated without its partner.
    /// </summary>
    internal static class PlayerLifetimeStats
    {
        private const string GlobalFile = "LCLiveStatsTracker_GlobalPlayerStats";

        private const string KnownPlayersKey = "LCLiveStatsTracker_KnownPlayers";

        /// <summary>
        /// Holds every per-player suffix that RemovePlayer deletes. A new per-player figure must
        /// also be added here, or its key will outlive the removed player.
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

        private const string HighestQuotaResetDoneKey = "LCLiveStatsTracker_HighestQuotaResetDone";

        private const string ArchNemesisResetDoneKey = "LCLiveStatsTracker_ArchNemesisResetDone";

        private const string ScrapTotalsResetDoneKey = "LCLiveStatsTracker_ScrapTotalsResetDone";

        private const string BlastRenameDoneKey = "LCLiveStatsTracker_BlastRenameDone";

        private const string SoloScrapIsSoloFixResetDoneKey = "LCLiveStatsTracker_SoloScrapIsSoloFixResetDone";

        private const string HighestShipLootByPartySizeKey = "LCLiveStatsTracker_HighestShipLootByPartySize";

        /// <summary>
        /// Per-player keys are the username itself. Players with the same name share records, and
        /// the case of the name matters, unlike the name matching in RemovePlayer.
        /// </summary>
        private static string Key(string username, string suffix)
        {
            return "LCLiveStatsTracker_P_" + username + "_" + suffix;
        }

        /// <summary>
        /// Adds the name to the known-players list, which the one-time resets and RemovePlayer
        /// iterate. A player who is never remembered is skipped by those passes.
        /// </summary>
        private static void RememberPlayer(string username)
        {
            List<string> list = ES3.Load<List<string>>(KnownPlayersKey, GlobalFile, new List<string>());
            if (list.Contains(username))
            {
                return;
            }

            list.Add(username);
            ES3.Save(KnownPlayersKey, list, GlobalFile);
        }
        /// <summary>
        /// Writes one player's end-of-day figures. An empty username records nothing. Counts of
        /// zero or less leave their totals untouched, so a negative value can never lower a total.
        /// </summary>
        public static void RecordDayEnd(string username, bool survived, int stepsThisRound, int scrapThisRound, int jumpsThisRound, int damageTakenThisRound, int currentQuota, string moonName, bool countsForMoon, bool isSolo)
        {
            if (string.IsNullOrEmpty(username))
            {
                return;
            }

            RememberPlayer(username);
            // A survived day extends the streak and may raise the best streak. A death only zeroes
            // the current streak and never lowers MaxStreak.
            if (survived)
            {
                ES3.Save(Key(username, "DaysSurvived"), ES3.Load<int>(Key(username, "DaysSurvived"), GlobalFile, 0) + 1, GlobalFile);
                int num = ES3.Load<int>(Key(username, "CurrentStreak"), GlobalFile, 0) + 1;
                ES3.Save(Key(username, "CurrentStreak"), num, GlobalFile);
                if (num > ES3.Load<int>(Key(username, "MaxStreak"), GlobalFile, 0))
                {
                    ES3.Save(Key(username, "MaxStreak"), num, GlobalFile);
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
                ES3.Save(Key(username, "TotalScrapCollected"), ES3.Load<int>(Key(username, "TotalScrapCollected"), GlobalFile, 0) + scrapThisRound, GlobalFile);
            }

            // The solo average counts only days that are solo, survived and counted for the moon.
            // Scrap of zero still adds a day here, which pulls the average down. For example, 300
            // then 0 gives an average of 150.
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

            // Quotas reached in public lobbies are never recorded. HighestQuota only rises, and
            // only in lobbies that are not public.
            if (!LobbyPrivacy.IsCurrentLobbyPublic() && currentQuota > ES3.Load<int>(Key(username, "HighestQuota"), GlobalFile, 0))
            {
                ES3.Save(Key(username, "HighestQuota"), currentQuota, GlobalFile);
            }

            // Moon visits need countsForMoon and a non-empty name. Visits and deaths per moon feed
            // the favorite and least favorite moon in BuildProfileText.
            if (countsForMoon && !string.IsNullOrEmpty(moonName))
            {
                Dictionary<string, int> dictionary = ES3.Load(Key(username, "MoonVisits"), GlobalFile, new Dictionary<string, int>());
                dictionary[moonName] = ((!dictionary.TryGetValue(moonName, out var value)) ? 1 : (value + 1));
                ES3.Save(Key(username, "MoonVisits"), dictionary, GlobalFile);
            }
        }

        /// <summary>
        /// A duration of zero or less, or an empty name, adds no time. The total is kept as seconds
        /// in a double.
        /// </summary>
        public static void RecordMoonTime(string username, double elapsedSeconds)
        {
            if (string.IsNullOrEmpty(username) || elapsedSeconds <= 0.0)
            {
                return;
            }

            RememberPlayer(username);
            double num = ES3.Load<double>(Key(username, "TotalMoonTimeSeconds"), GlobalFile, 0.0) + elapsedSeconds;
            ES3.Save(Key(username, "TotalMoonTimeSeconds"), num, GlobalFile);
        }

        /// <summary>
        /// A death is always counted in TotalDeaths and DeathCauses. The cause is used directly as
        /// a dictionary key, so it must not be null.
        /// </summary>
        public static void RecordDeath(string username, string cause, string moonName, string killedBy)
        {
            if (string.IsNullOrEmpty(username))
            {
                return;
            }

            RememberPlayer(username);
            ES3.Save(Key(username, "TotalDeaths"), ES3.Load<int>(Key(username, "TotalDeaths"), GlobalFile, 0) + 1, GlobalFile);
            Dictionary<string, int> dictionary = ES3.Load(Key(username, "DeathCauses"), GlobalFile, new Dictionary<string, int>());
            dictionary[cause] = ((!dictionary.TryGetValue(cause, out var value)) ? 1 : (value + 1));
            ES3.Save(Key(username, "DeathCauses"), dictionary, GlobalFile);
            if (!string.IsNullOrEmpty(moonName))
            {
                Dictionary<string, int> dictionary2 = ES3.Load(Key(username, "DeathMoons"), GlobalFile, new Dictionary<string, int>());
                dictionary2[moonName] = ((!dictionary2.TryGetValue(moonName, out var value2)) ? 1 : (value2 + 1));
                ES3.Save(Key(username, "DeathMoons"), dictionary2, GlobalFile);
            }

            if (!string.IsNullOrEmpty(killedBy))
            {
                Dictionary<string, int> dictionary3 = ES3.Load(Key(username, "EnemyKills"), GlobalFile, new Dictionary<string, int>());
                dictionary3[killedBy] = ((!dictionary3.TryGetValue(killedBy, out var value3)) ? 1 : (value3 + 1));
                ES3.Save(Key(username, "EnemyKills"), dictionary3, GlobalFile);
            }

            // DeathReasons prefers the killer over the cause. This gives one list that merges
            // enemy kills with environmental causes, for example "Landmine: 3".
            string text = ((!string.IsNullOrEmpty(killedBy)) ? killedBy : cause);
            Dictionary<string, int> dictionary4 = ES3.Load(Key(username, "DeathReasons"), GlobalFile, new Dictionary<string, int>());
            dictionary4[text] = ((!dictionary4.TryGetValue(text, out var value4)) ? 1 : (value4 + 1));
            ES3.Save(Key(username, "DeathReasons"), dictionary4, GlobalFile);
        }

        /// <summary>
        /// A crew count of zero is treated as solo, and any count of four or more falls into
        /// "Squad".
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
        /// Keeps only the best ship loot per party-size bucket, in lobbies that are not public.
        /// Saves happen only when the record is beaten, so a repeat of the same value writes
        /// nothing.
        /// </summary>
        public static void RecordShipLoot(int currentShipLoot, int crewCount)
        {
            if (LobbyPrivacy.IsCurrentLobbyPublic())
            {
                return;
            }

            string key = PartySizeBucket(crewCount);
            Dictionary<string, int> dictionary = ES3.Load(HighestShipLootByPartySizeKey, GlobalFile, new Dictionary<string, int>());
            if (!dictionary.TryGetValue(key, out var value) || currentShipLoot > value)
            {
                dictionary[key] = currentShipLoot;
                ES3.Save(HighestShipLootByPartySizeKey, dictionary, GlobalFile);
            }
        }

        /// <summary>
        /// A bucket with no record shows 0. The "$" in each line is a literal currency sign placed
        /// before the interpolated value.
        /// </summary>
        public static string BuildShipLootText(int currentShipLoot)
        {
            Dictionary<string, int> records = ES3.Load(HighestShipLootByPartySizeKey, GlobalFile, new Dictionary<string, int>());
            Func<string, int> func = delegate (string bucket)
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
            stringBuilder.AppendLine($"Current: ${currentShipLoot}");
            stringBuilder.AppendLine($"Solo Max: ${func("Solo")}");
            stringBuilder.AppendLine($"Duo Max: ${func("Duo")}");
            stringBuilder.AppendLine($"Trio Max: ${func("Trio")}");
            stringBuilder.AppendLine($"Squad Max: ${func("Squad")}");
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
            List<string> removed = list.FindAll((string n) => string.Equals(n, username, StringComparison.OrdinalIgnoreCase));
            if (list.RemoveAll(removed.Contains) == 0)
            {
                return false;
            }

            string[] allSuffixes = AllSuffixes;
            foreach (string name in removed)
            {
                foreach (string suffix in allSuffixes)
                {
                    ES3.DeleteKey(Key(name, suffix), GlobalFile);
                }
            }

            ES3.Save(KnownPlayersKey, list, GlobalFile);
            return true;
        }

        /// <summary>
        /// Each one-time migration sets its done flag only after every known player has been
        /// processed. A crash partway through reruns the whole pass on the next call.
        /// </summary>
        public static void ResetAllHighestQuotasOnce()
        {
            if (ES3.Load(HighestQuotaResetDoneKey, GlobalFile, false))
            {
                return;
            }

            foreach (string knownPlayer in GetKnownPlayers())
            {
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
                RenameDictionaryKey(Key(knownPlayer, "DeathCauses"), "Blast", "Landmine");
                RenameDictionaryKey(Key(knownPlayer, "DeathReasons"), "Blast", "Landmine");
            }

            ES3.Save(BlastRenameDoneKey, true, GlobalFile);
        }

        /// <summary>
        /// Merges the old name's count into any existing count under the new name, then drops the
        /// old entry. For example, Blast 2 and Landmine 3 become Landmine 5.
        /// </summary>
        private static void RenameDictionaryKey(string key, string oldName, string newName)
        {
            Dictionary<string, int> dictionary = ES3.Load(key, GlobalFile, new Dictionary<string, int>());
            if (!dictionary.TryGetValue(oldName, out var value))
            {
                return;
            }

            dictionary.Remove(oldName);
            dictionary[newName] = ((!dictionary.TryGetValue(newName, out var value2)) ? value : (value2 + value));
            ES3.Save(key, dictionary, GlobalFile);
        }

        public static void ResetSoloScrapIsSoloFixOnce()
        {
            if (ES3.Load(SoloScrapIsSoloFixResetDoneKey, GlobalFile, false))
            {
                return;
            }

            foreach (string knownPlayer in GetKnownPlayers())
            {
                ES3.Save(Key(knownPlayer, "SoloScrapSum"), 0, GlobalFile);
                ES3.Save(Key(knownPlayer, "SoloScrapDayCount"), 0, GlobalFile);
            }

            ES3.Save(SoloScrapIsSoloFixResetDoneKey, true, GlobalFile);
        }

        public static string BuildProfileText(string username)
        {
            int num = ES3.Load<int>(Key(username, "DaysSurvived"), GlobalFile, 0);
            int num2 = ES3.Load<int>(Key(username, "MaxStreak"), GlobalFile, 0);
            int num3 = ES3.Load<int>(Key(username, "HighestQuota"), GlobalFile, 0);
            int num4 = ES3.Load<int>(Key(username, "TotalDeaths"), GlobalFile, 0);
            int num5 = ES3.Load<int>(Key(username, "TotalScrapCollected"), GlobalFile, 0);
            int num6 = ES3.Load<int>(Key(username, "SoloScrapSum"), GlobalFile, 0);
            int num7 = ES3.Load<int>(Key(username, "SoloScrapDayCount"), GlobalFile, 0);
            int num8 = ES3.Load<int>(Key(username, "TotalSteps"), GlobalFile, 0);
            int num9 = ES3.Load<int>(Key(username, "TotalJumps"), GlobalFile, 0);
            int num10 = ES3.Load<int>(Key(username, "TotalDamageTaken"), GlobalFile, 0);
            double num11 = ES3.Load<double>(Key(username, "TotalMoonTimeSeconds"), GlobalFile, 0.0);
            Dictionary<string, int> dictionary = ES3.Load(Key(username, "MoonVisits"), GlobalFile, new Dictionary<string, int>());
            Dictionary<string, int> dictionary2 = ES3.Load(Key(username, "DeathMoons"), GlobalFile, new Dictionary<string, int>());
            Dictionary<string, int> dictionary3 = ES3.Load(Key(username, "EnemyKills"), GlobalFile, new Dictionary<string, int>());
            // Integer division truncates the average. With no solo days it shows 0 instead of
            // dividing by zero.
            int num12 = ((num7 > 0) ? (num6 / num7) : 0);
            // On a tie in counts, OrderByDescending is stable, so the entry enumerated first wins.
            // An empty dictionary shows "-".
            string value = ((dictionary.Count > 0) ? dictionary.OrderByDescending<KeyValuePair<string, int>, int>((KeyValuePair<string, int> kv) => kv.Value).First().Key : "-");
            string value2 = ((dictionary2.Count > 0) ? dictionary2.OrderByDescending<KeyValuePair<string, int>, int>((KeyValuePair<string, int> kv) => kv.Value).First().Key : "-");
            string value3 = ((dictionary3.Count > 0) ? dictionary3.OrderByDescending<KeyValuePair<string, int>, int>((KeyValuePair<string, int> kv) => kv.Value).First().Key : "-");
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("PROFILE: " + username);
            stringBuilder.AppendLine();
            stringBuilder.AppendLine($"Days Survived: {num}");
            stringBuilder.AppendLine($"Best Streak: {num2}");
            stringBuilder.AppendLine($"Total Deaths: {num4}");
            stringBuilder.AppendLine("Arch Nemesis: " + value3);
            stringBuilder.AppendLine($"Highest Quota: ${num3}");
            stringBuilder.AppendLine($"Total Scrap Collected: ${num5}");
            stringBuilder.AppendLine($"Solo Daily Average: ${num12}");
            stringBuilder.AppendLine("Favorite Moon: " + value);
            stringBuilder.AppendLine("Least Favorite Moon: " + value2);
            stringBuilder.AppendLine("Moon Time: " + FormatDuration(num11));
            stringBuilder.AppendLine($"Total Steps: {num8}");
            stringBuilder.AppendLine($"Total Jumps: {num9}");
            stringBuilder.AppendLine($"Total Damage Taken: {num10}");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Lists every death reason, highest count first.
        /// </summary>
        public static string BuildDeathsListText(string username)
        {
            Dictionary<string, int> dictionary = ES3.Load(Key(username, "DeathReasons"), GlobalFile, new Dictionary<string, int>());
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("DEATHS: " + username);
            stringBuilder.AppendLine();
            if (dictionary.Count == 0)
            {
                stringBuilder.AppendLine("No recorded deaths yet.");
            }
            else
            {
                foreach (KeyValuePair<string, int> item in dictionary.OrderByDescending<KeyValuePair<string, int>, int>((KeyValuePair<string, int> kv) => kv.Value))
                {
                    stringBuilder.AppendLine($"{item.Key}: {item.Value}");
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Under one hour this shows minutes and seconds. From one hour up it shows whole hours and
        /// minutes, for example 3725s gives "1h 2m".
        /// </summary>
        private static string FormatDuration(double totalSeconds)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(totalSeconds);
            if (!(timeSpan.TotalHours >= 1.0))
            {
                return $"{timeSpan.Minutes}m {timeSpan.Seconds}s";
            }

            return $"{(int)timeSpan.TotalHours}h {timeSpan.Minutes}m";
        }
    }
}
