/*
 * Handles three exact terminal inputs, matched case-insensitively after trimming whitespace and
 * trailing punctuation, and answers each with a text node built from PlayerLifetimeStats. Profile
 * and deaths text need the local username, which WithLocalUsername supplies; ship loot text takes
 * the on-ship scrap value instead. Any other input returns true, so the terminal's own parsing
 * still runs.
 */
using System;
using HarmonyLib;
using LiveStatsMod.Stats;

namespace LiveStatsMod.Patches
{
    // Registers a set of terminal commands for looking up the local player's
    // own stats (by username). Intercepts the parse with a prefix, so the
    // vanilla parser never sees an unrecognized command (no error flash).
    [HarmonyPatch(typeof(Terminal), "ParsePlayerSentence")]
    internal static class TerminalStatsCommandPatch
    {
        private static bool Prefix(Terminal __instance, ref TerminalNode __result)
        {
            // The player's input is the last textAdded characters of screenText, so "Deaths!"
            // becomes "deaths" once trimmed and matches.
            string playerInput = __instance.screenText.text
                .Substring(__instance.screenText.text.Length - __instance.textAdded);
            playerInput = playerInput.Trim().TrimEnd('.', '!', '?');

            if (string.Equals(playerInput, "livestats", StringComparison.OrdinalIgnoreCase))
            {
                __result = MakeNode(WithLocalUsername(PlayerLifetimeStats.BuildProfileText));
                return false;
            }

            if (string.Equals(playerInput, "deaths", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(playerInput, "dea", StringComparison.OrdinalIgnoreCase))
            {
                __result = MakeNode(WithLocalUsername(PlayerLifetimeStats.BuildDeathsListText));
                return false;
            }

            if (string.Equals(playerInput, "ship loot", StringComparison.OrdinalIgnoreCase))
            {
                __result = MakeNode(PlayerLifetimeStats.BuildShipLootText(LiveStats.ScrapValueOnShip) + "\n");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an error text instead of calling build when there is no local player or its
        /// username is empty.
        /// </summary>
        private static string WithLocalUsername(Func<string, string> build)
        {
            var player = GameNetworkManager.Instance != null
                ? GameNetworkManager.Instance.localPlayerController
                : null;
            string username = player != null ? player.playerUsername : null;

            if (string.IsNullOrEmpty(username))
                return "Unable to determine your player name.\n";

            return build(username) + "\n";
        }

        /// <summary>
        /// clearPreviousText makes the reply replace the terminal screen rather than append to it.
        /// </summary>
        private static TerminalNode MakeNode(string text)
        {
            var node = UnityEngine.ScriptableObject.CreateInstance<TerminalNode>();
            node.displayText = text;
            node.clearPreviousText = true;
            return node;
        }
    }
}
