/*
 * Intercepts the terminal's sentence parser so that typing "livestats help" shows a help page
 * listing the mod's commands instead of going through the game's own parsing. Any other input
 * passes through to the original parser.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace LiveStatsMod.Patches
{
    [HarmonyPatch(typeof(Terminal), "ParsePlayerSentence")]
    internal static class TerminalCommandsListPatch
    {
        static bool Prefix(Terminal __instance, ref TerminalNode __result)
        {
            // textAdded is the length of what the player typed at the end of the screen text, so
            // the tail substring is the submitted line. Surrounding spaces and trailing periods,
            // exclamation marks or question marks are stripped, so "LiveStats help!" still
            // matches.
            int textAdded = __instance.textAdded;
            string fullText = __instance.screenText.text;
            string submitted = fullText.Substring(fullText.Length - textAdded)
                .Trim()
                .TrimEnd('.', '!', '?');

            if (string.Equals(submitted, "livestats help", StringComparison.OrdinalIgnoreCase))
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("LIVESTATS");
                sb.AppendLine();
                sb.AppendLine("An in-game stats tracker. Shows a live overlay (day, moon, quota, average");
                sb.AppendLine("scrap/day) and a \"LiveStats\" tab on the pause menu with a fuller readout of");
                sb.AppendLine("the current run, plus these terminal commands for your personal lifetime stats:");
                sb.AppendLine();
                sb.AppendLine("livestats - your lifetime profile");
                sb.AppendLine("livestats help - this list");
                sb.AppendLine("deaths (or dea) - full death breakdown by enemy/reason");
                sb.AppendLine("ship loot - current + highest-ever ship loot by party size");
                sb.AppendLine("message <text> - set the viewer note");
                sb.AppendLine("message add <text> - append to the viewer note");
                sb.AppendLine("message clear - clear the viewer note");
                sb.AppendLine("sellinfo <amount> - scrap needed to reach a credit total");

                // A fresh node with clearPreviousText replaces the screen with the help text.
                // Returning false skips the original parser and hands this node back as its
                // result.
                var node = ScriptableObject.CreateInstance<TerminalNode>();
                node.displayText = sb.ToString();
                node.clearPreviousText = true;
                __result = node;
                return false;
            }

            return true;
        }
    }
}
