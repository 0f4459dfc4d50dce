using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using LiveStatsHost;
using Xunit;

// The plug-in's state is static and Harmony patches once, so the tests share one host and run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LiveStatsMod.Tests
{
    // The example host, loaded once for the whole run with its save files in a fresh folder.
    internal static class World
    {
        public const string GlobalFile = "LCLiveStatsTracker_GlobalPlayerStats";
        public static readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "livestats-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly GameHost Host;
        public static readonly string LoadLog;

        static World()
        {
            GameHost host = null;
            LoadLog = ConsoleOf(() => host = new GameHost(SaveFolder, false, new[] { "Alice", "Bob", "Carol" }));
            Host = host;
        }

        // What the action writes to the console, such as the plug-in's log.
        public static string ConsoleOf(Action action)
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        public static string Run(params string[] lines)
        {
            string screen = "";
            foreach (string line in lines)
                screen = Host.Run(line);
            return screen;
        }

        // A number that a line of the screen shows after its label, such as "Days Survived: 3".
        public static int Figure(string screen, string label)
        {
            return int.Parse(Regex.Match(screen, Regex.Escape(label) + @": \$?(-?\d+)").Groups[1].Value);
        }

        public static Dictionary<string, int> Lifetime(string player, string figure)
        {
            return ES3.Load("LCLiveStatsTracker_P_" + player + "_" + figure, GlobalFile, new Dictionary<string, int>());
        }
    }
}
