/*
 * Turns the shared LiveStats state into a readable multi-line report, either for the run in
 * progress or for one saved DaySnapshot. Build reads live fields, adds the still-running moon and
 * downtime segments to their stored totals, and lists the crew while skipping placeholder names.
 * BuildForDay uses only the snapshot. Bold tags are added only when rich text is requested, so the
 * same text works for both rich-text UI and plain output.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace LiveStatsMod.Stats
{
    /// <summary>
    /// Builds the plain-text stats block for the current run or a single recorded day.
    /// Callers supply their own rich-text markup setting.
    /// </summary>
    internal static class StatsSummaryText
    {
        public static string Build(bool richText)
        {
            string b   = richText ? "<b>" : "";
            string end = richText ? "</b>" : "";

            var sb = new StringBuilder();

            sb.AppendLine(b + "CURRENT RUN: " + FormatElapsed() + end);
            sb.AppendLine("Downtime: " + FormatDowntime());
            sb.AppendLine();
            sb.AppendLine($"Day: {LiveStats.DayNumber}");
            // Moon and weather show only while landed. In orbit the moon reads "In Orbit" and the
            // weather "-".
            sb.AppendLine("Moon: " + (LiveStats.IsLanded ? (string.IsNullOrEmpty(LiveStats.MoonName) ? "-" : LiveStats.MoonName) : "In Orbit"));
            sb.AppendLine("Weather: " + (LiveStats.IsLanded ? LiveStats.Weather : "-"));
            sb.AppendLine($"Quota {LiveStats.QuotaNumber}: ${LiveStats.ProfitQuota}");
            sb.AppendLine($"Scrap On Ship: ${LiveStats.ScrapValueOnShip}");
            sb.AppendLine($"Total Scrap Sold: ${LiveStats.ScrapValueCollected}");
            sb.AppendLine($"Average Scrap/Day: ${LiveStats.AverageScrapPerDay()}");
            sb.AppendLine();

            sb.AppendLine(b + "CREW" + end);
            bool hasCrew = false;
            foreach (var kvp in LiveStats.Players)
            {
                // Null names are treated as empty and names are trimmed before the placeholder
                // check, so " Player #3 " is skipped too.
                if (PhantomPlayerName.IsMatch((kvp.Value.Name ?? "").Trim()))
                    continue;
                hasCrew = true;
                var p = kvp.Value;
                sb.AppendLine($"{p.Name}: {p.DeathCount} deaths");
            }
            // A dash marks a crew list that was empty or held only placeholder slots.
            if (!hasCrew)
                sb.AppendLine("-");

            return sb.ToString();
        }

        public static string BuildForDay(DaySnapshot day, bool richText)
        {
            string b   = richText ? "<b>" : "";
            string end = richText ? "</b>" : "";

            var sb = new StringBuilder();
            sb.AppendLine($"{b}DAY {day.DayNumber}{end}");
            sb.AppendLine();
            sb.AppendLine("Moon: " + (string.IsNullOrEmpty(day.MoonName) ? "-" : day.MoonName));
            sb.AppendLine("Weather: " + (string.IsNullOrEmpty(day.Weather) ? "-" : day.Weather));
            sb.AppendLine($"Quota {day.QuotaNumber}: ${day.ProfitQuota}");
            sb.AppendLine($"Scrap Collected: ${day.ScrapCollected}");
            sb.AppendLine();
            sb.AppendLine(b + "DEATHS" + end);
            if (day.Deaths.Count == 0)
                sb.AppendLine("-");
            else
                foreach (string d in day.Deaths)
                    sb.AppendLine(d);

            return sb.ToString();
        }

        // The game's default padding name "Player #<n>" used for unfilled player slots.
        private static readonly Regex PhantomPlayerName =
            new Regex(@"^Player #\d+$", RegexOptions.IgnoreCase);

        private static string FormatElapsed()
        {
            double seconds = LiveStats.CurrentRunMoonSeconds;
            // A running segment is added on top of the banked seconds: 600 stored plus a segment
            // started 90 seconds ago shows 11:30.
            if (LiveStats.CurrentRunSegmentActive && LiveStats.CurrentRunSegmentStartedAt.HasValue)
                seconds += (DateTime.UtcNow - LiveStats.CurrentRunSegmentStartedAt.Value).TotalSeconds;
            return FormatDuration(seconds);
        }

        private static string FormatDowntime()
        {
            double seconds = LiveStats.CurrentRunDowntimeSeconds;
            if (LiveStats.DowntimeActive && LiveStats.DowntimeSegmentStartedAt.HasValue)
                seconds += (DateTime.UtcNow - LiveStats.DowntimeSegmentStartedAt.Value).TotalSeconds;
            return FormatDuration(seconds);
        }

        /// <summary>
        /// Hours appear only from one hour up and are not wrapped at 24: 3725 seconds gives
        /// 1:02:05, and 125 seconds gives 02:05.
        /// </summary>
        private static string FormatDuration(double totalSeconds)
        {
            var span = TimeSpan.FromSeconds(totalSeconds);
            return span.TotalHours >= 1
                ? $"{(int)span.TotalHours}:{span.Minutes:00}:{span.Seconds:00}"
                : $"{span.Minutes:00}:{span.Seconds:00}";
        }
    }
}
