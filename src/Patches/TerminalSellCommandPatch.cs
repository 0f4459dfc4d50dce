using System;
using System.Globalization;
using HarmonyLib;
using UnityEngine;

namespace LiveStatsMod.Patches
{
    // Registers a "sellinfo <N>" terminal command: given a target credit goal
    // N, estimates how much raw scrap value still needs to be sold to bridge
    // any gap between the group's current credits and that target,
    // accounting for the company's current buying rate.
    [HarmonyPatch(typeof(Terminal), "ParsePlayerSentence")]
    internal static class TerminalSellCommandPatch
    {
        // How far below the grossed-up estimate the search starts before
        // stepping up to the smallest value that clears the integer floor.
        private const int FloorSafetyBuffer = 2;

        private static bool Prefix(Terminal __instance, ref TerminalNode __result)
        {
            string[] split = __instance.screenText.text
                .Substring(__instance.screenText.text.Length - __instance.textAdded)
                .Trim().Split(' ');

            // Exactly two words are required, so "sellinfo", or "sellinfo" followed by extra
            // words, is left to the terminal.
            if (split.Length != 2 || split[0].ToLowerInvariant() != "sellinfo")
                return true;

            if (!int.TryParse(split[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int target))
                return true; // let vanilla's invalid-command handling deal with it

            int current = __instance.groupCredits;
            // A goal at or below current credits needs no sale, so the rate is never used.
            if (current >= target)
            {
                __result = MakeNode($"You already have {current} credits, which meets your {target} credit goal.\n");
                return false;
            }

            StartOfRound playersManager = StartOfRound.Instance;
            // Falls back to a rate of 1 when no round exists, so raw value equals profit.
            float buyingRate = playersManager != null ? playersManager.companyBuyingRate : 1f;

            long raw = RequiredRawScrapValue(target - current, buyingRate);
            __result = MakeNode(
                $"Sell ${raw} worth of scrap to reach {target} credits\n" +
                $"(Company buying at {Mathf.RoundToInt(buyingRate * 100f)}%).\n");
            return false;
        }

        private static long RequiredRawScrapValue(int neededProfit, float buyingRate)
        {
            if (neededProfit <= 0)
                return 0;

            // A zero or negative rate can never reach the goal, so neededProfit is returned
            // unchanged rather than dividing by zero.
            if (buyingRate <= 0f)
                return neededProfit;

            // Example: needing 100 at rate 0.3 gives ceil(333.3) = 334. The search starts at 332
            // and steps up to 334, the first value where (int)(v * 0.3) >= 100.
            // At a rate below 1 the raw value can pass int's range, so it is counted as a long.
            long raw = (long)Math.Ceiling(neededProfit / buyingRate);
            long result = Math.Max(0L, raw - FloorSafetyBuffer);
            // Casting to a whole number floors the paid amount, so float rounding in the ceiling
            // estimate could leave it one credit short; the loop checks the result the same way.
            while ((long)(result * buyingRate) < neededProfit)
            {
                result++;
            }

            return result;
        }

        private static TerminalNode MakeNode(string text)
        {
            var node = ScriptableObject.CreateInstance<TerminalNode>();
            node.displayText = text;
            node.clearPreviousText = true;
            return node;
        }
    }
}
